/*
 * Declares how to check for a request id and how to record one.
 */
using System;
using System.Threading.Tasks;

namespace Ixdalin.Map.Infrastructure.Idempotency
{
    public interface IRequestManager
    {
        Task<bool> ExistAsync(Guid id);

        Task CreateRequestForCommandAsync<T>(Guid id);
    }
}
