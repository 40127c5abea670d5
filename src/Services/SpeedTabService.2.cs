/*
 * Stores and queries speed tab items and their links to products, categories and manufacturers
 * through four repositories. Item searches narrow the item table by text, published and deleted
 * flags, and by link rows through subqueries, then sort by descending Id and page the result. Each
 * link insert or delete loads the owning item, writes the link row, and then keeps the item's
 * HasProducts, HasCategories or HasManufacturers flag in step, writing the item only when that
 * flag changes. Link rows written by other code leave those flags as they were.
 */
using Nop.Core;
using Nop.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SpeedTab.Domain;

namespace MelveVo.Plugin.Misc.SpeedTab.Services
{
    /// <summary>
    /// Speed Tab service
    /// </summary>
    public class SpeedTabService : ISpeedTabService
    {
        #region Fields

        /// <summary>
        /// Item rows are written here directly and also by every link insert and delete, which
        /// rewrite the item's Has flags.
        /// </summary>
        private readonly IRepository<MelveVo.Plugin.Misc.SpeedTab.Domain.SpeedTabItem> _speedTabItemRepository;
        /// <summary>
        /// The three link repositories each hold rows that point at an item through SpeedTabItemId.
        /// </summary>
        private readonly IRepository<MelveVo.Plugin.Misc.SpeedTab.Domain.SpeedTabProduct> _speedTabProductRepository;
        private readonly IRepository<MelveVo.Plugin.Misc.SpeedTab.Domain.SpeedTabCategory> _speedTabCategoryRepository;
        private readonly IRepository<MelveVo.Plugin.Misc.SpeedTab.Domain.SpeedTabManufacturer> _speedTabManufacturerRepository;

        #endregion

        #region Ctor

        /// <summary>
        /// Only stores the four repositories; the service keeps no other state between calls.
        /// </summary>
        public SpeedTabService(IRepository<MelveVo.Plugin.Misc.SpeedTab.Domain.SpeedTabItem> speedTabItemRepository,
            IRepository<MelveVo.Plugin.Misc.SpeedTab.Domain.SpeedTabProduct> speedTabProductRepository,
            IRepository<MelveVo.Plugin.Misc.SpeedTab.Domain.SpeedTabCategory> speedTabCategoryRepository,
            IRepository<MelveVo.Plugin.Misc.SpeedTab.Domain.SpeedTabManufacturer> speedTabManufacturerRepository)
        {
            _speedTabItemRepository = speedTabItemRepository;
            _speedTabProductRepository = speedTabProductRepository;
            _speedTabCategoryRepository = speedTabCategoryRepository;
            _speedTabManufacturerRepository = speedTabManufacturerRepository;
        }

        #endregion

        #region Methods

        #region Speed Tab Item

        /// <summary>
        /// Gets all Speed Tab Items
        /// </summary>
        /// <returns>Speed Tab Items</returns>
        public virtual async Task<IPagedList<SpeedTabItem>> GetAllSpeedTabItemsAsync(string name = "", string adminComment = "",
            int productId = 0, int categoryId = 0, int manufacturerId = 0, int pageIndex = 0,
            int pageSize = int.MaxValue - 1, bool showHidden = false)
        {
            // Turns an explicit int.MaxValue into int.MaxValue - 1, the default, so both ways of
            // asking for everything reach the pager as the same page size.
            if (pageSize == int.MaxValue) pageSize = int.MaxValue - 1;
            var query = _speedTabItemRepository.Table;
            // A null, empty or whitespace name applies no filter; otherwise any item whose Name
            // contains the text as a substring is kept.
            if (!string.IsNullOrWhiteSpace(name))
                query = query.Where(s => s.Name.Contains(name));
            // Once an adminComment filter is given, items with a blank or missing AdminComment are
            // always excluded.
            if (!string.IsNullOrWhiteSpace(adminComment))
                query = query.Where(s =>
                    (!string.IsNullOrWhiteSpace(s.AdminComment)) && (s.AdminComment.Contains(adminComment)));
            // With showHidden true, unpublished items are returned as well.
            if (!showHidden)
                query = query.Where(s => s.Published);
            // Items flagged Deleted are excluded whatever showHidden says.
            query = query.Where(s => !s.Deleted);
            if (productId > 0)
            {
                // This subquery is only composed here and is not executed on its own; it becomes
                // part of the item query below.
                var speedTabProductQuery = from sprd in _speedTabProductRepository.Table
                                  where sprd.ProductId == productId
                                  select sprd;
                // Any tests for at least one matching link, so an item linked to the same product
                // twice still appears once.
                query = query.Where(s => speedTabProductQuery.Any(sprd => sprd.SpeedTabItemId == s.Id));
            }
            // The link filters combine with AND, so productId 5 with categoryId 3 keeps only items
            // linked to both product 5 and category 3.
            if (categoryId > 0)
            {
                var speedTabCategoryQuery = from scat in _speedTabCategoryRepository.Table
                                        where scat.CategoryId == categoryId
                                        select scat;
                query = query.Where(s => speedTabCategoryQuery.Any(scat => scat.SpeedTabItemId == s.Id));
            }
            if (manufacturerId > 0)
            {
                var speedTabManufacturerQuery = from smfg in _speedTabManufacturerRepository.Table
                                          where smfg.ManufacturerId == manufacturerId
                                          select smfg;
                query = query.Where(s => speedTabManufacturerQuery.Any(smfg => smfg.SpeedTabItemId == s.Id));
            }
            // Descending Id gives the pager a fixed order, so pages do not overlap or skip rows
            // between calls.
            query = query.OrderByDescending(x => x.Id);
            // pageIndex starts at zero, so pageIndex 2 with pageSize 10 returns the 21st to 30th
            // items of the ordered result.
            var speedTabItems = await query.ToPagedListAsync(pageIndex, pageSize);
            return speedTabItems;
        }

        /// <summary>
        /// Inserts a Speed Tab Item 
        /// </summary>
        /// <param name="speedTabItem">Speed Tab Item</param>
        public virtual async Task InsertSpeedTabItemAsync(SpeedTabItem speedTabItem)
        {
            // Null is rejected before the repository is reached.
            if (speedTabItem == null)
                throw new ArgumentNullException(nameof(speedTabItem));
            await _speedTabItemRepository.InsertAsync(speedTabItem);
        }

        /// <summary>
        ///  Gets a Speed Tab Item
        /// </summary>
        /// <param name="speedTabItemId">Speed Tab Item identifier</param>
        /// <returns>Speed Tab Item</returns>
        public virtual async Task<SpeedTabItem> GetSpeedTabItemByIdAsync(int speedTabItemId)
        {
            // An id of 0 means no item and returns null without a database call.
            if (speedTabItemId == 0)
                return null;
            return await _speedTabItemRepository.GetByIdAsync(speedTabItemId);
        }

        /// <summary>
        /// Updates the Speed Tab Item 
        /// </summary>
        /// <param name="speedTabItem">Speed Tab Item</param>
        public virtual async Task UpdateSpeedTabItemAsync(SpeedTabItem speedTabItem)
        {
            if (speedTabItem == null)
                throw new ArgumentNullException(nameof(speedTabItem));
            await _speedTabItemRepository.UpdateAsync(speedTabItem);
        }

        /// <summary>
        /// Deletes a Speed Tab Item
        /// </summary>
        /// <param name="speedTabItem">Speed Tab Item</param>
        public virtual async Task DeleteSpeedTabItemAsync(SpeedTabItem speedTabItem)
        {
            if (speedTabItem == null)
                throw new ArgumentNullException(nameof(speedTabItem));
            // Only the item row is deleted; its product, category and manufacturer link rows are
            // not touched here.
            await _speedTabItemRepository.DeleteAsync(speedTabItem);
        }

        #endregion

        #region Speed Tab Product 

        /// <summary>
        /// Gets Speed Tab Products by Speed Tab Item identifier
        /// </summary>
        /// <param name="speedTabItemId">Speed Tab Item identifier</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <returns>Speed Tab Products</returns>
        public virtual async Task<IPagedList<SpeedTabProduct>> GetSpeedTabProductsBySpeedTabItemIdAsync(int speedTabItemId, int pageIndex, int pageSize)
        {
            // The lambda narrows the link table to one item; no explicit ordering is added before
            // paging.
            return await _speedTabProductRepository.GetAllPagedAsync(query =>
            {
                return query.Where(sprd => sprd.SpeedTabItemId == speedTabItemId);
            }, pageIndex, pageSize);
        }

        /// <summary>
        /// Gets a Speed Tab Product
        /// </summary>
        /// <param name="speedTabProductId">Speed Tab Product identifier</param>
        /// <returns>Speed Tab Product</returns>
        public virtual async Task<SpeedTabProduct> GetSpeedTabProductByIdAsync(int speedTabProductId)
        {
            if (speedTabProductId == 0)
                return null;
            return await _speedTabProductRepository.GetByIdAsync(speedTabProductId);
        }

        /// <summary>
        /// Deletes a Speed Tab Product
        /// </summary>
        /// <param name="speedTabProduct">Speed Tab Product</param>
        public virtual async Task DeleteSpeedTabProductAsync(SpeedTabProduct speedTabProduct)
        {
            // Null is rejected before the owning item is loaded.
            if (speedTabProduct == null)
                throw new ArgumentNullException(nameof(speedTabProduct));
            // The owning item is loaded before the delete, so the link's SpeedTabItemId must name
            // an existing item.
            var speedTabItem = await GetSpeedTabItemByIdAsync(speedTabProduct.SpeedTabItemId);
            // The link is deleted before the Any check below, so the removed row is not counted as
            // a remaining link.
            await _speedTabProductRepository.DeleteAsync(speedTabProduct);
            // When HasProducts is already false, no recount or item update is done.
            if (speedTabItem.HasProducts)
            {
                // For an item with two product links, deleting the first leaves one, so Any is
                // true and the flag stays; deleting the second leaves none, so HasProducts is
                // cleared and the item is saved.
                if (!(await _speedTabProductRepository.Table.AnyAsync(s => s.SpeedTabItemId == speedTabItem.Id)))
                {
                    speedTabItem.HasProducts = false;
                    await UpdateSpeedTabItemAsync(speedTabItem);
                }
            }
        }

        /// <summary>
        /// Inserts a Speed Tab Product 
        /// </summary>
        /// <param name="speedTabProduct">Speed Tab Product</param>
        public virtual async Task InsertSpeedTabProductAsync(SpeedTabProduct speedTabProduct)
        {
            if (speedTabProduct == null)
                throw new ArgumentNullException(nameof(speedTabProduct));
            // The owning item must exist, since its HasProducts flag is read after the insert.
            var speedTabItem = await GetSpeedTabItemByIdAsync(speedTabProduct.SpeedTabItemId);
            await _speedTabProductRepository.InsertAsync(speedTabProduct);
            // Only the item's first product link changes the flag; later inserts return here
            // without writing the item.
            if (speedTabItem.HasProducts) return;
            speedTabItem.HasProducts = true;
            await UpdateSpeedTabItemAsync(speedTabItem);
        }

        /// <summary>
        /// Updates the Speed Tab Product 
        /// </summary>
        /// <param name="speedTabProduct">Speed Tab Product</param>
        public virtual async Task UpdateSpeedTabProductAsync(SpeedTabProduct speedTabProduct)
        {
            // Only the link row is written; no item flag is recomputed, even if SpeedTabItemId was
            // changed.
            if (speedTabProduct == null)
                throw new ArgumentNullException(nameof(speedTabProduct));
            await _speedTabProductRepository.UpdateAsync(speedTabProduct);
        }

        #endregion

        #region Speed Tab Category

        /// <summary>
        /// Gets Speed Tab Categories by Speed Tab Item identifier
        /// </summary>
        /// <param name="speedTabItemId">Speed Tab Item identifier</param>
        /// <returns>Speed Tab Categories</returns>
        public virtual async Task<IList<SpeedTabCategory>> GetSpeedTabCategoriesBySpeedTabItemIdAsync(int speedTabItemId)
        {
            // An id of 0 returns an empty list without a query; unlike the product lookup, this
            // returns every matching link unpaged.
            if (speedTabItemId == 0)
                return new List<SpeedTabCategory>();

            return await _speedTabCategoryRepository.Table
                              .Where(w => w.SpeedTabItemId == speedTabItemId).ToListAsync();
        }

        /// <summary>
        /// Gets a Speed Tab Category
        /// </summary>
        /// <param name="speedTabCategoryId">Speed Tab Category identifier</param>
        /// <returns>Speed Tab Category</returns>
        public virtual async Task<SpeedTabCategory> GetSpeedTabCategoryByIdAsync(int speedTabCategoryId)
        {
            // An id of 0 returns null without a database call.
            if (speedTabCategoryId == 0)
                return null;
            return await _speedTabCategoryRepository.GetByIdAsync(speedTabCategoryId);
        }

        /// <summary>
        /// Deletes Speed Tab Category
        /// </summary>
        /// <param name="speedTabCategory">Speed Tab Category</param>
        public virtual async Task DeleteSpeedTabCategoryAsync(SpeedTabCategory speedTabCategory)
        {
            if (speedTabCategory == null)
                throw new ArgumentNullException(nameof(speedTabCategory));
            // Loaded before the delete, so the link's SpeedTabItemId must name an existing item.
            var speedTabItem = await GetSpeedTabItemByIdAsync(speedTabCategory.SpeedTabItemId);
            // Deleting first means the following Any sees only the links that remain.
            await _speedTabCategoryRepository.DeleteAsync(speedTabCategory);
            if (speedTabItem.HasCategories)
            {
                // HasCategories is cleared only when this was the item's last category link.
                if (!(await _speedTabCategoryRepository.Table.AnyAsync(s => s.SpeedTabItemId == speedTabItem.Id)))
                {
                    speedTabItem.HasCategories = false;
                    await UpdateSpeedTabItemAsync(speedTabItem);
                }
            }
        }

        /// <summary>
        /// Inserts a Speed Tab Category 
        /// </summary>
        /// <param name="speedTabCategory">Speed Tab Category</param>
        public virtual async Task InsertSpeedTabCategoryAsync(SpeedTabCategory speedTabCategory)
        {
            if (speedTabCategory == null)
                throw new ArgumentNullException(nameof(speedTabCategory));
            // The owning item must exist, since its HasCategories flag is read after the insert.
            var speedTabItem = await GetSpeedTabItemByIdAsync(speedTabCategory.SpeedTabItemId);
            await _speedTabCategoryRepository.InsertAsync(speedTabCategory);
            // When the flag is already set, the item row is not written again.
            if (speedTabItem.HasCategories) return;
            speedTabItem.HasCategories = true;
            await UpdateSpeedTabItemAsync(speedTabItem);
        }

        /// <summary>
        /// Updates the Speed Tab Category 
        /// </summary>
        /// <param name="speedTabCategory">Speed Tab Category</param>
        public virtual async Task UpdateSpeedTabCategoryAsync(SpeedTabCategory speedTabCategory)
        {
            // Only the link row is written; the item's HasCategories flag is left as it is.
            if (speedTabCategory == null)
                throw new ArgumentNullException(nameof(speedTabCategory));
            await _speedTabCategoryRepository.UpdateAsync(speedTabCategory);
        }

        #endregion

        #region Speed Tab Manufacturer 

        /// <summary>
        /// Gets Speed Tab Manufacturers by Speed Tab Item identifier
        /// </summary>
        /// <param name="speedTabItemId">Speed Tab Item identifier</param>
        /// <returns>Speed Tab Manufacturers</returns>
        public virtual async Task<IList<SpeedTabManufacturer>> GetSpeedTabManufacturersBySpeedTabItemIdAsync(int speedTabItemId)
        {
            // An id of 0 returns an empty list without a query; other ids return all matching
            // links unpaged.
            if (speedTabItemId == 0)
                return new List<SpeedTabManufacturer>();

            return await _speedTabManufacturerRepository.Table
                              .Where(w => w.SpeedTabItemId == speedTabItemId).ToListAsync();
        }

        /// <summary>
        /// Gets a Speed Tab Manufacturer
        /// </summary>
        /// <param name="speedTabManufacturerId">Speed Tab Manufacturer identifier</param>
        /// <returns>Speed Tab Manufacturer</returns>
        public virtual async Task<SpeedTabManufacturer> GetSpeedTabManufacturerByIdAsync(int speedTabManufacturerId)
        {
            // An id of 0 returns null without a database call.
            if (speedTabManufacturerId == 0)
                return null;
            return await _speedTabManufacturerRepository.GetByIdAsync(speedTabManufacturerId);
        }

        /// <summary>
        /// Deletes a Speed Tab Manufacturer
        /// </summary>
        /// <param name="speedTabManufacturer">Speed Tab Manufacturer</param>
        public virtual async Task DeleteSpeedTabManufacturerAsync(SpeedTabManufacturer speedTabManufacturer)
        {
            if (speedTabManufacturer == null)
                throw new ArgumentNullException(nameof(speedTabManufacturer));
            // Loaded before the delete, so the link's SpeedTabItemId must name an existing item.
            var speedTabItem = await GetSpeedTabItemByIdAsync(speedTabManufacturer.SpeedTabItemId);
            // Deleting first means the following Any counts only the links that remain.
            await _speedTabManufacturerRepository.DeleteAsync(speedTabManufacturer);
            if (speedTabItem.HasManufacturers)
            {
                // HasManufacturers is cleared only when no manufacturer link for this item is
                // left.
                if (!(await _speedTabManufacturerRepository.Table.AnyAsync(s => s.SpeedTabItemId == speedTabItem.Id)))
                {
                    speedTabItem.HasManufacturers = false;
                    await UpdateSpeedTabItemAsync(speedTabItem);
                }
            }
        }

        /// <summary>
        /// Inserts a Speed Tab Manufacturer 
        /// </summary>
        /// <param name="speedTabManufacturer">Speed Tab Manufacturer</param>
        public virtual async Task InsertSpeedTabManufacturerAsync(SpeedTabManufacturer speedTabManufacturer)
        {
            if (speedTabManufacturer == null)
                throw new ArgumentNullException(nameof(speedTabManufacturer));
            // The owning item must exist, since its HasManufacturers flag is read after the
            // insert.
            var speedTabItem = await GetSpeedTabItemByIdAsync(speedTabManufacturer.SpeedTabItemId);
            await _speedTabManufacturerRepository.InsertAsync(speedTabManufacturer);
            // Only the item's first manufacturer link sets the flag and saves the item.
            if (speedTabItem.HasManufacturers) return;
            speedTabItem.HasManufacturers = true;
            await UpdateSpeedTabItemAsync(speedTabItem);
        }

        /// <summary>
        /// Updates the Speed Tab Manufacturer 
        /// </summary>
        /// <param name="speedTabManufacturer">Speed Tab Manufacturer</param>
        public virtual async Task UpdateSpeedTabManufacturerAsync(SpeedTabManufacturer speedTabManufacturer)
        {
            // Only the link row is written; the item's HasManufacturers flag is not recomputed.
            if (speedTabManufacturer == null)
                throw new ArgumentNullException(nameof(speedTabManufacturer));
            await _speedTabManufacturerRepository.UpdateAsync(speedTabManufacturer);
        }
        #endregion
        #endregion
    }
}
