using MelveVo.Plugin.Misc.SpeedTab.Domain;

namespace MelveVo.Plugin.Misc.SpeedTab.Services;

/// <summary>
/// Represents the service that builds the tabs of a product page
/// </summary>
public interface ISpeedTabProcessingService
{
    /// <summary>
    /// Gets the tabs shown for the product, ordered by display order
    /// </summary>
    /// <param name="productId">Product identifier</param>
    Task<IList<SimpleTab>> GetSimpleTabsAsync(int productId);
}
