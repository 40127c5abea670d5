/*
 * Builds and caches the list of tabs shown for a product, keyed by product, store, language and
 * the current customer's role ids. The public GetSimpleTabsAsync returns an empty list for a
 * missing, deleted or unpublished product. Otherwise it calls the private overload, which collects
 * SpeedTab item ids mapped to the product, to its categories and their child categories, and to
 * its manufacturers. That overload filters the items by published state, date window, ACL and
 * store mapping, then localizes them. The public method then appends built-in tabs enabled in
 * settings and sorts everything by display order; debug timing and details go to the logger only
 * when the debug setting is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using Nop.Core.Domain.Seo;
using MelveVo.Plugin.Misc.SpeedTab.Logger;

namespace MelveVo.Plugin.Misc.SpeedTab.Services
{
    /// <summary>
    /// SpeedTab processing service
    /// </summary>
    public class SpeedTabProcessingService : ISpeedTabProcessingService
    {
        #region Fields

        /// <summary>
        /// Holds the tab items themselves, looked up by Id once the mapping tables have produced
        /// the candidate ids.
        /// </summary>
        private readonly IRepository<SpeedTabItem> speedTabItemMapRepository;
        private readonly IRepository<SpeedTabProduct> speedTabProductMapRepository;
        private readonly IRepository<SpeedTabCategory> speedTabCategoryMapRepository;
        private readonly IRepository<SpeedTabManufacturer> speedTabManufacturerMapRepository;
        /// <summary>
        /// Product-to-manufacturer rows, joined with the SpeedTab manufacturer mappings to find
        /// tabs that apply through the product's manufacturers.
        /// </summary>
        private readonly IRepository<ProductManufacturer> productManufacturerMapRepository;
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
        /// Copied from settings once in the constructor, so a later settings change does not affect
        /// an existing instance.
        /// </summary>
        private bool _showDebugInfo;

        /// <summary>
        /// Created in the constructor with the same debug flag.
        /// </summary>
        private readonly ZENDATRALogger zendatraLogger;
        #endregion

        #region Ctor

        public SpeedTabProcessingService(IRepository<SpeedTabItem> speedTabItemRepository, 
            IRepository<SpeedTabProduct> speedTabProductRepository, 
            IRepository<SpeedTabCategory> speedTabCategoryRepository,
            IRepository<SpeedTabManufacturer> speedTabManufacturerRepository,
            IRepository<ProductManufacturer> productManufacturerRepository,
            IStaticCacheManager cacheManager,
            IAclService aclService, 
            IStoreMappingService storeMappingService,
            ICustomerService customerService, 
            IProductService productService, 
            ICategoryService categoryService,
            ISpecificationAttributeService specificationAttributeService,
            ILocalizationService localizationService, 
            IWorkContext workContext,
            IStoreContext storeContext,
            INopDataProvider dataProvider,
            CatalogSettings catalogSettings, SpeedTabSettings speedTabSettings)
        {
            speedTabItemMapRepository = speedTabItemRepository;
            speedTabProductMapRepository = speedTabProductRepository;
            speedTabCategoryMapRepository = speedTabCategoryRepository;
            speedTabManufacturerMapRepository = speedTabManufacturerRepository;
            productManufacturerMapRepository = productManufacturerRepository;
            _cacheManager = cacheManager;
            _aclService = aclService;
            _storeMappingService = storeMappingService;
            _customerService = customerService;
            _specificationAttributeService = specificationAttributeService;
            _productService = productService;
            _categoryService = categoryService;
            _localizationService = localizationService;
            _workContext = workContext;
            _storeContext = storeContext;
            _dataProvider = dataProvider;

            _catalogSettings = catalogSettings;
            _speedTabSettings = speedTabSettings;

            // Read once here; both DebugAsync and the call sites check this copy rather than the
            // settings object.
            _showDebugInfo = speedTabSettings.showDebugInfo;
            zendatraLogger = new ZENDATRALogger(_showDebugInfo);
        }

        #endregion

        /// <summary>
        /// Writes a debug message only when debug output is enabled; otherwise it returns without
        /// calling the logger.
        /// </summary>
        private async Task DebugAsync(string message)
        {
            if (_showDebugInfo == false)
                return;

            await zendatraLogger.LogMessageAsync(message);
        }

        /// <summary>
        /// Gets a SpeedTab Tab
        /// </summary>
        /// <param name="productId">The productId identifier</param>
        /// <returns>List</returns>
        public async Task<IList<SimpleTab>> GetSimpleTabsAsync(int productId)
        {
            // Used only to report elapsed time when debug output is on; the measurement includes
            // cache hits.
            var dtStart = DateTime.Now;
            // Stays empty when ACL is ignored, so every customer shares the same role segment of
            // the cache key.
            var customerRoleIds = new int[0];
            if (!_catalogSettings.IgnoreAcl)
            {
                var customer = await _workContext.GetCurrentCustomerAsync();
                customerRoleIds = (await _customerService.GetCustomerRoleIdsAsync(customer)).ToArray();
            }

            // For roles 1 and 3 this yields "1,3", and customers with different role sets get
            // separate cache entries.
            var commaSeparatedAllowedCustomerRoleIds = string.Join(",", customerRoleIds);
            var store = await _storeContext.GetCurrentStoreAsync();
            var language = await _workContext.GetWorkingLanguageAsync();

            // The key has no time component, so a tab whose start or end date passes while the
            // entry is cached is not re-evaluated until the entry is recomputed.
            CacheKey cacheKey = _cacheManager.PrepareKeyForDefaultCache(Infrastructure.Cache.ModelCacheEventConsumer.SpeedTab_CacheKey, productId, store.Id, language.Id, commaSeparatedAllowedCustomerRoleIds);

            var simpleTabs = await _cacheManager.GetAsync(cacheKey, async () =>
            {
                IList<SimpleTab> speedTabs = new List<SimpleTab>();
                var product = await _productService.GetProductByIdAsync(productId);
                // The empty list is returned from the factory and so is cached like any other
                // result.
                if (product == null || product.Deleted || !product.Published)
                {
                    return speedTabs;
                }

                var sb = new StringBuilder();

                sb.AppendLine($"SpeedTab Details for productId: {productId} for StoreId: {store.Id}, LanguageId: {language.Id}, RoleId's: {commaSeparatedAllowedCustomerRoleIds}");
                // The overload returns item tabs already ordered by DisplayOrder, then Id, with
                // localized title and body.
                var simpletabs = await GetSimpleTabsAsync(productId, store, language, sb);
                foreach (var item in simpletabs)
                {
                    speedTabs.Add(new SimpleTab
                    {
                        Id = item.Id,
                        SystemName = $"speedtab_{item.Id}",
                        TabType = SpeedTabType.Simple,
                        UseAjax = item.UseAjax,
                        Title = item.Title,
                        Body = item.Body,
                        CSSStyle = item.CSSStyle,
                        DisplayOrder = item.DisplayOrder
                    });
                }

                // Built-in tabs use fixed negative ids (-1 to -5) and fixed system names to tell
                // them apart from item tabs, whose system names are "speedtab_" plus the item id;
                // their Body and CSSStyle are left empty.
                if (_speedTabSettings.EnableProductDescription)
                {
                    speedTabs.Add(new SimpleTab
                    {
                        Id = -1,
                        SystemName = "ProductDescription",
                        TabType = SpeedTabType.Description,
                        UseAjax = false,
                        Title = await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.SpeedTab.ProductDescription", language.Id, true),
                        Body = "",
                        CSSStyle = "",
                        DisplayOrder = _speedTabSettings.DisplayOrderProductDescription
                    });
                }

                if (_speedTabSettings.EnabledContactUs)
                {
                    speedTabs.Add(new SimpleTab
                    {
                        Id = -2,
                        SystemName = "product-contactus",
                        TabType = SpeedTabType.ContactUs,
                        UseAjax = false,
                        Title = await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.SpeedTab.ProductAskQuestion",language.Id, true),
                        Body = "",
                        CSSStyle = "",
                        DisplayOrder = _speedTabSettings.DisplayOrderContactUs
                    });
                }

                // Added only when the setting is on and the product itself allows customer
                // reviews; this is the only built-in tab with UseAjax set.
                if (_speedTabSettings.EnableProductReviews && product.AllowCustomerReviews) 
                {
                    speedTabs.Add(new SimpleTab
                    {
                        Id = -3,
                        SystemName = "productreviews",
                        TabType = SpeedTabType.ProductReviews,
                        UseAjax = true,
                        Title = await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.SpeedTab.CustomerReviews", language.Id, true),
                        Body = "",
                        CSSStyle = "",
                        DisplayOrder = _speedTabSettings.DisplayOrderProductReviews
                    });
                }

                // Queries the product's specification attributes and adds the tab only if the
                // query returns at least one.
                if (_speedTabSettings.EnableProductSpecifications && (await _specificationAttributeService.GetProductSpecificationAttributesAsync(product.Id, 0, null, true)).Any())
                {
                    speedTabs.Add(new SimpleTab
                    {
                        Id = -4,
                        SystemName = "product-specs",
                        TabType = SpeedTabType.ProductSpecifications,
                        UseAjax = false,
                        Title = await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.SpeedTab.ProductSpecifications", language.Id, true),
                        Body = "",
                        CSSStyle = "",
                        DisplayOrder = _speedTabSettings.DisplayOrderProductSpecifications
                    });
                }

                // Added only when the product has at least one related product.
                if (_speedTabSettings.EnableRelatedProducts && (await _productService.GetRelatedProductsByProductId1Async(productId)).Any()) 
                {
                    speedTabs.Add(new SimpleTab
                    {
                        Id = -5,
                        SystemName = "relatedproducts",
                        TabType = SpeedTabType.RelatedProducts,
                        UseAjax = false,
                        Title = await _localizationService.GetResourceAsync("MelveVo.Plugin.Misc.SpeedTab.RelatedProducts", language.Id, true),
                        Body = "",
                        CSSStyle = "",
                        DisplayOrder = _speedTabSettings.DisplayOrderRelatedProducts
                    });
                }

                // Runs only on a cache miss, because it sits inside the cache factory.
                if (_showDebugInfo)
                    await DebugAsync(sb.ToString());

                // OrderBy is stable, so tabs with equal DisplayOrder keep their insertion order.
                // For example, an item tab and the description tab both at 5 come out with the
                // item tab first.
                return speedTabs.OrderBy(s => s.DisplayOrder).ToList();
            });

            // Runs on every call, cached or not, and reports the count of the returned list.
            if (_showDebugInfo)
            {
                var totalTime = DateTime.Now - dtStart;
                await DebugAsync($"Totals Time {totalTime.ToString()} in Details for productId:{productId}, tabs count: {simpleTabs.Count()}");
            }

            return simpleTabs;
        }

        /// <summary>
        /// Gathers candidate item ids from three mapping sources, then filters and localizes the
        /// matching items. The StringBuilder is accepted here but nothing is appended to it.
        /// </summary>
        private async Task<IList<SimpleTab>> GetSimpleTabsAsync(int productId, Store store, Language language, StringBuilder sb)
        {
            var tabs = new List<SimpleTab>();

            // Ids mapped directly to the product; this list may gain duplicates from the category
            // and manufacturer sources and is deduplicated later.
            var spts = await speedTabProductMapRepository.Table.Where(s => s.ProductId == productId).Select(s => s.SpeedTabItemId).ToListAsync();
            // Cached flag telling whether any category mapping exists at all, so the per-category
            // lookups are skipped when the table is empty. The key has no parameters, so one flag
            // serves every product.
            var spis = await _cacheManager.GetAsync(_cacheManager.PrepareKeyForDefaultCache(Infrastructure.Cache.ModelCacheEventConsumer.SpeedTabCategoriesHasValues_CacheKey), async () => await speedTabCategoryMapRepository.Table.AnyAsync());
            if (spis)
            {
                var categoryIds = new List<int>();
                // Passing true includes hidden product-category mappings as well.
                var productCategories = await _categoryService.GetProductCategoriesByProductIdAsync(productId, true);
                foreach (var pc in productCategories)
                {
                    categoryIds.Add(pc.CategoryId);

                    // Child categories are added, so with the product in category 10 whose
                    // children are 11 and 12, the ids become 10, 11, 12, and a tab mapped to 12
                    // applies.
                    categoryIds.AddRange(await _categoryService.GetChildCategoryIdsAsync(pc.CategoryId, store.Id, includeHidden: true));
                }
                // Removes repeats that appear when several product categories share children.
                categoryIds = categoryIds.Distinct().ToList();

                // Skips the database query when the product has no categories.
                if (categoryIds.Any())
                {
                    var scs = await speedTabCategoryMapRepository.Table.Where(s => categoryIds.Contains(s.CategoryId))
                                                                     .Select(s => s.SpeedTabItemId).ToListAsync();
                    spts.AddRange(scs);
                }
            }
            // Same kind of cached existence flag as the category one, here for manufacturer
            // mappings.
            var sms = await _cacheManager.GetAsync(_cacheManager.PrepareKeyForDefaultCache(Infrastructure.Cache.ModelCacheEventConsumer.SpeedTabManufacturersHasValues_CacheKey), async () => await speedTabManufacturerMapRepository.Table.AnyAsync());
            if (sms)
            {
                // Joins manufacturer mappings to product-manufacturer rows on ManufacturerId,
                // keeps rows for this product and projects distinct item ids.
                var smpis = await speedTabManufacturerMapRepository.Table.Join(productManufacturerMapRepository.Table,
                                                                    M => M.ManufacturerId,
                                                                    pm => pm.ManufacturerId,
                                                                    (M, pm) => new { M, pm })
                                                                   .Where(m => m.pm.ProductId == productId)
                                                                   .Select(m => m.M.SpeedTabItemId)
                                                                   .Distinct().ToListAsync();
                spts.AddRange(smpis);
            }

            // Deduplicated so each item is matched once by the Contains filter below.
            spts = spts.Distinct().ToList();
            // This and the following steps only compose the query; nothing runs against the
            // database until ToListAsync.
            var speedTab = speedTabItemMapRepository.Table.Where(s => spts.Contains(s.Id) &&
                                                                            s.Published &&
                                                                            !s.Deleted);
            // A null start or end leaves that side open. Otherwise the start must be strictly
            // before now and the end strictly after, both in UTC.
            speedTab = speedTab.Where(s => (!s.DatenStartUtc.HasValue || s.DatenStartUtc.Value < DateTime.UtcNow) &&
                                           (!s.DatenEndUtc.HasValue || s.DatenEndUtc.Value > DateTime.UtcNow));

            var customer = await _workContext.GetCurrentCustomerAsync();
            // Restricts items to those the current customer may see under ACL, then to those
            // mapped to the current store.
            speedTab = await _aclService.ApplyAcl<SpeedTabItem>(speedTab, customer);
            speedTab = await _storeMappingService.ApplyStoreMapping<SpeedTabItem>(speedTab, store.Id);
            // Ordering by Id after DisplayOrder keeps the order fixed when display orders tie.
            speedTab = speedTab.OrderBy(s => s.DisplayOrder).ThenBy(s => s.Id);
            var res = await speedTab.ToListAsync();

            foreach (var tab in res)
            {
                // Title and Body come from localized values for the working language. Passing true
                // as the default-value flag falls back to the stored value when no localized one
                // exists.
                tabs.Add(new SimpleTab
                {
                    Id = tab.Id,
                    SystemName = $"speedtab_{tab.Id}",
                    TabType = SpeedTabType.Simple,
                    UseAjax = tab.UseAjax,
                    Title = await _localizationService.GetLocalizedAsync(tab, x => x.Title, language.Id, true, true),
                    Body = await _localizationService.GetLocalizedAsync(tab, x => x.Body, language.Id, true, true),
                    CSSStyle = tab.CSSStyle,
                    DisplayOrder = tab.DisplayOrder
                });
            }
            return tabs;
        }
    }
}
