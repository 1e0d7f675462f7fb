/*
 * Loads and stages changes to Scene aggregates through the shared SceneContext, and exposes that
 * same context as the unit of work. Nothing written here reaches the database until the caller
 * invokes SaveEntitiesAsync on UnitOfWork. GetAsync picks include flags and hands query building
 * to GetAll. UpdateAsync and DeleteAsync attach the caller's RowVersion as the original value used
 * for the concurrency check.
 */
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using Ixdalin.Map.Domain.Common;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Ixdalin.Map.Infrastructure.Repositories
{
    public class SceneRepository : ISceneRepository
    {
        private readonly SceneContext _context;

        public SceneRepository(SceneContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public IUnitOfWork UnitOfWork => _context;

        public async Task<Scene> AddAsync(Scene scene)
        {
            return (await _context.Scenes.AddAsync(scene)).Entity;
        }

        public Task UpdateAsync(Scene scene, byte[] rowVersion)
        {
            // Marking the entry Modified attaches a detached scene and flags every property for
            // update, not just the properties that changed.
            _context.Entry(scene).State = EntityState.Modified;
            // Overwriting the original RowVersion with the caller's value makes the save compare
            // against the version the caller supplied; if RowVersion is a concurrency token, a
            // mismatch surfaces as DbUpdateConcurrencyException in SaveEntitiesAsync.
            _context.Entry(scene).OriginalValues["RowVersion"] = rowVersion;
            return Task.CompletedTask;
        }

        public async Task DeleteAsync(int sceneId, byte[] rowVersion)
        {
            // Child Scenes are loaded with the parent so they are tracked when it is removed; an
            // unknown id leaves the context unchanged and reports nothing.
            var scene = await _context.Scenes
                .Include(e => e.Scenes)
                .SingleOrDefaultAsync(e => e.Id == sceneId);

            if (scene != null)
            {
                _context.Entry(scene).OriginalValues["RowVersion"] = rowVersion;
                _context.Scenes.Remove(scene);
            }
        }

        public async Task<Scene> GetAsync(int sceneId, bool includingSceneNodes, bool includingSceneImage)
        {
            IQueryable<Scene> query;
            // Child Scenes are included only when both nodes and image are requested; a single
            // flag loads just that one navigation.
            if (includingSceneImage && includingSceneNodes)
            {
                query = GetAll(includingScenes: true, includingSceneNodes: true, includingSceneImage: true);
            }
            else if (includingSceneImage)
            {
                query = GetAll(includingScenes: false, includingSceneNodes: false, includingSceneImage: true);
            }
            else if (includingSceneNodes)
            {
                query = GetAll(includingScenes: false, includingSceneNodes: true, includingSceneImage: false);
            }
            else
            {
                query = GetAll(includingScenes: false, includingSceneNodes: false, includingSceneImage: false);
            }

            var scene = await query
                .SingleOrDefaultAsync(e => e.Id == sceneId);

            // Returns null when no scene has the id; otherwise returns the tracked instance the
            // query produced.
            return scene != null
                ? _context.Entry(scene).Entity
                : null;
        }

        public IQueryable<Scene> GetAll(bool includingScenes = false, bool includingSceneNodes = false, bool includingSceneImage = false)
        {
            IQueryable<Scene> query = _context.Scenes;
            if (includingScenes)
            {
                query = query.Include(x => x.Scenes);
            }

            if (includingSceneNodes)
            {
                query = query.Include(x => x.SceneNodes);
            }

            if (includingSceneImage)
            {
                query = query.Include(x => x.SceneImage);
            }

            return query;
        }
    }
}
