using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;
using MelveVo.Plugin.Misc.SpeedTab.Domain;

namespace MelveVo.Plugin.Misc.SpeedTab.Data
{
    /// <summary>
    /// Represents a SpeedTabItem mapping configuration
    /// </summary>
    public class SpeedTabItemMap : NopEntityTypeConfiguration<SpeedTabItem>
    {
        /// <summary>
        /// Configures the entity
        /// </summary>
        /// <param name="builder">The builder to be used to configure the entity</param>
        public override void Configure(EntityTypeBuilder<SpeedTabItem> builder)
        {
            builder.ToTable(nameof(SpeedTabItem), SpeedTabDefaults.SchemaName);

            builder.HasKey(_ => _.Id);

            builder.Property(_ => _.Name).IsRequired().HasMaxLength(400);

            builder.Property(_ => _.Title).IsRequired().HasMaxLength(400);

            builder.Property(_ => _.CSSStyle).HasMaxLength(50);

            base.Configure(builder);
        }
    }
}
