/*
 * Builds the admin view models for tab items: search models, paged grid lists, the edit form
 * model, and the product, category and manufacturer association grids. List methods fetch a page
 * of entities through the tab service, and PrepareToGridAsync combines it with rows built in a
 * delegate. Tab item rows pass through PrepareSpeedTabModelAsync with excludeProperties set to
 * true, which only composes a one-line summary Description. The edit form path uses
 * excludeProperties false and fills locales, customer roles, stores and the full category and
 * manufacturer pick lists. The only instance state besides the injected services is a debug flag
 * read once from settings in the constructor.
 */
using System.Text;

using MelveVo.Plugin.Misc.SpeedTab.Domain;
using MelveVo.Plugin.Misc.SpeedTab.Logger;
using MelveVo.Plugin.Misc.SpeedTab.Models.Admin;
using MelveVo.Plugin.Misc.SpeedTab.Services;

using Microsoft.AspNetCore.Mvc.Rendering;

using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Factories;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SpeedTab.Factories.Admin;

/// <summary>
/// Represents the Speed Tab factory implementation.
/// </summary>
public class SpeedTabModelFactory : ISpeedTabModelFactory
{
    #region Fields

    /// <summary>
    /// Platform factories that fill the locale, customer role and store selections on the edit
    /// model; the services below resolve the ids held by mappings and association rows into names
    /// and published flags.
    /// </summary>
    private readonly Nop.Web.Framework.Factories.ILocalizedModelFactory _localizedModelFactory;
    private readonly Nop.Web.Areas.Admin.Factories.IAclSupportedModelFactory _aclSupportedModelFactory;
    private readonly Nop.Web.Framework.Factories.IStoreMappingSupportedModelFactory _storeMappingSupportedModelFactory;
    private readonly ISpeedTabService _speedTabService;
    private readonly IStoreService _storeService;
    private readonly ICustomerService _customerService;
    private readonly IProductService _productService;
    private readonly ICategoryService _categoryService;
    private readonly IManufacturerService _manufacturerService;
    private readonly ILocalizationService _localizationService;
    private readonly IAclService _aclService;
    private readonly IStoreMappingService _storeMappingService;
    private readonly SpeedTabSettings _speedTabSettings;
    private readonly ZENDATRALogger _logger;

    /// <summary>
    /// Copied from the settings at construction, so a later change to the debug setting is not seen
    /// by an instance that already exists.
    /// </summary>
    private bool _debug;

    #endregion

    #region Ctor

    /// <summary>
    /// All dependencies come in through constructor injection, and the factory keeps no other
    /// per-call state, so one instance can serve any number of requests.
    /// </summary>
    public SpeedTabModelFactory(Nop.Web.Framework.Factories.ILocalizedModelFactory localizedModelFactory,
        Nop.Web.Areas.Admin.Factories.IAclSupportedModelFactory aclSupportedModelFactory,
        Nop.Web.Framework.Factories.IStoreMappingSupportedModelFactory storeMappingSupportedModelFactory,
        ISpeedTabService speedTabService,
        IStoreService storeService,
        ICustomerService customerService,
        IProductService productService,
        ICategoryService categoryService,
        IManufacturerService manufacturerService,
        ILocalizationService localizationService,
        IAclService aclService,
        IStoreMappingService storeMappingService,
        SpeedTabSettings speedTabSettings,
        ZENDATRALogger zendatraLogger)
    {
        _localizedModelFactory = localizedModelFactory;
        _aclSupportedModelFactory = aclSupportedModelFactory;
        _storeMappingSupportedModelFactory = storeMappingSupportedModelFactory;
        _speedTabService = speedTabService;
        _storeService = storeService;
        _customerService = customerService;
        _productService = productService;
        _categoryService = categoryService;
        _manufacturerService = manufacturerService;
        _localizationService = localizationService;
        _aclService = aclService;
        _storeMappingService = storeMappingService;
        _speedTabSettings = speedTabSettings;
        // Read here once rather than on each Log call, which means Log never looks at the settings
        // object again.
        _debug = _speedTabSettings.showDebugInfo;
        _logger = zendatraLogger;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Log a message
    /// </summary>
    /// <param name="message">Message</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    private async Task Log(string message)
    {
        // Messages are dropped unless debug output was enabled when this instance was built;
        // nothing is written when the flag is false.
        if (_debug)
            await _logger.LogMessageAsync(message);
    }

    #endregion

    #region Methods

    #region Common
    /// <summary>
    /// Sets up the nested search model that the edit page uses for its association grids, tying it
    /// to the item being edited.
    /// </summary>
    protected virtual void PreparePopupWindowSearchModel(SpeedTabSearchModel searchModel,
        SpeedTabItem speedTabItem)
    {
        ArgumentNullException.ThrowIfNull(searchModel);
        ArgumentNullException.ThrowIfNull(speedTabItem);

        // The item id is what the association list methods later read back as SpeedTabItemId to
        // choose which rows to load, so this must be set before the grids request data.
        searchModel.SpeedTabItemId = speedTabItem.Id;

        //prepare page parameters
        searchModel.SetGridPageSize();
    }
    #endregion

    #region SpeedTab list

    /// <summary>
    /// Prepare SpeedTab search model
    /// </summary>
    /// <param name="searchModel">SpeedTab search model</param>
    /// <returns>SpeedTab search model</returns>
    public virtual Task<SpeedTabSearchModel> PrepareSpeedTabSearchModelAsync(SpeedTabSearchModel searchModel)
    {
        // Returns the same instance it was given, with only the grid page size applied; nothing is
        // read from storage.
        ArgumentNullException.ThrowIfNull(searchModel);

        searchModel.SetGridPageSize();

        return Task.FromResult(searchModel);
    }

    /// <summary>
    /// Prepare paged new SpeedTab list model
    /// </summary>
    /// <param name="searchModel">SpeedTab Search model</param>
    /// <returns>SpeedTab list model</returns>
    public virtual async Task<SpeedTabListModel> PrepareSpeedTabListModelAsync(SpeedTabSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        //get SpeedTab items
        var speedTabItems = await _speedTabService.GetAllSpeedTabItemsAsync(searchModel.SearchTabName, 
                                                                            searchModel.SearchTabAdminComment, 
                                                                            0,
                                                                            0,
                                                                            0,
                                                                            searchModel.Page - 1, 
                                                                            searchModel.PageSize, 
                                                                            true
                                                                            );
        //prepare list model
        var model = await new SpeedTabListModel().PrepareToGridAsync(searchModel, speedTabItems, () =>
        {
            // PrepareToGridAsync takes the paging totals from speedTabItems, and the grid rows
            // come from this delegate. The page number is reduced by one above because the grid
            // counts pages from one. The three zero arguments are the product, category and
            // manufacturer ids, and they are left at zero on this admin list. Each row maps the
            // entity and then calls PrepareSpeedTabModelAsync with excludeProperties true, so a
            // row only gains its summary Description.
            return speedTabItems.SelectAwait(async x =>
            {
                //fill in model values from the entity
                var speedTabModel = x.ToModel<SpeedTabModel>();

                //fill in additional values (not existing in the entity)
                return await PrepareSpeedTabModelAsync(speedTabModel, x, excludeProperties: true);
            });
        });

        return model;
    }
    #endregion

    #region SpeedTabItem

    /// <summary>
    /// Prepare SpeedTab model
    /// </summary>
    /// <param name="model">SpeedTab model</param>
    /// <param name="speedTabItem">SpeedTab item</param>
    /// <param name="excludeProperties">Whether to exclude populating of some properties of model</param>
    /// <returns>SpeedTab model</returns>
    public virtual async Task<SpeedTabModel> PrepareSpeedTabModelAsync(SpeedTabModel model, SpeedTabItem speedTabItem, 
        bool excludeProperties)
    {
        // Stays null when there is no item, since then no stored translation exists to copy into
        // the locale models.
        Func<SpeedTabItemLocalizedModel, int, Task> localizedModelConfiguration = null;

        if (model == null)
        {
            // A missing model is built from the entity when one is given, and otherwise starts
            // blank for a new item; callers may pass null for either argument.
            model = speedTabItem == null ? new SpeedTabModel() : speedTabItem.ToModel<SpeedTabModel>();
        }

        // This branch fills the full edit form. The else branch only builds the short summary text
        // used by grid rows, which keeps list pages from loading every category and manufacturer
        // once per row.
        if (!excludeProperties)
        {
            if (speedTabItem != null)
            {
                //prepare nested search model
                PreparePopupWindowSearchModel(model.SpeedTabSearchModel, speedTabItem);

                //define localized model configuration action
                localizedModelConfiguration = async (locale, languageId) =>
                {
                    // The two false arguments ask for the value stored for that exact language
                    // without falling back to the default text, so an untranslated field stays
                    // empty in that language's tab.
                    locale.Title = await _localizationService.GetLocalizedAsync(speedTabItem, entity => entity.Title, languageId, false, false);
                    locale.Body = await _localizationService.GetLocalizedAsync(speedTabItem, entity => entity.Body, languageId, false, false);
                };
            }

            //prepare localized models
            model.Locales = await _localizedModelFactory.PrepareLocalizedModelsAsync(localizedModelConfiguration);

            //prepare available customer roles
            await _aclSupportedModelFactory.PrepareModelCustomerRolesAsync(model, speedTabItem, excludeProperties);

            //prepare available stores
            await _storeMappingSupportedModelFactory.PrepareModelStoresAsync(model, speedTabItem, excludeProperties);

            //prepare categories
            var allCategories = await _categoryService.GetAllCategoriesAsync(0, true);
            // The count is taken from the same list that fills the dropdown, so it matches the
            // options shown, hidden categories included because showHidden is true.
            model.NumberOfAvailableCategories = allCategories.Count;
            // The full list is passed to the breadcrumb call so each path is built from categories
            // already loaded. A child under a parent appears as the parent path followed by its
            // own name.
            foreach (var c in allCategories)
            {
                model.AvailableCategories.Add(new()
                {
                    Value = c.Id.ToString(),
                    Text = await _categoryService.GetFormattedBreadCrumbAsync(c, allCategories)
                });
            }

            //prepare manufacturers
            var manufacturers = await _manufacturerService.GetAllManufacturersAsync(showHidden: true);
            // Hidden manufacturers are included as well, and the option value is the id as a
            // string, matching how the category options are built.
            model.NumberOfAvailableManufacturers = manufacturers.Count;
            foreach (var m in manufacturers)
            {
                model.AvailableManufacturers.Add(new()
                {
                    Value = m.Id.ToString(),
                    Text = m.Name
                });
            }
        }
        else 
        {
            // Both strings start empty. An empty store list later becomes the localized "all
            // stores" text, and an empty role list drops the roles segment.
            string commaSeparatedStores = "";
            string commaSeparatedRoles = "";

            if (speedTabItem is not null)
            {
                //store mapping
                if (speedTabItem.LimitedToStores)
                {
                    // Mappings are only read when the item is limited to stores. An unrestricted
                    // item, or one with no mappings, keeps the empty string and is shown as
                    // available in all stores.
                    var existingStoreMappings = await _storeMappingService.GetStoreMappingsAsync(speedTabItem);
                    if (existingStoreMappings.Count > 0)
                    {
                        // Joins store names with ", " and leaves no trailing separator. For
                        // example, mappings to stores A and B give "A, B", and a single mapping
                        // gives just "A".
                        for (var i = 0; i < existingStoreMappings.Count; i++)
                        {
                            var store = await _storeService.GetStoreByIdAsync(existingStoreMappings[i].StoreId);
                            commaSeparatedStores += store.Name;
                            if (i != existingStoreMappings.Count - 1)
                            {
                                commaSeparatedStores += ", ";
                            }
                        }
                    }
                }
                // Roles are listed only when the item is subject to ACL; otherwise no roles
                // segment is added to the description.
                if (speedTabItem.SubjectToAcl)
                {
                    var roles = await _aclService.GetAclRecordsAsync(speedTabItem);
                    if (roles.Count > 0)
                    {
                        for (var i = 0; i < roles.Count; i++)
                        {
                            var customerRole = await _customerService.GetCustomerRoleByIdAsync(roles[i].CustomerRoleId);
                            // The null-conditional means a role id that resolves to no role adds
                            // nothing to the text for that entry instead of throwing.
                            commaSeparatedRoles += customerRole?.Name;
                            if (i != roles.Count - 1)
                            {
                                commaSeparatedRoles += ", ";
                            }
                        }
                    }
                }
            }

            // Covers every case that leaves the store text blank: a null item, no store limit, or
            // a limit with no mappings.
            if (string.IsNullOrWhiteSpace(commaSeparatedStores))
            {
                commaSeparatedStores = await _localizationService.GetResourceAsync("Plugins.ZENDATRA.SpeedTab.Tabitem.Store.All");
            }

            StringBuilder description = new StringBuilder();
            // The description always starts with the item label and the store text. For example,
            // with stores A and B it reads "<item label> @ A, B". The optional parts that follow
            // are each prefixed with "; ".
            description.Append(await _localizationService.GetResourceAsync("Plugins.ZENDATRA.SpeedTab.Tabitem.Item") + " @ " + commaSeparatedStores);

            if (model.DatenStartUtc.HasValue)
            {
                // Dates use a fixed year-month-day and 24-hour time pattern, and they are taken
                // from the model, not the entity, so the values already mapped onto the model are
                // what get shown.
                description.Append("; " + await _localizationService.GetResourceAsync("Plugins.ZENDATRA.SpeedTab.Tabitem.DatenmStart") + " @ " + model.DatenStartUtc.Value.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            if (model.DatenEndUtc.HasValue)
            {
                description.Append("; " + await _localizationService.GetResourceAsync("Plugins.ZENDATRA.SpeedTab.Tabitem.DatenEnd") + " @ " + model.DatenEndUtc.Value.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            // Checked after the loop, so a roles segment is added only if at least one role
            // produced text.
            if (!string.IsNullOrWhiteSpace(commaSeparatedRoles))
            {
                description.Append("; " + await _localizationService.GetResourceAsync("Plugins.ZENDATRA.SpeedTab.Tabitem.Roles") + " @ " + commaSeparatedRoles);
            }

            // Description is the only field this branch sets; locales, pick lists and selections
            // stay as they were on the incoming model.
            model.Description = description.ToString();
        }
        
        return model;
    }
    #endregion

    #region SpeedTabItem associated products

    /// <summary>
    /// Prepare paged SpeedTab product list model
    /// </summary>
    /// <param name="searchModel">SpeedTab product search model</param>
    /// <returns>SpeedTab product list model</returns>
    public virtual async Task<SpeedTabProductListModel> PrepareSpeedTabProductListModelAsync(SpeedTabProductSearchModel searchModel)
    {
        //get SpeedTab products
        var speedTabProducts = await _speedTabService.GetSpeedTabProductsBySpeedTabItemIdAsync(searchModel.SpeedTabItemId,
                                                                                                searchModel.Page - 1, 
                                                                                                searchModel.PageSize
                                                                                                );
        //prepare list model
        var model = await new SpeedTabProductListModel().PrepareToGridAsync(searchModel, speedTabProducts, () =>
        {
            // Paging is done by the service through the zero-based page index and page size,
            // unlike the category and manufacturer grids below, which page a full list in memory.
            return speedTabProducts.SelectAwait(async x =>
            {
                var product = await _productService.GetProductByIdAsync(x.ProductId);
                // A product id that no longer resolves still gets a row, labelled "(Unknown
                // Product)" and marked unpublished, so the association can still be seen in the
                // grid.
                return new SpeedTabProductModel()
                {
                    Id = x.Id,
                    SpeedTabItemId = x.SpeedTabItemId,
                    ProductId = x.ProductId,
                    ProductName = product?.Name ?? "(Unknown Product)",
                    Published = product?.Published ?? false
                };
            });
        });

        return model;
    }
    #endregion

    #region SpeedTabItem associated categories

    /// <summary>
    /// Prepare paged SpeedTab category list model
    /// </summary>
    /// <param name="searchModel">SpeedTab category search model</param>
    /// <returns>SpeedTab category list model</returns>
    public virtual async Task<SpeedTabCategoryListModel> PrepareSpeedTabCategoryListModelAsync(SpeedTabCategorySearchModel searchModel)
    {
        //get SpeedTab categories
        var speedTabCategories = (await _speedTabService.GetSpeedTabCategoriesBySpeedTabItemIdAsync(searchModel.SpeedTabItemId)).ToPagedList(searchModel);

        //prepare list model
        var model = await new SpeedTabCategoryListModel().PrepareToGridAsync(searchModel, speedTabCategories, () =>
        {
            // The service returns every category link for the item, and ToPagedList then cuts out
            // the requested page in memory, so the grid totals count all links.
            return speedTabCategories.SelectAwait(async x =>
            {
                var category = await _categoryService.GetCategoryByIdAsync(x.CategoryId);
                // A found category is shown by its full breadcrumb path. A missing one gets a
                // placeholder text and Published false, and the row keeps its id so the link can
                // still be managed.
                return new SpeedTabCategoryModel()
                {
                    Id = x.Id,
                    SpeedTabItemId = x.SpeedTabItemId,
                    CategoryId = x.CategoryId,
                    Category = category != null ? await _categoryService.GetFormattedBreadCrumbAsync(category) : "(unknown category)",
                    Published = category?.Published ?? false
                };
            });
        });

        return model;
    }
    #endregion

    #region SpeedTabItem associated manufacturers

    /// <summary>
    /// Prepare paged SpeedTab manufacturer list model
    /// </summary>
    /// <param name="searchModel">SpeedTab manufacturer search model</param>
    /// <returns>SpeedTab manufacturer list model</returns>
    public virtual async Task<SpeedTabManufacturerListModel> PrepareSpeedTabManufacturerListModelAsync(SpeedTabManufacturerSearchModel searchModel)
    {
        //get SpeedTab manufacturers
        var speedTabManufacturers = (await _speedTabService.GetSpeedTabManufacturersBySpeedTabItemIdAsync(searchModel.SpeedTabItemId)).ToPagedList(searchModel);

        //prepare list model
        var model = await new SpeedTabManufacturerListModel().PrepareToGridAsync(searchModel, speedTabManufacturers, () =>
        {
            // Paged in memory like the categories. A manufacturer that cannot be found is still
            // listed with a placeholder name and shown as unpublished.
            return speedTabManufacturers.SelectAwait(async x =>
            {
                var manufacturer = await _manufacturerService.GetManufacturerByIdAsync(x.ManufacturerId);
                return new SpeedTabManufacturerModel()
                {
                    Id = x.Id,
                    SpeedTabItemId = x.SpeedTabItemId,
                    ManufacturerId = x.ManufacturerId,
                    Manufacturer = manufacturer?.Name ?? "(unknown manufacturer)",
                    Published = manufacturer?.Published ?? false
                };
            });
        });

        return model;
    }
    #endregion

    #region Add SpeedTab

    /// <summary>
    /// Prepare add SpeedTab model
    /// </summary>
    /// <param name="searchModel">Add SpeedTab model</param>
    /// <returns>Add SpeedTab model</returns>
    public virtual Task<AddSpeedTabModel> PrepareAddSpeedTabModelAsync(AddSpeedTabModel searchModel)
    {
        // Only applies the grid page size and returns the same instance; the parameter is the add
        // model itself, despite its name.
        ArgumentNullException.ThrowIfNull(searchModel);

        searchModel.SetGridPageSize();

        return Task.FromResult(searchModel);
    }
    #endregion

    #region GetSpeedTabItemsForView

    /// <summary>
    /// Prepare tab content search model
    /// </summary>
    /// <param name="searchModel">Tab content search model</param>
    /// <returns>Tab content search model</returns>
    public virtual Task<TabContentSearchModel> PrepareTabContentSearchModelAsync(TabContentSearchModel searchModel)
    {
        // Same pattern as the other search models: it validates the argument, sets the page size
        // and returns the same object without any lookup.
        ArgumentNullException.ThrowIfNull(searchModel);

        searchModel.SetGridPageSize();

        return Task.FromResult(searchModel);
    }

    /// <summary>
    /// Prepare paged new SpeedTab list model
    /// </summary>
    /// <param name="searchModel">Tab content search model</param>
    /// <returns>SpeedTab list model</returns>
    public virtual async Task<SpeedTabListModel> PrepareSpeedTabListModelAsync(TabContentSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        // All three ids start at zero, and at most one is set below, because EntityGroup can equal
        // only one of the three names.
        var catId = 0;
        var mfId = 0;
        var prodId = 0;

        // The group name is compared without regard to case. For example, "products" with EntityId
        // 42 sets prodId to 42 and leaves catId and mfId at zero.
        if (searchModel.EntityGroup.Equals("Categories", StringComparison.InvariantCultureIgnoreCase))
        {
            catId = searchModel.EntityId;
        }
        if (searchModel.EntityGroup.Equals("Manufacturers", StringComparison.InvariantCultureIgnoreCase))
        {
            mfId = searchModel.EntityId;
        } 
        if (searchModel.EntityGroup.Equals("Products", StringComparison.InvariantCultureIgnoreCase))
        {
            prodId = searchModel.EntityId;
        }

        // An unknown group name, or a matching group with EntityId zero, leaves all ids at zero.
        // An empty list model is then returned without calling the service.
        if (catId == 0 && mfId == 0 && prodId == 0)
        {
            return new SpeedTabListModel();
        }

        //get SpeedTab items
        var speedTabItems = await _speedTabService.GetAllSpeedTabItemsAsync("", 
                                                                            "", 
                                                                            prodId,
                                                                            catId,
                                                                            mfId,
                                                                            searchModel.Page - 1, 
                                                                            searchModel.PageSize,
                                                                            true
                                                                            );        
        //prepare list model
        var model = await new SpeedTabListModel().PrepareToGridAsync(searchModel, speedTabItems, () =>
        {
            // Same row mapping as the admin list, but the service is called with blank name and
            // comment filters and with the one entity id found above, so only items tied to that
            // entity are listed.
            return speedTabItems.SelectAwait(async x =>
            {
                //fill in model values from the entity
                var speedTabModel = x.ToModel<SpeedTabModel>();

                //fill in additional values (not existing in the entity)
                return await PrepareSpeedTabModelAsync(speedTabModel, x, excludeProperties: true);
            });
        });

        return model;
    }
    #endregion

    #endregion
}
