/*
 * Linear lookups that return the first mapping in a list whose entity id and speed tab item id
 * both match the arguments, or null when none matches.
 */
using MelveVo.Plugin.Misc.SpeedTab.Domain;

namespace MelveVo.Plugin.Misc.SpeedTab.Services;

/// <summary>   
/// Represents helper extensions   
/// </summary>  
public static class SpeedTabExtensions
{
    #region Methods 

    /// <summary>
    /// Scans in list order, so if there are duplicates the earliest matching mapping wins. An empty
    /// list returns null, and a null list throws when enumerated.
    /// </summary>
    public static SpeedTabProduct FindSpeedTabProduct(this IList<SpeedTabProduct> source, int productId, int speedTabItemId)
    {
        foreach (var item in source)
            if (item.ProductId == productId && item.SpeedTabItemId == speedTabItemId)
                return item;

        return null;
    }

    public static SpeedTabCategory FindSpeedTabCategory(this IList<SpeedTabCategory> source, int categoryId, int speedTabItemId)
    {
        foreach (var item in source)
            if (item.CategoryId == categoryId && item.SpeedTabItemId == speedTabItemId)
                return item;

        return null;
    }

    public static SpeedTabManufacturer FindSpeedTabManufacturer(this IList<SpeedTabManufacturer> source, int manufacturerId, int speedTabItemId)
    {
        foreach (var item in source)
            if (item.ManufacturerId == manufacturerId && item.SpeedTabItemId == speedTabItemId)
                return item;

        return null;
    }

    #endregion
}
