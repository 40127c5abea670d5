/*
 * Exercises the plug-in's lifecycle on a SQLite-backed test host: installing and uninstalling
 * through the admin plug-in endpoints, upgrading data stored at version 200, and re-adding a
 * dropped column. Each test builds its own HostFixture. Results are checked inside a service scope
 * by reading tables, settings, resources, permissions and the active widget list directly, not
 * through pages.
 */
using LinqToDB.Data;
using MelveVo.Plugin.Misc.SpeedTab;
using MelveVo.Plugin.Misc.SpeedTab.Data;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Plugins;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web;
using Xunit;

namespace SpeedTab.Tests;

public class InstallTests
{
    /// <summary>
    /// Counts the tables whose names begin with DormeFenSpeedTab by querying sqlite_master, so it
    /// only works on a SQLite database. The % in the LIKE pattern matches any suffix.
    /// </summary>
    private static async Task<int> TableCountAsync(IServiceProvider sp) =>
        (await sp.GetRequiredService<INopDataProvider>().QueryAsync<string>("SELECT name FROM sqlite_master WHERE type = 'table' AND name LIKE 'DormeFenSpeedTab%'")).Count;

    [Fact]
    public async Task Install_then_uninstall_from_the_plugin_page()
    {
        // The fixture is built with install: false, and the checks below expect the POST that
        // follows, not the fixture, to create the plug-in's data.
        using var host = new HostFixture(install: false);
        var admin = host.ClientAs("admin");

        var response = await admin.PostAsync("/Admin/Plugin/Install", new FormUrlEncodedContent(new Dictionary<string, string> { ["systemName"] = HostFixture.SystemName }));
        // The install action answers with a redirect. The plug-in list must then link to the
        // plug-in's own configure page.
        Assert.Equal(System.Net.HttpStatusCode.Redirect, response.StatusCode);
        var page = await admin.GetStringAsync("/Admin/Plugin/List");
        Assert.Contains("/Admin/SpeedTabSettings/Configure", page);

        await host.InScopeAsync(async sp =>
        {
            // Installing is expected to leave four plug-in tables, a localized resource, settings
            // stored at version 206, a permission granted to customer 1 and an entry in the active
            // widgets.
            Assert.Equal(4, await TableCountAsync(sp));
            Assert.Equal("Contact us", await sp.GetRequiredService<ILocalizationService>().GetResourceAsync("MelveVo.SpeedTab.ContactUs.TabHeader"));
            Assert.Equal(206, (await sp.GetRequiredService<ISettingService>().LoadSettingAsync<SpeedTabSettings>()).Version);
            Assert.True(await sp.GetRequiredService<IPermissionService>().AuthorizeAsync("MelveVo.SpeedTab.AccessManageSpeedTab", await sp.GetRequiredService<Nop.Services.Customers.ICustomerService>().GetCustomerByIdAsync(1)));
            Assert.Contains(HostFixture.SystemName, (await sp.GetRequiredService<ISettingService>().LoadSettingAsync<WidgetSettings>()).ActiveWidgetSystemNames);
        });

        await admin.PostAsync("/Admin/Plugin/Uninstall", new FormUrlEncodedContent(new Dictionary<string, string> { ["systemName"] = HostFixture.SystemName }));

        await host.InScopeAsync(async sp =>
        {
            Assert.Equal(0, await TableCountAsync(sp));
            // Once the resource is gone, the lookup returns the key itself, which is what this
            // assertion detects.
            Assert.Equal("MelveVo.SpeedTab.ContactUs.TabHeader", await sp.GetRequiredService<ILocalizationService>().GetResourceAsync("MelveVo.SpeedTab.ContactUs.TabHeader"));
            // No stored settings remain, so LoadSettingAsync gives the default Version of 0.
            Assert.Equal(0, (await sp.GetRequiredService<ISettingService>().LoadSettingAsync<SpeedTabSettings>()).Version);
            Assert.False(await sp.GetRequiredService<IPermissionService>().AuthorizeAsync("MelveVo.SpeedTab.AccessManageSpeedTab", await sp.GetRequiredService<Nop.Services.Customers.ICustomerService>().GetCustomerByIdAsync(1)));
            Assert.DoesNotContain(HostFixture.SystemName, (await sp.GetRequiredService<ISettingService>().LoadSettingAsync<WidgetSettings>()).ActiveWidgetSystemNames);
        });
    }

    [Fact]
    public async Task Update_of_a_version_200_database_clears_flags_without_rows()
    {
        using var host = new HostFixture();
        await host.InScopeAsync(async sp =>
        {
            var tabs = sp.GetRequiredService<IRepository<SpeedTabItem>>();
            // The tab claims products and categories but gets no mapping rows, so the update is
            // expected to clear both flags.
            await tabs.InsertAsync(new SpeedTabItem { Name = "Old", HasProducts = true, HasCategories = true });
            var settingService = sp.GetRequiredService<ISettingService>();
            var settings = await settingService.LoadSettingAsync<SpeedTabSettings>();
            settings.Version = 200;
            await settingService.SaveSettingAsync(settings);
            // Takes the first InstalledPlugin row as the plug-in's own record, so the test relies
            // on it being that row. Lowering it to "2.00", together with the settings version 200,
            // gives UpdatePluginsAsync an old installation to act on.
            var record = await sp.GetRequiredService<IRepository<InstalledPlugin>>().Table.FirstOrDefaultAsync();
            record.Version = "2.00";
            await sp.GetRequiredService<IRepository<InstalledPlugin>>().UpdateAsync(record);

            await sp.GetRequiredService<PluginManager>().UpdatePluginsAsync();

            var tab = await tabs.Table.FirstOrDefaultAsync();
            Assert.False(tab.HasProducts);
            Assert.False(tab.HasCategories);
            Assert.Equal(206, (await settingService.LoadSettingAsync<SpeedTabSettings>()).Version);
            Assert.Equal("2.06", (await sp.GetRequiredService<IRepository<InstalledPlugin>>().Table.FirstOrDefaultAsync()).Version);
        });
    }

    [Fact]
    public async Task Schema_repair_adds_a_missing_column()
    {
        using var host = new HostFixture();
        await host.InScopeAsync(async sp =>
        {
            var data = sp.GetRequiredService<INopDataProvider>();
            // Uses SQLite's ALTER TABLE ... DROP COLUMN to remove a column that EnsureSchemaAsync
            // is expected to restore.
            await data.ExecuteNonQueryAsync("ALTER TABLE DormeFenSpeedTabTab DROP COLUMN HasManufacturers");

            await SchemaRepair.EnsureSchemaAsync();

            var columns = await data.QueryAsync<string>("SELECT name FROM pragma_table_info(@t)", new DataParameter("t", "DormeFenSpeedTabTab"));
            Assert.Contains("HasManufacturers", columns);
        });
    }
}
