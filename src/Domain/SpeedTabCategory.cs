/*
 * Links one speed tab to one category, holding both ids as plain integers with no navigation
 * properties.
 */
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using MelveVo.Plugin.Misc.SpeedTab.Models.Admin;
using MelveVo.Plugin.Misc.SpeedTab.Services;

namespace MelveVo.Plugin.Misc.SpeedTab.Domain;

/// <summary>
/// SimpleTab Category
/// </summary>
public class SpeedTabCategory : BaseEntity
{
    /// <summary>
    /// Refers to the Id of the owning SpeedTabItem.
    /// </summary>
    public int SpeedTabItemId { get; set; }
    public int CategoryId { get; set; }
}
