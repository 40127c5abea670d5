/*
 * Defines the admin form model for a tab item. It is a record holding the item's editable fields,
 * its per-language Title and Body, role and store restrictions, and nested models for searching
 * and adding category and manufacturer links. The constructor gives every collection and nested
 * model an empty instance, so a new model can be rendered or bound before any data is loaded. Each
 * Selected*Ids list pairs with an Available* list: the first holds the chosen ids and the second
 * the options shown in the multi-select editor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SpeedTab.Models.Admin
{
    /// <summary>
    /// Because this is a record, instances compare by property values, though the list properties
    /// still compare by reference. The ILocalizedModel type argument sets the element type of
    /// Locales.
    /// </summary>
    public record SpeedTabModel : BaseNopEntityModel, ILocalizedModel<SpeedTabItemLocalizedModel>, IAclSupportedModel, IStoreMappingSupportedModel
    {
        #region Ctor

        public SpeedTabModel()
        {
            // Starts empty and holds at most what callers add; no language entries are created
            // here.
            Locales = new List<SpeedTabItemLocalizedModel>();
            SelectedCustomerRoleIds = new List<int>();
            AvailableCustomerRoles = new List<SelectListItem>();
            SelectedStoreIds = new List<int>();
            AvailableStores = new List<SelectListItem>();
            SpeedTabSearchModel = new SpeedTabSearchModel();
            AddSpeedTabCategory = new SpeedTabCategoryModel();
            AddSpeedTabManufacturer = new SpeedTabManufacturerModel();
            AvailableCategories = new List<SelectListItem>();
            AvailableManufacturers = new List<SelectListItem>();
        }

        #endregion


        #region Properties

        public string Description { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.Name")]
        public string Name { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.AdminComment")]
        public string AdminComment { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.Title")]
        public string Title { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.Body")]
        public string Body { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.CSSStyle")]
        public string CSSStyle { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.Published")]
        public bool Published { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.UseAjax")]
        public bool UseAjax { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.ShowForAllProducts")]
        public bool ShowForAllProducts { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.DisplayOrder")]
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Nullable, so the DateTimeNullable editor template can leave the value unset.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.DatenStartUtc")]
        [UIHint("DateTimeNullable")]
        public DateTime? DatenStartUtc { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.DatenEndUtc")]
        [UIHint("DateTimeNullable")]
        public DateTime? DatenEndUtc { get; set; }

        /// <summary>
        /// Holds the role ids picked in the MultiSelect editor, whose options come from
        /// AvailableCustomerRoles.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.AclCustomerRoles")]
        [UIHint("MultiSelect")]
        public IList<int> SelectedCustomerRoleIds { get; set; }

        public IList<SelectListItem> AvailableCustomerRoles { get; set; }

        /// <summary>
        /// Holds the store ids picked in the MultiSelect editor, whose options come from
        /// AvailableStores.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.LimitedToStores")]
        [UIHint("MultiSelect")]
        public IList<int> SelectedStoreIds { get; set; }

        public IList<SelectListItem> AvailableStores { get; set; }

        public IList<SpeedTabItemLocalizedModel> Locales { get; set; }

        /// <summary>
        /// Plain counts with no display resource, so they carry no label on the form.
        /// </summary>
        public int NumberOfAvailableCategories { get; set; }
        public int NumberOfAvailableManufacturers { get; set; }
        public SpeedTabSearchModel SpeedTabSearchModel { get; set; }
        /// <summary>
        /// The constructor creates these nested models empty, so their fields can bind without null
        /// checks.
        /// </summary>
        public SpeedTabCategoryModel AddSpeedTabCategory { get; set; }
        public SpeedTabManufacturerModel AddSpeedTabManufacturer { get; set; }

        public IList<SelectListItem> AvailableCategories { get; set; }
        public IList<SelectListItem> AvailableManufacturers { get; set; }

        #endregion

    }

    /// <summary>
    /// One per-language entry, keyed by LanguageId. Its Title and Body reuse the main model's
    /// resource keys, so their labels match the default-language fields.
    /// </summary>
    public class SpeedTabItemLocalizedModel : ILocalizedLocaleModel
    {
        public int LanguageId { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.Title")]
        public string Title { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.Body")]
        public string Body { get; set; }
    }
}
