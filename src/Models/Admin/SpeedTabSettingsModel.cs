/*
 * Carries the admin settings form for the speed tab feature. Five tabs (description,
 * specifications, reviews, contact us, related products) each get an on/off flag and an integer
 * display order. The model also holds a global enable switch, the widget zone used for placement
 * with its choices, a debug switch, and registration and license details. Only the widget zone has
 * a per-store override flag, tied to the active store scope.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.SpeedTab.Models.Admin
{
    /// <summary>
    /// Represents a speed tab settings model
    /// </summary>
    public record SpeedTabSettingsModel : BaseNopModel, ISettingsModel
    {
        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="SpeedTabSettingsModel"/> class
        /// </summary>
        public SpeedTabSettingsModel()
        {
            // Starting with an empty list lets the form enumerate AvailableWidgetZones before any
            // choices are added. Whoever builds the model fills it afterwards.
            AvailableWidgetZones = new List<SelectListItem>();
        }

        #endregion Ctor

        #region Properties

        /// <summary>
        /// Identifies which store's settings are being edited, for use with the per-store override
        /// flag below.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        /// <summary>
        /// Each label comes from its resource key, so renaming a key needs a matching locale
        /// resource, or the key text is shown instead.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Mis.SpeedTab.SpeedTabSettings.Enabled")]
        public bool Enabled { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Mis.SpeedTab.SpeedTabSettings.EnableProductDescription")]
        public bool EnableProductDescription { get; set; }

        /// <summary>
        /// Each DisplayOrder property pairs with the Enable flag just above it, one pair per tab.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Mis.SpeedTab.SpeedTabSettings.DisplayOrderProductDescription")]
        public int DisplayOrderProductDescription { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Mis.SpeedTab.SpeedTabSettings.EnableProductSpecifications")]
        public bool EnableProductSpecifications { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Mis.SpeedTab.SpeedTabSettings.DisplayOrderProductSpecifications")]
        public int DisplayOrderProductSpecifications { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Mis.SpeedTab.SpeedTabSettings.EnableProductReviews")]
        public bool EnableProductReviews { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Mis.SpeedTab.SpeedTabSettings.DisplayOrderProductReviews")]
        public int DisplayOrderProductReviews { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Mis.SpeedTab.SpeedTabSettings.EnabledContactUs")]
        public bool EnabledContactUs { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Mis.SpeedTab.SpeedTabSettings.DisplayOrderContactUs")]
        public int DisplayOrderContactUs { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Mis.SpeedTab.SpeedTabSettings.EnableRelatedProducts")]
        public bool EnableRelatedProducts { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Mis.SpeedTab.SpeedTabSettings.DisplayOrderRelatedProducts")]
        public int DisplayOrderRelatedProducts { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Mis.SpeedTab.SpeedTabSettings.WidgetZone")]
        public string WidgetZone { get; set; }
        /// <summary>
        /// In the store-scope pattern, this marks WidgetZone as set for the active store rather
        /// than inherited from all stores.
        /// </summary>
        public bool WidgetZone_OverrideForStore { get; set; }
        /// <summary>
        /// Offers the candidate values for WidgetZone.
        /// </summary>
        public IList<SelectListItem> AvailableWidgetZones { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Mis.SpeedTab.SpeedTabSettings.showDebugInfo")]
        public bool showDebugInfo { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Mis.SpeedTab.SpeedTabSettings.SerialNumber")]
        public string SerialNumber { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Mis.SpeedTab.SpeedTabSettings.StoreUrl")]
        public string StoreUrl { get; set; }

        /// <summary>
        /// The license fields below have no display-name attribute, so they carry no localized
        /// label.
        /// </summary>
        public bool IsRegisted { get; set; }

        public Logger.LicenseStatus LicenseStatus { get; set; }

        /// <summary>
        /// Nullable, so a trial end date may be absent.
        /// </summary>
        public DateTime? TrialPeriodEnd { get; set; }

        #endregion Properties
    }
}
