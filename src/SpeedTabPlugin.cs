/*
 * Registers three admin widget zones for the product, category and manufacturer pages, plus one
 * public zone when the settings enable it. Admin zones are mapped to the admin view component and
 * every other zone to the public one. Install repairs the schema, adds locales, saves default
 * settings and permissions, and activates the widget. Uninstall removes locales, permissions,
 * settings and the widget activation. Update repairs the schema and, only when the stored version
 * is older than the release, runs a migration, stamps the new version and refreshes locales.
 * Services are resolved from EngineContext in these paths instead of the constructor.
 */
using MelveVo.Plugin.Misc.SpeedTab.Components;
using MelveVo.Plugin.Misc.SpeedTab.Components.Admin;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using MelveVo.Plugin.Misc.SpeedTab.Extensions;
using MelveVo.Plugin.Misc.SpeedTab.Security;
using MelveVo.Plugin.Misc.SpeedTab.Services;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Misc.SpeedTab
{
	public class SpeedTabPlugin : BasePlugin, IMiscPlugin, IWidgetPlugin
	{
		/// <summary>
		/// Read on each zone request, so changing Enabled or WidgetZone changes the zone list
		/// without rebuilding the plugin.
		/// </summary>
		private readonly SpeedTabSettings _speedTabSettings;
		private readonly IWebHelper _webHelper;
		public SpeedTabPlugin(SpeedTabSettings speedTabSettings, IWebHelper webHelper)
		{
			_speedTabSettings = speedTabSettings;
			_webHelper = webHelper;
		}

		public override string GetConfigurationPageUrl()
		{
			// Plain concatenation with no separator, so the store location must already end in a
			// slash.
			return _webHelper.GetStoreLocation() + "Admin/SpeedTabSettings/Configure";
		}

		public Task<IList<string>> GetWidgetZonesAsync()
		{
			var list = new List<string>
			{
				AdminWidgetZones.ProductDetailsBlock,
				AdminWidgetZones.CategoryDetailsBlock,
				AdminWidgetZones.ManufacturerDetailsBlock
			};
			// The admin zones stay listed even when the plugin is disabled, so the admin blocks
			// still render; only the public tab zone depends on Enabled.
			if (_speedTabSettings.Enabled)
			{
				// A null, empty or whitespace-only WidgetZone, for example "  ", falls back to
				// ProductDetailsInsideOverviewTop.
				var ws = (string.IsNullOrWhiteSpace(_speedTabSettings.WidgetZone) ? PublicWidgetZones.ProductDetailsInsideOverviewTop : _speedTabSettings.WidgetZone);
				list.Add(ws);
			}
			return Task.FromResult<IList<string>>(list);
		}

		public Type GetWidgetViewComponent(string widgetZone)
		{
			// A null or blank zone goes to the public component rather than failing the
			// comparisons below.
			if (string.IsNullOrWhiteSpace(widgetZone))
			{
				return typeof(SpeedTabViewComponent);
			}

			// The match ignores case, so an admin zone name in different casing still selects the
			// admin component.
			if (widgetZone.Equals(AdminWidgetZones.ProductDetailsBlock, StringComparison.InvariantCultureIgnoreCase) 
				|| widgetZone.Equals(AdminWidgetZones.CategoryDetailsBlock, StringComparison.InvariantCultureIgnoreCase) 
				|| widgetZone.Equals(AdminWidgetZones.ManufacturerDetailsBlock, StringComparison.InvariantCultureIgnoreCase))
			{
				return typeof(SpeedTabAdminViewComponent);
			}
			else
			{
				return typeof(SpeedTabViewComponent);
			}
		}

		/// <summary>
		/// False keeps the plugin visible in the admin widget list.
		/// </summary>
		public bool HideInWidgetList => false;

		public override async Task InstallAsync()
		{
		// The schema is repaired before anything else, so later steps can use the plugin's tables.
		await MelveVo.Plugin.Misc.SpeedTab.Data.SchemaRepair.EnsureSchemaAsync();
		//locales
		await MelveVo.Plugin.Misc.SpeedTab.Logger.InstallLocaleResources.InstallAsync();
			var settingService = EngineContext.Current.Resolve<ISettingService>();

			// Description gets the lowest order, 1, and the other tabs get 9996 to 9999. Related
			// products is the only tab left disabled by default.
			var settings = new SpeedTabSettings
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
				Version = PluginLog.ReleaseVersion
			};
			await settingService.SaveSettingAsync(settings);

			//permissions
			await EngineContext.Current.Resolve<IPermissionService>().InstallPermissionsAsync(new SpeedTabPermissionProvider());

			var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
			// The Contains check stops a reinstall from adding a duplicate name and skips an
			// unneeded save.
			if (!widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
			{
				widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
				await settingService.SaveSettingAsync(widgetSettings);
			}

			// The base install runs last, after settings, permissions and widget activation are in
			// place.
			await base.InstallAsync();
		}
		public override async Task UninstallAsync()
		{
		//locales
		await MelveVo.Plugin.Misc.SpeedTab.Logger.InstallLocaleResources.UnInstallAsync(PluginLog.SystemName);

		//permissions
		var permissionService = EngineContext.Current.Resolve<IPermissionService>();
			await permissionService.UninstallPermissionsAsync(new SpeedTabPermissionProvider());

		//settings
		var settingService = EngineContext.Current.Resolve<ISettingService>();
			// Deleting the settings also drops the stored Version, so a later install starts again
			// from defaults.
			await settingService.DeleteSettingAsync<SpeedTabSettings>();

			var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
			// Mirrors the install check, so the save only happens if the name was actually
			// present.
			if (widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
			{
				widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
				await settingService.SaveSettingAsync(widgetSettings);
			}

			await base.UninstallAsync();
		}

		public override async Task UpdateAsync(string currentVersion, string targetVersion)
		{
			await MelveVo.Plugin.Misc.SpeedTab.Data.SchemaRepair.EnsureSchemaAsync();

			//do not use DI, because it produces exception on the installation process
			var settings = EngineContext.Current.Resolve<SpeedTabSettings>();
			// A stored version equal to or newer than the release does nothing, and locales are
			// not refreshed then either.
			if (settings.Version < PluginLog.ReleaseVersion)
			{
				// The repair runs only when the stored version is exactly 200. It clears any Has
				// flag whose link table holds no rows for that item.
				if (settings.Version == 200)
				{
					var speedTabService = EngineContext.Current.Resolve<ISpeedTabService>();
					var speedTabs = EngineContext.Current.Resolve<IRepository<SpeedTabItem>>();
					var speedTabProducts = EngineContext.Current.Resolve<IRepository<SpeedTabProduct>>();
					var speedTabCategories = EngineContext.Current.Resolve<IRepository<SpeedTabCategory>>();
					var speedTabManufacturers = EngineContext.Current.Resolve<IRepository<SpeedTabManufacturer>>();
					// Each item issues up to three AnyAsync queries, one for each flag that is
					// set.
					foreach (var speedTab in speedTabs.Table)
					{
						var needUpdate = false;
						if (speedTab.HasProducts 
							&& !await speedTabProducts.Table.AnyAsync(e => e.SpeedTabItemId == speedTab.Id))
						{
							speedTab.HasProducts = false;
							needUpdate = true;
						}
						if (speedTab.HasCategories
							&& !await speedTabCategories.Table.AnyAsync(e => e.SpeedTabItemId == speedTab.Id))
						{
							speedTab.HasCategories = false;
							needUpdate = true;
						}
						if (speedTab.HasManufacturers
							&& !await speedTabManufacturers.Table.AnyAsync(e => e.SpeedTabItemId == speedTab.Id))
						{
							speedTab.HasManufacturers = false;
							needUpdate = true;
						}
						// Only items whose flags changed are written back.
						if (needUpdate)
						{
							await speedTabService.UpdateSpeedTabItemAsync(speedTab);
						}
					}
				}
				//do not use DI, because it produces exception on the installation process
				var settingService = EngineContext.Current.Resolve<ISettingService>();
				// The version is stamped only after the migration finishes, so if the migration
				// throws, the old version stays and the next update runs it again.
				settings.Version = PluginLog.ReleaseVersion;
				await settingService.SaveSettingAsync(settings);

				await MelveVo.Plugin.Misc.SpeedTab.Logger.InstallLocaleResources.UpdateAsync();
			}
		}
	}
}
