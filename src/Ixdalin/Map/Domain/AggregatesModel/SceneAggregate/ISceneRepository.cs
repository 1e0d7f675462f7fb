/*
 * Declares the scene store: adding a scene, updating and deleting with a row version, loading one
 * scene or querying all of them with optional related data, and saving through UnitOfWork.
 */
using Ixdalin.Map.Domain.Common;
using System.Linq;
using System.Threading.Tasks;

namespace Ixdalin.Map.Domain.AggregatesModel.SceneAggregate
{
    /// <summary>
    /// Stores and loads scene aggregates.
    /// </summary>
    public interface ISceneRepository
    {
        IUnitOfWork UnitOfWork { get; }

        Task<Scene> AddAsync(Scene scene);

        Task UpdateAsync(Scene scene, byte[] rowVersion);

        Task DeleteAsync(int sceneId, byte[] rowVersion);

        Task<Scene> GetAsync(int sceneId, bool includingSceneNodes, bool includingSceneImage);

        IQueryable<Scene> GetAll(bool includingScenes = false, bool includingSceneNodes = false, bool includingSceneImage = false);
    }
}
