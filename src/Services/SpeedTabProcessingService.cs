/*
 * Builds the ordered list of product-page tabs for one product, as seen in the current store,
 * language and customer roles. GetSimpleTabsAsync is the entry point. It caches one list per
 * product, store, language and role set. On a cache miss it loads the product and asks
 * GetSimpleTabByProductIdAsync for the stored tabs that reach the product through direct,
 * category-breadcrumb or manufacturer mappings, or that are flagged for all products. It then
 * appends built-in tabs chosen by settings and sorts the result by display order. Debug logging
 * depends on a flag read from settings once, when the service is constructed.
 */
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using MelveVo.Plugin.Misc.SpeedTab.Infrastructure.Cache;
using MelveVo.Plugin.Misc.SpeedTab.Logger;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Services.Stores;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.SpeedTab.Services;

public class SpeedTabProcessingService : ISpeedTabProcessingService
{
    private readonly IRepository<SpeedTabItem> _speedTabItemRepository;
    private readonly IRepository<SpeedTabProduct> _speedTabProductRepository;
    private readonly IRepository<SpeedTabCategory> _speedTabCategoryRepository;
    private readonly IRepository<SpeedTabManufacturer> _speedTabManufacturerRepository;
    /// <summary>
    /// Product-to-manufacturer links are joined against the tab-manufacturer mappings so that
    /// manufacturer tabs can be found in one query.
    /// </summary>
    private readonly IRepository<ProductManufacturer> _productManufacturerRepository;
    private readonly IStaticCacheManager _cacheManager;
    private readonly IAclService _aclService;
    private readonly IStoreMappingService _storeMappingService;
    private readonly ICustomerService _customerService;
    private readonly IProductService _productService;
    private readonly ICategoryService _categoryService;
    private readonly ISpecificationAttributeService _specificationAttributeService;
    private readonly ILocalizationService _localizationService;
    private readonly IWorkContext _workContext;
    private readonly IStoreContext _storeContext;
    private readonly INopDataProvider _dataProvider;
    private readonly CatalogSettings _catalogSettings;
    private readonly SpeedTabSettings _speedTabSettings;
    /// <summary>
    /// Copied from settings in the constructor, so a later change to showDebugInfo does not reach
    /// an instance that already exists.
    /// </summary>
    private bool _showDebugInfo;
    private readonly ZENDATRALogger _zendatraLogger;

    public SpeedTabProcessingService(IRepository<SpeedTabItem> speedTabItemRepository, IRepository<SpeedTabProduct> speedTabProductRepository, IRepository<SpeedTabCategory> speedTabCategoryRepository, IRepository<SpeedTabManufacturer> speedTabManufacturerRepository, IRepository<ProductManufacturer> productManufacturerRepository, IStaticCacheManager cacheManager, IAclService aclService, IStoreMappingService storeMappingService, ICustomerService customerService, IProductService productService, ICategoryService categoryService, ISpecificationAttributeService specificationAttributeService, ILocalizationService localizationService, IWorkContext workContext, IStoreContext storeContext, INopDataProvider dataProvider, CatalogSettings catalogSettings, SpeedTabSettings speedTabSettings, ZENDATRALogger zendatraLogger)
    {
        _speedTabItemRepository = speedTabItemRepository;
        _speedTabProductRepository = speedTabProductRepository;
        _speedTabCategoryRepository = speedTabCategoryRepository;
        _speedTabManufacturerRepository = speedTabManufacturerRepository;
        _productManufacturerRepository = productManufacturerRepository;
        _cacheManager = cacheManager;
        _aclService = aclService;
        _storeMappingService = storeMappingService;
        _customerService = customerService;
        _productService = productService;
        _categoryService = categoryService;
        _specificationAttributeService = specificationAttributeService;
        _localizationService = localizationService;
        _workContext = workContext;
        _storeContext = storeContext;
        _dataProvider = dataProvider;
        _catalogSettings = catalogSettings;
        _speedTabSettings = speedTabSettings;
        _showDebugInfo = speedTabSettings.showDebugInfo;
        _zendatraLogger = zendatraLogger;
    }

    #region Common stuff

    /// <summary>
    /// Writes only when debug info is on. Callers check the same flag first, so no message text is
    /// built when it is off.
    /// </summary>
    async Task LogAsync(string message)
    {
        if (_showDebugInfo)
        {
            await _zendatraLogger.LogMessageAsync(message);
        }
    }

    /// <summary>
    /// Merges tab ids from direct product mappings, category mappings and manufacturer mappings,
    /// adds the tabs marked for all products, and filters by publish state, date window, ACL and
    /// store. It returns the result with localized title and body.
    /// </summary>
    async Task<IList<SimpleTab>> GetSimpleTabByProductIdAsync(int productId, Store store, Language language, StringBuilder? sb)
    {
        // Direct product-to-tab mappings come first. Any duplicates with the later sources are
        // removed when the ids are deduplicated after all three sources are merged.
        var ids = await _speedTabProductRepository.Table.Where(x => x.ProductId == productId).Select(x => x.SpeedTabItemId).ToListAsync();

        // A cached flag records whether any category mapping exists. When there is none, the
        // per-category lookups and breadcrumb walks are skipped.
        var hasCategoriesMapped = await _cacheManager.GetAsync(_cacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.SpeedTabCategoriesHasValues_CacheKey), () =>
        {
            return _speedTabCategoryRepository.Table.AnyAsync();
        });

        if (hasCategoriesMapped)
        {
            List<int> categoryIds = new();
            // For each category the product is in, the full breadcrumb is collected: the category
            // and its ancestors. A tab mapped to a parent category therefore also applies to
            // products in its subcategories. For example, a product in Laptops under Computers
            // yields the ids of both categories.
            foreach (var productCategory in await _categoryService.GetProductCategoriesByProductIdAsync(productId, true))
            {
                var category = await _categoryService.GetCategoryByIdAsync(productCategory.CategoryId);
                if (category != null)
                {
                    categoryIds.AddRange((await _categoryService.GetCategoryBreadCrumbAsync(category, null, true)).Select(c => c.Id));
                }
            }
            // Sibling categories share ancestors, so the same id can appear several times before
            // this step.
            categoryIds = categoryIds.Distinct().ToList();

            // Skips the query when no category ids were collected.
            if (categoryIds.Any())
            {
                var categoryTabIds = await _speedTabCategoryRepository.Table.Where(x => categoryIds.Contains(x.CategoryId)).Select(x => x.SpeedTabItemId).ToListAsync();
                ids.AddRange(categoryTabIds);
            }
        }

        var hasMappedManufacturers = await _cacheManager.GetAsync(_cacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.SpeedTabManufacturersHasValues_CacheKey), () =>
        {
            return _speedTabManufacturerRepository.Table.AnyAsync();
        });

        if (hasMappedManufacturers)
        {

            // Finds tabs mapped to any manufacturer of this product. Distinct removes repeats when
            // one tab is mapped to several of the product's manufacturers.
            var manufacturerTabIds = await (from m in _speedTabManufacturerRepository.Table
                                            join pm in _productManufacturerRepository.Table on m.ManufacturerId equals pm.ManufacturerId
                                            where pm.ProductId == productId
                                            select m.SpeedTabItemId).Distinct().ToListAsync();
            ids.AddRange(manufacturerTabIds);
        }
        ids = ids.Distinct().ToList();

        // Tabs flagged ShowForAllProducts match even when their id is not in the collected list.
        // Unpublished or deleted tabs are always excluded.
        var query = _speedTabItemRepository.Table.Where(x => (ids.Contains(x.Id) ||
       x.ShowForAllProducts)
       && x.Published
       && !x.Deleted);
        // A missing start or end date leaves that side of the window open. The bounds are strict,
        // so a tab whose start equals the current time is not yet shown.
        query = query.Where(x => (!x.DatenStartUtc.HasValue || x.DatenStartUtc.Value < System.DateTime.UtcNow)
       && (!x.DatenEndUtc.HasValue || x.DatenEndUtc.Value > System.DateTime.UtcNow));
        var customer = await _workContext.GetCurrentCustomerAsync();
        // Drops tabs the current customer's ACL or the given store does not allow.
        query = await _aclService.ApplyAcl(query, customer);
        query = await _storeMappingService.ApplyStoreMapping(query, store.Id);

        // Id breaks ties between tabs with equal DisplayOrder, so their order stays fixed from
        // call to call.
        var models = await (from t in query
                        orderby t.DisplayOrder, t.Id
                        select t
                        ).ToListAsync();

        List<SimpleTab> speedTabs = [];
        foreach (var model in models)
        {
            // SystemName is built from the id; for example, id 7 gives "SpeedTabId_7". Title and
            // body are localized for the requested language, with the last argument set to true.
            speedTabs.Add(new SimpleTab
            {
                Id = model.Id,
                SystemName = string.Format("SpeedTabId_{0}", model.Id),
                TabType = SpeedTabType.Simple,
                UseAjax = model.UseAjax,
                Title = await _localizationService.GetLocalizedAsync(model, x => x.Title, language.Id, true),
                Body = await _localizationService.GetLocalizedAsync(model, x => x.Body, language.Id, true),
                CSSStyle = model.CSSStyle,
                DisplayOrder = model.DisplayOrder
            });
        };
        return speedTabs;
    }


    #endregion

    #region Get simpleTab by Id

    /// <summary>
    /// Returns the cached tab list for the current customer, store and language, building it on a
    /// cache miss.
    /// </summary>
    public async Task<IList<SimpleTab>> GetSimpleTabsAsync(int productId)
    {
        var started = System.DateTime.Now;
        // When ACL is ignored, the role list stays empty and joins to an empty string, so every
        // customer shares one cache entry per product, store and language. Otherwise, roles 1 and
        // 3 give "1,3".
        var customerRolesIds = new int[] { };
        if (!_catalogSettings.IgnoreAcl)
            customerRolesIds = await _customerService.GetCustomerRoleIdsAsync(await _workContext.GetCurrentCustomerAsync());
        string commaSeparatedAllowedCustomerRoleIds = string.Join(",", customerRolesIds);
        var store = await _storeContext.GetCurrentStoreAsync();
        var language = await _workContext.GetWorkingLanguageAsync();
        // The key holds every input that changes the result: product, store, language and roles.
        // Two customers with the same roles share an entry.
        var key = _cacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.SpeedTab_CacheKey, productId, store.Id, language.Id, commaSeparatedAllowedCustomerRoleIds);
        // The factory runs only on a cache miss. Its result is cached whatever it is, including
        // the empty list returned for a missing product.
        var simpleTabs = await _cacheManager.GetAsync(key, async () =>
        {
            IList<SimpleTab> speedTabs = [];
            var product = await _productService.GetProductByIdAsync(productId);
            // A missing, deleted or unpublished product gets no tabs at all, not even built-in
            // ones.
            if (product is null || product.Deleted || !product.Published)
            {
                return speedTabs;
            }
            var sb = new StringBuilder();
            // Header line for the debug log, written once after the list is built.
            sb.AppendLine(String.Format("Site:{0}, Language: {1}, Customer roles: {2}", store.Id, language.Id, commaSeparatedAllowedCustomerRoleIds));
            // Each stored tab is copied field by field into a new SimpleTab before the built-in
            // tabs are added.
            foreach (var model in await GetSimpleTabByProductIdAsync(productId, store, language, sb))
            {
                speedTabs.Add(new SimpleTab
                {
                    Id = model.Id,
                    SystemName = string.Format("SpeedTabId_{0}", model.Id),
                    TabType = SpeedTabType.Simple,
                    UseAjax = model.UseAjax,
                    Title = model.Title,
                    Body = model.Body,
                    CSSStyle = model.CSSStyle,
                    DisplayOrder = model.DisplayOrder

                });
            };

            // Built-in tabs use negative ids from -1 to -5 and fixed system names. Their body is
            // empty, and their display order comes from settings.
            if (_speedTabSettings.EnableProductDescription)
            {
                speedTabs.Add(new SimpleTab
                {
                    Id = -1,
                    SystemName = "SpeedTabId_ProductDescription",
                    TabType = SpeedTabType.Description,
                    UseAjax = false,
                    Title = await _localizationService.GetResourceAsync("MelveVo.SpeedTab.Product.Description.TabHeader", language.Id),
                    Body = "",
                    CSSStyle = "",
                    DisplayOrder = _speedTabSettings.DisplayOrderProductDescription,
                });
            }

            if (_speedTabSettings.EnabledContactUs)
            {
                speedTabs.Add(new SimpleTab
                {
                    Id = -2,
                    SystemName = "SpeedTabId_ContactUs",
                    TabType = SpeedTabType.ContactUs,
                    UseAjax = false,
                    Title = await _localizationService.GetResourceAsync("MelveVo.SpeedTab.ContactUs.TabHeader", language.Id),
                    Body = "",
                    CSSStyle = "",
                    DisplayOrder = _speedTabSettings.DisplayOrderContactUs,
                });
            }

            // The reviews tab needs both the setting and the product's own AllowCustomerReviews.
            // It is the only built-in tab with UseAjax set to true.
            if (_speedTabSettings.EnableProductReviews == true && product.AllowCustomerReviews)
            {
                speedTabs.Add(new SimpleTab
                {
                    Id = -3,
                    SystemName = "SpeedTabId_ProductReviews",
                    TabType = SpeedTabType.ProductReviews,
                    UseAjax = true,
                    Title = await _localizationService.GetResourceAsync("MelveVo.SpeedTab.ProductReviews.TabHeader", language.Id),
                    Body = "",
                    CSSStyle = "",
                    DisplayOrder = _speedTabSettings.DisplayOrderProductReviews,
                });
            }
            // The specifications tab is added only when the product has at least one specification
            // attribute, so it never appears empty.
            if (_speedTabSettings.EnableProductSpecifications && (await _specificationAttributeService.GetProductSpecificationAttributesAsync(product.Id, 0, null, true)).Any())
            {
                speedTabs.Add(new SimpleTab
                {
                    Id = -4,
                    SystemName = "SpeedTabId_ProductSpecifications",
                    TabType = SpeedTabType.ProductSpecifications,
                    UseAjax = false,
                    Title = await _localizationService.GetResourceAsync("MelveVo.SpeedTab.ProductSpecifications.TabHeader", language.Id),
                    Body = "",
                    CSSStyle = "",
                    DisplayOrder = _speedTabSettings.DisplayOrderProductSpecifications,
                });
            }
            // The related products tab is likewise added only when the product has at least one
            // related product.
            if (_speedTabSettings.EnableRelatedProducts && (await _productService.GetRelatedProductsByProductId1Async(productId)).Any())
            {
                speedTabs.Add(new SimpleTab
                {
                    Id = -5,
                    SystemName = "SpeedTabId_RelatedProducts",
                    TabType = SpeedTabType.RelatedProducts,
                    UseAjax = false,
                    Title = await _localizationService.GetResourceAsync("MelveVo.SpeedTab.RelatedProducts.TabHeader", language.Id),
                    Body = "",
                    CSSStyle = "",
                    DisplayOrder = _speedTabSettings.DisplayOrderRelatedProducts,
                });
            }
            // This sits inside the cache factory, so the debug text is logged only when the list
            // is actually rebuilt.
            if (_showDebugInfo)
            {
                await LogAsync(sb.ToString());
            }

            // OrderBy is stable, so tabs with equal DisplayOrder keep the order they were added
            // in. For example, a stored tab and the description tab, both at 10, come out with the
            // stored tab first.
            return speedTabs.OrderBy(s => s.DisplayOrder).ToList();
        });
        if (_showDebugInfo)
        {
            // Logged on every call, cache hits included. The time is the wall-clock span since the
            // start of this method.
            await LogAsync(string.Format(@"SpeedTab load time:{0}, for product:{1}, Tabs count:{2}", (System.DateTime.Now - started).ToString(), productId, simpleTabs.Count()));
        }
        return simpleTabs;

    }
    #endregion

}
