/*
 * Holds one admin grid row that links a speedTab item to a category, with the category name and
 * published flag shown to the editor.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SpeedTab.Models.Admin
{
    /// <summary>
    /// Represents a speedTab category model
    /// </summary>
    public partial record SpeedTabCategoryModel : BaseNopEntityModel
    {
        #region Properties

        public int SpeedTabItemId { get; set; }

        /// <summary>
        /// Category key as a number; the Category string carries only its name for display.
        /// </summary>
        public int CategoryId { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabCategory.Fields.CategoryName")]
        public string Category { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabCategory.Fields.Published")]
        public bool Published { get; set; }

        #endregion
    }
}
