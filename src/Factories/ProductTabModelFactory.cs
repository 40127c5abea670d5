/*
 * Fills a caller-supplied product tab model for one product and returns that same instance. It
 * copies the product id, loads the product's simple tabs from the processing service, and, when
 * enabled in settings, builds a contact form prefilled from the current customer along with its
 * localized form attributes. It then copies captcha settings and turns on each of the four
 * built-in tab flags only if a tab of that type exists. Last, it converts every tab into a view
 * model and, when debug output is on, logs a summary of the tabs.
 */
using System.Text;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using MelveVo.Plugin.Misc.SpeedTab.Logger;
using MelveVo.Plugin.Misc.SpeedTab.Models;
using MelveVo.Plugin.Misc.SpeedTab.Services;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Security;
using Nop.Services.Attributes;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Web.Models.Common;

namespace MelveVo.Plugin.Misc.SpeedTab.Factories;

/// <summary>
/// Represents the product tab model factory implementation
/// </summary>
public class ProductTabModelFactory : IProductTabModelFactory
{
    #region Fields

    /// <summary>
    /// Supplies the contact form attributes and their values that PrepareContactFormAttributesAsync
    /// turns into view models.
    /// </summary>
    private readonly IAttributeService<ContactFormAttribute, ContactFormAttributeValue> _contactFormAttributeService;
    private readonly ICustomerService _customerService;
    private readonly ILocalizationService _localizationService;
    private readonly ISpeedTabProcessingService _speedTabProcessingService;
    private readonly IWorkContext _workContext;
    private readonly SpeedTabSettings _speedTabSettings;
    private readonly ZENDATRALogger _zendatraLogger;
    private readonly CaptchaSettings _captchaSettings;
    /// <summary>
    /// Gates all debug logging in this class; the constructor overwrites this initial false with
    /// the value from settings.
    /// </summary>
    private readonly bool _showDebugInfo = false;

    #endregion

    #region Ctor

    public ProductTabModelFactory(IAttributeService<ContactFormAttribute, ContactFormAttributeValue> contactFormAttributeService,
        ICustomerService customerService,
        ILocalizationService localizationService,
        ISpeedTabProcessingService speedTabProcessingService,
        IWorkContext workContext,
        SpeedTabSettings speedTabSettings,
        CaptchaSettings captchaSettings,
        ZENDATRALogger zendatraLogger)
    {
        _contactFormAttributeService = contactFormAttributeService;
        _customerService = customerService;
        _localizationService = localizationService;
        _speedTabProcessingService = speedTabProcessingService;
        _workContext = workContext;
        _speedTabSettings = speedTabSettings;
        // The flag is copied once, so a later change to showDebugInfo on the same settings
        // instance does not affect this factory.
        _showDebugInfo = _speedTabSettings.showDebugInfo;
        _zendatraLogger = zendatraLogger;
        _captchaSettings = captchaSettings;
    }

    #endregion

    #region Utility

    /// <summary>
    /// Logging message
    /// </summary>
    /// <returns>message</returns>
    private async Task LoggingMessageAsync(string message)
    {
        // When debug output is off the message is dropped and the task completes without calling
        // the logger.
        if (_showDebugInfo)
            await _zendatraLogger.LogMessageAsync(message);
    }

    /// <summary>
    /// Prepare contact form attribute models
    /// </summary>
    /// <returns>List of contact form attribute models</returns>
    protected virtual async Task<IList<ContactFormAttributeModel>> PrepareContactFormAttributesAsync()
    {
        // One model is added per attribute in the order the service returns them; with no
        // attributes the result is an empty list.
        var result = new List<ContactFormAttributeModel>();

        var contactFormAttributes = await _contactFormAttributeService.GetAllAttributesAsync();
        foreach (var attribute in contactFormAttributes)
        {
            // Only the five control types listed below produce a model; any other type falls
            // through the switch, which has no default, and is left out of the form.
            switch (attribute.AttributeControlType)
            {
                case Nop.Core.Domain.Catalog.AttributeControlType.TextBox:
                case Nop.Core.Domain.Catalog.AttributeControlType.MultilineTextbox:
                case Nop.Core.Domain.Catalog.AttributeControlType.DropdownList:
                case Nop.Core.Domain.Catalog.AttributeControlType.RadioList:
                case Nop.Core.Domain.Catalog.AttributeControlType.Checkboxes:
                    {
                        // Attribute and value names are resolved through the localization service
                        // rather than taken raw from the entity.
                        var contactFormAttributeModel = new ContactFormAttributeModel
                        {
                            Id = attribute.Id,
                            Name = await _localizationService.GetLocalizedAsync(attribute, _ => _.Name),
                            IsRequired = attribute.IsRequired,
                            AttributeControlType = attribute.AttributeControlType
                        };

                        //values
                        if (attribute.ShouldHaveValues)
                            foreach (var contactFormAttributeValue in await _contactFormAttributeService
                                         .GetAttributeValuesAsync(attribute.Id))
                                contactFormAttributeModel.Values.Add(new ContactFormAttributeValueModel
                                {
                                    Id = contactFormAttributeValue.Id,
                                    Name = await _localizationService.GetLocalizedAsync(contactFormAttributeValue, _ => _.Name),
                                    IsPreSelected =  contactFormAttributeValue.IsPreSelected
                                });

                        // Values are loaded only when ShouldHaveValues is true, so text box
                        // attributes are added without any values.
                        result.Add(contactFormAttributeModel);

                        break;
                    }
            }
        }

        return result;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Prepare the tab model for the product
    /// </summary>
    /// <param name="model">Model</param>
    /// <param name="product">Product</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task<ProductTabModel> PrepareProductTabModelAsync(ProductTabModel model, Product product)
    {
        #region Validate Data

        // Both arguments are checked before the model is touched, so a null argument leaves the
        // model unchanged.
        if (product == null)
            throw new ArgumentNullException(nameof(product));

        if (model == null)
            throw new ArgumentNullException(nameof(model));

        #endregion

        model.ProductId = product.Id;

        //loading the tabs for the product
        var tabs = await _speedTabProcessingService.GetSimpleTabsAsync(product.Id);

        #region ContactUs
        // When the contact form is disabled, ContactUs is not assigned here and keeps whatever the
        // caller put in it.
        model.EnabledContactUs = _speedTabSettings.EnabledContactUs;
        if (model.EnabledContactUs)
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            // This captcha flag depends on ShowOnContactUsPage, while the model-level
            // DisplayCaptcha below depends on ShowOnProductReviewPage, so the two can differ.
            model.ContactUs = new ContactUsModel
            {
                Email = customer.Email,
                FullName = await _customerService.GetCustomerFullNameAsync(customer),
                DisplayCaptcha = _captchaSettings.Enabled && _captchaSettings.ShowOnContactUsPage,
                ContactFormAttributes = await PrepareContactFormAttributesAsync()
            };
        }
        #endregion

        #region Show Captcha
        // These captcha values are copied on every call, whether or not the contact form is
        // enabled.
        model.DisplayCaptcha = _captchaSettings.Enabled && _captchaSettings.ShowOnProductReviewPage;
        model.ReCaptchaPublicKey = _captchaSettings.ReCaptchaPublicKey;
        model.CaptchaType = _captchaSettings.CaptchaType;
        #endregion

        #region EnableProductDescription
        // The flag is set only when a tab of this type exists. For example, if
        // EnableProductDescription is true in settings but the product has no Description tab,
        // EnableProductDescription keeps its previous value on the model.
        var description = tabs.FirstOrDefault(s => s.TabType == SpeedTabType.Description);
        if (description != null)
        {
            model.EnableProductDescription = _speedTabSettings.EnableProductDescription;
        }
        #endregion

        #region EnableProductSpecifications
        // Same rule as the description tab: no Specifications tab means the flag is left
        // untouched.
        var specifications = tabs.FirstOrDefault(s => s.TabType == SpeedTabType.ProductSpecifications);
        if (specifications != null)
        {
            model.EnableProductSpecifications = _speedTabSettings.EnableProductSpecifications;
        }
        #endregion

        #region EnableProductReviews
        // Same rule for reviews: the settings value applies only when a Reviews tab exists.
        var reviews = tabs.FirstOrDefault(s => s.TabType == SpeedTabType.ProductReviews);
        if (reviews != null)
        {
            model.EnableProductReviews = _speedTabSettings.EnableProductReviews;
        }
        #endregion

        #region EnableRelatedProducts
        // Same rule for related products: the flag changes only when a RelatedProducts tab exists.
        var relatedProducts = tabs.FirstOrDefault(s => s.TabType == SpeedTabType.RelatedProducts);
        if (relatedProducts != null)
        {
            model.EnableRelatedProducts = _speedTabSettings.EnableRelatedProducts;
        }
        #endregion

        #region Convert tabs to model
        // Every tab is copied, including the built-in types checked above, in the order the
        // service returned them; no sorting by DisplayOrder happens here.
        foreach (var tab in tabs)
        {
            // Tabs are appended to SimpleTabs, so entries already in the caller's model stay in
            // front of them.
            model.SimpleTabs.Add(new ProductTabModel.SimpleTabModel
            {
                Id = tab.Id,
                SystemName = tab.SystemName,
                Title = tab.Title,
                CSSStyle = tab.CSSStyle,
                Body = tab.Body,
                DisplayOrder = tab.DisplayOrder,
                UseAjax = tab.UseAjax,
                TabType = tab.TabType
            });
        }
        #endregion

        // The log text is built only when debug output is on, so the StringBuilder work is skipped
        // otherwise.
        if (_showDebugInfo)
        {
            var sb = new StringBuilder();
            // The count comes from enumerating tabs again, so it matches the number of tabs copied
            // into SimpleTabs above.
            sb.AppendLine(string.Format("ProductTabModelFactory.PrepareProductTabModel: ProductId={0}, Tabs={1}", product.Id, tabs.Count()));
            foreach (var tab in tabs)
            {
                sb.AppendLine(string.Format("Id={0}, Title={1}, UseAjax={2}, DisplayOrder={3} CSSStyle={4}", tab.Id, tab.Title, tab.UseAjax, tab.DisplayOrder, tab.CSSStyle));
            }
            // LoggingMessageAsync checks the debug flag again, which is already true on this path.
            await LoggingMessageAsync(sb.ToString());
        }

        // The returned object is the same instance that was passed in, now filled in.
        return model;
    }

    #endregion
}
