using MediatR;
using System.Collections.Generic;

namespace Ixdalin.Map.Domain.Common
{
    /// <summary>
    /// Base of the persisted entities: key, row version and the domain events raised and not yet
    /// published.
    /// </summary>
    public abstract class Entity
    {
        private List<INotification> _domainEvents;

        public int Id { get; set; }

        public byte[] RowVersion { get; set; }

        public IReadOnlyCollection<INotification> DomainEvents => _domainEvents?.AsReadOnly();

        public void AddDomainEvent(INotification eventItem)
        {
            _domainEvents ??= new List<INotification>();
            _domainEvents.Add(eventItem);
        }

        public void ClearDomainEvents()
        {
            _domainEvents?.Clear();
        }
    }
}
