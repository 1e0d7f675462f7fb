/*
 * Runs the scene repository and the command-id record once against a MySQL-compatible database and
 * prints each result. Every step opens its own SceneContext from NewContext, and all of them share
 * one options object and one mediator. As a result, no step sees entities tracked by an earlier
 * one, and each read comes from the database. The order matters: the scene is saved and read back.
 * It is then renamed with its saved row version, and renamed again with that same version, which
 * is now stale. Finally it is deleted with the version that the first rename returned.
 */
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using Ixdalin.Map.Infrastructure;
using Ixdalin.Map.Infrastructure.Idempotency;
using Ixdalin.Map.Infrastructure.Repositories;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Pomelo.EntityFrameworkCore.MySql.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Map.Example
{
    /// <summary>
    /// Stores, reads, updates and deletes a scene on MariaDB and records a command id, printing
    /// what comes back.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Raised on the new scene; as a record, its ToString includes the name, and that is what
        /// PrintingHandler prints.
        /// </summary>
        private record SceneCreated(string Name) : INotification;

        /// <summary>
        /// Used only as a type argument, since RequestManager stores typeof(T).Name.
        /// </summary>
        private record RenameSceneCommand(int SceneId, string Name);

        private class PrintingHandler : INotificationHandler<INotification>
        {
            public Task Handle(INotification notification, CancellationToken cancellationToken)
            {
                Console.WriteLine($"Published: {notification}");
                return Task.CompletedTask;
            }
        }

        public static async Task Main()
        {
            var connectionString = Environment.GetEnvironmentVariable("IXDALIN_MAP_DB")
                ?? "Server=localhost;Database=ixdalin_map_example;User=map;Password=map";
            // AutoDetect connects to the server to read its version, so the server must be
            // reachable before anything else runs; Ignore makes the provider drop schema names
            // instead of rejecting them.
            var options = new DbContextOptionsBuilder<SceneContext>()
                .UseMySql(connectionString, ServerVersion.AutoDetect(connectionString), o => o.SchemaBehavior(MySqlSchemaBehavior.Ignore))
                .Options;
            // The factory ignores which handler type MediatR asks for and always returns the same
            // single PrintingHandler, so every published notification reaches it.
            var mediator = new Mediator(_ => new INotificationHandler<INotification>[] { new PrintingHandler() });
            SceneContext NewContext() => new SceneContext(options, mediator);

            using (var context = NewContext())
            {
                // EnsureCreated leaves an existing schema and its rows in place, so the counts
                // printed later include rows from earlier runs.
                context.Database.EnsureCreated();
            }

            Scene scene;
            using (var context = NewContext())
            {
                var repository = new SceneRepository(context);
                scene = await repository.AddAsync(new Scene
                {
                    Name = "Hall",
                    SceneNodes =
                    {
                        new SceneNode { ModuleNodeId = "door-1", ModuleId = "doors", Name = "Door", Properties = new Dictionary<string, string> { ["color"] = "red" } },
                        new SceneNode { ModuleNodeId = "lamp-1", ModuleId = "lamps", Name = "Lamp", Properties = new Dictionary<string, string> { ["x"] = "10", ["y"] = "20" } },
                    },
                    SceneImage = new SceneImage { Image = new byte[] { 137, 80, 78, 71 }, ContentType = "image/png", FileName = "hall.png" },
                    Scenes = { new Scene { Name = "Room" } },
                });
                // The event is added after AddAsync and before the save, so SaveEntitiesAsync can
                // publish it once the scene is stored.
                scene.AddDomainEvent(new SceneCreated(scene.Name));
                var result = await repository.UnitOfWork.SaveEntitiesAsync();
                // Ids are read only after the save, which is when store-generated keys appear on
                // the entities.
                Console.WriteLine($"Saved: {result.StatusCode}; scene {scene.Id}, child scene {scene.Scenes[0].Id}, "
                    + $"nodes {string.Join(", ", scene.SceneNodes.Select(n => n.Id))}, image {scene.SceneImage.Id}");
            }

            using (var context = NewContext())
            {
                // Both flags are true because, as the tests expect, child scenes are loaded only
                // then; Scenes.Single() relies on that.
                var read = await new SceneRepository(context).GetAsync(scene.Id, true, true);
                Console.WriteLine($"Read back: {read.Name}, division {read.DivisionId}, child scene {read.Scenes.Single().Name}");
                foreach (var node in read.SceneNodes)
                {
                    Console.WriteLine($"  node {node.Name}: {string.Join(", ", node.Properties.Select(p => $"{p.Key}={p.Value}"))}");
                }

                Console.WriteLine($"  image {read.SceneImage.FileName}, {read.SceneImage.ContentType}, {read.SceneImage.Image.Length} bytes");
            }

            // Loads the scene alone in a fresh context, renames it and saves with the row version
            // the caller supplies. It returns the entity's row version after the save, which is
            // the new version when the save succeeds.
            async Task<byte[]> RenameAsync(string name, byte[] rowVersion)
            {
                using var context = NewContext();
                var repository = new SceneRepository(context);
                var stored = await repository.GetAsync(scene.Id, false, false);
                stored.Name = name;
                await repository.UpdateAsync(stored, rowVersion);
                var result = await repository.UnitOfWork.SaveEntitiesAsync();
                Console.WriteLine($"Update to {name}: {result.StatusCode} {result.Exception?.GetType().Name}");
                return stored.RowVersion;
            }

            var current = await RenameAsync("Lobby", scene.RowVersion);
            // Reuses the version from the first save, which the Lobby rename has replaced, so this
            // save is expected to conflict and the name stays Lobby.
            await RenameAsync("Attic", scene.RowVersion);

            using (var context = NewContext())
            {
                var repository = new SceneRepository(context);
                // current is the version after the Lobby rename, and it is still current because
                // the Attic save failed.
                await repository.DeleteAsync(scene.Id, current);
                var result = await repository.UnitOfWork.SaveEntitiesAsync();
                Console.WriteLine($"Delete: {result.StatusCode}; left: {await context.Scenes.CountAsync()} scenes, "
                    + $"{await context.SceneNodes.CountAsync()} nodes, {await context.SceneImages.CountAsync()} images");
            }

            using (var context = NewContext())
            {
                var manager = new RequestManager(context);
                var commandId = Guid.NewGuid();
                await manager.CreateRequestForCommandAsync<RenameSceneCommand>(commandId);
                Console.WriteLine($"Command {commandId} recorded: {await manager.ExistAsync(commandId)}");
                try
                {
                    // The id now exists, so this second call throws before adding anything.
                    await manager.CreateRequestForCommandAsync<RenameSceneCommand>(commandId);
                }
                catch (InvalidOperationException e)
                {
                    Console.WriteLine($"Recorded again: {e.Message}");
                }
            }
        }
    }
}
