/*
 * Declares the asynchronous service contract for tab items and for the product, category and
 * manufacturer links attached to each tab. Callers look up or filter tabs first, then use a tab's
 * id to fetch its linked rows. Each kind of link has its own get-by-id, insert, update and delete
 * methods.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using Nop.Core;

namespace MelveVo.Plugin.Misc.SpeedTab.Services;

public interface ISpeedTabService
{
    /// <summary>
    /// Returns a paged list of tabs. Every filter is optional: the text filters default to empty
    /// strings, the id filters to zero, the page to the first one, the page size to one below
    /// int.MaxValue, and showHidden to false.
    /// </summary>
    Task<IPagedList<SpeedTabItem>> GetAllSpeedTabItemsAsync(string name = "", string adminComment = "",
        int productId = 0, int categoryId = 0, int manufacturerId = 0, int pageIndex = 0, int pageSize = int.MaxValue - 1, bool showHidden = false);

    Task InsertSpeedTabItemAsync(SpeedTabItem speedTabItem);

    Task<SpeedTabItem> GetSpeedTabItemByIdAsync(int speedTabItemId);

    Task UpdateSpeedTabItemAsync(SpeedTabItem speedTabItem);

    Task DeleteSpeedTabItemAsync(SpeedTabItem speedTabItem);

    /// <summary>
    /// Product links come back as an IPagedList, so callers must pass a page index and size.
    /// Category and manufacturer links, by contrast, come back as full lists.
    /// </summary>
    Task<IPagedList<SpeedTabProduct>> GetSpeedTabProductsBySpeedTabItemIdAsync(int speedTabItemId, int pageIndex, int pageSize);

    Task<SpeedTabProduct> GetSpeedTabProductByIdAsync(int speedTabProductId);

    Task DeleteSpeedTabProductAsync(SpeedTabProduct speedTabProduct);

    Task InsertSpeedTabProductAsync(SpeedTabProduct speedTabProduct);

    /// <summary>
    /// Batch forms of the single insert and delete, taking an IList so that several product links
    /// are handled in one call.
    /// </summary>
    Task InsertSpeedTabProductsAsync(IList<SpeedTabProduct> speedTabProducts);

    Task DeleteSpeedTabProductsAsync(IList<SpeedTabProduct> speedTabProducts);

    Task UpdateSpeedTabProductAsync(SpeedTabProduct speedTabProduct);

    Task<IList<SpeedTabCategory>> GetSpeedTabCategoriesBySpeedTabItemIdAsync(int speedTabItemId);

    Task<SpeedTabCategory> GetSpeedTabCategoryByIdAsync(int speedTabCategoryId);

    Task DeleteSpeedTabCategoryAsync(SpeedTabCategory speedTabCategory);

    Task InsertSpeedTabCategoryAsync(SpeedTabCategory speedTabCategory);

    Task UpdateSpeedTabCategoryAsync(SpeedTabCategory speedTabCategory);

    Task<IList<SpeedTabManufacturer>> GetSpeedTabManufacturersBySpeedTabItemIdAsync(int speedTabItemId);

    Task<SpeedTabManufacturer> GetSpeedTabManufacturerByIdAsync(int speedTabManufacturerId);

    Task DeleteSpeedTabManufacturerAsync(SpeedTabManufacturer speedTabManufacturer);

    Task InsertSpeedTabManufacturerAsync(SpeedTabManufacturer speedTabManufacturer);

    Task UpdateSpeedTabManufacturerAsync(SpeedTabManufacturer speedTabManufacturer);
}
