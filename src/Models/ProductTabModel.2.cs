/*
 * Carries what a product page needs to show its tabs: the product id, on/off flags for the
 * built-in tabs, captcha settings, a nested contact form and a list of simple tabs. The
 * constructor creates the contact form and an empty tab list, so both are non-null on a new
 * instance unless reassigned. Each simple tab has its type, an ajax flag, title, body, style and
 * display order.
 */
using Nop.Core.Domain.Security;
using System;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.SpeedTab.Models
{
    /// <summary>
    /// Represents a product tab model
    /// </summary>
    public record ProductTabModel : Nop.Web.Framework.Models.BaseNopModel
    {
        #region Properties

        public int ProductId { get; set; }
        /// <summary>
        /// Each built-in tab flag is set on its own, so any combination can be on at once.
        /// </summary>
        public bool EnableProductDescription { get; set; }
        public bool EnableProductSpecifications { get; set; }
        public bool EnabledContactUs { get; set; }
        public bool EnableProductReviews { get; set; }
        public bool EnableRelatedProducts { get; set; }

        /// <summary>
        /// These captcha values are separate from ContactUs.DisplayCaptcha, and this model does not
        /// keep the two in step.
        /// </summary>
        public bool DisplayCaptcha { get; set; }
        public CaptchaType CaptchaType { get; set; }
        public string ReCaptchaPublicKey { get; set; }
        public ContactUsModel ContactUs { get; set; }

        /// <summary>
        /// The list keeps the order it was filled in; this model does not sort it by DisplayOrder.
        /// </summary>
        public List<SimpleTabModel> SimpleTabs { get; set; }

        #endregion

        #region Ctor

        public ProductTabModel()
        {
            ContactUs = new ContactUsModel();
            SimpleTabs = new List<SimpleTabModel>();
        }

        #endregion

        #region Nested classes

        /// <summary>
        /// A plain class rather than a record, so two entries compare equal only when they are the
        /// same reference.
        /// </summary>
        public class SimpleTabModel
        {
            /// <summary>
            /// Id tab
            /// </summary>
            public int Id { get; set; }
            /// <summary>
            /// System name
            /// </summary>
            public string SystemName { get; set; }
            /// <summary>
            /// Type tab
            /// </summary>
            public MelveVo.Plugin.Misc.SpeedTab.Domain.SpeedTabType TabType { get; set; }
            /// <summary>
            /// Use ajax
            /// </summary>
            public bool UseAjax { get; set; }
            /// <summary>
            /// Title tab
            /// </summary>
            public string Title { get; set; }
            /// <summary>
            /// Tab description
            /// </summary>
            public string Body { get; set; }
            /// <summary>
            /// CSS style
            /// </summary>
            public string CSSStyle { get; set; }
            /// <summary>
            /// Display order
            /// </summary>
            public int DisplayOrder { get; set; }
        }

        #endregion
    }
}
