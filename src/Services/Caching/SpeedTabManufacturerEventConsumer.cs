/*
 * Changes to a SpeedTabManufacturer entity trigger ClearCacheAsync, which removes every cached
 * entry sharing the manufacturer prefix, not only entries for that record.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using Nop.Services.Caching;

namespace MelveVo.Plugin.Misc.SpeedTab.Services.Caching
{
    public class SpeedTabManufacturerEventConsumer : CacheEventConsumer<SpeedTabManufacturer>
    {
        protected override async Task ClearCacheAsync(SpeedTabManufacturer entity)
        {
            await RemoveByPrefixAsync(SpeedTabManufacturerDefaults.PrefixCacheAll);
        }
    }
}
