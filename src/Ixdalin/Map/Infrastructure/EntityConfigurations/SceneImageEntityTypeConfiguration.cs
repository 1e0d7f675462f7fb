/*
 * Maps the image attached to a scene to the sceneImages table, with hi-lo keys from its own
 * sequence and a row version for concurrency checks. The image bytes and content type must be
 * present, while the file name may be null.
 */
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Diagnostics.CodeAnalysis;

namespace Ixdalin.Map.Infrastructure.EntityConfigurations
{
    [ExcludeFromCodeCoverage]
    public class SceneImageEntityTypeConfiguration : IEntityTypeConfiguration<SceneImage>
    {
        public void Configure(EntityTypeBuilder<SceneImage> builder)
        {
            builder.ToTable("sceneImages", SceneContext.DefaultSchema);

            builder.HasKey(sceneImage => sceneImage.Id);

            // An update fails with a concurrency exception when the stored row version has changed
            // since the entity was loaded.
            builder.Property(sceneImage => sceneImage.RowVersion)
                .IsRowVersion();

            builder.Ignore(sceneImage => sceneImage.DomainEvents);

            builder.Property(sceneImage => sceneImage.Id).UseHiLo("sceneimageseq", SceneContext.DefaultSchema);

            builder.Property(sceneImage => sceneImage.Image)
                .IsRequired();

            builder.Property(sceneImage => sceneImage.ContentType)
                .IsRequired();

            builder.Property(sceneImage => sceneImage.FileName)
                .IsRequired(false);
        }
    }
}
