/*
 * Holds what a product page's tab area renders. It has the product id, one flag per built-in
 * section (description, specifications, contact us, reviews, related products), captcha settings,
 * an embedded contact form, and a list of plain tabs.
 */
using System.Collections.Generic;
using Nop.Core.Domain.Security;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.SpeedTab.Models;

public record ProductTabModel : BaseNopModel
{
    public ProductTabModel()
    {
        // Both child objects are created here, so a new model never has a null contact form or tab
        // list.
        ContactUs = new ContactUsModel();
        SimpleTabs = new List<SimpleTabModel>();
    }

    public int ProductId { get; set; }

    public bool EnableProductDescription { get; set; }

    public bool EnableProductSpecifications { get; set; }

    public bool EnabledContactUs { get; set; }

    public bool EnableProductReviews { get; set; }

    public bool EnableRelatedProducts { get; set; }

    public bool DisplayCaptcha { get; set; }

    /// <summary>
    /// The captcha type and the public reCAPTCHA key go with DisplayCaptcha, for rendering the
    /// captcha.
    /// </summary>
    public CaptchaType CaptchaType { get; set; }

    public string ReCaptchaPublicKey { get; set; }

    public ContactUsModel ContactUs { get; set; }

    public List<SimpleTabModel> SimpleTabs { get; set; }

    /// <summary>
    /// Nested record for one plain tab. It holds its type, whether its content is loaded by Ajax,
    /// its title, body, CSS and sort position.
    /// </summary>
    public class SimpleTabModel
    {
        public int Id { get; set; }
        public string SystemName { get; set; }
        /// <summary>
        /// Domain.SpeedTabType resolves against the enclosing MelveVo.Plugin.Misc.SpeedTab
        /// namespace.
        /// </summary>
        public Domain.SpeedTabType TabType { get; set; }
        public bool UseAjax { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public string CSSStyle { get; set; }
        public int DisplayOrder { get; set; }
    }
}
