/*
 * Maps ClientRequest to the requests table in SceneContext.DefaultSchema, with Name and Time both
 * required.
 */
using Ixdalin.Map.Infrastructure.Idempotency;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Diagnostics.CodeAnalysis;

namespace Ixdalin.Map.Infrastructure.EntityConfigurations
{
    /// <summary>
    /// Maps ClientRequest to map.requests.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ClientRequestEntityTypeConfiguration : IEntityTypeConfiguration<ClientRequest>
    {
        public void Configure(EntityTypeBuilder<ClientRequest> builder)
        {
            builder.ToTable("requests", SceneContext.DefaultSchema);

            // The command id is the primary key, so the database itself rejects a second row with
            // the same id.
            builder.HasKey(clientRequest => clientRequest.Id);

            builder.Property(clientRequest => clientRequest.Name)
                .IsRequired();

            builder.Property(clientRequest => clientRequest.Time)
                .IsRequired();
        }
    }
}
