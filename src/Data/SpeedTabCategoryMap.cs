using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;
using MelveVo.Plugin.Misc.SpeedTab.Domain;

namespace MelveVo.Plugin.Misc.SpeedTab.Data
{
    /// <summary>
    /// Represents a SpeedTabCategory mapping configuration
    /// </summary>
    public class SpeedTabCategoryMap : NopEntityTypeConfiguration<SpeedTabCategory>
    {
        /// <summary>
        /// Configures the entity
        /// </summary>
        /// <param name="builder">The builder to be used to configure the entity</param>
        public override void Configure(EntityTypeBuilder<SpeedTabCategory> builder)
        {
            builder.ToTable(nameof(SpeedTabCategory), SpeedTabDefaults.SchemaName);

            builder.HasKey(_ => _.Id);

            builder.Property(_ => _.SpeedTabItemId);

            builder.Property(_ => _.CategoryId);

            builder.HasOne(_ => _.SpeedTabItem)
                .WithMany(x => x.SpeedTabCategoryRecords)
                .HasForeignKey(_ => _.SpeedTabItemId)
                .IsRequired();

            base.Configure(builder);
        }
    }
}
