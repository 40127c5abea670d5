/*
 * FluentValidation rules for the speedtab admin model. Name and Title must both be non-empty, and
 * each failure message is read from its localized resource.
 */
using System.Linq.Expressions;
using FluentValidation;
using MelveVo.Plugin.Misc.SpeedTab.Models.Admin;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Misc.SpeedTab.Validators.Admin;

/// <summary>
/// Represents speedtab models validator
/// </summary>
public class SpeedTabItemValidator : BaseNopValidator<SpeedTabModel>
{
    public SpeedTabItemValidator(ILocalizationService localizationService)
    {
        // NotEmpty rejects null, an empty string, and whitespace-only text. The error message is
        // taken from the localized resource through WithMessageAwait.
        RuleFor(x => x.Name).NotEmpty().WithMessageAwait(localizationService.GetResourceAsync("Admin.MelveVo.Plugin.Misc.SpeedTab.Item.Fields.Name.Required"));
        
        // Title is checked on its own, so a model missing both values reports two errors.
        RuleFor(x => x.Title).NotEmpty().WithMessageAwait(localizationService.GetResourceAsync("Admin.MelveVo.Plugin.Misc.SpeedTab.Item.Fields.Title.Required"));
    }
}
