// The stand-in host's plug-in manager: reads plugin.json files, installs, uninstalls and updates
// plug-ins as nopCommerce does, and records which are installed.
using System.Reflection;
using System.Text.Json;
using FluentMigrator;
using FluentMigrator.Runner;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Plugins;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Services.Cms;
using Nop.Services.Plugins;

namespace Nop.Web;

public class PluginManager(IServiceProvider services, IRepository<InstalledPlugin> installedRepository, List<PluginDescriptor> descriptors) : IPluginService
{
    /// <summary>
    /// Reads Plugins/*/plugin.json and loads each plug-in's assembly
    /// </summary>
    public static List<PluginDescriptor> LoadDescriptors()
    {
        var result = new List<PluginDescriptor>();
        var folder = Path.Combine(NopHost.Root, "Plugins");
        foreach (var file in Directory.Exists(folder) ? Directory.GetFiles(folder, "plugin.json", SearchOption.AllDirectories) : [])
        {
            var descriptor = JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(file));
            var assembly = Assembly.LoadFrom(Path.Combine(NopHost.Root, descriptor.FileName));
            descriptor.PluginType = assembly.GetTypes().First(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract);
            result.Add(descriptor);
        }
        return result;
    }

    public async Task<IList<PluginDescriptor>> GetDescriptorsAsync()
    {
        var installed = await installedRepository.Table.ToListAsync();
        foreach (var descriptor in descriptors)
            descriptor.Installed = installed.Any(p => p.SystemName == descriptor.SystemName);
        return descriptors;
    }

    public async Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin =>
        (await GetDescriptorsAsync()).FirstOrDefault(d => d.SystemName.Equals(systemName, StringComparison.InvariantCultureIgnoreCase)
            && typeof(TPlugin).IsAssignableFrom(d.PluginType)
            && (loadMode == LoadPluginsMode.All || d.Installed == (loadMode == LoadPluginsMode.InstalledOnly)));

    public IPlugin GetInstance(PluginDescriptor descriptor)
    {
        var plugin = (IPlugin)services.GetRequiredService(descriptor.PluginType);
        plugin.PluginDescriptor = descriptor;
        return plugin;
    }

    private IEnumerable<IMigration> GetMigrations(PluginDescriptor descriptor, MigrationProcessType process) =>
        descriptor.PluginType.Assembly.GetTypes()
            .Where(t => typeof(IMigration).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<NopMigrationAttribute>() is { } a
                && (a.TargetMigrationProcess == MigrationProcessType.NoMatter || a.TargetMigrationProcess == process))
            .Select(t => (IMigration)ActivatorUtilities.CreateInstance(services, t));

    public async Task InstallAsync(string systemName)
    {
        // Installs at once (migrations, then the plug-in's InstallAsync, then its record);
        // nopCommerce only marks a plug-in for install and installs it when the application next
        // starts.
        var descriptor = (await GetDescriptorsAsync()).First(d => d.SystemName == systemName && !d.Installed);
        var runner = services.GetRequiredService<IMigrationRunner>();
        foreach (var migration in GetMigrations(descriptor, MigrationProcessType.Installation))
            runner.Up(migration);
        await GetInstance(descriptor).InstallAsync();
        await installedRepository.InsertAsync(new InstalledPlugin { SystemName = systemName, Version = descriptor.Version });
        descriptor.Installed = true;
    }

    public async Task UninstallAsync(string systemName)
    {
        // Uninstalls at once too; nopCommerce marks the plug-in for uninstall and removes it at
        // the next start.
        var descriptor = (await GetDescriptorsAsync()).First(d => d.SystemName == systemName && d.Installed);
        await GetInstance(descriptor).UninstallAsync();
        var runner = services.GetRequiredService<IMigrationRunner>();
        foreach (var migration in GetMigrations(descriptor, MigrationProcessType.Installation).Reverse())
            runner.Down(migration);
        await installedRepository.DeleteAsync(await installedRepository.Table.Where(p => p.SystemName == systemName).ToListAsync());
        descriptor.Installed = false;
    }

    /// <summary>
    /// Runs UpdateAsync of each installed plug-in whose plugin.json names a newer version than the recorded one
    /// </summary>
    public async Task UpdatePluginsAsync()
    {
        await GetDescriptorsAsync();
        foreach (var record in await installedRepository.Table.ToListAsync())
        {
            var descriptor = descriptors.FirstOrDefault(d => d.SystemName == record.SystemName);
            if (descriptor is null || !Version.TryParse(descriptor.Version, out var target) || (Version.TryParse(record.Version, out var current) && current >= target))
                continue;
            await GetInstance(descriptor).UpdateAsync(record.Version, descriptor.Version);
            record.Version = descriptor.Version;
            await installedRepository.UpdateAsync(record);
        }
    }
}

/// <summary>
/// Finds the view components that active widget plug-ins render in a widget zone
/// </summary>
public class WidgetService(PluginManager pluginManager, WidgetSettings widgetSettings)
{
    public async Task<IList<Type>> GetWidgetComponentsAsync(string widgetZone)
    {
        var result = new List<Type>();
        // Widgets are chosen only by install state and the active list; nopCommerce's widget
        // manager also limits them to the current store and customer roles.
        foreach (var descriptor in (await pluginManager.GetDescriptorsAsync()).Where(d => d.Installed && widgetSettings.ActiveWidgetSystemNames.Contains(d.SystemName)))
            if (pluginManager.GetInstance(descriptor) is IWidgetPlugin widget && (await widget.GetWidgetZonesAsync()).Contains(widgetZone, StringComparer.InvariantCultureIgnoreCase))
                result.Add(widget.GetWidgetViewComponent(widgetZone));
        return result;
    }
}

/// <summary>
/// Stand-in for the plug-in maker's licence server: it refuses every trial request
/// </summary>
public static class LicenceServerStandIn
{
    public static IResult RefuseTrialAsync() => Results.Json(new
    {
        granted = false,
        trialEnd = (DateTime?)null,
        errors = new[] { "The licence server refused the trial for this store." },
        debug = "licence server stand-in: every request is refused"
    }, statusCode: StatusCodes.Status403Forbidden);
}
