/*
 * Creates and upgrades the plugin's database schema. SchemaMigration runs on install only: it
 * drops tables it finds with a Deleted column, then builds the four tables from their entity
 * builders. Down only drops those tables. SchemaMigration200 runs on update only and adds three
 * boolean columns to the main tab table when they are absent.
 */
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using FluentMigrator;
using Nop.Data.Extensions;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Misc.SpeedTab.Data.Migrations
{
    /// <summary>
    /// Skipped on update, so an upgraded store keeps its existing tables and data.
    /// </summary>
    [SkipMigrationOnUpdate]
    [NopMigration("2020/09/02 23:32:23:6451431", "MelveVo.SpeedTab base schema")]
    public class SchemaMigration : Migration
    {
        /// <summary>
        /// Builds each table from its entity type and that type's builder.
        /// </summary>
        protected IMigrationManager _migrationManager;

        public SchemaMigration(IMigrationManager migrationManager)
        {
            _migrationManager = migrationManager;
        }
        public override void Up()
        {
            // Tables from an earlier schema are removed first so BuildTable creates them again
            // from the current mapping.
            RemoveFromTableIfExists();

            // The item table is built first because the product, category and manufacturer tables
            // each declare a foreign key to it.
            _migrationManager.BuildTable<SpeedTabItem>(Create);
            _migrationManager.BuildTable<SpeedTabProduct>(Create);
            _migrationManager.BuildTable<SpeedTabCategory>(Create);
            _migrationManager.BuildTable<SpeedTabManufacturer>(Create);
        }
        public override void Down()
        {
            RemoveFromTableIfExists();
        }

        private void RemoveFromTableIfExists()
        {
            // A table is dropped only when it exists and has a Deleted column; a table without
            // that column, or no table at all, is left untouched.
            if (Schema.Table(nameof(SpeedTabItem)).Column("Deleted").Exists())
            {
                Delete.Table(nameof(SpeedTabItem));
            }
            if (Schema.Table(nameof(SpeedTabManufacturer)).Column("Deleted").Exists())
            {
                Delete.Table(nameof(SpeedTabManufacturer));
            }
            if (Schema.Table(nameof(SpeedTabProduct)).Column("Deleted").Exists())
            {
                Delete.Table(nameof(SpeedTabProduct));
            }
            if (Schema.Table(nameof(SpeedTabCategory)).Column("Deleted").Exists())
            {
                Delete.Table(nameof(SpeedTabCategory));
            }
        }
    }

    /// <summary>
    /// Skipped on install, where SchemaMigration already creates these columns from the entity.
    /// </summary>
    [SkipMigrationOnInstall]
    [NopMigration("2021/07/05 16:13:23:1459437", "MelveVo.SpeedTab 200 schema")]
    public class SchemaMigration200 : Migration
    {
        public override void Up()
        {
            // Each column is added only when missing, so the step also runs against a table that
            // already has it; rows already in the table get true as the default.
            if (!Schema.Table("ZENDATRA_SpeedTab").Column("SubjectToAcl").Exists())
                Alter.Table("ZENDATRA_SpeedTab").AddColumn("SubjectToAcl").AsBoolean().WithDefaultValue(true);

            if (!Schema.Table("ZENDATRA_SpeedTab").Column("HasCategories").Exists())
                Alter.Table("ZENDATRA_SpeedTab").AddColumn("HasCategories").AsBoolean().WithDefaultValue(true);

            if (!Schema.Table("ZENDATRA_SpeedTab").Column("HasManufacturers").Exists())
                Alter.Table("ZENDATRA_SpeedTab").AddColumn("HasManufacturers").AsBoolean().WithDefaultValue(true);
        }

        /// <summary>
        /// Down is empty, so the added columns stay after a rollback.
        /// </summary>
        public override void Down()
        {
        }
    }
}
