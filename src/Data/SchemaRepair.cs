using LinqToDB.Data;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.SpeedTab.Data;

/// <summary>
/// Brings the plug-in's tables up to its entities: a database made by an older version gets the
/// missing tables and columns; a complete schema is left as it is
/// </summary>
public static class SchemaRepair
{
    #region Fields

    private static readonly Type[] _entityTypes = [typeof(SpeedTabItem), typeof(SpeedTabProduct), typeof(SpeedTabCategory), typeof(SpeedTabManufacturer)];

    #endregion

    #region Methods

    /// <summary>
    /// Makes sure each table exists with a column for every property of its entity
    /// </summary>
    public static async Task EnsureSchemaAsync()
    {
        var dataProvider = EngineContext.Current.Resolve<INopDataProvider>();

        foreach (var entityType in _entityTypes)
        {
            var tableName = NameCompatibilityManager.GetTableName(entityType);
            var columns = await dataProvider.QueryAsync<string>("SELECT name FROM pragma_table_info(@tableName)", new DataParameter("tableName", tableName));

            if (!columns.Any())
                await dataProvider.ExecuteNonQueryAsync($"CREATE TABLE [{tableName}] ([{nameof(BaseEntity.Id)}] INTEGER PRIMARY KEY AUTOINCREMENT)");

            foreach (var property in entityType.GetProperties().Where(p => p.CanWrite && p.Name != nameof(BaseEntity.Id)))
            {
                var columnName = NameCompatibilityManager.GetColumnName(entityType, property.Name);
                if (columns.Contains(columnName, StringComparer.OrdinalIgnoreCase))
                    continue;

                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                var definition = type == typeof(string) || type != property.PropertyType ? (type == typeof(DateTime) ? "DATETIME NULL" : "TEXT NULL")
                    : "INTEGER NOT NULL DEFAULT 0";
                await dataProvider.ExecuteNonQueryAsync($"ALTER TABLE [{tableName}] ADD COLUMN [{columnName}] {definition}");
            }
        }
    }

    #endregion
}
