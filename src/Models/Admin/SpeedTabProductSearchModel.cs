using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.SpeedTab.Models.Admin
{
    /// <summary>
    /// Represents speed tab item product search model
    /// </summary>
    public record SpeedTabProductSearchModel : BaseSearchModel
    {
        #region Properties

        public int SpeedTabItemId { get; set; }

        #endregion
    }
}
