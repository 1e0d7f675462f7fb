/*
 * Exercises SceneRepository against the shared test database. Each test saves a scene of its own
 * through Database.SaveNewAsync and reads or changes it in new contexts, so the assertions see
 * database state. The tests cover which navigations GetAsync and GetAll load and how updates and
 * deletes use the row version. They also check that a delete removes the child scene, nodes and
 * image, and when domain events are published.
 */
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using Ixdalin.Map.Infrastructure.Repositories;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace Ixdalin.Map.Infrastructure.Tests
{
    public class SceneRepositoryTests
    {
        private record SceneEvent(string What) : INotification;

        /// <summary>
        /// Scene starts with empty lists and a null image, so each item is true only if that
        /// navigation was loaded; the saved scene has one child, two nodes and an image.
        /// </summary>
        private static (bool Scenes, bool Nodes, bool Image) Loaded(Scene scene) =>
            (scene.Scenes.Any(), scene.SceneNodes.Any(), scene.SceneImage != null);

        private static async Task<Scene> ReadAsync(int id)
        {
            using var context = Database.NewContext();
            return await new SceneRepository(context).GetAsync(id, true, true);
        }

        [Fact]
        public async Task AddedSceneReadsBackWithNodesImageAndChildScene()
        {
            var id = (await Database.SaveNewAsync(Database.NewScene())).Id;

            var scene = await ReadAsync(id);

            // NewScene never sets DivisionId, yet this fixed value is expected back after the
            // save.
            Assert.Equal(("Hall", "ground floor", "FF0000D300000002"), (scene.Name, scene.Description, scene.DivisionId));
            Assert.Equal("red", scene.SceneNodes.Single(n => n.Name == "Door").Properties["color"]);
            Assert.Equal(new[] { "10", "20" }, scene.SceneNodes.Single(n => n.Name == "Lamp").Properties.Values);
            Assert.Equal(new byte[] { 1, 2, 3 }, scene.SceneImage.Image);
            Assert.Equal("Room", scene.Scenes.Single().Name);
        }

        /// <summary>
        /// Only the both-true case, covered by the first test, is expected to load child scenes;
        /// each of these three expects Scenes to be empty while nodes and image follow their flags.
        /// </summary>
        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        [InlineData(false, false)]
        public async Task GetAsyncLoadsChildScenesOnlyWithNodesAndImage(bool nodes, bool image)
        {
            var id = (await Database.SaveNewAsync(Database.NewScene())).Id;
            using var context = Database.NewContext();
            var repository = new SceneRepository(context);

            Assert.Equal((false, nodes, image), Loaded(await repository.GetAsync(id, nodes, image)));
            // An unknown id such as -1 is expected to give null, not an exception.
            Assert.Null(await repository.GetAsync(-1, true, true));
        }

        [Theory]
        [InlineData(true, false, false)]
        [InlineData(false, true, false)]
        [InlineData(false, false, true)]
        public async Task GetAllLoadsEachFlagsOwnNavigation(bool scenes, bool nodes, bool image)
        {
            var id = (await Database.SaveNewAsync(Database.NewScene())).Id;
            using var context = Database.NewContext();

            // Filtering by id is needed because the table also holds other tests' scenes.
            var scene = await new SceneRepository(context).GetAll(scenes, nodes, image).SingleAsync(s => s.Id == id);

            Assert.Equal((scenes, nodes, image), Loaded(scene));
        }

        /// <summary>
        /// Each call uses its own context, so the scene is loaded from the database, and the
        /// supplied version, not the loaded one, is what the stale case below depends on.
        /// </summary>
        private static async Task<Domain.Common.OperationResult> RenameAsync(int id, string name, byte[] rowVersion)
        {
            using var context = Database.NewContext();
            var repository = new SceneRepository(context);
            var scene = await repository.GetAsync(id, false, false);
            scene.Name = name;
            await repository.UpdateAsync(scene, rowVersion);
            return await repository.UnitOfWork.SaveEntitiesAsync();
        }

        [Fact]
        public async Task UpdateSavesWithCurrentRowVersionAndConflictsWithStaleOne()
        {
            var saved = await Database.SaveNewAsync(Database.NewScene());

            Assert.True((await RenameAsync(saved.Id, "Lobby", saved.RowVersion)).Succeeded);
            var updated = await ReadAsync(saved.Id);
            Assert.Equal("Lobby", updated.Name);
            // saved keeps the version from the first save, so a successful update is expected to
            // produce a different one.
            Assert.NotEqual(saved.RowVersion, updated.RowVersion);

            // The loaded scene carries the new version, but passing the old one is expected to
            // fail with Conflict and a DbUpdateConcurrencyException, leaving the name unchanged.
            var stale = await RenameAsync(saved.Id, "Attic", saved.RowVersion);
            Assert.Equal(HttpStatusCode.Conflict, stale.StatusCode);
            Assert.IsType<DbUpdateConcurrencyException>(stale.Exception);
            Assert.Equal("Lobby", (await ReadAsync(saved.Id)).Name);
        }

        private static async Task<Domain.Common.OperationResult> DeleteAsync(int id, byte[] rowVersion)
        {
            using var context = Database.NewContext();
            var repository = new SceneRepository(context);
            await repository.DeleteAsync(id, rowVersion);
            return await repository.UnitOfWork.SaveEntitiesAsync();
        }

        [Fact]
        public async Task DeleteRemovesTheWholeSceneOnlyWithCurrentRowVersion()
        {
            var saved = await Database.SaveNewAsync(Database.NewScene());
            var childId = saved.Scenes.Single().Id;

            // A freshly made eight-byte version, rather than the saved one, is expected to be
            // refused as a conflict.
            Assert.Equal(HttpStatusCode.Conflict, (await DeleteAsync(saved.Id, new byte[8])).StatusCode);
            // Deleting an id that does not exist is expected to succeed and change nothing, which
            // the full reload after it checks.
            Assert.True((await DeleteAsync(-1, saved.RowVersion)).Succeeded);
            Assert.Equal((true, true, true), Loaded(await ReadAsync(saved.Id)));

            Assert.True((await DeleteAsync(saved.Id, saved.RowVersion)).Succeeded);
            using var context = Database.NewContext();
            // The child scene is removed with its parent, checked by the id captured before the
            // delete.
            Assert.False(await context.Scenes.AnyAsync(s => s.Id == saved.Id || s.Id == childId));
            Assert.False(await context.SceneNodes.AnyAsync(n => n.SceneId == saved.Id));
            Assert.False(await context.SceneImages.AnyAsync(i => i.SceneId == saved.Id));
        }

        [Fact]
        public async Task DomainEventsArePublishedInOrderAfterSaveAndCleared()
        {
            var recorder = new EventRecorder();
            using var context = Database.NewContext(recorder);
            var repository = new SceneRepository(context);
            var scene = await repository.AddAsync(Database.NewScene());
            scene.AddDomainEvent(new SceneEvent("created"));
            scene.AddDomainEvent(new SceneEvent("named"));

            Assert.True((await repository.UnitOfWork.SaveEntitiesAsync()).Succeeded);
            // SceneEvent is a record, so new instances equal the published ones by value; the
            // array also fixes the order.
            Assert.Equal(new[] { new SceneEvent("created"), new SceneEvent("named") }, recorder.Received);
            // AddDomainEvent created the list, so after clearing, DomainEvents is empty rather
            // than null.
            Assert.Empty(scene.DomainEvents);
        }

        [Fact]
        public async Task FailedSaveIsServerErrorAndItsEventsAreNeverPublished()
        {
            var recorder = new EventRecorder();
            using var context = Database.NewContext(recorder);
            var repository = new SceneRepository(context);
            // A scene with no Name is expected to make the save fail.
            var scene = await repository.AddAsync(new Scene());
            scene.AddDomainEvent(new SceneEvent("created"));

            var failed = await repository.UnitOfWork.SaveEntitiesAsync();
            Assert.Equal(HttpStatusCode.InternalServerError, failed.StatusCode);
            Assert.IsType<DbUpdateException>(failed.Exception);

            // The same context then saves successfully, yet the recorder stays empty: the event
            // raised before the failed save is expected not to be published by the later save
            // either.
            scene.Name = "Named later";
            Assert.True((await repository.UnitOfWork.SaveEntitiesAsync()).Succeeded);
            Assert.Empty(recorder.Received);
        }

        [Fact]
        public void DesignFactoryScriptsTheSqlServerSchema()
        {
            // GenerateCreateScript builds the script from the model without a database; the
            // assertions check for the map schema, three sequences and the RowVersion column type,
            // all in bracketed names.
            using var context = new SceneContextDesignFactory().CreateDbContext(new string[0]);

            var script = context.Database.GenerateCreateScript();

            Assert.Contains("CREATE SCHEMA [map]", script);
            Assert.Contains("CREATE SEQUENCE [map].[sceneseq]", script);
            Assert.Contains("CREATE SEQUENCE [map].[sceneimageseq]", script);
            Assert.Contains("CREATE SEQUENCE [map].[scenenodeseq]", script);
            Assert.Contains("[RowVersion] rowversion", script);
        }
    }
}
