using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.SpeedTab.Models.Admin
{
    /// <summary>
    /// Represents a speedTab category search model
    /// </summary>
    public partial record SpeedTabCategorySearchModel : BaseSearchModel
    {
        #region Properties

        public int SpeedTabItemId { get; set; }

        #endregion
    }
}
