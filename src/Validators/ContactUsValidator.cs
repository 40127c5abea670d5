/*
 * Validates the contact form model: the email must be present and well formed, and the full name
 * and the enquiry must be present. Each error message is read from a localization resource key.
 */
using FluentValidation;
using Nop.Core.Domain.Common;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace MelveVo.Plugin.Misc.SpeedTab.Validators
{
    public class ContactUsValidator : BaseNopValidator<Models.ContactUsModel>
    {
        public ContactUsValidator(ILocalizationService localizationService, CommonSettings commonSettings)
        {
            #region General

            RuleFor(x => x.Email)
                .NotEmpty()
                .WithMessageAwait(localizationService.GetResourceAsync("Contactus.Email.Required"));
            // Format is checked in its own rule, so a malformed address gets the wrong-email
            // message and not the required one.
            RuleFor(x => x.Email)
                .EmailAddress()
                .WithMessageAwait(localizationService.GetResourceAsync("Common.WrongEmail"));

            RuleFor(x => x.FullName)
                .NotEmpty()
                .WithMessageAwait(localizationService.GetResourceAsync("Account.Fields.FullName.Required"));

            RuleFor(x => x.Enquiry)
                .NotEmpty()
                .WithMessageAwait(localizationService.GetResourceAsync("ContactUs.Enquiry.Required"));

            #endregion
        }
    }
}
