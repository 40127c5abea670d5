/*
 * When a SpeedTabCategory is inserted, updated or deleted, the base consumer calls
 * ClearCacheAsync, which drops every cached entry under the category prefix.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using Nop.Services.Caching;

namespace MelveVo.Plugin.Misc.SpeedTab.Services.Caching
{
    public class SpeedTabCategoryEventConsumer : CacheEventConsumer<SpeedTabCategory>
    {
        protected override async Task ClearCacheAsync(SpeedTabCategory entity)
        {
            await RemoveByPrefixAsync(SpeedTabCategoryDefaults.PrefixCacheAll);
        }
    }
}
