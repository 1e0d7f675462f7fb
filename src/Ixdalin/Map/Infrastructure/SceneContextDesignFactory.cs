/*
 * Builds a SceneContext for EF Core design-time tools such as migrations, where the application's
 * dependency injection is not running. It targets a fixed local SQL Server database and passes a
 * do-nothing mediator to satisfy the context's null check on its mediator argument.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Map.Infrastructure
{
    public class SceneContextDesignFactory : IDesignTimeDbContextFactory<SceneContext>
    {
        public SceneContext CreateDbContext(string[] args)
        {
            return new SceneContext(
                new DbContextOptionsBuilder<SceneContext>()
                    .UseSqlServer("Server=(localdb)\\mssqllocaldb;Database=Ixdalin.MapDb;Trusted_Connection=True;ConnectRetryCount=0")
                    .Options,
                new NullMediator());
        }

        /// <summary>
        /// Every Publish completes without doing anything and every Send returns null or the
        /// default of TResponse, so a save through a design-time context publishes no events
        /// anywhere.
        /// </summary>
        private class NullMediator : IMediator
        {
            public Task Publish(object notification, CancellationToken cancellationToken = default)
            {
                return Task.CompletedTask;
            }

            public Task<object> Send(object request, CancellationToken cancellationToken = default)
            {
                return Task.FromResult<object>(null);
            }

            public Task Publish<TNotification>(TNotification notification, CancellationToken cancellationToken = default) where TNotification : INotification
            {
                return Task.CompletedTask;
            }

            public Task<TResponse> Send<TResponse>(IRequest<TResponse> request, CancellationToken cancellationToken = default)
            {
                return Task.FromResult<TResponse>(default);
            }
        }
    }
}
