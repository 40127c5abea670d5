/*
 * Renders an admin tab for product, category and manufacturer detail pages by filling a
 * TabContentSearchModel with an entity group, entity Id and form id chosen by the widget zone.
 * InvokeAsync first checks the plugin-management permission. It then matches the zone and requires
 * additionalData to be the matching admin model with a nonzero Id. Finally it renders the view at
 * the path ConfigureViewPath builds. Any failed check returns empty content instead of the view.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SpeedTab.Models.Admin;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.SpeedTab.Components.Admin;

/// <summary>
/// Represents the speed tab admin view component
/// </summary>
[ViewComponent(Name = "SpeedTabAdmin")]
public class SpeedTabAdminViewComponent : NopViewComponent
{
    #region Fields

    /// <summary>
    /// Used only for the plugin-management check at the start of InvokeAsync.
    /// </summary>
    private readonly IPermissionService _permissionService;

    #endregion

    #region Ctor

    public SpeedTabAdminViewComponent(IPermissionService permissionService)
    {
        _permissionService = permissionService;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Configure the view path
    /// </summary>
    /// <param name="viewPath">View path</param>
    /// <returns>View path</returns>
    private string ConfigureViewPath(string viewPath)
    {
        // Concatenates with no separator, so the view name must sit directly under
        // Defaults.ViewsPath; InvokeAsync passes the class name.
        return $"{Defaults.ViewsPath}{viewPath}{Defaults.ViewExtension}";
    }

    #endregion

    #region Methods

    /// <summary>
    /// Invoke the widget view component
    /// </summary>
    /// <param name="widgetZone">Component name</param>
    /// <param name="additionalData">Additional parameters</param>
    /// <returns>Result as text</returns>
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData = null)
    {
        // Users without the plugin-management permission get empty content, so the tab does not
        // appear for them.
        if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
            return Content(string.Empty);

        var model = new TabContentSearchModel();

        if (widgetZone.Equals(AdminWidgetZones.ProductDetailsBlock))
        {
            // A zone whose additionalData is not the expected model type renders nothing rather
            // than throwing; an Id of 0 is treated the same way.
            if (additionalData is not ProductModel productModel)
                return Content(string.Empty);

            var productId = productModel.Id;
            if (productId == 0)
                return Content(string.Empty);

            model.EntityGroup = "Products";
            model.EntityId = productId;
            model.FormId = "product-form";
        }
        else if (widgetZone.Equals(AdminWidgetZones.CategoryDetailsBlock))
        {
            if (additionalData is not CategoryModel categoryModel)
                return Content(string.Empty);

            var categoryId = categoryModel.Id;
            if (categoryId == 0)
                return Content(string.Empty);

            model.EntityGroup = "Categories";
            model.EntityId = categoryId;
            model.FormId = "category-form";
        }
        else if (widgetZone.Equals(AdminWidgetZones.ManufacturerDetailsBlock))
        {
            if (additionalData is not ManufacturerModel manufacturerModel)
                return Content(string.Empty);

            var manufacturerId = manufacturerModel.Id;
            if (manufacturerId == 0)
                return Content(string.Empty);

            model.EntityGroup = "Manufacturers";
            model.EntityId = manufacturerId;
            model.FormId = "manufacturer-form";
        }

        // A zone other than the three handled still reaches here and renders the view with
        // EntityGroup, EntityId and FormId left unset.
        return await ViewAsync(ConfigureViewPath(nameof(SpeedTabAdminViewComponent)), model);
    }

    #endregion
}
