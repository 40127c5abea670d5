/*
 * Maps the plugin's four entity types to fixed table names with the "ZENDATRA_" prefix; no column
 * is renamed, since the column map is empty.
 */
using System;
using System.Collections.Generic;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.SpeedTab.Data
{
    public class BaseNameCompatibility : INameCompatibility
    {
        /// <summary>
        /// Each read builds a new dictionary, so changing the returned one does not change the
        /// mapping.
        /// </summary>
        public Dictionary<Type, string> TableNames => new()
        {
            { typeof(SpeedTabItem), "ZENDATRA_SpeedTab" },
            { typeof(SpeedTabProduct), "ZENDATRA_SpeedTab_Product" },
            { typeof (SpeedTabCategory), "ZENDATRA_SpeedTab_Category"},
            { typeof (SpeedTabManufacturer), "ZENDATRA_SpeedTab_Manufacturer"},
        };

        public Dictionary<(Type, string), string> ColumnName => new();
    }
}
