/*
 * Links one speed tab to one manufacturer by id.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.SpeedTab.Domain;

/// <summary>
/// SimpleTab Manufacturer
/// </summary>
public class SpeedTabManufacturer : BaseEntity
{
    /// <summary>
    /// Refers to the Id of the owning SpeedTabItem.
    /// </summary>
    public int SpeedTabItemId { get; set; }

    public int ManufacturerId { get; set; }
}
