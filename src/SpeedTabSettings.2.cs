/*
 * Holds the plugin's configuration as a nopCommerce ISettings class, whose public properties are
 * stored as individual settings keyed by class and property name.
 */
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.SpeedTab
{
    public class SpeedTabSettings : ISettings
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// Each tab has an Enable flag paired with a DisplayOrder integer; the pairs continue
        /// through RelatedProducts below.
        /// </summary>
        public bool EnableProductDescription { get; set; }

        public int DisplayOrderProductDescription { get; set; }

        public bool EnabledContactUs { get; set; }

        public int DisplayOrderContactUs { get; set; }

        public bool EnableProductReviews { get; set; }

        public int DisplayOrderProductReviews { get; set; }

        public bool EnableProductSpecifications { get; set; }

        public int DisplayOrderProductSpecifications { get; set; }

        public bool EnableRelatedProducts { get; set; }

        public int DisplayOrderRelatedProducts { get; set; }

        /// <summary>
        /// Free-text zone name, stored as given.
        /// </summary>
        public string WidgetZone { get; set; }

        public bool showDebugInfo { get; set; }

        public string SerialNumber { get; set; }

        public int Version { get; set; }
    }
}
