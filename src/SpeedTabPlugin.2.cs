/*
 * Registers the plugin with the platform: it supplies the admin configuration URL, the widget
 * zones and the view component used for each zone, and the admin menu entries. It also installs,
 * uninstalls and migrates the plugin's settings, permissions and locale resources. The injected
 * settings object is shared state. GetWidgetZonesAsync can fill in and persist its WidgetZone,
 * while UpdateAsync resolves its own settings instance and uses the stored Version to decide
 * whether the one-time data migration runs.
 */
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using MelveVo.Plugin.Misc.SpeedTab.Extensions;
using MelveVo.Plugin.Misc.SpeedTab.Logger;
using MelveVo.Plugin.Misc.SpeedTab.Security;
using MelveVo.Plugin.Misc.SpeedTab.Services;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Menu;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.SpeedTab
{
    /// <summary>
    /// Represents a plugin.
    /// </summary>
    public class SpeedTabPlugin : BasePlugin, IMiscPlugin, IAdminMenuPlugin, IWidgetPlugin
    {
        #region Fields

        /// <summary>
        /// Injected settings; GetWidgetZonesAsync may change WidgetZone on this instance and save
        /// it, so the change is visible to later calls on the same object.
        /// </summary>
        private readonly SpeedTabSettings _speedTabSettings;
        private readonly IWebHelper _webHelper;

        #endregion

        #region Ctor

        public SpeedTabPlugin(SpeedTabSettings speedTabSettings, IWebHelper webHelper)
        {
            _speedTabSettings = speedTabSettings;
            _webHelper = webHelper;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a configuration page URL
        /// </summary>
        public override string GetConfigurationPageUrl()
        {
            // The store location comes first, followed by the admin configure route; the site map
            // below uses the same path as a fixed relative URL.
            return $"{_webHelper.GetStoreLocation()}Admin/QuasadexSpeedTab/Configure";
        }

        #region Widgets

        /// <summary>
        /// Gets widget zones where this widget should be rendered
        /// </summary>
        /// <returns>Widget zones</returns>
        public async Task<IList<string>> GetWidgetZonesAsync()
        {
            // These three admin detail-block zones are always returned, even when the plugin is
            // disabled, so the footer component still renders on the admin product, category and
            // manufacturer pages.
            var widgetZones = new List<string>
                              {
                                  AdminWidgetZones.ProductDetailsBlock,
                                  AdminWidgetZones.CategoryDetailsBlock,
                                  AdminWidgetZones.ManufacturerDetailsBlock,
                              };
            // When disabled, only the admin zones are returned and the configured widget zone is
            // never checked or defaulted.
            if (!_speedTabSettings.Enabled)
                return widgetZones;

            // A blank or whitespace zone is replaced with the admin product top block and saved at
            // once, so later calls find a non-empty value and skip this write.
            if (string.IsNullOrWhiteSpace(_speedTabSettings.WidgetZone))
            {
                _speedTabSettings.WidgetZone = AdminWidgetZones.ProductDetailsTopBlock;
                await EngineContext.Current.Resolve<ISettingService>().SaveSettingAsync(_speedTabSettings);
            }
            // The configured zone is appended without a duplicate check; if it equals one of the
            // three admin zones, the list holds it twice.
            widgetZones.Add(_speedTabSettings.WidgetZone);
            return widgetZones;
        }

        /// <summary>
        /// Gets a name of a view component for displaying widget
        /// </summary>
        /// <param name="widgetZone">Name of the widget zone</param>
        /// <returns>View component name</returns>
        public string GetWidgetViewComponentName(string widgetZone)
        {
            // Null, empty and whitespace zones fall through to the main component rather than
            // throwing on Equals.
            if (string.IsNullOrWhiteSpace(widgetZone))
                return "QuasadexSpeedTab";

            // A case-insensitive invariant comparison means, for example, an upper-cased product
            // details block name still selects the footer component; every other zone gets the
            // main component.
            if (widgetZone.Equals(AdminWidgetZones.ProductDetailsBlock, System.StringComparison.InvariantCultureIgnoreCase)
                || widgetZone.Equals(AdminWidgetZones.CategoryDetailsBlock, System.StringComparison.InvariantCultureIgnoreCase)
                || widgetZone.Equals(AdminWidgetZones.ManufacturerDetailsBlock, System.StringComparison.InvariantCultureIgnoreCase))
                return "QuasadexSpeedTab_Footer";

            return "QuasadexSpeedTab";
        }

        //Support painel in admin -> Configuration -> Widgets
        public bool HideInWidgetList => false;

        #endregion

        /// <summary>
        /// Called by nopCommerce to allow plugin to manage the site map
        /// </summary>
        /// <param name="rootNode">Root node of the site map</param>
        public async Task ManageSiteMapAsync(SiteMapNode rootNode)
        {
            // Users without the manage permission get no menu entries at all.
            if (!await EngineContext.Current.Resolve<IPermissionService>().AuthorizeAsync(SpeedTabPermissionProvider.AccessManageSpeedTab))
                return;

            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();

            // The shared parent node is matched by SystemName, so it is created only when no
            // existing root child carries that system name.
            var companyNode = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == "Oppen Source");
            if (companyNode == null)
            {
                // An empty controller and action with a null area make this a grouping node, not a
                // link.
                companyNode = new SiteMapNode
                {
                    Title = "Oppen Source",
                    ControllerName = "",
                    ActionName = "",
                    Visible = true,
                    RouteValues = new RouteValueDictionary { { "area", null } },
                    SystemName = "Oppen Source",
                    IconClass = "far fa-dot-circle"
                };
                rootNode.ChildNodes.Add(companyNode);
            }

            // The plugin node's title is localized, so the sort below orders siblings by the text
            // in the current language.
            var pluginNode = new SiteMapNode
            {
                Title = await localizationService.GetResourceAsync(SpeedTabLocalizationModel.Name),
                ControllerName = "",
                ActionName = "",
                Visible = true,
                RouteValues = new RouteValueDictionary { { "area", null } },
                SystemName = SpeedTabLocalizationModel.SystemName,
                IconClass = "far fa-circle"
            };

            companyNode.ChildNodes.Add(pluginNode);
            // The sort runs after the plugin node is added so that it takes its place by title
            // among the existing siblings. ChildNodes is reassigned with a new list, so the add
            // must come before this line.
            companyNode.ChildNodes = companyNode.ChildNodes.OrderBy(p => p.Title).ToList();

            // Navigation uses the fixed Url; the empty controller and action names leave
            // route-based URL generation unused.
            var configNode = new SiteMapNode
            {
                Title = await localizationService.GetResourceAsync(SpeedTabLocalizationModel.Configuration),
                ControllerName = "",
                ActionName = "",
                Url = "/Admin/QuasadexSpeedTab/Configure",
                Visible = true,
                RouteValues = new RouteValueDictionary { { "area", null } },
                SystemName = SpeedTabLocalizationModel.SystemName + "-Configure",
                IconClass = "far fa-dot-circle"
            };

            pluginNode.ChildNodes.Add(configNode);


            // The list page entry follows the same pattern as the configure entry, with a distinct
            // system name suffix.
            var viewNode = new SiteMapNode
            {
                Title = await localizationService.GetResourceAsync(SpeedTabLocalizationModel.SpeedTab),
                ControllerName = "",
                ActionName = "",
                Url = "/Admin/QuasadexSpeedTab/List",
                Visible = true,
                RouteValues = new RouteValueDictionary { { "area", null } },
                SystemName = SpeedTabLocalizationModel.SystemName + "-List",
                IconClass = "far fa-dot-circle"
            };

            pluginNode.ChildNodes.Add(viewNode);
        }

        /// <summary>
        /// Install the plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task InstallAsync()
        {
            // Locale resources are installed first, so the localized titles looked up by the site
            // map exist once the plugin is active.
            await InstallLocaleResources.InstallAsync();

            //permissions
            await EngineContext.Current.Resolve<IPermissionService>()
                               .InstallPermissionsAsync(new SpeedTabPermissionProvider());

            //Settings page defaults
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            // The defaults set Version to 201, the value UpdateAsync checks, so a fresh install
            // never runs the 200-to-201 migration. Contact us, reviews, related products and
            // specifications get display orders from 9996 to 9999, while the description gets 1.
            await settingService.SaveSettingAsync(new SpeedTabSettings
            {
                Enabled = true,
                EnableProductDescription = true,
                DisplayOrderProductDescription = 1,
                EnabledContactUs = true,
                DisplayOrderContactUs = 9999,
                EnableProductReviews = true,
                DisplayOrderProductReviews = 9998,
                EnableProductSpecifications = true,
                DisplayOrderProductSpecifications = 9996,
                EnableRelatedProducts = false,
                DisplayOrderRelatedProducts = 9997,
                WidgetZone = PublicWidgetZones.ProductDetailsInsideOverviewTop,
                SerialNumber = "",
                showDebugInfo = false,
                Version = 201
            });

            //Active widget plugin
            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // The Contains check keeps the system name from being added twice if the plugin is
            // installed again while the name is still listed.
            if (!widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
                await settingService.SaveSettingAsync(widgetSettings);
            }

            // The base install runs last, after all plugin-specific data is in place.
            await base.InstallAsync();
        }

        /// <summary>
        /// Uninstall the plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task UninstallAsync()
        {
            // Uninstall reverses install: locale resources, then permissions, then settings, then
            // widget activation, and base last.
            await InstallLocaleResources.UnInstallAsync();

            //permissions
            await EngineContext.Current.Resolve<IPermissionService>().UninstallPermissionsAsync(new SpeedTabPermissionProvider());

            var settingService = EngineContext.Current.Resolve<ISettingService>();
            //Settings
            await settingService.DeleteSettingAsync<SpeedTabSettings>();

            //action list
            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // The widget settings are saved only if the name was actually present, which avoids a
            // needless write.
            if (widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
                await settingService.SaveSettingAsync(widgetSettings);
            }

            await base.UninstallAsync();
        }

        /// <summary>
        /// Performs update tasks
        /// </summary>
        /// <param name="currentVersion">Current code version</param>
        /// <param name="targetVersion">Target code version</param>
        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            // Settings are resolved fresh here rather than taken from the injected field, so the
            // stored Version is the one that decides.
            var _SpeedTabSettings = EngineContext.Current.Resolve<SpeedTabSettings>();
            // Any stored Version below 201 triggers the version bump and the locale update, while
            // the data fix-up runs only for exactly 200. For example, a stored 150 skips the loop
            // but is still set to 201.
            if (_SpeedTabSettings.Version < 201)
            {
                if (_SpeedTabSettings.Version == 200)
                {
                    var _speedTabService = EngineContext.Current.Resolve<ISpeedTabService>();
                    var _speedTabRepository = EngineContext.Current.Resolve<IRepository<SpeedTabItem>>();
                    var _speedTabProductRepository = EngineContext.Current.Resolve<IRepository<SpeedTabProduct>>();
                    var _speedTabCategoryRepository = EngineContext.Current.Resolve<IRepository<SpeedTabCategory>>();
                    var _speedTabManufacturerRepository = EngineContext.Current.Resolve<IRepository<SpeedTabManufacturer>>();

                    // For each item, every Has flag that is true is checked against its link
                    // table. For example, HasProducts true with no product rows for that item id
                    // becomes false.
                    foreach (SpeedTabItem speedTab in _speedTabRepository.Table)
                    {
                        // This tracks whether any flag changed, so an item is written back once at
                        // most and untouched items cost no update.
                        bool isChanged = false;
                        if (speedTab.HasProducts)
                            if (! await _speedTabProductRepository.Table.AnyAsync(p => p.SpeedTabItemId == speedTab.Id))
                            {
                                speedTab.HasProducts = false;
                                isChanged = true;
                            }

                        if (speedTab.HasCategories)
                            if (! await _speedTabCategoryRepository.Table.AnyAsync(p => p.SpeedTabItemId == speedTab.Id))
                            {
                                speedTab.HasCategories = false;
                                isChanged = true;
                            }

                        if (speedTab.HasManufacturers)
                            if (!await _speedTabManufacturerRepository.Table.AnyAsync(p => p.SpeedTabItemId == speedTab.Id))
                            {
                                speedTab.HasManufacturers = false;
                                isChanged = true;
                            }

                        // Saving goes through the service instead of the repository directly, so
                        // the service's own update handling is applied.
                        if (isChanged)
                            await _speedTabService.UpdateSpeedTabItemAsync(speedTab);
                    }
                }

                var _settingService = EngineContext.Current.Resolve<ISettingService>();
                // Setting and saving Version 201 makes the migration run only once; the next
                // update finds 201 and skips this block.
                _SpeedTabSettings.Version = 201;
                await _settingService.SaveSettingAsync(_SpeedTabSettings);

                // Locale resources are refreshed only on this migration path, before the base
                // update runs.
                await InstallLocaleResources.UpdateAsync();
            }

            await base.UpdateAsync(currentVersion, targetVersion);
        }

        #endregion
    }
}
