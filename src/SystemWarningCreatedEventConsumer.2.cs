/*
 * Adds a plugin warning to the admin system-warnings list when a SystemWarningCreatedEvent is
 * handled. A fresh TestDataPlugin is checked for expiry and then for registration. The first
 * condition that holds picks a localized resource string, which is prefixed with the plugin's
 * system name and appended as a Warning-level entry.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SpeedTab.Logger;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Web.Areas.Admin.Models.Common;
using System;

namespace MelveVo.Plugin.Misc.SpeedTab
{
    public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
    {
        private readonly ILocalizationService _localizationService;

        public SystemWarningCreatedEventConsumer(
            ILocalizationService localizationService
            )
        {
            _localizationService = localizationService;
        }

        public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
        {
            string warning = string.Empty;
            var plugin = new TestDataPlugin();
            // Expiry is tested first, so an expired plugin reports only the expired message, even
            // if it is also unregistered.
            if (plugin.IsExpired)
            {
                warning = await _localizationService.GetResourceAsync("Admin.Plugins.MelveVo.PLC.Expired");
            }
            else if (!plugin.IsRegisted)
            {
                warning = await _localizationService.GetResourceAsync("Admin.Plugins.MelveVo.PLC.Unregisted");
            }
            // When neither condition holds, the warning stays empty and nothing is added. An empty
            // resource lookup also ends up here.
            if (string.IsNullOrEmpty(warning)) return;
            // Text reads as "<SystemName> : <message>"; other entries already in SystemWarnings
            // are left untouched.
            eventMessage.SystemWarnings.Add(new SystemWarningModel
            {
                Level = SystemWarningLevel.Warning,
                Text = PluginLog.SystemName + " : " + warning,
                DontEncode = true
            });
        }
    }
}
