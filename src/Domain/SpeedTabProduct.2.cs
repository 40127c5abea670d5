using Nop.Core;

namespace MelveVo.Plugin.Misc.SpeedTab.Domain
{
    /// <summary>
    /// Represents a Product item entity
    /// </summary>
    public class SpeedTabProduct : BaseEntity
    {
        public int SpeedTabItemId { get; set; }

        public int ProductId { get; set; }
    }
}
