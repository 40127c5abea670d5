// The stand-in host's admin product edit page: renders the product's admin widget zone and the
// tab-strip blocks, as nopCommerce's edit page does.
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Catalog;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Infrastructure;

namespace Nop.Web.Areas.Admin.Controllers;

public class ProductController(IProductService productService) : BaseAdminController
{
    public async Task<IActionResult> Edit(int id)
    {
        var product = await productService.GetProductByIdAsync(id);
        if (product is null || product.Deleted)
            return NotFound();
        ViewBag.TabStripName = "product-edit";
        ViewBag.WidgetZone = AdminWidgetZones.ProductDetailsBlock;
        return View("EntityEdit", new ProductModel { Id = product.Id, Name = product.Name });
    }
}
