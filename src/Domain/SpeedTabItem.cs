using System;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Services.Themes;

namespace MelveVo.Plugin.Misc.SpeedTab.Domain;

/// <summary>
/// Represents a speedtab
/// </summary>
public class SpeedTabItem : BaseEntity, ILocalizedEntity, IAclSupported, IStoreMappingSupported
{
    /// <summary>
    /// Gets or sets the name
    /// </summary>
    public string Name { get; set; }

    public string AdminComment { get; set; }

    /// <summary>
    /// Gets or sets the title
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// Gets or sets the body
    /// </summary>
    public string Body { get; set; }

    /// <summary>
    /// Gets or sets the CSSstyle
    /// </summary>
    public string CSSStyle { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether entity is published
    /// </summary>
    public bool Published { get; set; }

    public bool UseAjax { get; set; }

    public bool ShowForAllProducts { get; set; }

    /// <summary>
    /// Gets or sets the display order. This value is used when sorting speedtabs
    /// </summary>
    public int DisplayOrder { get; set; }

    /// <summary>
    /// Gets or sets the start date and time
    /// </summary>
    public DateTime? DatenStartUtc { get; set; }

    /// <summary>
    /// Gets or sets the end date and time
    /// </summary>
    public DateTime? DatenEndUtc { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the rule/ speedtab  has been restricted to some stores
    /// </summary>
    public bool LimitedToStores { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the rule has been restricted to some customer roles
    /// </summary>
    public bool SubjectToAcl { get; set; }

    public bool HasProducts { get; set; }

    public bool HasCategories { get; set; }

    public bool HasManufacturers { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether entity has been deleted
    /// </summary>
    public bool Deleted { get; set; }
}
