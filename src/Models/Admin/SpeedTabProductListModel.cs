using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.SpeedTab.Models.Admin
{
    /// <summary>
    /// Represents speed tab item product list model
    /// </summary>
    public record SpeedTabProductListModel : BasePagedListModel<SpeedTabProductModel>
    {
    }
}
