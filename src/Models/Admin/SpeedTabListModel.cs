using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.SpeedTab.Models.Admin
{
    /// <summary>
    /// Represents a speedTab list model
    /// </summary>
    public partial record SpeedTabListModel : BasePagedListModel<SpeedTabModel>
    {
    }
}
