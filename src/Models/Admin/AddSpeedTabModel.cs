/*
 * Search model for selecting speedtabs. It adds name and admin-comment filters to
 * BaseSearchModel's paging fields, plus an entity group and id and the ids of the chosen
 * speedtabs.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SpeedTab.Models.Admin;

public partial record AddSpeedTabModel : BaseSearchModel
{
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.List.SearchTabName")]
    public string SearchTabName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SpeedTab.List.SearchTabAdminComment")]
    public string SearchTabAdminComment { get; set; }

    /// <summary>
    /// These two values identify an entity by a group string and a numeric id, next to the chosen
    /// tab ids.
    /// </summary>
    public string EntityGroup { get; set; }
    public int EntityId { get; set; }

    //selected speedtab
    public int[] SelectedSpeedTabIds { get; set; }
}
