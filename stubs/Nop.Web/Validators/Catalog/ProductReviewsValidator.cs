// The stand-in host's validator of the product reviews form: review title and text are required,
// as nopCommerce checks them before a review action runs.
using FluentValidation;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;
using Nop.Web.Models.Catalog;

namespace Nop.Web.Validators.Catalog;

public class ProductReviewsValidator : BaseNopValidator<ProductReviewsModel>
{
    public ProductReviewsValidator(ILocalizationService localizationService)
    {
        RuleFor(x => x.AddProductReview.Title).NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Reviews.Fields.Title.Required")).When(x => x.AddProductReview != null);
        RuleFor(x => x.AddProductReview.ReviewText).NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Reviews.Fields.ReviewText.Required")).When(x => x.AddProductReview != null);
    }
}
