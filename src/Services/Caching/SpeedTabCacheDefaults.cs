using MelveVo.Plugin.Misc.SpeedTab.Infrastructure.Cache;

namespace MelveVo.Plugin.Misc.SpeedTab.Services.Caching
{
    /// <summary>
    /// Cache prefixes cleared when tabs change; every cached tab key starts with the plug-in's prefix
    /// </summary>
    public static class SpeedTabItemDefaults
    {
        public static string PrefixCacheAll => ModelCacheEventConsumer.SpeedTab_Pattern_PrefixCacheKey;
    }

    public static class SpeedTabProductDefaults
    {
        public static string PrefixCacheAll => ModelCacheEventConsumer.SpeedTab_Pattern_PrefixCacheKey;
    }

    public static class SpeedTabCategoryDefaults
    {
        public static string PrefixCacheAll => ModelCacheEventConsumer.SpeedTab_Pattern_PrefixCacheKey;
    }

    public static class SpeedTabManufacturerDefaults
    {
        public static string PrefixCacheAll => ModelCacheEventConsumer.SpeedTab_Pattern_PrefixCacheKey;
    }
}
