using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Map.Domain.Common
{
    /// <summary>
    /// Saves the tracked changes of a repository and publishes their domain events.
    /// </summary>
    public interface IUnitOfWork
    {
        Task<OperationResult> SaveEntitiesAsync(CancellationToken cancellationToken = default);
    }
}
