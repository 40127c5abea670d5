/*
 * Holds one admin grid row that links a speedTab item to a manufacturer, with the manufacturer
 * name and published flag shown to the editor.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SpeedTab.Models.Admin
{
    /// <summary>
    /// Represents a speedTab manufacturer model
    /// </summary>
    public partial record SpeedTabManufacturerModel : BaseNopEntityModel
    {
        #region Properties

        public int SpeedTabItemId { get; set; }

        /// <summary>
        /// Manufacturer key as a number; the Manufacturer string carries only its name for display.
        /// </summary>
        public int ManufacturerId { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabManufacturer.Fields.ManufacturerName")]
        public string Manufacturer { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.SpeedTabManufacturer.Fields.Published")]
        public bool Published { get; set; }

        #endregion
    }
}
