// The stand-in host's public product page: prepares the product's details model from the catalog tables,
// publishes ModelPreparedEvent for it as nopCommerce does, and renders the public widget zones (view).
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Core.Events;
using Nop.Services.Localization;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Models;
using Nop.Web.Models.Catalog;

namespace Nop.Web.Controllers;

public class ProductController(IProductService productService, ISpecificationAttributeService specificationAttributeService,
    IRepository<SpecificationAttribute> specificationAttributeRepository, IRepository<ProductReview> reviewRepository,
    ILocalizationService localizationService, IEventPublisher eventPublisher) : BasePublicController
{
    public async Task<IActionResult> Details(int id)
    {
        var product = await productService.GetProductByIdAsync(id);
        // Only deleted or unpublished products give 404 here; nopCommerce also checks ACL, store
        // mapping and availability dates, and lets administrators preview unpublished products.
        if (product is null || product.Deleted || !product.Published)
            return NotFound();

        var reviews = await reviewRepository.Table.Where(r => r.ProductId == product.Id && r.IsApproved).ToListAsync();
        var model = new ProductDetailsModel
        {
            Id = product.Id,
            Name = await localizationService.GetLocalizedAsync(product, p => p.Name),
            FullDescription = await localizationService.GetLocalizedAsync(product, p => p.FullDescription),
            ProductReviewOverview = new() { ProductId = product.Id, AllowCustomerReviews = product.AllowCustomerReviews, TotalReviews = reviews.Count, RatingSum = reviews.Sum(r => r.Rating) }
        };

        foreach (var attribute in await specificationAttributeService.GetProductSpecificationAttributesAsync(product.Id, 0, null, true))
        {
            var name = (await specificationAttributeRepository.GetByIdAsync(attribute.SpecificationAttributeId))?.Name;
            model.ProductSpecificationModel.Add(new() { Id = attribute.Id, Name = name, Value = attribute.CustomValue });
        }

        foreach (var related in await productService.GetRelatedProductsByProductId1Async(product.Id))
            if (await productService.GetProductByIdAsync(related.ProductId2) is { Deleted: false, Published: true } relatedProduct)
                model.RelatedProducts.Add(new() { Id = relatedProduct.Id, Name = await localizationService.GetLocalizedAsync(relatedProduct, p => p.Name) });

        await eventPublisher.PublishAsync(new ModelPreparedEvent<BaseNopModel>(model));
        return View(model);
    }
}
