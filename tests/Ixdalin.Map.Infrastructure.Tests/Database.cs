/*
 * Gives the tests one database, emptied and rebuilt once per test run, plus helpers. The static
 * constructor runs before the first use of any member, so that first use triggers the drop and
 * rebuild. NewContext gives each caller its own context, whose mediator sends every published
 * event to the given EventRecorder. SaveNewAsync saves a scene in a context of its own and returns
 * it carrying its ids and row version.
 */
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using Ixdalin.Map.Infrastructure.Repositories;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Pomelo.EntityFrameworkCore.MySql.Infrastructure;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Ixdalin.Map.Infrastructure.Tests
{
    /// <summary>
    /// The MariaDB database that the tests share, made once; each test works on scenes of its own.
    /// </summary>
    public static class Database
    {
        private static readonly string ConnectionString = Environment.GetEnvironmentVariable("IXDALIN_MAP_DB")
            ?? "Server=localhost;Database=ixdalin_map_tests;User=map;Password=map";

        /// <summary>
        /// Static initializers run in text order before the constructor, so ConnectionString is
        /// already set when AutoDetect uses it; detecting once avoids a server query for each
        /// context.
        /// </summary>
        private static readonly ServerVersion Version = ServerVersion.AutoDetect(ConnectionString);

        static Database()
        {
            using var context = NewContext();
            // Dropping first removes rows and schema left from earlier runs, so EnsureCreated
            // builds the current model from scratch.
            context.Database.EnsureDeleted();
            context.Database.EnsureCreated();
        }

        public static SceneContext NewContext(EventRecorder recorder = null)
        {
            var options = new DbContextOptionsBuilder<SceneContext>()
                .UseMySql(ConnectionString, Version, o => o.SchemaBehavior(MySqlSchemaBehavior.Ignore))
                .Options;
            // Without a recorder, a new one is created for each context, so events are handled but
            // seen by no test.
            return new SceneContext(options, new Mediator(_ => new INotificationHandler<INotification>[] { recorder ?? new EventRecorder() }));
        }

        /// <summary>
        /// Builds new objects on each call, so every test saves rows of its own.
        /// </summary>
        public static Scene NewScene() => new Scene
        {
            Name = "Hall",
            Description = "ground floor",
            SceneNodes =
            {
                new SceneNode { ModuleNodeId = "door-1", ModuleId = "doors", Name = "Door", Properties = new Dictionary<string, string> { ["color"] = "red" } },
                new SceneNode { ModuleNodeId = "lamp-1", ModuleId = "lamps", Name = "Lamp", Properties = new Dictionary<string, string> { ["x"] = "10", ["y"] = "20" } },
            },
            SceneImage = new SceneImage { Image = new byte[] { 1, 2, 3 }, ContentType = "image/png", FileName = "hall.png" },
            Scenes = { new Scene { Name = "Room" } },
        };

        public static async Task<Scene> SaveNewAsync(Scene scene)
        {
            using var context = NewContext();
            var repository = new SceneRepository(context);
            await repository.AddAsync(scene);
            Assert.True((await repository.UnitOfWork.SaveEntitiesAsync()).Succeeded);
            return scene;
        }
    }

    /// <summary>
    /// Notification handler that records each domain event the mediator publishes to it.
    /// </summary>
    public class EventRecorder : INotificationHandler<INotification>
    {
        public List<INotification> Received { get; } = new List<INotification>();

        public Task Handle(INotification notification, CancellationToken cancellationToken)
        {
            Received.Add(notification);
            return Task.CompletedTask;
        }
    }
}
