/*
 * Serves the storefront's AJAX product tabs. It returns a tab item's localized HTML body, renders
 * the product reviews view, stores a new product review and queues a product-specific contact
 * enquiry as email. The two GET actions first check the plugin's Enabled setting and then the item
 * or product state, answering with an empty result when any check fails. The two POST actions
 * gather every failure into ModelState before doing any work. They then either do the write and
 * return JSON with success true and a message, or join all ModelState errors into HTML paragraphs
 * and return success false. Private helpers decide review eligibility from completed orders and
 * read contact form attributes from the posted form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SpeedTab.Components;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using MelveVo.Plugin.Misc.SpeedTab.Helpers;
using MelveVo.Plugin.Misc.SpeedTab.Logger;
using MelveVo.Plugin.Misc.SpeedTab.Models;
using MelveVo.Plugin.Misc.SpeedTab.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Services.Attributes;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Html;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Web.Controllers;
using Nop.Web.Factories;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Web.Models.Catalog;

namespace MelveVo.Plugin.Misc.SpeedTab.Controllers;

    public class SpeedTabController : BasePublicController
    {
        #region Fields

        private readonly IAttributeService<ContactFormAttribute, ContactFormAttributeValue> _contactFormAttributeService;
        private readonly IProductModelFactory _productModelFactory;
        private readonly ILocalizationService _localizationService;
        private readonly IProductService _productService;
        private readonly IProductReviewService _productReviewService;
        private readonly IOrderService _orderService;
        private readonly ICustomerService _customerService;
        private readonly IUrlRecordService _urlRecordService;
        private readonly IAclService _aclService;
        private readonly IStoreMappingService _storeMappingService;
        private readonly ISpeedTabService _speedTabService;
        private readonly IReviewTypeService _reviewTypeService;
        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;
        private readonly IQueuedEmailService _queuedEmailService;
        private readonly IEmailAccountService _emailAccountService;
        private readonly ICustomerActivityService _customerActivityService;
        private readonly IWorkflowMessageService _workflowMessageService;
        private readonly IWebHelper _webHelper;
        private readonly IEventPublisher _eventPublisher;
        private readonly IHtmlFormatter _htmlFormatter;
        private readonly INopUrlHelper _nopUrlHelper;
        private readonly SpeedTabSettings _speedTabSettings;
        private readonly CatalogSettings _catalogSettings;
        private readonly CaptchaSettings _captchaSettings;
        private readonly CommonSettings _commonSettings;
        private readonly EmailAccountSettings _emailAccountSettings;
        private readonly LocalizationSettings _localizationSettings;
        /// <summary>
        /// Copied from the settings once, in the constructor, so a changed setting only affects
        /// controller instances created after the change.
        /// </summary>
        private readonly bool _showDebugInfo;
        private readonly ZENDATRALogger _zendatraLog;

        #endregion

        #region Ctor

        public SpeedTabController(IAttributeService<ContactFormAttribute, ContactFormAttributeValue> contactFormAttributeService,
            IProductModelFactory productModelFactory,
            ILocalizationService localizationService,
            IProductService productService,
            IProductReviewService productReviewService,
            IOrderService orderService,
            ICustomerService customerService,
            IUrlRecordService urlRecordService,
            IAclService aclService,
            IStoreMappingService storeMappingService,
            ISpeedTabService speedTabService,
            IReviewTypeService reviewTypeService,
            IWorkContext workContext,
            IStoreContext storeContext,
            IQueuedEmailService queuedEmailService,
            IEmailAccountService emailAccountService,
            ICustomerActivityService customerActivityService,
            IWorkflowMessageService workflowMessageService,
            IWebHelper webHelper,
            IEventPublisher eventPublisher,
            IHtmlFormatter htmlFormatter,
            INopUrlHelper nopUrlHelper,
            SpeedTabSettings speedTabSettings,
            CatalogSettings catalogSettings,
            CaptchaSettings captchaSettings,
            CommonSettings commonSettings,
            EmailAccountSettings emailAccountSettings,
            LocalizationSettings localizationSettings,
            ZENDATRALogger zendatraLogger)
        {
            _contactFormAttributeService = contactFormAttributeService;
            _productModelFactory = productModelFactory;
            _localizationService = localizationService;
            _productService = productService;
            _productReviewService = productReviewService;
            _orderService = orderService;
            _customerService = customerService;
            _urlRecordService = urlRecordService;
            _aclService = aclService;
            _storeMappingService = storeMappingService;
            _speedTabService = speedTabService;
            _reviewTypeService = reviewTypeService;
            _workContext = workContext;
            _storeContext = storeContext;
            _queuedEmailService = queuedEmailService;
            _emailAccountService = emailAccountService;
            _customerActivityService = customerActivityService;
            _workflowMessageService = workflowMessageService;
            _webHelper = webHelper;
            _eventPublisher = eventPublisher;
            _htmlFormatter = htmlFormatter;
            _nopUrlHelper = nopUrlHelper;
            _speedTabSettings = speedTabSettings;
            _catalogSettings = catalogSettings;
            _captchaSettings = captchaSettings;
            _commonSettings = commonSettings;
            _emailAccountSettings = emailAccountSettings;
            _localizationSettings = localizationSettings;

            // The debug flag is taken from the settings object at construction time, not on each
            // request.
            _showDebugInfo = _speedTabSettings.showDebugInfo;
            _zendatraLog = zendatraLogger;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Writes to the plugin logger only when debug info is enabled, so callers can log without
        /// checking the flag themselves.
        /// </summary>
        private async Task LogDebugAsync(string message)
        {
            if (!_showDebugInfo)
                return;

            await _zendatraLog.LogMessageAsync(message);
        }

        /// <summary>
        /// Asks the order search for at most one order (pageSize 1) of the current customer that
        /// contains this product and has Complete status; one hit is enough to count as purchased.
        /// Orders in any other status do not count. It takes a Product so that it can also serve as
        /// the predicate passed to AnyAwaitAsync for associated products.
        /// </summary>
        protected virtual async ValueTask<bool> HasCompletedOrdersAsync(Product product)
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            var orders = await _orderService.SearchOrdersAsync(
                productId: product.Id,
                customerId: customer.Id,
                osIds: [(int)OrderStatus.Complete],
                pageSize: 1);
            
            return orders.Any();
        }

        /// <summary>
        /// Returns nothing and only adds ModelState errors, so callers must check
        /// ModelState.IsValid afterwards. The guest check and the purchase check run independently,
        /// so both messages can be added for one request.
        /// </summary>
        protected virtual async Task ValidateProductReviewAvailabilityAsync(Product product)
        {
            var customer = await _workContext.GetCurrentCustomerAsync();

            //products can be reviewed only by registered users
            if (await _customerService.IsGuestAsync(customer) && !_catalogSettings.AllowAnonymousUsersToReviewProduct)
            {
                // The method does not return after this error, so a guest can also receive the
                // purchase error below.
                ModelState.AddModelError(string.Empty, await _localizationService.GetResourceAsync("Products.OnlyRegisteredUsersCanWriteReviews"));
            }

            //products can be reviewed only after purchasing
            if (!_catalogSettings.ProductReviewPossibleOnlyAfterPurchasing)
                return;

            // A simple product needs its own completed purchase. Any other product type passes if
            // any one of its associated products was bought; for example, a grouped product with
            // children A and B passes when only B appears in a completed order.
            if (product.ProductType == ProductType.SimpleProduct)
            {
                if (!await HasCompletedOrdersAsync(product))
                    ModelState.AddModelError(string.Empty, await _localizationService.GetResourceAsync("Products.ProductReviewPossibleOnlyAfterPurchasing"));

                return;
            }

            //get all associated products
            var associatedProducts = await _productService.GetAssociatedProductsAsync(product.Id);

            // Stops at the first associated product with a completed order; an empty list of
            // associated products yields false, so the purchase error is added.
            if (!await associatedProducts.AnyAwaitAsync(HasCompletedOrdersAsync))
                ModelState.AddModelError(string.Empty, await _localizationService.GetResourceAsync("Products.ProductReviewPossibleOnlyAfterPurchasing"));
        }

        /// <summary>
        /// Produces one tuple per selection or text attribute: the unlocalized attribute name, the
        /// chosen value names or trimmed text, and a localized error when the attribute is required
        /// but empty. Other control types are skipped entirely. A null form gives an empty list, so
        /// no required-attribute errors are raised in that case.
        /// </summary>
        protected virtual async Task<IList<(string name, string value, string error)>> ParseContactFormAttributesAsync(IFormCollection form)
        {
            var result = new List<(string name, string value, string error)>();

            if (form is not null)
            {
                foreach (var attribute in await _contactFormAttributeService.GetAllAttributesAsync())
                {
                    // The field name is built from ContactUsModel's control-name template and the
                    // attribute id, so it has to match the names the contact form posts.
                    var controlId = string.Format(ContactUsModel.ContactFormAttributeControlName, attribute.Id);
                    var attributeValues = string.Empty;

                    switch (attribute.AttributeControlType)
                    {
                        case AttributeControlType.DropdownList:
                        case AttributeControlType.RadioList:
                        case AttributeControlType.Checkboxes:
                            var selectedNames = new List<string>();
                            // The form can post several values under one name, which is how
                            // several checked checkboxes arrive.
                            foreach (var ctrlValue in form[controlId])
                            {
                                // Values that are not numbers, or are zero or negative, are
                                // ignored instead of failing the request.
                                if (!int.TryParse(ctrlValue, out var attributeValueId) || attributeValueId <= 0)
                                    continue;

                                var contactFormAttributeValue = await _contactFormAttributeService.GetAttributeValueByIdAsync(attributeValueId);
                                // A value id that belongs to a different attribute is dropped, so
                                // only this attribute's own value names are accepted.
                                if (contactFormAttributeValue is null || contactFormAttributeValue.AttributeId != attribute.Id)
                                    continue;

                                // For dropdowns and radio lists the loop breaks after the first
                                // accepted value, so any later posted ids are ignored.
                                selectedNames.Add(contactFormAttributeValue.Name);

                                //only checkboxes can have several values
                                if (attribute.AttributeControlType != AttributeControlType.Checkboxes)
                                    break;
                            }

                            // For example, checkboxes posting valid ids whose values are named Red
                            // and Blue give "Red, Blue"; with no valid ids the result is empty.
                            attributeValues = string.Join(", ", selectedNames);
                            break;
                        case AttributeControlType.TextBox:
                        case AttributeControlType.MultilineTextbox:
                            // Trimming makes a whitespace-only entry count as empty for the
                            // required check below.
                            attributeValues = form[controlId].ToString().Trim();
                            break;
                        default:
                            continue;
                    }

                    var error = string.Empty;
                    // Required attributes fail when no valid value was selected or the trimmed
                    // text is empty.
                    if (attribute.IsRequired && string.IsNullOrEmpty(attributeValues))
                    {
                        var messageTemplate = await _localizationService.GetResourceAsync("ContactUsAttribute.MessageTemplate");
                        var attributeName = await _localizationService.GetLocalizedAsync(attribute, x => x.Name);
                        // The resource template receives the localized attribute name as its only
                        // argument.
                        error = string.Format(messageTemplate, attributeName);
                    }

                    // Every supported attribute is added, even an empty one, so the caller filters
                    // by error or by value as needed.
                    result.Add((attribute.Name, attributeValues, error));
                }
            }

            return result;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the item's localized body wrapped in a div as raw content. Every failed check
        /// yields an EmptyResult, which is a success response with no body rather than an error
        /// status.
        /// </summary>
        public async Task<IActionResult> AjaxTab(int id)
        {
            // The header is set before any early return, so empty responses carry it too.
            Response.Headers[Nop.Web.Framework.Infrastructure.NopHttpDefaults.CustomHeader] = Nop.Web.Framework.Infrastructure.NopHttpDefaults.CustomHeaderValue;

            if (!_speedTabSettings.Enabled)
                return new EmptyResult();

            if (_showDebugInfo)
                await LogDebugAsync("AjaxTab RoutingID: " + id.ToString());

            var speedTabItem = await _speedTabService.GetSpeedTabItemByIdAsync(id);
            // Deleted and unpublished items are treated the same as missing ones.
            if (speedTabItem is null || speedTabItem.Deleted || !speedTabItem.Published)
                return new EmptyResult();

            //ACL
            if (!await _aclService.AuthorizeAsync(speedTabItem))
                return new EmptyResult();

            //Stores
            if (!await _storeMappingService.AuthorizeAsync(speedTabItem))
                return new EmptyResult();

            // An item whose localized body is blank produces no output at all, not even the
            // wrapper div.
            var body = await _localizationService.GetLocalizedAsync(speedTabItem, x => x.Body);
            if (string.IsNullOrWhiteSpace(body))
                return new EmptyResult();

            // For example, Id 7 with CSSStyle "tab-red" gives <div id="st_7"
            // class="tab-red">…</div>; a blank CSSStyle leaves out the class attribute. The body
            // goes into the div as HTML, without encoding.
            body = $"<div id=\"st_{speedTabItem.Id}\"{(string.IsNullOrWhiteSpace(speedTabItem.CSSStyle) ? "" : $" class=\"{speedTabItem.CSSStyle}\"")}>{body}</div>";

            return Content(body);

        }

        /// <summary>
        /// ValidateCaptcha supplies captchaValid. Every check below only adds to ModelState, so the
        /// visitor gets all problems back in one reply.
        /// </summary>
        [ValidateCaptcha("captchaValid")]
        [HttpPost]
        public async Task<IActionResult> ContactUsSend(ContactUsModel model, int productId, bool captchaValid, IFormCollection form)
        {
            // A failed captcha only counts when captcha is enabled and shown on the contact page.
            if (_captchaSettings.Enabled && _captchaSettings.ShowOnContactUsPage && !captchaValid)
            {
                ModelState.AddModelError(string.Empty, await _localizationService.GetResourceAsync("Common.WrongCaptchaMessage"));
            }

            var product = await _productService.GetProductByIdAsync(productId);
            // Processing continues after this error so all errors are collected; the sending
            // branch uses product only when ModelState is valid, and this check adds an error
            // whenever product is null.
            if (product is null || product.Deleted || !product.Published)
            {
                ModelState.AddModelError(string.Empty, await _localizationService.GetResourceAsync("ZENDATRA.SpeedTab.ProductContact.InvalidProductId"));
            }

            var contactFormAttributes = await ParseContactFormAttributesAsync(form);
            // Each attribute error is copied into ModelState so that it blocks sending and appears
            // in the JSON error list.
            contactFormAttributes.Where(x => !string.IsNullOrEmpty(x.error)).ToList().ForEach(y => ModelState.AddModelError(string.Empty, y.error));

            if (ModelState.IsValid)
            {
                //email
                var store = await _storeContext.GetCurrentStoreAsync();
                var email = model.Email.Trim();
                var fullName = model.FullName;
                // The subject comes from a resource template, with the store name as {0} and the
                // product name as {1}.
                var subject = string.Format(await _localizationService.GetResourceAsync("ZENDATRA.SpeedTab.ProductContact.MailBody"),
                    await _localizationService.GetLocalizedAsync(store, x => x.Name),
                    await _localizationService.GetLocalizedAsync(product, x => x.Name));

                // If the default email account id does not load, the first configured account is
                // used instead.
                var emailAccount = await _emailAccountService.GetEmailAccountByIdAsync(_emailAccountSettings.DefaultEmailAccountId)
                                   ?? (await _emailAccountService.GetAllEmailAccountsAsync()).FirstOrDefault();

                // With no account at all, the request fails with an exception rather than a JSON
                // error reply.
                if (emailAccount is null)
                    throw new Exception("No email account could be loaded");

                // The formatted enquiry text is placed after the details table when the body is
                // assembled below.
                var body = _htmlFormatter.FormatText(model.Enquiry);

                var sb = new StringBuilder();
                // Each detail is written as a two-cell table row; the store name, visitor name and
                // email are HTML-encoded.
                sb.Append(string.Format("<tr><td>{0}</td><td>{1}</td></tr>", await _localizationService.GetResourceAsync("ContactUs.EmailMessage.StoreLine"), WebUtility.HtmlEncode(await _localizationService.GetLocalizedAsync(store, x => x.Name))));
                sb.Append(string.Format("<tr><td>Name</td><td>{0}</td></tr>", WebUtility.HtmlEncode(fullName)));
                sb.Append(string.Format("<tr><td>Email</td><td>{0}</td></tr>", WebUtility.HtmlEncode(email)));

                var productLabel = await _localizationService.GetResourceAsync("ContactUs.EmailMessage.CheckOnStore");
                // The product link uses the current request's protocol, so an https request
                // produces an https link.
                var productUrl = await _nopUrlHelper.RouteGenericUrlAsync<Product>(new { SeName = await _urlRecordService.GetSeNameAsync(product), Id = (await _workContext.GetWorkingLanguageAsync()).Id }, _webHelper.GetCurrentRequestProtocol());
                var productName = await _localizationService.GetLocalizedAsync(product, p => p.Name, (await _workContext.GetWorkingLanguageAsync()).Id);
                sb.Append(string.Format("<tr><td>{0}</td><td><a href=\"{1}\">{2}</a></td></tr>", productLabel, productUrl, productName));

                // The SKU, GTIN and manufacturer part number rows are added only when the product
                // has a non-blank value for each.
                if (!string.IsNullOrWhiteSpace(product.Sku))
                    sb.Append(string.Format("<tr><td>{0}</td><td>{1}</td></tr>", await _localizationService.GetResourceAsync("Plugins.MelveVo.WareHouse.AttributeName.Sku"), WebUtility.HtmlEncode(product.Sku)));

                if (!string.IsNullOrWhiteSpace(product.Gtin))
                    sb.Append(string.Format("<tr><td>{0}</td><td>{1}</td></tr>", await _localizationService.GetResourceAsync("Plugins.MelveVo.WareHouse.AttributeName.Gtin"), WebUtility.HtmlEncode(product.Gtin)));

                if (!string.IsNullOrWhiteSpace(product.ManufacturerPartNumber))
                    sb.Append(string.Format("<tr><td>{0}</td><td>{1}</td></tr>", await _localizationService.GetResourceAsync("Plugins.MelveVo.WareHouse.AttributeName.ManufacturerPartNumber"), WebUtility.HtmlEncode(product.ManufacturerPartNumber)));

                //attributes
                foreach (var attribute in contactFormAttributes.Where(x => !string.IsNullOrWhiteSpace(x.value)))
                    sb.Append(string.Format("<tr><td>{0}</td><td>{1}</td></tr>", WebUtility.HtmlEncode(attribute.name), _htmlFormatter.FormatText(attribute.value)));

                // The final body is the details table followed by the formatted enquiry.
                body = string.Format("<table>{0}</table>{1}", sb.ToString(), body);

                // When UseSystemEmailForContactUsForm is on, the mail is sent as the store
                // account; otherwise it is sent as the visitor. Either way it goes to the store
                // account, and replies go to the visitor.
                string from, fromName;
                //required for some SMTP servers
                if (_commonSettings.UseSystemEmailForContactUsForm)
                {
                    from = emailAccount.Email;
                    fromName = emailAccount.DisplayName;
                }
                else
                {
                    from = email;
                    fromName = fullName;
                }

                //send email
                await _queuedEmailService.InsertQueuedEmailAsync(new QueuedEmail
                {
                    From = from,
                    FromName = fromName,
                    To = emailAccount.Email,
                    ToName = emailAccount.DisplayName,
                    ReplyTo = email,
                    ReplyToName = fullName,
                    Priority = QueuedEmailPriority.High,
                    Subject = subject,
                    Body = body,
                    CreatedOnUtc = DateTime.UtcNow,
                    EmailAccountId = emailAccount.Id
                });

                // The activity entry names the product in its message and passes null as the
                // related entity.
                await _customerActivityService.InsertActivityAsync("PublicStore.Contact",
                    string.Format(await _localizationService.GetResourceAsync("ActivityLog.PublicStore.Contact"), await _localizationService.GetLocalizedAsync(product, x => x.Name)),
                    null);

                var resultText = await _localizationService.GetResourceAsync("ContactUs.YourEnquiryHasBeenSent");
                // The client gets a localized confirmation, not a rendered view.
                return Json(new { success = true, message = resultText });
            }
            else
            {
                //If we got this far, something failed, redisplay form
                var errorText = new StringBuilder();
                // Errors from every ModelState entry, including model binding errors, are
                // flattened into <p class="error"> paragraphs for the client to insert.
                foreach (var value in ModelState.Values)
                {
                    foreach (var error in value.Errors)
                    {
                        errorText.Append(string.Format(@"<p class=""error"">{0}</p>", error.ErrorMessage));
                    }
                }
                return Json(new { success = false, message = errorText.ToString() });
            }
        }

        /// <summary>
        /// Builds up ModelState from the product, captcha and eligibility checks, then saves the
        /// review with its per-type ratings and returns JSON.
        /// </summary>
        [ValidateCaptcha("captchaValid")]
        [HttpPost]
        public async Task<IActionResult> ProductReviewsAdd(int productId, ProductReviewsModel model, bool captchaValid)
        {
            var product = await _productService.GetProductByIdAsync(productId);
            // A product that exists but is unavailable still goes on to the eligibility check, so
            // more than one error can be reported.
            if (product is null || product.Deleted || !product.Published || !product.AllowCustomerReviews)
                ModelState.AddModelError(string.Empty, await _localizationService.GetResourceAsync("Reviews.ProductIsNotAvailable"));

            //validate CAPTCHA
            if (_captchaSettings.Enabled && _captchaSettings.ShowOnProductReviewPage && !captchaValid)
            {
                ModelState.AddModelError(string.Empty, await _localizationService.GetResourceAsync("Common.WrongCaptchaMessage"));
            }

            // The eligibility check needs a product, so it is skipped when none was found; the
            // error above already blocks saving.
            if (product is not null)
                await ValidateProductReviewAvailabilityAsync(product);

            if (ModelState.IsValid)
            {
                //save review
                var rating = model.AddProductReview.Rating;
                // Out-of-range ratings are replaced, not rejected; for example, a posted 0 or 6
                // becomes the catalog's DefaultProductRatingValue.
                if (rating is < 1 or > 5)
                    rating = _catalogSettings.DefaultProductRatingValue;
                var isApproved = !_catalogSettings.ProductReviewsMustBeApproved;

                //additional reviews are accepted only for existing review types and with a valid rating
                var reviewTypeIds = (await _reviewTypeService.GetAllReviewTypesAsync()).Select(reviewType => reviewType.Id).ToHashSet();
                // Entries for unknown review types are dropped, and only the first entry for each
                // type is kept; for example, two entries for type 2 leave just the first.
                var additionalReviews = model.AddAdditionalProductReviewList
                    .Where(additionalReview => additionalReview is not null && reviewTypeIds.Contains(additionalReview.ReviewTypeId))
                    .DistinctBy(additionalReview => additionalReview.ReviewTypeId)
                    .ToList();
                // Bad ratings are corrected on the bound model items themselves, so the mappings
                // built below carry the corrected values.
                foreach (var additionalReview in additionalReviews)
                {
                    if (additionalReview.Rating is < 1 or > 5)
                        additionalReview.Rating = _catalogSettings.DefaultProductRatingValue;
                }

                // The review starts with zero helpful votes, and it is approved at once only when
                // the catalog does not require approval.
                var productReview = new ProductReview
                {
                    ProductId = product.Id,
                    CustomerId = (await _workContext.GetCurrentCustomerAsync()).Id,
                    Title = model.AddProductReview.Title,
                    ReviewText = model.AddProductReview.ReviewText,
                    Rating = rating,
                    HelpfulYesTotal = 0,
                    HelpfulNoTotal = 0,
                    IsApproved = isApproved,
                    CreatedOnUtc = DateTime.UtcNow,
                    StoreId = (await _storeContext.GetCurrentStoreAsync()).Id
                };
                
                // The review and its review-type ratings are inserted in one call.
                await _productReviewService.InsertProductReviewAsync(productReview,
                    additionalReviews.Select(additionalReview => new ProductReviewReviewTypeMapping
                    {
                        ReviewTypeId = additionalReview.ReviewTypeId,
                        Rating = additionalReview.Rating
                    }).ToList());

                //notify store owner
                if (_catalogSettings.NotifyStoreOwnerAboutNewProductReviews)
                    await _workflowMessageService.SendProductReviewStoreOwnerNotificationMessageAsync(productReview, _localizationSettings.DefaultAdminLanguageId);

                // The activity log uses the product's unlocalized name and links the entry to the
                // product.
                await _customerActivityService.InsertActivityAsync("PublicStore.AddProductReview",
                    string.Format(await _localizationService.GetResourceAsync("ActivityLog.PublicStore.AddProductReview"), product.Name), product);

                //raise event
                if (productReview.IsApproved)
                    await _eventPublisher.PublishAsync(new ProductReviewApprovedEvent(productReview));

                model = await _productModelFactory.PrepareProductReviewsModelAsync(product);
                model.AddProductReview.Title = null;
                model.AddProductReview.ReviewText = null;

                // The reply text tells the customer whether the review is already visible or
                // awaits approval.
                var resultText = "";
                if (!isApproved)
                    resultText = await _localizationService.GetResourceAsync("Reviews.SeeAfterApproving");
                else
                    resultText = await _localizationService.GetResourceAsync("Reviews.SuccessfullyAdded");

                return Json(new { success = true, message = resultText });
            }

            //If we got this far, something failed, redisplay form
            var errorText = new StringBuilder();
            // Same flattening as in ContactUsSend: every ModelState error becomes one paragraph in
            // the failure message.
            foreach (var value in ModelState.Values)
            {
                foreach (var error in value.Errors)
                {
                    errorText.Append(string.Format(@"<p class=""error"">{0}</p>", error.ErrorMessage));
                }
            }
            return Json(new { success = false, message = errorText.ToString() });
        }

        /// <summary>
        /// Renders the reviews view for the AJAX tab. A disabled plugin or an unavailable product,
        /// or one that does not allow reviews, yields an empty result.
        /// </summary>
        public async Task<IActionResult> ProductReviews(int productId)
        {
            Response.Headers[Nop.Web.Framework.Infrastructure.NopHttpDefaults.CustomHeader] = Nop.Web.Framework.Infrastructure.NopHttpDefaults.CustomHeaderValue;

            if (!_speedTabSettings.Enabled)
                return new EmptyResult();

            var product = await _productService.GetProductByIdAsync(productId);
            if (product is null || product.Deleted || !product.Published || !product.AllowCustomerReviews)
                return new EmptyResult();

            var model = await _productModelFactory.PrepareProductReviewsModelAsync(product);

            // Runs after the model is built; any eligibility errors it adds stay in ModelState,
            // which the view receives along with the model. The form's rating is then preset to
            // the catalog default.
            await ValidateProductReviewAvailabilityAsync(product);

            //default value
            model.AddProductReview.Rating = _catalogSettings.DefaultProductRatingValue;

            // The view is given by an explicit path, which the helper resolves for
            // ProductReviews.cshtml.
            var viewPath = await ResolveViewPathHelper.GetThemesPathAsync("ProductReviews.cshtml");
            return View(viewPath, model);

        }
        #endregion
    }
