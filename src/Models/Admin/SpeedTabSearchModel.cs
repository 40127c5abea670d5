/*
 * Carries the filters for the admin speed tab list: tab name and admin comment text, each labeled
 * by its resource key, plus the paging settings inherited from BaseSearchModel.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SpeedTab.Models.Admin
{
    /// <summary>
    /// Represents speed tab search model
    /// </summary>
    public record SpeedTabSearchModel : BaseSearchModel
    {
        #region Properties

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.List.SearchTabName")]
        public string SearchTabName { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.List.SearchTabAdminComment")]
        public string SearchTabAdminComment { get; set; }

        /// <summary>
        /// Has no display-name key, unlike the two filters above it.
        /// </summary>
        public int SpeedTabItemId { get; set; }

        #endregion
    }
}
