/*
 * Configures how Entity Framework Core stores SpeedTabProduct rows, each linking a SpeedTabItem to
 * a ProductId. The table is named after the entity type and keyed on Id, and each row is bound to
 * its parent item through a required foreign key; the base configuration runs after these
 * settings.
 */
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Extensions;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.SpeedTab.Data
{
    /// <summary>
    /// Represents a <see cref="SpeedTabProduct"/> mapping configuration
    /// </summary>
    public class SpeedTabProductMap : NopEntityTypeConfiguration<SpeedTabProduct>
    {
        /// <summary>
        /// Configures the entity
        /// </summary>
        /// <param name="builder">The builder to be used to configure the entity</param>
        public override void Configure(EntityTypeBuilder<SpeedTabProduct> builder)
        {
            builder.ToTable(nameof(SpeedTabProduct));
            builder.HasKey(deliveryDate => deliveryDate.Id);

            builder.Property(speedTabProduct => speedTabProduct.SpeedTabItemId);
            builder.Property(speedTabProduct => speedTabProduct.ProductId);

            // Required relationship: every row must carry the SpeedTabItemId of an existing item,
            // and the item reaches its rows through SpeedTabProductRecords.
            builder.HasOne(speedTabProductRecord => speedTabProductRecord.SpeedTabItem)
                .WithMany(speedTabItemRecord => speedTabItemRecord.SpeedTabProductRecords)
                .HasForeignKey(speedTabProductRecord => speedTabProductRecord.SpeedTabItemId)
                .IsRequired();

            base.Configure(builder);
        }
    }
}
