/*
 * Adds the plugin's entries to the admin menu each time that menu is built. Nothing is added when
 * the menu has no root or the current user lacks the plugin's manage permission. Otherwise it
 * finds or creates a "ZENDATRA menu" group under the root, adds a plugin node to that group, and
 * re-sorts the group's children by title. Two link nodes, one for the tab list and one for
 * settings, then go under the plugin node.
 */
using MelveVo.Plugin.Misc.SpeedTab.Security;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.SpeedTab.Infrastructure;

public class AdminMenuCreatedEventConsumer : IConsumer<AdminMenuCreatedEvent>
{
    private readonly ILocalizationService _localizationService;
    private readonly IPermissionService _permissionService;

    public AdminMenuCreatedEventConsumer(ILocalizationService localizationService,
        IPermissionService permissionService)
    {
        _localizationService = localizationService;
        _permissionService = permissionService;
    }

    public async Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
    {
        // With no root node there is nowhere to attach entries, so the menu is left untouched.
        if (eventMessage.RootMenuItem == null)
            return;

        //check permission
        if (!await _permissionService.AuthorizeAsync(SpeedTabPermissionProvider.AccessManageSpeedTab.SystemName))
            return;

        //add a new menu items
        var firstNode = eventMessage.RootMenuItem;
        // The group is matched by exact system name, so a group already present under the root is
        // reused rather than added twice.
        var companyNode = firstNode.ChildNodes.FirstOrDefault(x => x.SystemName == "ZENDATRA menu");
        if (companyNode == null)
        {
            // The group has no Url; it only gathers child nodes.
            companyNode = new AdminMenuItem
            {
                Visible = true,
                SystemName = "ZENDATRA menu",
                Title = "ZENDATRA menu",
                IconClass = "fas fa-share-alt"
            };
            firstNode.ChildNodes.Add(companyNode);
        }

        // The plugin node has no Url and serves as the container for the two links. Its localized
        // title decides where the sort places it within the group.
        var pluginMenuItem = new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync("ZENDATRA.Admin.Catalog.SpeedTab"),
            Visible = true,
            SystemName = "ZENDATRA.Admin.Catalog.SpeedTab",
            IconClass = "far fa-dot-circle",
        };

        //add a new plugin menu
        companyNode.ChildNodes.Add(pluginMenuItem);
        //sort menu items on the left navigation
        companyNode.ChildNodes = companyNode.ChildNodes.OrderBy(p => p.Title).ToList();

        // Points at a fixed admin URL, so the route must exist under that path.
        var plugTabMenuItem = new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync("Admin.Catalog.SimpleTabs"),
            Url = "/Admin/SimpleTab/SimpleTabs",
            Visible = true,
            SystemName = "DormeFenSpeedTab.Tabs",
            IconClass = "far fa-dot-circle",
        };

        // Children are added after the group was sorted, so under the plugin node they keep
        // insertion order: tabs first, then settings.
        pluginMenuItem.ChildNodes.Add(plugTabMenuItem);

        var plugTypesMenuItem = new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync("DormeFenSpeedTab.Types.SingleType"),
            Url = "/Admin/SpeedTabSettings/Configure",
            Visible = true,
            SystemName = "DormeFenSpeedTabTypes",
            IconClass = "far fa-dot-circle",
        };

        pluginMenuItem.ChildNodes.Add(plugTypesMenuItem);
    }
}
