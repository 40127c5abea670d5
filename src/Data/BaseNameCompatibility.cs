/*
 * Maps each of the four plugin entity types to its database table name for nopCommerce's name
 * lookup, and leaves every column name unchanged.
 */
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using Nop.Data.Mapping;
using System;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.SpeedTab.Data;

public class BaseNameCompatibility : INameCompatibility
{
    #region Fields

    /// <summary>
    /// A new dictionary is built on every read. These names must match the literal names that
    /// SchemaMigration checks and drops.
    /// </summary>
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(SpeedTabItem), "DormeFenSpeedTabTab" },
        { typeof(SpeedTabProduct), "DormeFenSpeedTabProduct" },
        { typeof(SpeedTabCategory), "DormeFenSpeedTabCategory" },
        { typeof(SpeedTabManufacturer), "DormeFenSpeedTabManufacturer" }
    };

    public Dictionary<(Type, string), string> ColumnName => new();

    #endregion
}
