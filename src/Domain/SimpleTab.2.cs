/*
 * Plain data holder for one tab: its id, system name, kind, Ajax loading flag, title, body, CSS
 * style and display order.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.SpeedTab.Domain
{
    public class SimpleTab
    {
        public int Id { get; set; }

        public string SystemName { get; set; }

        public SpeedTabType TabType { get; set; }
        public bool UseAjax { get; set; }

        public string Title { get; set; }

        public string Body { get; set; }

        public string CSSStyle { get; set; }

        public int DisplayOrder { get; set; }
    }
}
