/*
 * Maps the SpeedTabManufacturer entity to the dbo.SpeedTabManufacturerMapping table, keyed on Id,
 * and ties each row to one SpeedTabItem through SpeedTabItemId.
 */
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.SpeedTab.Data
{
    public class SpeedTabManufacturerMap : NopEntityTypeConfiguration<SpeedTabManufacturer>
    {
        public override void Configure(EntityTypeBuilder<SpeedTabManufacturer> builder)
        { 
            builder.ToTable("SpeedTabManufacturerMapping", "dbo");

            builder.HasKey(fpi => fpi.Id);
            builder.Property(fpi => fpi.SpeedTabItemId);
            builder.Property(fpi => fpi.ManufacturerId);

            // IsRequired makes SpeedTabItemId mandatory, so every manufacturer row must reference
            // an item, and the item's SpeedTabManufacturerRecords collection holds these rows.
            builder.HasOne(fpi => fpi.SpeedTabItem).WithMany(fp => fp.SpeedTabManufacturerRecords).HasForeignKey(fpi => fpi.SpeedTabItemId).IsRequired();

            base.Configure(builder);
        }
    }
}
