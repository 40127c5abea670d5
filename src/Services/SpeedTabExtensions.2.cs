/*
 * Extension lookups over in-memory lists of SpeedTab link records, each matching a product,
 * category or manufacturer ID together with a SpeedTab item ID. All three work the same way: a
 * linear scan that returns the first record whose two IDs both match, or null when none does.
 */
using System.Collections.Generic;
using MelveVo.Plugin.Misc.SpeedTab.Domain;

namespace MelveVo.Plugin.Misc.SpeedTab.Services
{
    public static class SpeedTabExtensions
    {
        /// <summary>
        /// Both IDs must match, so a record for the same product under another SpeedTab item is
        /// skipped. If duplicates exist, the earliest in list order wins, and an empty list yields
        /// null.
        /// </summary>
        public static SpeedTabProduct FindSpeedTabProduct(this IList<SpeedTabProduct> source, int productId, int speedTabItemId)
        {
            foreach (var speedTabProduct in source)
                if (speedTabProduct.ProductId == productId && speedTabProduct.SpeedTabItemId == speedTabItemId)
                    return speedTabProduct;

            return null;
        }
        /// <summary>
        /// Works like FindSpeedTabProduct, but keyed on CategoryId; a null source list throws when
        /// foreach starts.
        /// </summary>
        public static SpeedTabCategory FindSpeedTabCategory(this IList<SpeedTabCategory> source, int categoryId, int speedTabItemId)
        {
            foreach (var speedTabCategory in source)
                if (speedTabCategory.CategoryId == categoryId && speedTabCategory.SpeedTabItemId == speedTabItemId)
                    return speedTabCategory;

            return null;
        }
        /// <summary>
        /// Works like the other finders, but keyed on ManufacturerId; it takes O(n) time per call.
        /// </summary>
        public static SpeedTabManufacturer FindSpeedTabManufacturer(this IList<SpeedTabManufacturer> source, int manufacturerId, int speedTabItemId)
        {
            foreach (var speedTabManufacturer in source)
                if (speedTabManufacturer.ManufacturerId == manufacturerId && speedTabManufacturer.SpeedTabItemId == speedTabItemId)
                    return speedTabManufacturer;

            return null;
        }
    }

}
