/*
 * Records handled command ids in the SceneContext. ExistAsync looks an id up;
 * CreateRequestForCommandAsync throws for a known id, and otherwise adds a row with the command
 * type's name and the UTC time and saves at once.
 */
using System;
using System.Threading.Tasks;

namespace Ixdalin.Map.Infrastructure.Idempotency
{
    /// <summary>
    /// Keeps the handled command ids as ClientRequest rows of the SceneContext.
    /// </summary>
    public class RequestManager : IRequestManager
    {
        private readonly SceneContext _context;

        public RequestManager(SceneContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public async Task<bool> ExistAsync(Guid id)
        {
            return await _context.FindAsync<ClientRequest>(id) != null;
        }

        public async Task CreateRequestForCommandAsync<T>(Guid id)
        {
            if (await ExistAsync(id))
            {
                throw new InvalidOperationException($"Request with id {id} already exists");
            }

            _context.Add(new ClientRequest { Id = id, Name = typeof(T).Name, Time = DateTime.UtcNow });
            // SaveChangesAsync commits every pending change in this context, not just the new row.
            await _context.SaveChangesAsync();
        }
    }
}
