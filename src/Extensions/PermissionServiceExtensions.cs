/*
 * Removes each permission the provider lists: the stored record with the same system name is
 * deleted, and then its localized name. Every lookup and delete resolves the repository or
 * localization service again from the engine container.
 */
using Nop.Core.Domain.Security;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Localization;
using Nop.Services.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.SpeedTab.Extensions
{
    public static class PermissionServiceExtensions
    {
        public static async Task UninstallPermissionsAsync(this IPermissionService permissionService, IPermissionProvider permissionProvider)
        {
            var permissionRecords = permissionProvider.GetPermissions();
            foreach (var permission in permissionRecords)
            {
                // Only the lowest-Id record per system name is removed, so any duplicates with
                // that name stay. A permission with no stored record is skipped.
                var permissionRecord = EngineContext.Current.Resolve<IRepository<PermissionRecord>>().Table.Where(r => r.SystemName == permission.SystemName).OrderBy(r => r.Id).FirstOrDefault();
                if (permissionRecord != null)
                {
                    await EngineContext.Current.Resolve<IRepository<PermissionRecord>>().DeleteAsync(permissionRecord);
                    await EngineContext.Current.Resolve<ILocalizationService>().DeleteLocalizedPermissionNameAsync(permissionRecord);
                }
            }
        }
    }
}
