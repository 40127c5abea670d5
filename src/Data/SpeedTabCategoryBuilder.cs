/*
 * Defines the category link table: each row ties a SpeedTabItem to a category id, and deleting the
 * item deletes its rows. CategoryId is indexed so rows can be found by category.
 */
using System.Data;
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.SpeedTab.Data
{
    public class SpeedTabCategoryBuilder : NopEntityBuilder<SpeedTabCategory>
    {
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            table
                .WithColumn(nameof(SpeedTabCategory.SpeedTabItemId)).AsInt32().ForeignKey<SpeedTabItem>(onDelete: Rule.Cascade)
                .WithColumn(nameof(SpeedTabCategory.CategoryId)).AsInt32().Indexed();
        }
    }
}
