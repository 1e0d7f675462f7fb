/*
 * Publishes events one at a time, awaiting each before the next, so handlers see them in sequence
 * order and an exception stops the remaining ones.
 */
using MediatR;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixdalin.Map.Infrastructure.Extensions
{
    /// <summary>
    /// Publishes domain events through the mediator.
    /// </summary>
    public static class MediatorExtensions
    {
        public static async Task PublishAsync(this IMediator mediator, IEnumerable<INotification> domainEvents)
        {
            foreach (var domainEvent in domainEvents)
            {
                await mediator.Publish(domainEvent);
            }
        }
    }
}
