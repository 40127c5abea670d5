/*
 * Holds the cache key templates for the plugin's cached values. Callers fill the {0} and {1}
 * placeholders when they prepare a key.
 */
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Caching;
using Nop.Core.Domain.Messages;
using Nop.Services.Events;
using Nop.Services.Messages;
using MelveVo.Plugin.Misc.SpeedTab.Services;
using Nop.Core.Infrastructure;
using MelveVo.Plugin.Misc.SpeedTab.Extensions;
using Nop.Web.Framework.Themes;
using b = MelveVo.Plugin.Misc.SpeedTab.PluginInfo;

namespace MelveVo.Plugin.Misc.SpeedTab.Infrastructure.Cache
{
    public class ModelCacheEventConsumer
    {
        /// <summary>
        /// This prefix is attached to the SpeedTab and HasValues keys so they can be removed
        /// together. The themes-path key is built without it.
        /// </summary>
        public const string SpeedTab_Pattern_PrefixCacheKey = "MelveVo.SpeedTab.";
        /// <summary>
        /// Each property returns a new CacheKey instance on every read.
        /// </summary>
        public static CacheKey THEMES_PATH_CacheKey => new CacheKey("MelveVo.SpeedTab.THEMES_PATH.{0}.{1}");
        public static CacheKey SpeedTab_CacheKey => new CacheKey("MelveVo.SpeedTab.{0}", SpeedTab_Pattern_PrefixCacheKey);
        public static CacheKey SpeedTabCategoriesHasValues_CacheKey => new CacheKey("MelveVo.SpeedTab.Categories.HasValues.{0}", SpeedTab_Pattern_PrefixCacheKey);
        public static CacheKey SpeedTabManufacturersHasValues_CacheKey => new CacheKey("MelveVo.SpeedTab.Manufacturers.HasValues.{0}", SpeedTab_Pattern_PrefixCacheKey);
    }
}
