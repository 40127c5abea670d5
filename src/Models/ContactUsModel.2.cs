/*
 * Holds the fields of a contact form (email, enquiry text and full name), each labelled through a
 * localized resource key, plus a flag telling the view whether to show a captcha.
 */
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.SpeedTab.Models
{
    /// <summary>
    /// Represents the contact us form model
    /// </summary>
    public record ContactUsModel : BaseNopModel
    {
        #region Properties

        [NopResourceDisplayName("ContactUs.Email")]
        public string Email { get; set; }

        [NopResourceDisplayName("ContactUs.Enquiry")]
        public string Enquiry { get; set; }

        [NopResourceDisplayName("ContactUs.FullName")]
        public string FullName { get; set; }

        public bool DisplayCaptcha { get; set; }

        #endregion
    }
}
