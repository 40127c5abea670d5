/*
 * Maps the SpeedTabCategory entity to the dbo.SpeedTabCategoryMapping table, keyed on Id, and
 * links each row to one SpeedTabItem through SpeedTabItemId.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;
using MelveVo.Plugin.Misc.SpeedTab.Domain;

namespace MelveVo.Plugin.Misc.SpeedTab.Data
{
    public class SpeedTabCategoryMap : NopEntityTypeConfiguration<SpeedTabCategory>
    {
        public override void Configure(EntityTypeBuilder<SpeedTabCategory> builder)
        { 
            builder.ToTable("SpeedTabCategoryMapping", "dbo");

            builder.HasKey(fpi => fpi.Id);
            builder.Property(fpi => fpi.SpeedTabItemId);
            builder.Property(fpi => fpi.CategoryId);

            // IsRequired makes SpeedTabItemId mandatory, so a row cannot exist without its item,
            // and the item's SpeedTabCategoryRecords collection lists its rows.
            builder.HasOne(fpi => fpi.SpeedTabItem).WithMany(fp => fp.SpeedTabCategoryRecords).HasForeignKey(fpi => fpi.SpeedTabItemId).IsRequired();

            base.Configure(builder);
        }
    }
}
