/*
 * Holds what an admin tab-content view needs: the EntityGroup and EntityId pair it belongs to, a
 * form id and a flag.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.SpeedTab.Models.Admin
{
    /// <summary>
    /// Represents a tab content model
    /// </summary>
    public record TabContentModel : BaseNopModel
    {
        public bool IsRegisted { get; set; }

        public string EntityGroup { get; set; }

        public int EntityId { get; set; }

        public string FormId { get; set; }
    }
}
