using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SpeedTab.Models.Admin
{
    public partial record AddSpeedTabModel : BaseSearchModel
    {
    }

    public partial record SpeedTabCategoryListModel : BasePagedListModel<SpeedTabCategoryModel>
    {
    }
}
