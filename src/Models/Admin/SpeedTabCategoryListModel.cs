using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.SpeedTab.Models.Admin
{
    public partial record SpeedTabCategoryListModel : BasePagedListModel<SpeedTabCategoryModel>
    {
    }
}
