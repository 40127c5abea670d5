// The stand-in host's admin manufacturer edit page: renders the manufacturer's admin widget zone
// and the tab-strip blocks, as nopCommerce's edit page does.
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Catalog;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Infrastructure;

namespace Nop.Web.Areas.Admin.Controllers;

public class ManufacturerController(IManufacturerService manufacturerService) : BaseAdminController
{
    public async Task<IActionResult> Edit(int id)
    {
        var manufacturer = await manufacturerService.GetManufacturerByIdAsync(id);
        if (manufacturer is null || manufacturer.Deleted)
            return NotFound();
        ViewBag.TabStripName = "manufacturer-edit";
        ViewBag.WidgetZone = AdminWidgetZones.ManufacturerDetailsBlock;
        return View("EntityEdit", new ManufacturerModel { Id = manufacturer.Id, Name = manufacturer.Name });
    }
}
