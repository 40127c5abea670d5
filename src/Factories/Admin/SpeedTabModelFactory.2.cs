/*
 * Builds the admin view models for speed tab items: search models, paged grids of items, grids of
 * the products, categories and manufacturers linked to one item, and the edit model for a single
 * item. Each list method fetches entities from the speed tab service and passes them to
 * PrepareToGridAsync along with a lambda that turns each entity into a row model.
 * PrepareSpeedTabModelAsync works in two modes. With excludeProperties false it fills the full
 * edit form: locales, roles, stores and the category and manufacturer dropdowns. With true it only
 * writes a one-line Description, which is how both speed tab list overloads fill their rows. The
 * debug flag is read from settings once, in the constructor.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using MelveVo.Plugin.Misc.SpeedTab.Models.Admin;
using MelveVo.Plugin.Misc.SpeedTab.Services;
using MelveVo.Plugin.Misc.SpeedTab.Logger;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Factories;
using Nop.Web.Framework.Models.Extensions;

namespace MelveVo.Plugin.Misc.SpeedTab.Factories.Admin
{
    /// <summary>
    /// Represents the SpeedTab model factory implementation
    /// </summary>
    public class SpeedTabModelFactory:ISpeedTabModelFactory
    {
        #region Fields

        private readonly ILocalizedModelFactory _localizedModelFactory;
        private readonly IAclSupportedModelFactory _aclSupportedModelFactory;
        private readonly IStoreMappingSupportedModelFactory _storeMappingSupportedModelFactory;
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
        private readonly ZENDATRALogger _zendatraLogger;
        /// <summary>
        /// Holds a copy of the settings flag taken at construction, so this instance keeps that
        /// value for its lifetime.
        /// </summary>
        private bool _showDebugInfo;

        #endregion

        #region Ctor
        public SpeedTabModelFactory(ILocalizedModelFactory localizedModelFactory,
        IAclSupportedModelFactory aclSupportedModelFactory,
        IStoreMappingSupportedModelFactory storeMappingSupportedModelFactory,
        ISpeedTabService speedTabService,
        IStoreService storeService,
        ICustomerService customerService,
        IProductService productService,
        ICategoryService categoryService,
        IManufacturerService manufacturerService,
        ILocalizationService localizationService,
        IAclService aclService,
        IStoreMappingService storeMappingService,
        SpeedTabSettings speedTabSettings)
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
            // The flag is copied before the logger is built because the logger receives the same
            // value through its constructor.
            _showDebugInfo = _speedTabSettings.showDebugInfo;
            _zendatraLogger = new ZENDATRALogger(_showDebugInfo);
        }
        #endregion
        /// <summary>
        /// Log a message if debug mode is on
        /// </summary>
        private async Task LogMessage(string message)
        {
            // When debug mode is off, the method finishes without touching the logger, so callers
            // can await it unconditionally.
            if(_showDebugInfo)
            {
                await _zendatraLogger.LogMessageAsync(message);
            }
        }
        #region Utilities

        /// <summary>
        /// Prepare popup window search model
        /// </summary>
        /// <param name="searchModel">Speed tab search model</param>
        /// <param name="speedTabItem">Speed tab item</param>
        protected virtual void PreparePopupWindowSearchModel(SpeedTabSearchModel searchModel,
            SpeedTabItem speedTabItem)
        {
            // Both arguments are required, since the item's Id is copied into the nested search
            // model.
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            if (speedTabItem == null)
                throw new ArgumentNullException(nameof(speedTabItem));

            // Scopes the nested grid on the edit page to this item, so its later grid requests
            // carry the item's id.
            searchModel.SpeedTabItemId = speedTabItem.Id;

            //prepare page parameters
            searchModel.SetGridPageSize();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Prepare speed tab item search model
        /// </summary>
        /// <param name="searchModel">Speed tab search model</param>
        /// <returns>Speed tab item search model</returns>
        public virtual Task<SpeedTabSearchModel> PrepareSpeedTabSearchModelAsync(SpeedTabSearchModel searchModel)
        {
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            //prepare page parameters
            searchModel.SetGridPageSize();

            // No asynchronous work is done, so the mutated argument is wrapped in an already
            // completed task.
            return Task.FromResult(searchModel);
        }

        /// <summary>
        /// Prepare paged speed tab list model
        /// </summary>
        /// <param name="searchModel">SpeedTab search model</param>
        /// <returns>SpeedTab list model</returns>
        public virtual async Task<SpeedTabListModel> PrepareSpeedTabListModelAsync(SpeedTabSearchModel searchModel)
        {
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            //get popup window speed tabs
            var speedTabItems = await _speedTabService.GetAllSpeedTabItemsAsync(tabName: searchModel.SearchTabName,
                tabAdminComment: searchModel.SearchTabAdminComment,
                pageIndex: searchModel.Page - 1,
                pageSize: searchModel.PageSize,
                showHidden: true);

            //prepare list model
            var model = await new SpeedTabListModel().PrepareToGridAsync(searchModel, speedTabItems, () =>
            {
                // Rows are produced lazily when the grid helper enumerates them. Each entity is
                // mapped with ToModel and then passed through PrepareSpeedTabModelAsync with
                // excludeProperties true, which fills only the row's Description.
                return speedTabItems.SelectAwait(async x =>
                {
                    //fill in model values from the entity
                    var speedTabModel = x.ToModel<SpeedTabModel>();

                    return await PrepareSpeedTabModelAsync(speedTabModel, x, true);
                });
            });

            return model;
        }


        /// <summary>
        /// Prepare speed tab item model
        /// </summary>
        /// <param name="model">SpeedTab model</param>
        /// <param name="speedTabItem">SpeedTab item</param>
        /// <param name="excludeProperties">Whether to exclude populating of model properties from the entity</param>
        /// <returns>SpeedTab item model</returns>
        public virtual async Task<SpeedTabModel> PrepareSpeedTabModelAsync(SpeedTabModel model, SpeedTabItem speedTabItem, bool excludeProperties)
        {
            // Stays null when there is no entity, so the localized model factory prepares locale
            // entries without copying any values from an item.
            Func<SpeedTabItemLocalizedModel, int, Task> localizedModelConfiguration = null;

            if (model == null)
            {
                // A caller may pass no model. In that case it is created here, either blank for a
                // new item or mapped from the given entity.
                model = speedTabItem == null ? new SpeedTabModel() : speedTabItem.ToModel<SpeedTabModel>();
            }

            //set default values for the new model
            if (!excludeProperties)
            {
                // The nested search model and locale copying need an existing entity. For a new
                // item, only the selection lists below are prepared.
                if (speedTabItem != null)
                {
                    //prepare nested search model
                    PreparePopupWindowSearchModel(model.SpeedTabSearchModel, speedTabItem);

                    // locales
                    localizedModelConfiguration = async (locale, languageId) =>
                    {
                        // Passing false for the default-value and two-languages arguments returns
                        // only the value stored for that language, not a fallback to the entity's
                        // own Title or Body.
                        locale.Title = await _localizationService.GetLocalizedAsync(speedTabItem, part => part.Title, languageId, false, false);
                        locale.Body = await _localizationService.GetLocalizedAsync(speedTabItem, part => part.Body, languageId, false, false);
                    };
                }

                model.Locales = await _localizedModelFactory.PrepareLocalizedModelsAsync(localizedModelConfiguration);

                //prepare available customer roles
                await _aclSupportedModelFactory.PrepareModelCustomerRolesAsync(model, speedTabItem, excludeProperties);

                //prepare available stores
                await _storeMappingSupportedModelFactory.PrepareModelStoresAsync(model, speedTabItem, excludeProperties);

                //prepare available categories
                var availableCategories = await _categoryService.GetAllCategoriesAsync(showHidden: true);

                // The total is stored apart from the list, and the view can use it without
                // counting the select items.
                model.NumberOfAvailableCategories = availableCategories.Count;
                // Categories are loaded with showHidden true. The full list is passed to
                // GetFormattedBreadCrumbAsync so each parent path can be resolved from it, turning
                // a child category into a text like its parent's name followed by its own.
                foreach (var category in availableCategories)
                {
                    model.AvailableCategories.Add(new SelectListItem
                    {
                        Value = category.Id.ToString(),
                        Text = await _categoryService.GetFormattedBreadCrumbAsync(category, availableCategories)
                    });
                }

                //prepare available manufacturers
                var availableManufacturers = await _manufacturerService.GetAllManufacturersAsync(showHidden: true);

                // Count() enumerates the returned manufacturer collection to get the total for the
                // view.
                model.NumberOfAvailableManufacturers = availableManufacturers.Count();
                foreach (var manufacturer in availableManufacturers)
                {
                    model.AvailableManufacturers.Add(new SelectListItem
                    {
                        Value = manufacturer.Id.ToString(),
                        Text = manufacturer.Name
                    });
                }
            }
            else
            {
                // Both strings start empty. They stay empty when there is no entity, or when the
                // item is not limited to stores or not subject to ACL, and the checks further down
                // rely on that.
                var commaSeparatedStores = "";
                var commaSeparatedRoles = "";

                if (speedTabItem != null)
                {
                    //store info
                    if (speedTabItem.LimitedToStores)
                    {
                        // Store mappings are read only when the item is limited to stores;
                        // otherwise the all-stores text is used below.
                        var existingStoreMappings = await _storeMappingService.GetStoreMappingsAsync(speedTabItem);
                        if (existingStoreMappings.Count > 0)
                        {
                            // Names are joined with ", " and no trailing separator. For mappings
                            // to stores A, B and C, i takes 0, 1 and 2, and the separator is
                            // skipped only at i = 2, giving "A, B, C".
                            for (var i = 0; i < existingStoreMappings.Count; i++)
                            {
                                var store = await _storeService.GetStoreByIdAsync(existingStoreMappings[i].StoreId);
                                commaSeparatedStores += store.Name;
                                if (i != existingStoreMappings.Count - 1)
                                    commaSeparatedStores += ", ";
                            }
                        }
                    }
                    
                    //acl info
                    if (speedTabItem.SubjectToAcl)
                    {
                        // ACL records are read only when the item is subject to ACL. Each record's
                        // CustomerRoleId is resolved to a role name.
                        var roles = await _aclService.GetAclRecordsAsync(speedTabItem);
                        if (roles.Count() > 0)
                        {
                            for (var i = 0; i < roles.Count; i++)
                            {
                                var role = await _customerService.GetCustomerRoleByIdAsync(roles[i].CustomerRoleId);
                                // A role that is not found adds no text, but the separator is
                                // still appended by index, so the list keeps one slot per ACL
                                // record.
                                commaSeparatedRoles += role?.Name;
                                if (i != roles.Count - 1)
                                    commaSeparatedRoles += ", ";
                            }
                        }
                    }

                }

                // An empty or whitespace-only store string is replaced by the localized all-stores
                // text, so the Store segment always has a value.
                if (string.IsNullOrWhiteSpace(commaSeparatedStores))
                {
                    commaSeparatedStores = await _localizationService.GetResourceAsync("Admin.Configuration.Stores.AllStores");
                }

                // Builds a summary such as "Store: A, B; Start: <date>; End: <date>; Roles: X".
                // The labels come from resource strings and the optional segments are joined with
                // "; ".
                var description = new StringBuilder();
                description.Append(await _localizationService.GetResourceAsync("Admin.Common.Store")  + ": " + commaSeparatedStores);
                if (model.DatenStartUtc.HasValue)
                {
                    // The "g" format gives a short date and short time in the current culture, so
                    // the text depends on the admin's culture settings.
                    description.Append("; " + await _localizationService.GetResourceAsync("Admin.SpeedTab.FMDatenStart") + ": " + model.DatenStartUtc.Value.ToString("g"));
                }
                if (model.DatenEndUtc.HasValue)
                {
                    description.Append("; " + await _localizationService.GetResourceAsync("Admin.SpeedTab.FMDatenEnd") + ": " + model.DatenEndUtc.Value.ToString("g"));
                }

                // Unlike the store segment, the roles segment is left out entirely when no role
                // names were collected.
                if (!string.IsNullOrWhiteSpace(commaSeparatedRoles))
                {
                    description.Append("; " + await _localizationService.GetResourceAsync("Admin.Catalog.SpeedTabs.Acl.Fields.CustomerRoles") + ": " + commaSeparatedRoles);
                }

                // In this mode only Description is written. Other model values come from the
                // caller's ToModel mapping.
                model.Description = description.ToString();
            }
            return model;
        }

        /// <summary>
        /// Prepare paged speed tab products list model
        /// </summary>
        /// <param name="searchModel">speed tab Product search model</param>
        /// <returns>speed tab Product list model</returns>
        public virtual async Task<SpeedTabProductListModel> PrepareSpeedTabProductListModelAsync(SpeedTabProductSearchModel searchModel)
        {
            //get products
            var speedTabProducts = await _speedTabService.GetSpeedTabProductsBySpeedTabItemIdAsync(
                speedTabItemId: searchModel.SpeedTabItemId,
                pageIndex: searchModel.Page - 1,
                pageSize: searchModel.PageSize);

            //prepare list model
            var model = await new SpeedTabProductListModel().PrepareToGridAsync(searchModel, speedTabProducts, () =>
            {
                return speedTabProducts.SelectAwait(async x =>
                {
                    // Each row loads its product by id. A missing product gives the name "Deleted
                    // product" and Published false instead of failing the grid.
                    var product = await _productService.GetProductByIdAsync(x.ProductId);
                    return new SpeedTabProductModel()
                    {
                        Id = x.Id,
                        SpeedTabItemId = x.SpeedTabItemId,
                        ProductId = x.ProductId,
                        ProductName = product?.Name ?? "Deleted product",
                        Published = product?.Published ?? false
                    };
                });
            });

            return model;
        }

        /// <summary>
        /// Prepare paged speed tab category list model
        /// </summary>
        /// <param name="searchModel">speed tab category search model</param>
        /// <returns>speed tab category list model</returns>
        public virtual async Task<SpeedTabCategoryListModel> PrepareSpeedTabCategoryListModelAsync(SpeedTabCategorySearchModel searchModel)
        {
            //get speed tab categories
            var speedTabCategories = await _speedTabService.GetSpeedTabCategoriesBySpeedTabItemIdAsync(speedTabItemId: searchModel.SpeedTabItemId);

            // ToPagedList takes the page and page size from the search model, so only that page's
            // links are turned into rows and looked up.
            var pagedSpeedTabCategories = speedTabCategories.ToPagedList(searchModel);

            //prepare list model
            var model = await new SpeedTabCategoryListModel().PrepareToGridAsync(searchModel, pagedSpeedTabCategories, () =>
            {
                return pagedSpeedTabCategories.SelectAwait(async x =>
                {
                    // A missing category gives "Deleted category" and Published false. Otherwise
                    // its breadcrumb is built without a preloaded list, so parent categories are
                    // resolved through the category service.
                    var category = await _categoryService.GetCategoryByIdAsync(x.CategoryId);
                    return new SpeedTabCategoryModel()
                    {
                        Id = x.Id,
                        SpeedTabItemId = x.SpeedTabItemId,
                        CategoryId = x.CategoryId,
                        Category = category != null ? await _categoryService.GetFormattedBreadCrumbAsync(await _categoryService.GetCategoryByIdAsync(x.CategoryId)) : "Deleted category",
                        Published = category?.Published ?? false
                    };
                });
            });

            return model;
        }

        /// <summary>
        /// Prepare paged speed tab manufacturer list model
        /// </summary>
        /// <param name="searchModel">speed tab manufacturer search model</param>
        /// <returns>speed tab manufacturer list model</returns>
        public virtual async Task<SpeedTabManufacturerListModel> PrepareSpeedTabManufacturerListModelAsync(SpeedTabManufacturerSearchModel searchModel)
        {
            //get speed tab manufacturers
            var speedTabManufacturers = await _speedTabService.GetSpeedTabManufacturersBySpeedTabItemIdAsync(speedTabItemId: searchModel.SpeedTabItemId);

            var pagedSpeedTabManufacturers = speedTabManufacturers.ToPagedList(searchModel);

            //prepare list model
            var model = await new SpeedTabManufacturerListModel().PrepareToGridAsync(searchModel, pagedSpeedTabManufacturers, () =>
            {
                return pagedSpeedTabManufacturers.SelectAwait(async x =>
                {
                    // A missing manufacturer gives "Deleted manufacturer" and Published false
                    // rather than stopping the grid.
                    var manufacturer = await _manufacturerService.GetManufacturerByIdAsync(x.ManufacturerId);
                    return new SpeedTabManufacturerModel()
                    {
                        Id = x.Id,
                        SpeedTabItemId = x.SpeedTabItemId,
                        ManufacturerId = x.ManufacturerId,
                        Manufacturer = manufacturer?.Name ?? "Deleted manufacturer",
                        Published = manufacturer?.Published ?? false
                    };
                });
            });

            return model;
        }

        #endregion

        /// <summary>
        /// Prepare add new speed tab search model
        /// </summary>
        /// <param name="searchModel">Add new SpeedTab search model</param>
        /// <returns>Add new SpeedTab search model</returns>
        public virtual Task<AddSpeedTabModel> PrepareAddSpeedTabModelAsync(AddSpeedTabModel searchModel)
        {
            // The same preparation as the other search models: a null check, the default grid page
            // size, and an already completed task.
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            //prepare page parameters
            searchModel.SetGridPageSize();

            return Task.FromResult(searchModel);
        }

        /// <summary>
        /// Prepare tab content search model
        /// </summary>
        /// <param name="searchModel">Tab content search model</param>
        /// <returns>Tab content search model</returns>
        public virtual Task<TabContentSearchModel> PrepareTabContentSearchModelAsync(TabContentSearchModel searchModel)
        {
            // The tab content search model must not be null. Only its grid page size is set before
            // it is returned.
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            //prepare page parameters
            searchModel.SetGridPageSize();

            return Task.FromResult(searchModel);
        }

        /// <summary>
        /// Prepare paged speed tab list model
        /// </summary>
        /// <param name="searchModel">SpeedTab search model</param>
        /// <returns>SpeedTab list model</returns>
        public virtual async Task<SpeedTabListModel> PrepareSpeedTabListModelAsync(TabContentSearchModel searchModel)
        {
            // EntityGroup must also be non-null, since Equals is called on it directly below.
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            // At most one of these ids is set, chosen by a case-insensitive match on EntityGroup.
            // For example, group "Product" with EntityId 12 gives productId 12 and leaves the
            // other two at 0.
            var categoryId = 0;
            var manufacturerId = 0;
            var productId = 0;

            if (searchModel.EntityGroup.Equals("product", StringComparison.InvariantCultureIgnoreCase))
            {
                productId = searchModel.EntityId;
            }

            if (searchModel.EntityGroup.Equals("category", StringComparison.InvariantCultureIgnoreCase))
            {
                categoryId = searchModel.EntityId;
            }

            if (searchModel.EntityGroup.Equals("manufacturer", StringComparison.InvariantCultureIgnoreCase))
            {
                manufacturerId = searchModel.EntityId;
            }

            // An unknown group such as "brand", or an EntityId of 0, leaves all three ids at 0. An
            // empty list model is then returned without querying the service.
            if (categoryId == 0 && manufacturerId == 0 && productId == 0)
            {
                return new SpeedTabListModel();
            }

            //get speed-tabs
            var speedTabItems = await _speedTabService.GetAllSpeedTabItemsAsync(categoryId: categoryId,
                manufacturerId: manufacturerId,
                productId: productId,
                pageIndex: searchModel.Page - 1,
                pageSize: searchModel.PageSize,
                showHidden: true);

            //prepare list model
            var model = await new SpeedTabListModel().PrepareToGridAsync(searchModel, speedTabItems, () =>
            {
                // Rows are built as in the other list overload, where each mapped item gets only
                // its summary Description.
                return speedTabItems.SelectAwait(async x =>
                {
                    //fill in model values from the entity
                    var speedTabModel = x.ToModel<SpeedTabModel>();

                    return await PrepareSpeedTabModelAsync(speedTabModel, x, true);
                });
            });

            return model;
        }
    }
}
