using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using Nop.Core;
using Nop.Data;

namespace MelveVo.Plugin.Misc.SpeedTab.Services;

public class SpeedTabService : ISpeedTabService
{
    #region Fields

    private readonly IRepository<SpeedTabItem> _speedTabItemRepository;
    private readonly IRepository<SpeedTabProduct> _speedTabProductRepository;
    private readonly IRepository<SpeedTabCategory> _speedTabCategoryRepository;
    private readonly IRepository<SpeedTabManufacturer> _speedTabManufacturerRepository;

    #endregion
    #region Ctor

    public SpeedTabService(IRepository<SpeedTabItem> speedTabItemRepository,
        IRepository<SpeedTabProduct> speedTabProductRepository,
        IRepository<SpeedTabCategory> speedTabCategoryRepository,
        IRepository<SpeedTabManufacturer> speedTabManufacturerRepository)
    {
        _speedTabItemRepository = speedTabItemRepository;
        _speedTabProductRepository = speedTabProductRepository;
        _speedTabCategoryRepository = speedTabCategoryRepository;
        _speedTabManufacturerRepository = speedTabManufacturerRepository;
    }

    #endregion

    #region SpeedTabItems

    /// <summary>
    /// Gets a speed tab item records
    /// </summary>
    /// <param name="name">Name to filter</param>
    /// <param name="adminComment">Admin comment to filter</param>
    /// <param name="productId">Product identifier to filter</param>
    /// <param name="categoryId">Category identifier to filter</param>
    /// <param name="manufacturerId">Manufacturer identifier to filter</param>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <param name="showHidden">Whether to show hidden speed tab item items (not published)</param>
    /// <returns>A task containing the paged list of speed tab item items</returns>
    public virtual async Task<IPagedList<SpeedTabItem>> GetAllSpeedTabItemsAsync(string name = "",
        string adminComment = "",
        int productId = 0,
        int categoryId = 0,
        int manufacturerId = 0,
        int pageIndex = 0,
        int pageSize = int.MaxValue - 1,
        bool showHidden = false)
    {
        if (pageSize == int.MaxValue)
            pageSize = int.MaxValue - 1;

        var speedTabItems = _speedTabItemRepository.Table;

        if (!string.IsNullOrWhiteSpace(name))
            speedTabItems = speedTabItems.Where(speedTabItem =>
                speedTabItem.Name.Contains(name));

        if (!string.IsNullOrWhiteSpace(adminComment))
            speedTabItems = speedTabItems.Where(speedTabItem =>
                !string.IsNullOrWhiteSpace(speedTabItem.AdminComment) && speedTabItem.AdminComment.Contains(adminComment));

        if (!showHidden)
            speedTabItems = speedTabItems.Where(speedTabItem =>
                speedTabItem.Published);

        speedTabItems = speedTabItems.Where(speedTabItem =>
            !speedTabItem.Deleted);

        if (productId > 0)
        {
            var speedTabProductQuery = _speedTabProductRepository.Table
                .Where(speedTabProduct => speedTabProduct.ProductId == productId);

            speedTabItems = speedTabItems.Where(speedTabItem =>
                speedTabProductQuery.Any(speedTabProduct =>
                speedTabProduct.SpeedTabItemId == speedTabItem.Id));
        }

        if (categoryId > 0)
        {
            var speedTabCategoryQuery = _speedTabCategoryRepository.Table
                .Where(speedTabCategory => speedTabCategory.CategoryId == categoryId);

            speedTabItems = speedTabItems.Where(speedTabItem =>
                speedTabCategoryQuery.Any(speedTabCategory =>
                speedTabCategory.SpeedTabItemId == speedTabItem.Id));
        }

        if (manufacturerId > 0)
        {
            var speedTabManufacturerQuery = _speedTabManufacturerRepository.Table
                .Where(speedTabManufacturer => speedTabManufacturer.ManufacturerId == manufacturerId);

            speedTabItems = speedTabItems.Where(speedTabItem =>
                speedTabManufacturerQuery.Any(speedTabManufacturer =>
                speedTabManufacturer.SpeedTabItemId == speedTabItem.Id));
        }

        return await speedTabItems.OrderByDescending(speedTabItem => speedTabItem.Id)
            .ToPagedListAsync(pageIndex, pageSize);
    }

    /// <summary>
    /// Inserts a speed tab item for product, category and manufacturer map
    /// </summary>
    /// <param name="speedTabItem">Speed tab item record</param>
    public virtual async Task InsertSpeedTabItemAsync(SpeedTabItem speedTabItem)
    {
        if (speedTabItem is null)
            throw new ArgumentNullException(nameof(speedTabItem));

        await _speedTabItemRepository.InsertAsync(speedTabItem);
    }

    /// <summary>
    /// Gets a speed tab item map
    /// </summary>
    /// <param name="speedTabItemId">Speed tab item record identifier</param>
    /// <returns>A task containing the speed tab item map</returns>
    public virtual async Task<SpeedTabItem?> GetSpeedTabItemByIdAsync(int speedTabItemId)
    {
        if (speedTabItemId == 0)
            return null;

        return await _speedTabItemRepository.GetByIdAsync(speedTabItemId);
    }

    /// <summary>
    /// Update the speed tab item for product, category and manufacturer map
    /// </summary>
    /// <param name="speedTabItem">Speed tab item</param>
    public virtual async Task UpdateSpeedTabItemAsync(SpeedTabItem speedTabItem)
    {
        if(speedTabItem is null)
            throw new ArgumentNullException(nameof(speedTabItem));

        await _speedTabItemRepository.UpdateAsync(speedTabItem);
    }

    /// <summary>
    /// Deletes a speed tab item for product, category and manufacturer map
    /// </summary>
    /// <param name="speedTabItem">Speed tab item</param>
    public virtual async Task DeleteSpeedTabItemAsync(SpeedTabItem speedTabItem)
    {
        if (speedTabItem is null)
            throw new ArgumentNullException(nameof(speedTabItem));

        await _speedTabItemRepository.DeleteAsync(speedTabItem);
    }
    #endregion

    #region SpeedTabProduct
    /// <summary>
    /// Gets a speed tab product map by speed tab item identifier
    /// </summary>
    /// <param name="speedTabItemId">Speed tab item record identifier</param>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>A task containing the speed tab product map</returns>
    public virtual async Task<IPagedList<SpeedTabProduct>> GetSpeedTabProductsBySpeedTabItemIdAsync(int speedTabItemId, int pageIndex, int pageSize)
    {
        return await _speedTabProductRepository.GetAllPagedAsync(query =>
        {
            return query.Where(speedTabProduct => speedTabProduct.SpeedTabItemId == speedTabItemId);
        }, pageIndex, pageSize);
    }

    /// <summary>
    /// Gets a speed tab product map by identifier
    /// </summary>
    /// <param name="speedTabProductId">Speed tab record identifier</param>
    /// <returns>A task containing the speed tab product map</returns>
    public virtual async Task<SpeedTabProduct?> GetSpeedTabProductByIdAsync(int speedTabProductId)
    {
        if (speedTabProductId == 0)
            return null;

        return await _speedTabProductRepository.GetByIdAsync(speedTabProductId);
    }

    /// <summary>
    /// Deletes a speed tab product for product, category and manufacturer map
    /// </summary>
    /// <param name="speedTabProduct">Speed tab product</param>
    public virtual async Task DeleteSpeedTabProductAsync(SpeedTabProduct speedTabProduct)
    {
        if (speedTabProduct is null)
            throw new ArgumentNullException(nameof(speedTabProduct));

        var speedTabItem = await GetSpeedTabItemByIdAsync(speedTabProduct.SpeedTabItemId);

        await _speedTabProductRepository.DeleteAsync(speedTabProduct);

        if (speedTabItem.HasProducts)
        {
            var speedTabProductQuery = _speedTabProductRepository.Table
                .Where(speedTabProduct => speedTabProduct.SpeedTabItemId == speedTabItem.Id);

            if (!await speedTabProductQuery.AnyAsync())
            {
                speedTabItem.HasProducts = false;

                await UpdateSpeedTabItemAsync(speedTabItem);
            }
        }
    }

    /// <summary>
    /// Inserts a speed tab product for product, category and manufacturer map
    /// </summary>
    /// <param name="speedTabProduct">Speed tab product</param>
    public virtual async Task InsertSpeedTabProductAsync(SpeedTabProduct speedTabProduct)
    {
        if (speedTabProduct is null)
            throw new ArgumentNullException(nameof(speedTabProduct));

        var speedTabItem = await GetSpeedTabItemByIdAsync(speedTabProduct.SpeedTabItemId);

        await _speedTabProductRepository.InsertAsync(speedTabProduct);

        if (!speedTabItem.HasProducts)
        {
            speedTabItem.HasProducts = true;

            await UpdateSpeedTabItemAsync(speedTabItem);
        }
    }

    /// <summary>
    /// Inserts a speed tab product for product, category and manufacturer map
    /// </summary>
    /// <param name="speedTabProducts">Speed tab products</param>
    public virtual async Task InsertSpeedTabProductsAsync(IList<SpeedTabProduct> speedTabProducts)
    {
        if (speedTabProducts is null)
            throw new ArgumentNullException(nameof(speedTabProducts));

        if (!speedTabProducts.Any())
            return;

        await _speedTabProductRepository.InsertAsync(speedTabProducts);

        foreach (var speedTabItemId in speedTabProducts.Select(speedTabProduct => speedTabProduct.SpeedTabItemId).Distinct())
        {
            var speedTabItem = await GetSpeedTabItemByIdAsync(speedTabItemId);

            if (speedTabItem != null && !speedTabItem.HasProducts)
            {
                speedTabItem.HasProducts = true;

                await UpdateSpeedTabItemAsync(speedTabItem);
            }
        }
    }

    /// <summary>
    /// Deletes a speed tab product for product, category and manufacturer map
    /// </summary>
    /// <param name="speedTabProducts">Speed tab products</param>
    public virtual async Task DeleteSpeedTabProductsAsync(IList<SpeedTabProduct> speedTabProducts)
    {
        if (speedTabProducts is null)
            throw new ArgumentNullException(nameof(speedTabProducts));

        if (!speedTabProducts.Any())
            return;

        await _speedTabProductRepository.DeleteAsync(speedTabProducts);

        foreach (var speedTabItemId in speedTabProducts.Select(speedTabProduct => speedTabProduct.SpeedTabItemId).Distinct())
        {
            var speedTabItem = await GetSpeedTabItemByIdAsync(speedTabItemId);

            if (speedTabItem is not null && speedTabItem.HasProducts)
            {
                var speedTabProductQuery = _speedTabProductRepository.Table
                    .Where(speedTabProduct => speedTabProduct.SpeedTabItemId == speedTabItem.Id);

                if (!await speedTabProductQuery.AnyAsync())
                {
                    speedTabItem.HasProducts = false;

                    await UpdateSpeedTabItemAsync(speedTabItem);
                }
            }
        }
    }

    /// <summary>
    /// Update the products for speed tab item map
    /// </summary>
    /// <param name="speedTabProduct">Speed tab product</param>
    public virtual async Task UpdateSpeedTabProductAsync(SpeedTabProduct speedTabProduct)
    {
        if (speedTabProduct is null)
            throw new ArgumentNullException(nameof(speedTabProduct));

        await _speedTabProductRepository.UpdateAsync(speedTabProduct);
    }
    #endregion

    #region SpeedTabCategory

    /// <summary>
    /// Gets a speed tab category map by speed tab item identifier
    /// </summary>
    /// <param name="speedTabItemId">Speed tab item record identifier</param>
    /// <returns>A task containing the speed tab category map</returns>
    public virtual async Task<IList<SpeedTabCategory>> GetSpeedTabCategoriesBySpeedTabItemIdAsync(int speedTabItemId)
    {
        if (speedTabItemId == 0)
            return [];

        return await _speedTabCategoryRepository.Table.Where(speedTabCategory => speedTabCategory.SpeedTabItemId == speedTabItemId).ToListAsync();
    }

    /// <summary>
    /// Gets a speed tab category map by identifier
    /// </summary>
    /// <param name="speedTabCategoryId">Speed tab record identifier</param>
    /// <returns>A task containing the speed tab category map</returns>
    public virtual async Task<SpeedTabCategory?> GetSpeedTabCategoryByIdAsync(int speedTabCategoryId)
    {
        if (speedTabCategoryId == 0)
            return null;

        return await _speedTabCategoryRepository.GetByIdAsync(speedTabCategoryId);
    }

    /// <summary>
    /// Deletes a speed tab category for product, category and manufacturer map
    /// </summary>
    /// <param name="speedTabCategory">Speed tab category</param>
    public virtual async Task DeleteSpeedTabCategoryAsync(SpeedTabCategory speedTabCategory)
    {
        if (speedTabCategory is null)
            throw new ArgumentNullException(nameof(speedTabCategory));

        var speedTabItem = await GetSpeedTabItemByIdAsync(speedTabCategory.SpeedTabItemId);

        await _speedTabCategoryRepository.DeleteAsync(speedTabCategory);

        if (speedTabItem.HasCategories)
        {
            var speedTabCategoryQuery = _speedTabCategoryRepository.Table
                .Where(speedTabCategory => speedTabCategory.SpeedTabItemId == speedTabItem.Id);

            if (!await speedTabCategoryQuery.AnyAsync())
            {
                speedTabItem.HasCategories = false;

                await UpdateSpeedTabItemAsync(speedTabItem);
            }
        }
    }

    /// <summary>
    /// Inserts a speed tab category for product, category and manufacturer map
    /// </summary>
    /// <param name="speedTabCategory">Speed tab category</param>
    public virtual async Task InsertSpeedTabCategoryAsync(SpeedTabCategory speedTabCategory)
    {
        if (speedTabCategory is null)
            throw new ArgumentNullException(nameof(speedTabCategory));

        var speedTabItem = await GetSpeedTabItemByIdAsync(speedTabCategory.SpeedTabItemId);

        await _speedTabCategoryRepository.InsertAsync(speedTabCategory);

        if (!speedTabItem.HasCategories)
        {
            speedTabItem.HasCategories = true;

            await UpdateSpeedTabItemAsync(speedTabItem);
        }
    }

    /// <summary>
    /// Update the category for speed tab item map
    /// </summary>
    /// <param name="speedTabCategory">Speed tab category</param>
    public virtual async Task UpdateSpeedTabCategoryAsync(SpeedTabCategory speedTabCategory)
    {
        if (speedTabCategory is null)
            throw new ArgumentNullException(nameof(speedTabCategory));

        await _speedTabCategoryRepository.UpdateAsync(speedTabCategory);
    }
    #endregion

    #region SpeedTabManufacturer

    /// <summary>
    /// Gets a speed tab manufacturer map by speed tab item identifier
    /// </summary>
    /// <param name="speedTabItemId">Speed tab item record identifier</param>
    /// <returns>A task containing the speed tab manufacturer map</returns>
    public virtual async Task<IList<SpeedTabManufacturer>> GetSpeedTabManufacturersBySpeedTabItemIdAsync(int speedTabItemId)
    {
        if (speedTabItemId == 0)
            return [];

        return await _speedTabManufacturerRepository.Table.Where(speedTabManufacturer => speedTabManufacturer.SpeedTabItemId == speedTabItemId).ToListAsync();
    }

    /// <summary>
    /// Gets a speed tab manufacturer map by identifier
    /// </summary>
    /// <param name="speedTabManufacturerId">Speed tab record identifier</param>
    /// <returns>A task containing the speed tab manufacturer map</returns>
    public virtual async Task<SpeedTabManufacturer?> GetSpeedTabManufacturerByIdAsync(int speedTabManufacturerId)
    {
        if (speedTabManufacturerId == 0)
            return null;

        return await _speedTabManufacturerRepository.GetByIdAsync(speedTabManufacturerId);
    }

    /// <summary>
    /// Deletes a speed tab manufacturer for product, manufacturer and manufacturer map
    /// </summary>
    /// <param name="speedTabManufacturer">Speed tab manufacturer</param>
    public virtual async Task DeleteSpeedTabManufacturerAsync(SpeedTabManufacturer speedTabManufacturer)
    {
        if (speedTabManufacturer is null)
            throw new ArgumentNullException(nameof(speedTabManufacturer));

        var speedTabItem = await GetSpeedTabItemByIdAsync(speedTabManufacturer.SpeedTabItemId);

        await _speedTabManufacturerRepository.DeleteAsync(speedTabManufacturer);

        if (speedTabItem.HasManufacturers)
        {
            var speedTabManufacturerQuery = _speedTabManufacturerRepository.Table
                .Where(speedTabManufacturer => speedTabManufacturer.SpeedTabItemId == speedTabItem.Id);

            if (!await speedTabManufacturerQuery.AnyAsync())
            {
                speedTabItem.HasManufacturers = false;

                await UpdateSpeedTabItemAsync(speedTabItem);
            }
        }
    }

    /// <summary>
    /// Inserts a speed tab manufacturer for product, manufacturer and manufacturer map
    /// </summary>
    /// <param name="speedTabManufacturer">Speed tab manufacturer</param>
    public virtual async Task InsertSpeedTabManufacturerAsync(SpeedTabManufacturer speedTabManufacturer)
    {
        if (speedTabManufacturer is null)
            throw new ArgumentNullException(nameof(speedTabManufacturer));

        var speedTabItem = await GetSpeedTabItemByIdAsync(speedTabManufacturer.SpeedTabItemId);

        await _speedTabManufacturerRepository.InsertAsync(speedTabManufacturer);

        if (!speedTabItem.HasManufacturers)
        {
            speedTabItem.HasManufacturers = true;

            await UpdateSpeedTabItemAsync(speedTabItem);
        }
    }

    /// <summary>
    /// Update the manufacturer for speed tab item map
    /// </summary>
    /// <param name="speedTabManufacturer">Speed tab manufacturer</param>
    public virtual async Task UpdateSpeedTabManufacturerAsync(SpeedTabManufacturer speedTabManufacturer)
    {
        if(speedTabManufacturer is null)
            throw new ArgumentNullException(nameof(speedTabManufacturer));

        await _speedTabManufacturerRepository.UpdateAsync(speedTabManufacturer);
    }
    #endregion

}
