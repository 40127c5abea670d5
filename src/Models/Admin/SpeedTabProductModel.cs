/*
 * Holds one product row of a speed tab item's list: the item and product ids plus a name and
 * published flag, whose labels come from the resource keys shown.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SpeedTab.Models.Admin
{
    /// <summary>
    /// Represents speed tab item product model
    /// </summary>
    public record SpeedTabProductModel : BaseNopEntityModel
    {
        #region Properties

        /// <summary>
        /// Links this row to its speed tab item.
        /// </summary>
        public int SpeedTabItemId { get; set; }

        public int ProductId { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabProduct.Fields.ProductName")]
        public string ProductName { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabProduct.Fields.Published")]
        public bool Published { get; set; }

        #endregion
    }
}
