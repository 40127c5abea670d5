using MelveVo.Plugin.Misc.SpeedTab.Models;
using Nop.Core.Domain.Catalog;

namespace MelveVo.Plugin.Misc.SpeedTab.Factories;

/// <summary>
/// Represents the product tab model factory
/// </summary>
public interface IProductTabModelFactory
{
    Task<ProductTabModel> PrepareProductTabModelAsync(ProductTabModel model, Product product);
}
