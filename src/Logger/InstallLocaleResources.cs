using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.SpeedTab.Logger
{
    /// <summary>
    /// Installs, updates and removes the plug-in's locale resources
    /// </summary>
    public static class InstallLocaleResources
    {
        #region Constants

        /// <summary>
        /// Name of the embedded file with the English texts
        /// </summary>
        private const string RESOURCE_FILE_NAME = "MelveVo.Plugin.Misc.SpeedTab.Logger.InstallLocaleResources.en.json";

        #endregion

        #region Utilities

        /// <summary>
        /// Load the locale resources from the embedded file
        /// </summary>
        /// <returns>Resource keys and their English texts</returns>
        private static async Task<Dictionary<string, string>> LoadResourcesAsync()
        {
            await using var stream = typeof(InstallLocaleResources).Assembly.GetManifestResourceStream(RESOURCE_FILE_NAME)
                ?? throw new FileNotFoundException("Embedded locale resource file not found", RESOURCE_FILE_NAME);

            return await JsonSerializer.DeserializeAsync<Dictionary<string, string>>(stream)
                ?? new Dictionary<string, string>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Add all locale resources of the plug-in
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public static async Task InstallAsync()
        {
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            await localizationService.AddOrUpdateLocaleResourceAsync(await LoadResourcesAsync());
        }

        /// <summary>
        /// Remove all locale resources of the plug-in
        /// </summary>
        /// <param name="systemName">System name of the plug-in</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public static async Task UnInstallAsync(string systemName)
        {
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            await localizationService.DeleteLocaleResourcesAsync((await LoadResourcesAsync()).Keys.ToList());
        }

        /// <summary>
        /// Add the missing locale resources and refresh the changed texts
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public static async Task UpdateAsync()
        {
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            await localizationService.AddOrUpdateLocaleResourceAsync(await LoadResourcesAsync());
        }

        #endregion
    }
}
