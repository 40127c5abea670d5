using Nop.Core.Caching;

namespace MelveVo.Plugin.Misc.SpeedTab.Infrastructure.Cache;

/// <summary>
/// Model cache event consumer (used for caching of presentation layer models)
/// </summary>
public class ModelCacheEventConsumer
{
    /// <summary>
    /// Key pattern to clear cache
    /// </summary>
    public const string SpeedTab_Pattern_PrefixCacheKey = "MelveVo.SpeedTab.";
    /// <summary> 
    /// Gets a key for caching of view paths
    /// </summary>
    /// <remarks>
    /// {0} : theme name, {1} : file
    /// </remarks>
    public static CacheKey THEMES_PATH_CacheKey => new CacheKey(SpeedTab_Pattern_PrefixCacheKey + "THEMES_PATH-{0}-{1}");

    /// <summary>
    /// Gets a key for caching of speed tabs
    /// </summary>
    /// <remarks>
    /// {0} : product id, {1} : store id, {2} : language id, {3} : customer role ids
    /// </remarks>
    public static CacheKey SpeedTab_CacheKey => new CacheKey(SpeedTab_Pattern_PrefixCacheKey + "SpeedTab-{0}-{1}-{2}-{3}");

    /// <summary>
    /// Gets a key for caching of speed tabs_has_categories
    /// </summary>
    public static CacheKey SpeedTabCategoriesHasValues_CacheKey => new CacheKey(SpeedTab_Pattern_PrefixCacheKey + "SpeedTab.Has.Categories");

    /// <summary>
    /// Gets a key for caching of speed tabs_has_manufacturers
    /// </summary>
    public static CacheKey SpeedTabManufacturersHasValues_CacheKey => new CacheKey(SpeedTab_Pattern_PrefixCacheKey + "SpeedTab.Has.Manufacturers");
}
