/*
 * When a SpeedTabProduct is inserted, updated or deleted, every cache entry under the product
 * prefix is removed, whichever product changed.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using Nop.Services.Caching;

namespace MelveVo.Plugin.Misc.SpeedTab.Services.Caching
{
    public class SpeedTabProductEventConsumer : CacheEventConsumer<SpeedTabProduct>
    {
        protected override async Task ClearCacheAsync(SpeedTabProduct entity)
        {
            await RemoveByPrefixAsync(SpeedTabProductDefaults.PrefixCacheAll);
        }
    }
}
