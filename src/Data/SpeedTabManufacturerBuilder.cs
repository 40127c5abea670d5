/*
 * Defines the manufacturer link table: each row ties a SpeedTabItem to a manufacturer id, and
 * deleting the item deletes its rows. ManufacturerId is indexed so rows can be found by
 * manufacturer.
 */
using System.Data;
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.SpeedTab.Data
{
    public class SpeedTabManufacturerBuilder : NopEntityBuilder<SpeedTabManufacturer>
    {
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            table
                .WithColumn(nameof(SpeedTabManufacturer.SpeedTabItemId)).AsInt32().ForeignKey<SpeedTabItem>(onDelete: Rule.Cascade)
                .WithColumn(nameof(SpeedTabManufacturer.ManufacturerId)).AsInt32().Indexed();
        }
    }
}
