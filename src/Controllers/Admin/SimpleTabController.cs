/*
 * Admin controller for the plug-in's tabs, their product, category and manufacturer links, and SKU
 * export and import. Grid actions pass the posted search model to the model factory and return its
 * result as JSON. Form actions change data through the tab service and then redirect to a page.
 * Create and Edit both finish in SaveTabMappingsAsync, which writes the tab and then its localized
 * texts, customer-role records and store mappings. Create must insert the tab before that call,
 * because those records need its Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using MelveVo.Plugin.Misc.SpeedTab.Factories.Admin;
using MelveVo.Plugin.Misc.SpeedTab.Models.Admin;
using MelveVo.Plugin.Misc.SpeedTab.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.SpeedTab.Controllers.Admin;

/// <summary>
/// Manages the tabs: list, create, edit, delete, the tab's products, categories and manufacturers,
/// export/import of the tab's products and the tabs attached to a product, category or manufacturer
/// </summary>
public class SimpleTabController : BaseAdminController
{
    #region Fields
    private readonly ISpeedTabModelFactory _speedTabModelFactory;
    private readonly ISpeedTabService _speedTabService;
    private readonly ISpeedTabExportImportService _speedTabExportImportService;
    private readonly ILocalizationService _localizationService;
    private readonly ILocalizedEntityService _localizedEntityService;
    private readonly IAclService _aclService;
    private readonly IStoreMappingService _storeMappingService;
    /// <summary>
    /// Used only by the two private notification helpers at the end of the class.
    /// </summary>
    private readonly INotificationService _notificationService;
    #endregion
    #region Ctor
    public SimpleTabController(ISpeedTabModelFactory speedTabModelFactory,
        ISpeedTabService speedTabService,
        ISpeedTabExportImportService speedTabExportImportService,
        ILocalizationService localizationService,
        ILocalizedEntityService localizedEntityService,
        IAclService aclService,
        IStoreMappingService storeMappingService,
        INotificationService notificationService)
    {
        _speedTabModelFactory = speedTabModelFactory;
        _speedTabService = speedTabService;
        _speedTabExportImportService = speedTabExportImportService;
        _localizationService = localizationService;
        _localizedEntityService = localizedEntityService;
        _aclService = aclService;
        _storeMappingService = storeMappingService;
        _notificationService = notificationService;
    }
    #endregion
    #region Tabs

    /// <summary>
    /// Every action in this controller carries this same permission name, so one grant covers
    /// listing, editing, importing and linking.
    /// </summary>
    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    public async Task<IActionResult> SimpleTabs()
    {
        // A fresh search model is passed in so the factory can fill in its defaults before the
        // list view renders it.
        var model = await _speedTabModelFactory.PrepareSpeedTabSearchModelAsync(new SpeedTabSearchModel());
        return View(GetViewPath("List"), model);
    }

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    [HttpPost]
    public async Task<IActionResult> List(SpeedTabSearchModel searchModel)
    {
        // Called by the list grid, which posts its paging and filter values and reads the JSON
        // back.
        var model = await _speedTabModelFactory.PrepareSpeedTabListModelAsync(searchModel);
        return Json(model);
    }

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    public async Task<IActionResult> Create()
    {
        // A new tab starts as published; no entity is passed because nothing is stored yet.
        var model = await _speedTabModelFactory.PrepareSpeedTabModelAsync(new SpeedTabModel { Published = true }, null, false);
        return View(GetViewPath("Create"), model);
    }

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    [HttpPost]
    public async Task<IActionResult> Create(SpeedTabModel model)
    {
        // On a validation failure the factory is called again with the posted model, so the form
        // is rebuilt and keeps what the user typed.
        if (!ModelState.IsValid)
        {
            model = await _speedTabModelFactory.PrepareSpeedTabModelAsync(model, null, false);
            return View(GetViewPath("Create"), model);
        }

        // The tab is inserted first so it gets an Id. SaveTabMappingsAsync then updates it again
        // and keys the localized values, ACL records and store mappings to that Id.
        var speedTabItem = model.ToEntity<SpeedTabItem>();
        await _speedTabService.InsertSpeedTabItemAsync(speedTabItem);
        await SaveTabMappingsAsync(speedTabItem, model);

        SuccessNotification(await _localizationService.GetResourceAsync("Admin.MelveVo.Plugin.Misc.SpeedTab.Added"));
        // The redirect goes to the new tab's edit page, so a browser refresh does not post the
        // form again.
        return RedirectToAction(nameof(Edit), new { id = speedTabItem.Id, area = AreaNames.ADMIN });
    }

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    public async Task<IActionResult> Edit(int id)
    {
        var speedTabItem = await _speedTabService.GetSpeedTabItemByIdAsync(id);
        // A tab with Deleted set is treated the same as a missing one, and the user is sent back
        // to the list.
        if (speedTabItem == null || speedTabItem.Deleted)
            return RedirectToAction(nameof(SimpleTabs));

        // No model is passed, so the factory builds the form from the stored tab.
        var model = await _speedTabModelFactory.PrepareSpeedTabModelAsync(null, speedTabItem, false);
        return View(GetViewPath("Edit"), model);
    }

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    [HttpPost]
    public async Task<IActionResult> Edit(SpeedTabModel model)
    {
        // The tab is loaded before the validation check, so a missing or deleted tab redirects to
        // the list even when the posted data is invalid.
        var speedTabItem = await _speedTabService.GetSpeedTabItemByIdAsync(model.Id);
        if (speedTabItem == null || speedTabItem.Deleted)
            return RedirectToAction(nameof(SimpleTabs));

        if (!ModelState.IsValid)
        {
            // Both the posted model and the stored tab are passed, so the redisplayed form keeps
            // the input while the factory can still use the entity.
            model = await _speedTabModelFactory.PrepareSpeedTabModelAsync(model, speedTabItem, false);
            return View(GetViewPath("Edit"), model);
        }

        // This copies the posted values onto the loaded tab but does not save it. The
        // UpdateSpeedTabItemAsync call inside SaveTabMappingsAsync is what writes these changes.
        speedTabItem = model.ToEntity(speedTabItem);
        await SaveTabMappingsAsync(speedTabItem, model);

        SuccessNotification(await _localizationService.GetResourceAsync("Admin.MelveVo.Plugin.Misc.SpeedTab.Updated"));
        return RedirectToAction(nameof(Edit), new { id = speedTabItem.Id, area = AreaNames.ADMIN });
    }

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    [HttpPost]
    public async Task<IActionResult> Delete(int id)
    {
        var speedTabItem = await _speedTabService.GetSpeedTabItemByIdAsync(id);
        // A missing id just returns to the list with no message.
        if (speedTabItem != null)
        {
            //the tab's product, category and manufacturer rows go by the tables' cascading keys
            await _speedTabService.DeleteSpeedTabItemAsync(speedTabItem);
            SuccessNotification(await _localizationService.GetResourceAsync("Admin.MelveVo.Plugin.Misc.SpeedTab.Deleted"));
        }
        return RedirectToAction(nameof(SimpleTabs));
    }
    #endregion
    #region Products

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    [HttpPost]
    public async Task<IActionResult> SpeedTabProductList(SpeedTabProductSearchModel searchModel)
    {
        var model = await _speedTabModelFactory.PrepareSpeedTabProductListModelAsync(searchModel);
        return Json(model);
    }

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    [HttpPost]
    public async Task<IActionResult> SpeedTabProductDelete(int id)
    {
        // A link id that is not found sends the user to the tab list, because there is no owning
        // tab to return to.
        var speedTabProduct = await _speedTabService.GetSpeedTabProductByIdAsync(id);
        if (speedTabProduct == null)
            return RedirectToAction(nameof(SimpleTabs));

        await _speedTabService.DeleteSpeedTabProductAsync(speedTabProduct);
        // The deleted object still holds SpeedTabItemId in memory, so the redirect can return to
        // the tab it belonged to.
        return RedirectToAction(nameof(Edit), new { id = speedTabProduct.SpeedTabItemId });
    }

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    public async Task<IActionResult> ExportCsv(int id)
    {
        var bytes = await _speedTabExportImportService.ExportProductsToCsvAsync(id);
        // The download name is built from the id; for example, id 7 gives speedtab-7-products.csv.
        return File(bytes, "text/csv", $"speedtab-{id}-products.csv");
    }

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    public async Task<IActionResult> ExportXlsx(int id)
    {
        var bytes = await _speedTabExportImportService.ExportProductsToXlsxAsync(id);
        return File(bytes, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", $"speedtab-{id}-products.xlsx");
    }

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    [HttpPost]
    public async Task<IActionResult> ImportProducts(int id, IFormFile importFile, bool deleteMissing)
    {
        try
        {
            // An empty or absent upload is raised as a NopException, so it reaches the same catch
            // block and notification as the service's own errors.
            if (importFile == null || importFile.Length == 0)
                throw new NopException(await _localizationService.GetResourceAsync("MelveVo.SpeedTab.Import.NoSkus"));

            // The upload stream is disposed when the try block ends, after the import has finished
            // reading it.
            await using var stream = importFile.OpenReadStream();
            var result = await _speedTabExportImportService.ImportProductsAsync(id, stream, importFile.FileName, deleteMissing);
            // The resource text must use this argument order: {0} total SKUs, {1} added, {2}
            // already attached, {3} deleted, {4} not-found SKUs. The not-found SKUs are joined
            // with a comma, so ["A1","B2"] becomes "A1, B2".
            SuccessNotification(string.Format(await _localizationService.GetResourceAsync("MelveVo.SpeedTab.Import.Result"),
                result.TotalSkus, result.Added, result.AlreadyAttached, result.Deleted, string.Join(", ", result.NotFoundSkus)));
        }
        catch (NopException ex)
        {
            // Only NopException is caught here; any other exception from the import propagates out
            // of the action.
            ErrorNotification(ex.Message);
        }
        // The user returns to the tab's edit page whether the import succeeded or failed.
        return RedirectToAction(nameof(Edit), new { id });
    }
    #endregion
    #region Categories and manufacturers

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    [HttpPost]
    public async Task<IActionResult> SpeedTabCategoryList(SpeedTabCategorySearchModel searchModel)
    {
        var model = await _speedTabModelFactory.PrepareSpeedTabCategoryListModelAsync(searchModel);
        return Json(model);
    }

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    [HttpPost]
    public async Task<IActionResult> SpeedTabCategoryAdd([Bind(Prefix = nameof(SpeedTabModel.AddSpeedTabCategory))] SpeedTabCategoryModel model)
    {
        // The Bind prefix makes the form fields arrive as AddSpeedTabCategory.SpeedTabItemId and
        // AddSpeedTabCategory.CategoryId.
        var speedTabItem = await _speedTabService.GetSpeedTabItemByIdAsync(model.SpeedTabItemId);
        if (speedTabItem == null)
            return RedirectToAction(nameof(SimpleTabs));

        var existing = await _speedTabService.GetSpeedTabCategoriesBySpeedTabItemIdAsync(speedTabItem.Id);
        // A CategoryId of zero or less means nothing was chosen and is ignored. A category already
        // linked to this tab is not inserted again, so posting the same choice twice leaves a
        // single link.
        if (model.CategoryId > 0 && existing.FindSpeedTabCategory(model.CategoryId, speedTabItem.Id) == null)
            await _speedTabService.InsertSpeedTabCategoryAsync(new SpeedTabCategory { SpeedTabItemId = speedTabItem.Id, CategoryId = model.CategoryId });

        return RedirectToAction(nameof(Edit), new { id = speedTabItem.Id });
    }

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    [HttpPost]
    public async Task<IActionResult> SpeedTabCategoryDelete(int id)
    {
        var speedTabCategory = await _speedTabService.GetSpeedTabCategoryByIdAsync(id);
        if (speedTabCategory == null)
            return RedirectToAction(nameof(SimpleTabs));

        await _speedTabService.DeleteSpeedTabCategoryAsync(speedTabCategory);
        return RedirectToAction(nameof(Edit), new { id = speedTabCategory.SpeedTabItemId });
    }

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    [HttpPost]
    public async Task<IActionResult> SpeedTabManufacturerList(SpeedTabManufacturerSearchModel searchModel)
    {
        var model = await _speedTabModelFactory.PrepareSpeedTabManufacturerListModelAsync(searchModel);
        return Json(model);
    }

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    [HttpPost]
    public async Task<IActionResult> SpeedTabManufacturerAdd([Bind(Prefix = nameof(SpeedTabModel.AddSpeedTabManufacturer))] SpeedTabManufacturerModel model)
    {
        var speedTabItem = await _speedTabService.GetSpeedTabItemByIdAsync(model.SpeedTabItemId);
        if (speedTabItem == null)
            return RedirectToAction(nameof(SimpleTabs));

        var existing = await _speedTabService.GetSpeedTabManufacturersBySpeedTabItemIdAsync(speedTabItem.Id);
        // Follows the same rule as adding a category: an id of zero or less, or an existing link,
        // inserts nothing.
        if (model.ManufacturerId > 0 && existing.FindSpeedTabManufacturer(model.ManufacturerId, speedTabItem.Id) == null)
            await _speedTabService.InsertSpeedTabManufacturerAsync(new SpeedTabManufacturer { SpeedTabItemId = speedTabItem.Id, ManufacturerId = model.ManufacturerId });

        return RedirectToAction(nameof(Edit), new { id = speedTabItem.Id });
    }

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    [HttpPost]
    public async Task<IActionResult> SpeedTabManufacturerDelete(int id)
    {
        var speedTabManufacturer = await _speedTabService.GetSpeedTabManufacturerByIdAsync(id);
        if (speedTabManufacturer == null)
            return RedirectToAction(nameof(SimpleTabs));

        await _speedTabService.DeleteSpeedTabManufacturerAsync(speedTabManufacturer);
        return RedirectToAction(nameof(Edit), new { id = speedTabManufacturer.SpeedTabItemId });
    }
    #endregion
    #region Tabs of a product, category or manufacturer

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    [HttpPost]
    public async Task<IActionResult> TabContentList(TabContentSearchModel searchModel)
    {
        // This overload takes a TabContentSearchModel and serves the grid of tabs shown on a
        // product, category or manufacturer edit page.
        var model = await _speedTabModelFactory.PrepareSpeedTabListModelAsync(searchModel);
        return Json(model);
    }

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    public async Task<IActionResult> AddSpeedTabPopup(AddSpeedTabModel searchModel)
    {
        var model = await _speedTabModelFactory.PrepareAddSpeedTabModelAsync(searchModel);
        return View(GetViewPath("AddSpeedTabPopup"), model);
    }

    /// <summary>
    /// Both the GET and POST methods take an AddSpeedTabModel, so they cannot share a C# name.
    /// ActionName gives this POST method the popup's URL.
    /// </summary>
    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    [HttpPost]
    [ActionName(nameof(AddSpeedTabPopup))]
    public async Task<IActionResult> AddSpeedTabPopupPost(AddSpeedTabModel model)
    {
        // A null selection is treated as empty, so nothing is inserted and the action goes
        // straight to the redirect.
        foreach (var speedTabItemId in model.SelectedSpeedTabIds ?? [])
        {
            var speedTabItem = await _speedTabService.GetSpeedTabItemByIdAsync(speedTabItemId);
            // Unknown tab ids are skipped one by one. An EntityId of zero or less makes every pass
            // skip, so nothing is linked.
            if (speedTabItem == null || model.EntityId <= 0)
                continue;

            // The group must match "Products", "Categories" or "Manufacturers" exactly; any other
            // value links nothing.
            switch (model.EntityGroup)
            {
                case "Products":
                    // All of the tab's product links are read as one page of int.MaxValue rows, so
                    // the duplicate check sees every link and not just the first page.
                    var products = await _speedTabService.GetSpeedTabProductsBySpeedTabItemIdAsync(speedTabItem.Id, 0, int.MaxValue);
                    if (products.FindSpeedTabProduct(model.EntityId, speedTabItem.Id) == null)
                        await _speedTabService.InsertSpeedTabProductAsync(new SpeedTabProduct { SpeedTabItemId = speedTabItem.Id, ProductId = model.EntityId });
                    break;
                case "Categories":
                    var categories = await _speedTabService.GetSpeedTabCategoriesBySpeedTabItemIdAsync(speedTabItem.Id);
                    if (categories.FindSpeedTabCategory(model.EntityId, speedTabItem.Id) == null)
                        await _speedTabService.InsertSpeedTabCategoryAsync(new SpeedTabCategory { SpeedTabItemId = speedTabItem.Id, CategoryId = model.EntityId });
                    break;
                case "Manufacturers":
                    var manufacturers = await _speedTabService.GetSpeedTabManufacturersBySpeedTabItemIdAsync(speedTabItem.Id);
                    if (manufacturers.FindSpeedTabManufacturer(model.EntityId, speedTabItem.Id) == null)
                        await _speedTabService.InsertSpeedTabManufacturerAsync(new SpeedTabManufacturer { SpeedTabItemId = speedTabItem.Id, ManufacturerId = model.EntityId });
                    break;
            }
        }

        // Any group that is not Products or Categories maps to Manufacturer. For example,
        // "Categories" with EntityId 12 redirects to /Admin/Category/Edit/12.
        var controller = model.EntityGroup switch { "Products" => "Product", "Categories" => "Category", _ => "Manufacturer" };
        return Redirect($"/Admin/{controller}/Edit/{model.EntityId}");
    }
    #endregion
    #region Utilities
    /// <summary>
    /// Saves the tab with its localized title and body, its customer roles and its stores
    /// </summary>
    /// <param name="speedTabItem">Tab</param>
    /// <param name="model">Tab model</param>
    private async Task SaveTabMappingsAsync(SpeedTabItem speedTabItem, SpeedTabModel model)
    {
        // A null selection counts as none. The flags then become false, and all of the tab's ACL
        // records and store mappings are deleted below.
        var selectedRoleIds = model.SelectedCustomerRoleIds ?? new List<int>();
        var selectedStoreIds = model.SelectedStoreIds ?? new List<int>();
        // The tab is limited by role or store only when at least one role or store is selected.
        speedTabItem.SubjectToAcl = selectedRoleIds.Any();
        speedTabItem.LimitedToStores = selectedStoreIds.Any();
        // This update saves the two flags and, when called from Edit, every value copied onto the
        // tab by ToEntity.
        await _speedTabService.UpdateSpeedTabItemAsync(speedTabItem);

        // Each posted locale writes both title and body for its language.
        foreach (var locale in model.Locales ?? new List<SpeedTabItemLocalizedModel>())
        {
            await _localizedEntityService.SaveLocalizedValueAsync(speedTabItem, x => x.Title, locale.Title, locale.LanguageId);
            await _localizedEntityService.SaveLocalizedValueAsync(speedTabItem, x => x.Body, locale.Body, locale.LanguageId);
        }

        var aclRecords = await _aclService.GetAclRecordsAsync(speedTabItem);
        // The records are read once and then synced. ToList fixes the set before deletion starts.
        // For example, with stored roles {1,3} and selected {3,4,4}, role 1 is deleted, role 4 is
        // inserted once thanks to Distinct, and role 3 is kept.
        foreach (var aclRecord in aclRecords.Where(r => !selectedRoleIds.Contains(r.CustomerRoleId)).ToList())
            await _aclService.DeleteAclRecordAsync(aclRecord);
        foreach (var roleId in selectedRoleIds.Where(id => aclRecords.All(r => r.CustomerRoleId != id)).Distinct())
            await _aclService.InsertAclRecordAsync(speedTabItem, roleId);

        var storeMappings = await _storeMappingService.GetStoreMappingsAsync(speedTabItem);
        // Store mappings follow the same sync: unselected stores are removed and new selections
        // are added once each.
        foreach (var storeMapping in storeMappings.Where(m => !selectedStoreIds.Contains(m.StoreId)).ToList())
            await _storeMappingService.DeleteStoreMappingAsync(storeMapping);
        foreach (var storeId in selectedStoreIds.Where(id => storeMappings.All(m => m.StoreId != id)).Distinct())
            await _storeMappingService.InsertStoreMappingAsync(speedTabItem, storeId);
    }

    /// <summary>
    /// Shows an error notification
    /// </summary>
    /// <param name="message">Message</param>
    private void ErrorNotification(string message)
    {
        _notificationService.ErrorNotification(message);
    }

    /// <summary>
    /// Shows a success notification
    /// </summary>
    /// <param name="message">Message</param>
    private void SuccessNotification(string message)
    {
        _notificationService.SuccessNotification(message);
    }

    /// <summary>
    /// Get View Path
    /// </summary>
    /// <param name="viewName">The view name.</param>
    /// <returns>The view path </returns>
    private string GetViewPath(string viewName)
    {
        // For example, "Edit" gives ~/Plugins/MelveVo.SpeedTab/Views/Admin/SimpleTab/Edit.cshtml.
        return "~/Plugins/MelveVo.SpeedTab/Views/Admin/SimpleTab/" + viewName + ".cshtml";
    }
    #endregion
}
