namespace MelveVo.Plugin.Misc.SpeedTab.Domain;

/// <summary>
/// Represents the kind of a tab shown on the product page
/// </summary>
public enum SpeedTabType
{
    Simple,
    Description,
    ContactUs,
    ProductReviews,
    ProductSpecifications,
    RelatedProducts
}
