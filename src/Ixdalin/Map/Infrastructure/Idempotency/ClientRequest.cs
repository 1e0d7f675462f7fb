using System;

namespace Ixdalin.Map.Infrastructure.Idempotency
{
    /// <summary>
    /// A handled command: its id, the command type's name and when it was recorded.
    /// </summary>
    public class ClientRequest
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public DateTime Time { get; set; }
    }
}
