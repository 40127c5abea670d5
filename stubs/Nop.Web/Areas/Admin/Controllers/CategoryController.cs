// The stand-in host's admin category edit page: renders the category's admin widget zone and the
// tab-strip blocks, as nopCommerce's edit page does.
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Catalog;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Infrastructure;

namespace Nop.Web.Areas.Admin.Controllers;

public class CategoryController(ICategoryService categoryService) : BaseAdminController
{
    public async Task<IActionResult> Edit(int id)
    {
        var category = await categoryService.GetCategoryByIdAsync(id);
        if (category is null || category.Deleted)
            return NotFound();
        ViewBag.TabStripName = "category-edit";
        ViewBag.WidgetZone = AdminWidgetZones.CategoryDetailsBlock;
        return View("EntityEdit", new CategoryModel { Id = category.Id, Name = category.Name });
    }
}
