// The stand-in host's admin start page: the admin menu and the system warnings, built by
// publishing the events nopCommerce publishes for them.
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Events;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Framework.Menu;

namespace Nop.Web.Areas.Admin.Controllers;

public class HomeController(IEventPublisher eventPublisher) : BaseAdminController
{
    public async Task<IActionResult> Index()
    {
        var root = new AdminMenuItem { SystemName = "Home", Title = "Admin", Visible = true };
        root.ChildNodes.Add(new AdminMenuItem { SystemName = "Plugins", Title = "Local plugins", Url = "/Admin/Plugin/List", Visible = true });
        await eventPublisher.PublishAsync(new AdminMenuCreatedEvent(root));

        var warnings = new SystemWarningCreatedEvent();
        await eventPublisher.PublishAsync(warnings);

        return View((root, warnings.SystemWarnings));
    }
}
