/*
 * Contact form data shown inside a speedtab: email, enquiry text and full name, whether to show a
 * captcha, and a list of contact form attributes.
 */
using System.Collections.Generic;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Models.Common;

namespace MelveVo.Plugin.Misc.SpeedTab.Models;

public record ContactUsModel : BaseNopModel
{
    /// <summary>
    /// Format template for an attribute's input name. String.Format with 5 gives
    /// "speedtab_contact_form_attribute_5", so each attribute gets its own field name.
    /// </summary>
    public const string ContactFormAttributeControlName = "speedtab_contact_form_attribute_{0}";
    
    public ContactUsModel()
    {
        // The list is created up front, so callers can add attributes without a null check.
        ContactFormAttributes = new List<ContactFormAttributeModel>();
    }

    [NopResourceDisplayName("ContactUs.Email")]
    public string Email { get; set; }

    [NopResourceDisplayName("ContactUs.Enquiry")]
    public string Enquiry { get; set; }

    [NopResourceDisplayName("ContactUs.FullName")]
    public string FullName { get; set; }

    public bool DisplayCaptcha { get; set; }

    public IList<ContactFormAttributeModel> ContactFormAttributes { get; set; }
}
