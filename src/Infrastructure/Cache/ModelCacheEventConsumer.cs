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
    /// Gets a key for caching
    /// </summary>
    public static CacheKey THEMES_PATH_CacheKey => new CacheKey("ZENDATRA.ModelCacheEventConsumer.THEMES_PATH");

    /// <summary>
    /// Gets a key for caching of speed tabs
    /// </summary>
    /// <remarks>
    /// {0} : available speedTab tabs
    /// </remarks>
    public static CacheKey SpeedTab_CacheKey => new CacheKey("ZENDATRA.ModelCacheEventConsumer.SpeedTab-{0}");

    /// <summary>
    /// Gets a key for caching of speed tabs_has_categories
    /// </summary>
    /// <remarks>
    /// {0} : available speedTab tabs has categories
    /// </remarks>
    public static CacheKey SpeedTabCategoriesHasValues_CacheKey => new CacheKey("ZENDATRA.ModelCacheEventConsumer.SpeedTab.Has.Categories-{0}");

    /// <summary>
    /// Gets a key for caching of speed tabs_has_manufacturers
    /// </summary>
    /// <remarks>
    /// {0} : available speedTab tabs has manufacturers
    /// </remarks>
    public static CacheKey SpeedTabManufacturersHasValues_CacheKey => new CacheKey("ZENDATRA.ModelCacheEventConsumer.SpeedTab.Has.Manufacturers-{0}");
}
