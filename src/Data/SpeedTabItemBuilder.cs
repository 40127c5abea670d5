/*
 * Sets the length and nullability of four string columns of the SpeedTabItem table. Only Name is
 * required, at up to 400 characters. The other properties, such as Body, are not configured here.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.SpeedTab.Data
{
    public class SpeedTabItemBuilder : NopEntityBuilder<SpeedTabItem>
    {
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            table
                .WithColumn(nameof(SpeedTabItem.Name)).AsString(400).NotNullable()
                .WithColumn(nameof(SpeedTabItem.Title)).AsString(200).Nullable()
                .WithColumn(nameof(SpeedTabItem.CSSStyle)).AsString(50).Nullable()
                .WithColumn(nameof(SpeedTabItem.AdminComment)).AsString(400).Nullable();
        }
    }
}
