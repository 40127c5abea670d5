/*
 * Sets up the plugin's database schema at install time. Up first drops any of the four plugin
 * tables that already exist, then creates one table per entity from that type's mapped properties,
 * while Down only drops them. RemoveTables uses literal table names, but creation takes its names
 * from NameCompatibilityManager, so both must stay in step with the name map. A table counts as
 * existing when it has an Id column.
 */
using FluentMigrator;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Data.Extensions;
using Nop.Data.Mapping;
using Nop.Data.Migrations;
using FluentMigrator.Builders.Create.Table;

namespace MelveVo.Plugin.Misc.SpeedTab.Data;

/// <summary>
/// Represents a plugin schema migration
/// </summary>
[NopMigration("2020/09/02 23:32:23:6451431", "MelveVo.SpeedTab base schema", MigrationProcessType.Installation)]
public class SchemaMigration : Migration
{
    /// <summary>
    /// Collect the UP migration expressions
    /// </summary>
    public override void Up()
    {
        // Dropping before creating means a reinstall discards any stored tab data and starts from
        // empty tables.
        RemoveTables();

        CreateTableIfNotExists<SpeedTabItem>();
        CreateTableIfNotExists<SpeedTabProduct>();
        CreateTableIfNotExists<SpeedTabCategory>();
        CreateTableIfNotExists<SpeedTabManufacturer>();
    }

    public override void Down()
    {
        RemoveTables();
    }

    private void RemoveTables()
    {
        if (Schema.Table("DormeFenSpeedTabTab").Column("Id").Exists())
            Delete.Table("DormeFenSpeedTabTab");

        if (Schema.Table("DormeFenSpeedTabProduct").Column("Id").Exists())
            Delete.Table("DormeFenSpeedTabProduct");

        if (Schema.Table("DormeFenSpeedTabCategory").Column("Id").Exists())
            Delete.Table("DormeFenSpeedTabCategory");

        if (Schema.Table("DormeFenSpeedTabManufacturer").Column("Id").Exists())
            Delete.Table("DormeFenSpeedTabManufacturer");
    }

    /// <summary>
    /// Creates the table under its mapped name and fills the builder's column expressions from the
    /// entity type's properties.
    /// </summary>
    private void CreateTableIfNotExists<TEntity>() where TEntity : BaseEntity
    {
        var builder = Create.Table(NameCompatibilityManager.GetTableName(typeof(TEntity))) as CreateTableExpressionBuilder;
        builder.RetrieveTableExpressions(typeof(TEntity));
    }
}
