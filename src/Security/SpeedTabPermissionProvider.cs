/*
 * Declares a single plugin permission for managing SpeedTab and, by default, grants it to the
 * administrators role, using the IPermissionProvider contract that nopCommerce's permission
 * service reads to register permissions and assign them to roles.
 */
using System.Collections.Generic;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Security;
using Nop.Services.Security;

namespace MelveVo.Plugin.Misc.SpeedTab.Security
{
    public class SpeedTabPermissionProvider : IPermissionProvider
    {
        #region Permissions

        /// <summary>
        /// SystemName is the key that permission checks match against; Name and Category are only
        /// display text.
        /// </summary>
        public static readonly PermissionRecord AccessManageSpeedTab = new()
        {
            Name = "MelveVo SpeedTab- manage by admin",
            SystemName = "MelveVo.SpeedTab.AccessManageSpeedTab",
            Category = "MelveVo Permission"
        };

        #endregion

        #region Methods

        /// <summary>
        /// Get permissions
        /// </summary>
        /// <returns>Permissions</returns>
        public virtual IEnumerable<PermissionRecord> GetPermissions()
        {
            return new[]
            {
                AccessManageSpeedTab
            };
        }

        /// <summary>
        /// Get default permissions
        /// </summary>
        /// <returns>Default permissions</returns>
        public virtual HashSet<(string, PermissionRecord[])> GetDefaultPermissions()
        {
            // Each tuple pairs a customer role system name with the permissions that role gets by
            // default; here only administrators receive this one.
            return new HashSet<(string, PermissionRecord[])>
            {
                (
                    NopCustomerDefaults.AdministratorsRoleName,
                    new[] {
                        AccessManageSpeedTab,
                    }
                )
            };
        }

        #endregion
    }
}
