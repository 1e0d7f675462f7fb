/*
 * Maps the Scene aggregate root to the scenes table. Keys come from a hi-lo sequence, a row
 * version guards against concurrent updates, and domain events stay in memory. A scene owns its
 * nodes and child scenes, and both are deleted with it. Each scene links one-to-one to an image,
 * and the image holds the foreign key.
 */
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Diagnostics.CodeAnalysis;

namespace Ixdalin.Map.Infrastructure.EntityConfigurations
{
    [ExcludeFromCodeCoverage]
    public class SceneEntityTypeConfiguration : IEntityTypeConfiguration<Scene>
    {
        public void Configure(EntityTypeBuilder<Scene> builder)
        {
            builder.ToTable("scenes", SceneContext.DefaultSchema);

            builder.HasKey(scene => scene.Id);

            builder.Property(scene => scene.RowVersion)
                .IsRowVersion();

            builder.Ignore(scene => scene.DomainEvents);

            // Hi-lo takes blocks of ids from the sceneseq sequence, so new scenes get their keys
            // before SaveChanges runs.
            builder.Property(scene => scene.Id).UseHiLo("sceneseq", SceneContext.DefaultSchema);

            builder.Property(scene => scene.Name)
                .IsRequired();

            builder.Property(scene => scene.Description)
                .IsRequired(false);

            builder.Property(scene => scene.IsHome)
                .IsRequired()
                .HasDefaultValue(false);        // initial value, when scene is not home
            // A division id left null on insert is left out of the statement, so the database
            // fills in this default.
            builder.Property(scene => scene.DivisionId)
                .IsRequired()
                .HasMaxLength(16)
                .HasDefaultValue("FF0000D300000002"); 

            builder.HasMany(scene => scene.SceneNodes)
                .WithOne(sceneNode => sceneNode.Scene)
                .OnDelete(DeleteBehavior.Cascade);
            
            builder.HasMany(scene => scene.Scenes)
                .WithOne(scene => scene.Parent)
                .OnDelete(DeleteBehavior.Cascade);

            builder.HasOne(scene => scene.SceneImage)
                .WithOne(sceneImage => sceneImage.Scene)
                .HasForeignKey<SceneImage>(sceneImage => sceneImage.SceneId);
        }
    }
}
