using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.SpeedTab.Models.Admin
{
    /// <summary>
    /// Represents a speedTab manufacturer list model
    /// </summary>
    public partial record SpeedTabManufacturerListModel : BasePagedListModel<SpeedTabManufacturerModel>
    {
    }
}
