/*
 * Defines the admin view model for one speed tab item and the smaller records its admin screens
 * exchange. Those records are link rows tying the item to products, categories and manufacturers,
 * a product-picker search form, and a form for attaching tabs to an EntityGroup and EntityId pair.
 * The outer record is checked by SpeedTabItemValidator through the Validator attribute and carries
 * per-language values in Locales. Each multi-select pairs a list of posted-back ids with a list of
 * options for the view to render, and the constructors start those lists empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using FluentValidation.Attributes;
using MelveVo.Plugin.Misc.SpeedTab.Validators.Admin;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SpeedTab.Models.Admin
{
    /// <summary>
    /// Represents a Speed item model
    /// </summary>
    [Validator(typeof(SpeedTabItemValidator))]
    public record SpeedTabItemModel : BaseNopEntityModel, ILocalizedModel<SpeedTabItemLocalizedModel>
    {
        #region Ctor

        /// <summary>
        /// All five lists start empty rather than null, so the model can be rendered or filled in
        /// by the code that builds it without null checks.
        /// </summary>
        public SpeedTabItemModel()
        {
            // Holds one localized entry per language, as required by ILocalizedModel; it stays
            // empty until the caller adds entries.
            Locales = new List<SpeedTabItemLocalizedModel>();
            SelectedCustomerRoleIds = new List<int>();
            AvailableCustomerRoles = new List<SelectListItem>();
            SelectedStoreIds = new List<int>();
            AvailableStores = new List<SelectListItem>();
        }

        #endregion

        #region Nested class

        /// <summary>
        /// Represents a Speed tab product model
        /// </summary>
        public record SpeedTabProductModel : BaseNopEntityModel
        {
            #region Properties

            /// <summary>
            /// SpeedTabItemId and ProductId match the two properties mapped by SpeedTabProductMap,
            /// so one instance describes one link row.
            /// </summary>
            public int SpeedTabItemId { get; set; }

            public int ProductId { get; set; }

            /// <summary>
            /// NopResourceDisplayName gives the resource key that the admin views use for this
            /// field's label.
            /// </summary>
            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabProduct.Fields.ProductName")]
            public string ProductName { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabProduct.Fields.Published")]
            public bool Published { get; set; }

            #endregion
        }

        /// <summary>
        /// Represents a Speed tab add product to item model
        /// </summary>
        public record AddProductModel : BaseNopModel
        {
            #region Ctor

            /// <summary>
            /// Only the dropdown option lists are created here; SelectedProductIds is an array that
            /// stays null until model binding fills it.
            /// </summary>
            public AddProductModel()
            {
                AvailableCategories = new List<SelectListItem>();
                AvailableManufacturers = new List<SelectListItem>();
                AvailableStores = new List<SelectListItem>();
                AvailableVendors = new List<SelectListItem>();
                AvailableProductTypes = new List<SelectListItem>();
            }

            #endregion

            #region Properties

            /// <summary>
            /// These search fields hold the filter values the admin enters in the product picker;
            /// the ids are plain ints chosen from the matching Available lists below.
            /// </summary>
            [NopResourceDisplayName("Admin.Catalog.Products.List.SearchProductName")]
            public string SearchProductName { get; set; }

            [NopResourceDisplayName("Admin.Catalog.Products.List.SearchCategory")]
            public int SearchCategoryId { get; set; }

            [NopResourceDisplayName("Admin.Catalog.Products.List.SearchManufacturer")]
            public int SearchManufacturerId { get; set; }

            [NopResourceDisplayName("Admin.Catalog.Products.List.SearchStore")]
            public int SearchStoreId { get; set; }

            [NopResourceDisplayName("Admin.Catalog.Products.List.SearchVendor")]
            public int SearchVendorId { get; set; }

            [NopResourceDisplayName("Admin.Catalog.Products.List.SearchProductType")]
            public int SearchProductTypeId { get; set; }

            public IList<SelectListItem> AvailableCategories { get; set; }

            public IList<SelectListItem> AvailableManufacturers { get; set; }

            public IList<SelectListItem> AvailableStores { get; set; }

            public IList<SelectListItem> AvailableVendors { get; set; }

            public IList<SelectListItem> AvailableProductTypes { get; set; }

            /// <summary>
            /// Names the speed tab item that the chosen products are to be linked to.
            /// </summary>
            public int SpeedTabItemId { get; set; }

            /// <summary>
            /// Product ids ticked in the picker, posted back as an array.
            /// </summary>
            public int[] SelectedProductIds { get; set; }
            #endregion


        }

        /// <summary>
        /// Represents a Speed tab add item to page model
        /// </summary>
        public record AddSpeedTabModel : BaseNopModel
        {
            #region Properties

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.List.SearchTabName")]
            public string SearchTabName { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.List.SearchTabAdminComment")]
            public string SearchTabAdminComment { get; set; }
            
            /// <summary>
            /// EntityGroup and EntityId together name the target that the chosen tabs attach to;
            /// TabContentModel carries the same pair.
            /// </summary>
            public string EntityGroup { get; set; }

            public int EntityId { get; set; }

            /// <summary>
            /// Ids of the speed tabs ticked in the picker; like SelectedProductIds, it is not
            /// initialized here.
            /// </summary>
            public int[] SelectedSpeedTabIds { get; set; }
            #endregion


        }

        /// <summary>
        /// Represents a Speed tab category model
        /// </summary>
        public record SpeedTabCategoryModel : BaseNopEntityModel
        {
            #region Properties

            /// <summary>
            /// Link row between this item and a category, with the category's display name and
            /// published flag for the grid.
            /// </summary>
            public int SpeedTabItemId { get; set; }

            public int CategoryId { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabCategory.Fields.CategoryName")]
            public string Category { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabCategory.Fields.Published")]
            public bool Published { get; set; }

            #endregion
        }

        /// <summary>
        /// Represents a Speed tab manufacturer model
        /// </summary>
        public record SpeedTabManufacturerModel : BaseNopEntityModel
        {
            #region Properties

            /// <summary>
            /// Link row between this item and a manufacturer, laid out the same way as the category
            /// row.
            /// </summary>
            public int SpeedTabItemId { get; set; }

            public int ManufacturerId { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabManufacturer.Fields.ManufacturerName")]
            public string Manufacturer { get; set; }

            [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabManufacturer.Fields.Published")]
            public bool Published { get; set; }

            #endregion
        }
        #endregion

        #region Properties

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.Name")]
        public string Name { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.AdminComment")]
        public string AdminComment { get; set; }

        /// <summary>
        /// Title, Body and CSSStyle are plain strings; no formatting or length rule is applied in
        /// this model.
        /// </summary>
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

        /// <summary>
        /// ShowForAllProducts is a separate flag from the product link rows above.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.ShowForAllProducts")]
        public bool ShowForAllProducts { get; set; }
        
        /// <summary>
        /// DisplayOrder is a plain int with no range enforced here.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.DisplayOrder")]
        public int DisplayOrder { get; set; }

        /// <summary>
        /// UIHint selects the nullable date-time editor, so the start date may be left without a
        /// value; the Utc suffix names the value's time basis.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.DatenStartUtc")]
        [UIHint("DateTimeNullable")]
        public DateTime? DatenStartUtc { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.DatenEndUtc")]
        [UIHint("DateTimeNullable")]
        public DateTime? DatenEndUtc { get; set; }

        /// <summary>
        /// The ids the admin selects are posted back here, while AvailableCustomerRoles only
        /// supplies the options to render; both lists start empty.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.AclCustomerRoles")]
        [UIHint("MultiSelect")]
        public IList<int> SelectedCustomerRoleIds { get; set; }
        public IList<SelectListItem> AvailableCustomerRoles { get; set; }

        /// <summary>
        /// Works like the customer-role pair: posted store ids here, renderable options in
        /// AvailableStores.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabItem.Fields.LimitedToStores")]
        [UIHint("MultiSelect")]
        public IList<int> SelectedStoreIds { get; set; }
        public IList<SelectListItem> AvailableStores { get; set; }

        public IList<SpeedTabItemLocalizedModel> Locales { get; set; }

        /// <summary>
        /// These two counts are plain numbers set by whoever builds the model.
        /// </summary>
        public int NumberOfAvailableCategories { get; set; }

        public int NumberOfAvailableManufacturers { get; set; }

        /// <summary>
        /// A string path that the model carries for the view to use.
        /// </summary>
        public string PathToView { get; set; }
        #endregion
    }
}
