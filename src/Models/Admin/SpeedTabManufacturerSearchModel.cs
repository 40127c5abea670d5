using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.SpeedTab.Models.Admin
{
    /// <summary>
    /// Represents a speedTab manufacturer search model
    /// </summary>
    public partial record SpeedTabManufacturerSearchModel : BaseSearchModel
    {
        #region Properties

        public int SpeedTabItemId { get; set; }

        #endregion
    }
}
