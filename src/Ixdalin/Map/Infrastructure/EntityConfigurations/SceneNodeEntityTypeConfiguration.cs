/*
 * Maps scene nodes to the sceneNodes table with hi-lo keys and a row version. Each node records
 * the module node and the module it refers to. Its properties are stored in one nullable column
 * taken from the backing member, and lookups by scene and module node use an index.
 */
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Diagnostics.CodeAnalysis;

namespace Ixdalin.Map.Infrastructure.EntityConfigurations
{
    [ExcludeFromCodeCoverage]
    public class SceneNodeEntityTypeConfiguration : IEntityTypeConfiguration<SceneNode>
    {
        public void Configure(EntityTypeBuilder<SceneNode> builder)
        {
            builder.ToTable("sceneNodes", SceneContext.DefaultSchema);

            builder.HasKey(sceneNode => sceneNode.Id);

            builder.Property(sceneNode => sceneNode.RowVersion)
                .IsRowVersion();

            builder.Ignore(sceneNode => sceneNode.DomainEvents);

            builder.Property(sceneNode => sceneNode.Id).UseHiLo("scenenodeseq", SceneContext.DefaultSchema);

            builder.Property(sceneNode => sceneNode.ModuleNodeId)
                .IsRequired();

            builder.Property(sceneNode => sceneNode.ModuleId)
                .IsRequired();

            builder.Property(sceneNode => sceneNode.Name)
                .IsRequired();

            builder.Property(sceneNode => sceneNode.Description)
                .IsRequired(false);

            // Only _Properties is saved, under the column name Properties, because the public
            // Properties member is ignored below.
            builder.Property(sceneNode => sceneNode._Properties)
                .HasColumnName("Properties")
                .IsRequired(false);

            builder.Ignore(sceneNode => sceneNode.Properties);

            // The index is not unique, so a scene may hold several nodes for the same module node.
            builder.HasIndex(p => new { p.SceneId, p.ModuleNodeId });
        }
    }
}
