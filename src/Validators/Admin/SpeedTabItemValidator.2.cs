/*
 * Validates the admin tab model with FluentValidation, rejecting a Name or Title that is null,
 * empty or whitespace only, with each failure message looked up through the localization service
 * by its resource key.
 */
using FluentValidation;
using MelveVo.Plugin.Misc.SpeedTab.Models.Admin;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Misc.SpeedTab.Validators.Admin
{
    public class SpeedTabItemValidator : BaseNopValidator<SpeedTabModel>
    {
        public SpeedTabItemValidator(ILocalizationService localizationService)
        {
            // Both rules run independently, so a model missing both fields reports two errors.
            RuleFor(model => model.Name)
                .NotEmpty().WithMessageAwait(localizationService.GetResourceAsync("MelveVo.Plugin.Misc.SpeedTab.Admin.SpeedTab.Validators.Name"));

            RuleFor(model => model.Title)
                .NotEmpty().WithMessageAwait(localizationService.GetResourceAsync("MelveVo.Plugin.Misc.SpeedTab.Admin.SpeedTab.Validators.Title"));
        }
    }
}
