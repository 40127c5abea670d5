// The stand-in host's plug-in list: install and uninstall as nopCommerce does.
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Security;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Web.Areas.Admin.Controllers;

[CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
public class PluginController(PluginManager pluginManager) : BaseAdminController
{
    public async Task<IActionResult> List()
    {
        var plugins = (await pluginManager.GetDescriptorsAsync())
            .Select(d => (Descriptor: d, ConfigurationUrl: d.Installed ? pluginManager.GetInstance(d).GetConfigurationPageUrl() : null)).ToList();
        return View(plugins);
    }

    [HttpPost]
    public async Task<IActionResult> Install(string systemName)
    {
        // Installs at once in this stub, unlike nopCommerce, which only marks the plug-in and
        // installs it on the next application restart.
        await pluginManager.InstallAsync(systemName);
        return RedirectToAction(nameof(List));
    }

    [HttpPost]
    public async Task<IActionResult> Uninstall(string systemName)
    {
        await pluginManager.UninstallAsync(systemName);
        return RedirectToAction(nameof(List));
    }
}
