/*
 * Any insert, update or delete of a SpeedTabItem clears all cache entries under the item prefix,
 * whichever item changed.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using Nop.Services.Caching;

namespace MelveVo.Plugin.Misc.SpeedTab.Services.Caching
{
    public class SpeedTabItemEventConsumer : CacheEventConsumer<SpeedTabItem>
    {
        protected override async Task ClearCacheAsync(SpeedTabItem entity)
        {
            await RemoveByPrefixAsync(SpeedTabItemDefaults.PrefixCacheAll);
        }
    }
}
