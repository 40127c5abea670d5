/*
 * Entity that links one SpeedTab item to one category by their ids.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.SpeedTab.Domain
{
    public class SpeedTabCategory : BaseEntity
    {
        public int SpeedTabItemId { get; set; }

        public int CategoryId { get; set; }
    }
}
