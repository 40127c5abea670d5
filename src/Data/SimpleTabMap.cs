using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;
using MelveVo.Plugin.Misc.SpeedTab.Domain;

namespace MelveVo.Plugin.Misc.SpeedTab.Data
{
    /// <summary>
    /// Represents a SimpleTab mapping configuration
    /// </summary>
    public class SimpleTabMap : NopQueryTypeConfiguration<SimpleTab>
    {
        /// <summary>
        /// Configures the query type
        /// </summary>
        /// <param name="builder">The builder to be used to configure the query type</param>
        public override void Configure(QueryTypeBuilder<SimpleTab> builder)
        {
            builder.Ignore(_ => _.SystemName);

            builder.Ignore(_ => _.TabType);

            base.Configure(builder);
        }
    }
}
