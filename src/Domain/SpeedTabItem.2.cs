/*
 * Holds one speed tab: its name, title, body, style, publishing and ordering settings, an optional
 * UTC date range, and store and ACL restriction flags. Products, categories and manufacturers are
 * linked to it by link entities that store its Id.
 */
using System;
using Nop.Core;

namespace MelveVo.Plugin.Misc.SpeedTab.Domain
{
    /// <summary>
    /// Represents a SpeedTabItem item entity
    /// </summary>
    public class SpeedTabItem : BaseEntity, Nop.Core.Domain.Localization.ILocalizedEntity, Nop.Core.Domain.Security.IAclSupported, Nop.Core.Domain.Stores.IStoreMappingSupported
    {
        public string Name { get; set; }
        public string AdminComment { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public string CSSStyle { get; set; }
        public bool Published { get; set; }
        public bool UseAjax { get; set; }
        public bool ShowForAllProducts { get; set; }
        public int DisplayOrder { get; set; }
        public DateTime? DatenStartUtc { get; set; }
        public DateTime? DatenEndUtc { get; set; }
        public bool LimitedToStores { get; set; }
        //ACL
        public bool SubjectToAcl { get; set; }

        /// <summary>
        /// HasCategories and HasManufacturers are also added by SchemaMigration200, with true as
        /// the default for existing rows.
        /// </summary>
        public bool HasProducts { get; set; }
        public bool HasCategories { get; set; }
        public bool HasManufacturers { get; set; }

        /// <summary>
        /// SchemaMigration drops an existing table only when it has a column of this name.
        /// </summary>
        public bool Deleted { get; set; }
    }
}
