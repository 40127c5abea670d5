/*
 * Runs on application start and upgrades the stored SpeedTab settings once if their version is
 * below 104. If the plugin is not installed it stops early. Otherwise the upgrade sets the version
 * to 104, enables the product description with display order 1, saves the settings and runs the
 * plugin context's installation update script.
 */
using Nop.Core.Infrastructure;
using Nop.Core.Plugins;
using Nop.Services.Plugins;
using Nop.Services.Configuration;
using Nop.Core.Domain.Localization;
using MelveVo.Plugin.Misc.SpeedTab.Data;


namespace MelveVo.Plugin.Misc.SpeedTab
{
    /// <summary>
    /// Represents object for the start-up tasks which are executed on application start
    /// </summary>
    public class UpdateStartUpTask : IStartupTask
    {
        public void Execute()
        {
            var pluginDescriptor = EngineContext.Current.Resolve<IPluginFinder>()
                .GetPluginDescriptorBySystemName(Logger.PluginLog.SystemName, LoadPluginsMode.InstalledOnly);

            if (pluginDescriptor == null || !pluginDescriptor.Installed)
            {
                return;
            }

            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var dbContext = EngineContext.Current.Resolve<SpeedTabObjectContext>();
            var noSettings = EngineContext.Current.Resolve<SpeedTabSettings>();

            // After the save, later starts read 104 and skip this block, so the upgrade runs only
            // once.
            if (noSettings.Version < 104)
            {
                noSettings.Version = 104;
                noSettings.EnableProductDescription = true;
                noSettings.DisplayOrderProductDescription = 1;

                settingService.SaveSetting(noSettings);

                // The script receives the version that was just set, 104.
                dbContext.UpdateInstallationScript(noSettings.Version);
            }
        }

        /// <summary>
        /// Gets order of this startup task implementation
        /// </summary>
        public int Order
        {
            // Startup tasks run in ascending Order.
            get { return 100; }
        }
    }
}
