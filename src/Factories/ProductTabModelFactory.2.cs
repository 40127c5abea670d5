/*
 * Fills a product's tab view model from the tabs stored for that product and from plugin and
 * captcha settings. It loads the product's simple tabs once. It builds a contact-us block from the
 * current customer when that feature is on. Each built-in tab flag is switched on only if a tab of
 * that type exists, and every stored tab is copied into the model. The debug flag is read once
 * when the factory is built and is shared with the logger and with the debug output at the end.
 */
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using MelveVo.Plugin.Misc.SpeedTab.Logger;
using MelveVo.Plugin.Misc.SpeedTab.Models;
using MelveVo.Plugin.Misc.SpeedTab.Services;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Security;
using Nop.Services.Customers;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.SpeedTab.Factories
{
    public class ProductTabModelFactory : IProductTabModelFactory
    {
        #region Fields

        private readonly ICustomerService _customerService;
        private readonly IWorkContext _workContext;
        private readonly ISpeedTabProcessingService _speedTabProcessingService;
        private readonly SpeedTabSettings _speedTabSettings;
        private readonly CaptchaSettings _captchaSettings;
        private readonly ZENDATRALogger _zendaTraLogger;
        /// <summary>
        /// Copied from settings in the constructor, so a later change to the setting does not reach
        /// an existing instance.
        /// </summary>
        private bool _isEnabledDebugInfo = false;

        #endregion

        #region Ctor

        public ProductTabModelFactory(ICustomerService customerService,
            ISpeedTabProcessingService speedTabProcessingService,
            IWorkContext workContext,
            SpeedTabSettings speedTabSettings,
            CaptchaSettings captchaSettings)
        {
            _customerService = customerService;
            _speedTabProcessingService = speedTabProcessingService;
            _workContext = workContext;
            _speedTabSettings = speedTabSettings;
            _captchaSettings = captchaSettings;

            _isEnabledDebugInfo = _speedTabSettings.showDebugInfo;
            // The logger gets the same flag, so it agrees with the checks made in this class.
            _zendaTraLogger = new ZENDATRALogger(_isEnabledDebugInfo);
        }

        /// <summary>
        /// Writes only when debug info is on, so callers can call it without checking first.
        /// </summary>
        private async Task DebugLog(string message)
        {
            if (_isEnabledDebugInfo)
                await _zendaTraLogger.LogMessageAsync(message);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Changes the passed model in place and returns that same instance; product is checked
        /// before model.
        /// </summary>
        public virtual async Task<ProductTabModel> PrepareProductTabModelAsync(ProductTabModel model, Product product)
        {
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            model.ProductId = product.Id;

            var simpleTabs = await _speedTabProcessingService.GetSimpleTabsAsync(product.Id);

            model.EnabledContactUs = _speedTabSettings.EnabledContactUs;
            // The current customer is fetched only when contact-us is on.
            if (model.EnabledContactUs)
            {
                var customer = await _workContext.GetCurrentCustomerAsync();

                // The contact form's captcha uses the contact-page setting, while the model-level
                // captcha below uses the product-review-page setting.
                model.ContactUs = new ContactUsModel
                {
                    Email = customer.Email,
                    FullName = await _customerService.GetCustomerFullNameAsync(customer),
                    DisplayCaptcha = _captchaSettings.Enabled && _captchaSettings.ShowOnContactUsPage
                };
            }

            model.DisplayCaptcha = _captchaSettings.Enabled && _captchaSettings.ShowOnProductReviewPage;
            model.ReCaptchaPublicKey = _captchaSettings.ReCaptchaPublicKey;
            model.CaptchaType = _captchaSettings.CaptchaType;
            // A built-in tab flag is copied from settings only when a tab of that type exists.
            // Example: if the tabs are Description and ProductReviews, only those two flags are
            // set, and the other two keep whatever value the model already had.
            if (simpleTabs.FirstOrDefault(s => s.TabType == SpeedTabType.Description) != null)
                model.EnableProductDescription = _speedTabSettings.EnableProductDescription;

            if (simpleTabs.FirstOrDefault(s => s.TabType == SpeedTabType.ProductSpecifications) != null)
                model.EnableProductSpecifications = _speedTabSettings.EnableProductSpecifications;

            if (simpleTabs.FirstOrDefault(s => s.TabType == SpeedTabType.ProductReviews) != null)
                model.EnableProductReviews = _speedTabSettings.EnableProductReviews;

            if (simpleTabs.FirstOrDefault(s => s.TabType == SpeedTabType.RelatedProducts) != null)
                model.EnableRelatedProducts = _speedTabSettings.EnableRelatedProducts;

            // Tabs are appended in the order the service returns them; DisplayOrder is copied but
            // not used to sort here.
            foreach (var item in simpleTabs)
            {
                model.SimpleTabs.Add(new ProductTabModel.SimpleTabModel
                {
                    Id = item.Id,
                    SystemName = item.SystemName,
                    Title = item.Title,
                    CSSStyle = item.CSSStyle,
                    Body = item.Body,
                    DisplayOrder = item.DisplayOrder,
                    UseAjax = item.UseAjax,
                    TabType = item.TabType
                });
            }

            // All lines are joined into one message so the whole tab list is logged in a single
            // call.
            if (_isEnabledDebugInfo)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine($"PrepareProductTabModel : productId {product.Id}, number of simple tabs {simpleTabs.Count()}");
                foreach (var simpleTab in simpleTabs)
                {
                    sb.AppendLine($" PrepareProductTabModel : id {simpleTab.Id}, title {simpleTab.Title}, useajax {simpleTab.UseAjax}, DisplayOrder {simpleTab.DisplayOrder}, CSSStyle {simpleTab.CSSStyle}");
                }
                await DebugLog(sb.ToString());
            }

            return model;
        }
        #endregion
    }
}
