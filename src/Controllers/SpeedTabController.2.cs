/*
 * Serves storefront requests for a product page: tab content loaded by Ajax, a per-product enquiry
 * form sent by email, and the product review list and review form. Every action reads its target
 * record first and checks the plugin or catalog settings. AjaxTab and ProductReviews return an
 * empty result when a check fails. The two POST actions instead gather every problem as ModelState
 * errors and answer with JSON carrying a success flag and either a message or the errors as HTML
 * paragraphs. ValidateProductReviewAvailabilityAsync reports through that same ModelState, so it
 * must run before ModelState.IsValid is read. Debug output goes through a logger built in the
 * constructor from the settings' debug flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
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
using Nop.Core.Html;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Web.Factories;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Infrastructure.Cache;
using Nop.Web.Models.Catalog;
using MelveVo.Plugin.Misc.SpeedTab.Models;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using MelveVo.Plugin.Misc.SpeedTab.Services;
using MelveVo.Plugin.Misc.SpeedTab.Helpers;
using Nop.Services.Logging;
using Nop.Core.Domain.Logging;
using MelveVo.Plugin.Misc.SpeedTab.Logger;
using Nop.Web.Controllers;

namespace MelveVo.Plugin.Misc.SpeedTab.Controllers
{
    /// <summary>
    /// Public storefront controller whose actions return HTML fragments, views or JSON for the
    /// plugin's client-side scripts rather than full pages.
    /// </summary>
    public class SpeedTabController : BasePublicController
    {
        #region Fields
        private readonly IProductModelFactory _productModelFactory;
        private readonly ILocalizationService _localizationService;
        private readonly IProductService _productService;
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
        private readonly SpeedTabSettings _speedTabSettings;
        private readonly CatalogSettings _catalogSettings;
        private readonly CaptchaSettings _captchaSettings;
        private readonly CommonSettings _commonSettings;
        private readonly EmailAccountSettings _emailAccountSettings;
        private readonly LocalizationSettings _localizationSettings;
        /// <summary>
        /// Copied from SpeedTabSettings.showDebugInfo in the constructor, so later reads within
        /// this instance use that captured value.
        /// </summary>
        private bool _showDebugInfo;
        /// <summary>
        /// Created in the constructor with the debug flag; PrintMsgAsync is its only user here.
        /// </summary>
        ZENDATRALogger _logger;
        #endregion Fields

        #region Ctor

        public SpeedTabController(IProductModelFactory productModelFactory,
            ILocalizationService localizationService,
            IProductService productService,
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
            SpeedTabSettings speedTabSettings,
            CatalogSettings catalogSettings,
            CaptchaSettings captchaSettings,
            CommonSettings commonSettings,
            EmailAccountSettings emailAccountSettings,
            LocalizationSettings localizationSettings)
        {
            _productModelFactory = productModelFactory;
            _localizationService = localizationService;
            _productService = productService;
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
            _speedTabSettings = speedTabSettings;
            _catalogSettings = catalogSettings;
            _captchaSettings = captchaSettings;
            _commonSettings = commonSettings;
            _emailAccountSettings = emailAccountSettings;
            _localizationSettings = localizationSettings;
            // The flag is read once here and reused by the logger and PrintMsgAsync.
            _showDebugInfo = _speedTabSettings.showDebugInfo;
            _logger = new ZENDATRALogger(_showDebugInfo);
        
        }

        #endregion

        #region printing methods

        /// <summary>
        /// Writes a debug message only when the debug flag is on; otherwise the call does nothing,
        /// so callers can call it unconditionally.
        /// </summary>
        private async Task PrintMsgAsync(string message)
        {
            if (_showDebugInfo)
            {
                await _logger.LogMessageAsync(message);
            }
        }

        #endregion printing methods

        #region Methods

        /// <summary>
        /// Reports whether the current customer has at least one order with status Complete that
        /// contains this product; pageSize 1 is enough because only existence matters.
        /// </summary>
        protected virtual async ValueTask<bool> HasCompletedOrdersAsync(Product product)
        {
            var currentCustomer = await _workContext.GetCurrentCustomerAsync();
            var orders = (await _orderService.SearchOrdersAsync(customerId: currentCustomer.Id, productId: product.Id, osIds: new List<int> { (int)OrderStatus.Complete }, pageSize: 1)).ToList();
            return orders.Any();
        }

        /// <summary>
        /// Adds errors to ModelState instead of returning a result, so callers must check
        /// ModelState.IsValid afterwards; both errors can be added in one call, for example for a
        /// guest who has never bought the product.
        /// </summary>
        protected virtual async Task ValidateProductReviewAvailabilityAsync(Product product)
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            // Guests are blocked only when the catalog does not allow anonymous reviews.
            if (await _customerService.IsGuestAsync(customer) && !_catalogSettings.AllowAnonymousUsersToReviewProduct)
                ModelState.AddModelError(string.Empty, await _localizationService.GetResourceAsync("Reviews.OnlyRegisteredUsersCanWriteReviews"));

            if (_catalogSettings.ProductReviewPossibleOnlyAfterPurchasing)
            {
                // Simple products check their own orders; any other type checks its associated
                // products and passes if a purchase of any one of them is found, so a product with
                // no associated products fails the check.
                var hasCompletedOrders = product.ProductType == ProductType.SimpleProduct ? await HasCompletedOrdersAsync(product) :
                    await (await _productService.GetAssociatedProductsAsync(product.Id)).AnyAwaitAsync(HasCompletedOrdersAsync);
                if (!hasCompletedOrders)
                    ModelState.AddModelError(string.Empty, await _localizationService.GetResourceAsync("Reviews.ProductReviewPossibleOnlyAfterPurchasing"));
            }
        }

        #endregion

        #region Ajax

        /// <summary>
        /// Returns the HTML of one tab item for Ajax insertion; any failed check yields an empty
        /// response rather than an error, so the client just shows nothing.
        /// </summary>
        public async Task<IActionResult> AjaxTab(int id)
        {
            if (!_speedTabSettings.Enabled)
                return new EmptyResult();

            if (_showDebugInfo)
                await PrintMsgAsync($"AjaxTab:Id={id}");

            var speedTabItem = await _speedTabService.GetSpeedTabItemByIdAsync(id);
            // Deleted or unpublished items are treated exactly like missing ones.
            if (speedTabItem == null || speedTabItem.Deleted || !speedTabItem.Published)
                return new EmptyResult();

            //ACL (access control list)
            if (!await _aclService.AuthorizeAsync(speedTabItem))
                return new EmptyResult();

            //Stores
            if (!await _storeMappingService.AuthorizeAsync(speedTabItem))
                return new EmptyResult();

            // The body is taken in the current working language; a blank localized body means no
            // tab at all.
            var localizedBody = await _localizationService.GetLocalizedAsync(speedTabItem, x => x.Body);
            if (string.IsNullOrWhiteSpace(localizedBody))
                return new EmptyResult();

            // Builds the wrapper; for Id 7 and CSSStyle "style='color:red'" the result is <div
            // id='zendatra-tab-speedtab-7' class='speedTab'
            // style='color:red'><div>body</div></div>. CSSStyle is placed inside the opening tag
            // as attribute text, and the body is inserted as HTML without encoding.
            var result = string.Format("<div id='zendatra-tab-speedtab-{0}' class='speedTab'{1}><div>{2}</div></div>",
                speedTabItem.Id,
                string.IsNullOrWhiteSpace(speedTabItem.CSSStyle) ? "" : " " + speedTabItem.CSSStyle,
                localizedBody);
            return Content(result);
        }

        #endregion

        #region ContactUs

        /// <summary>
        /// ValidateCaptcha binds the captcha check result to the captchaValid parameter before the
        /// action runs.
        /// </summary>
        [HttpPost, ValidateCaptcha("captchaValid")]
        public async Task<IActionResult> ContactUsSend(ContactUsModel model, int productId, bool captchaValid)
        {
            // The captcha result only matters when captcha is enabled globally and for the contact
            // form.
            if (_captchaSettings.Enabled && _captchaSettings.ShowOnContactUsPage && !captchaValid)
            {
                ModelState.AddModelError("", await _localizationService.GetResourceAsync("Common.WrongCaptchaMessage"));
            }
            // An unknown, deleted or unpublished product adds a generic send error, so the request
            // falls through to the JSON error response.
            var product = await _productService.GetProductByIdAsync(productId);
            if (product == null || product.Deleted || !product.Published)
                ModelState.AddModelError("", await _localizationService.GetResourceAsync("ContactUs.ErrorWhileSending"));

            if (ModelState.IsValid)
            {
                //email
                var store = await _storeContext.GetCurrentStoreAsync();
                // The trimmed address becomes ReplyTo and, unless the system email is used, the
                // sender address.
                var email = model.Email.Trim();
                var fullName = model.FullName;
                // The subject resource is formatted with the localized store name as {0} and the
                // localized product name as {1}.
                var subject = string.Format(await _localizationService.GetResourceAsync("ContactUs.EmailSubject"), (await _localizationService.GetLocalizedAsync(store, x => x.Name)), (await _localizationService.GetLocalizedAsync(product, x => x.Name)));
                // Falls back to the first configured email account when the default one cannot be
                // loaded; with none at all the request throws.
                var emailAccount = await _emailAccountService.GetEmailAccountByIdAsync(_emailAccountSettings.DefaultEmailAccountId) ?? (await _emailAccountService.GetAllEmailAccountsAsync()).FirstOrDefault();
                if (emailAccount == null)
                    throw new Exception("No email account could be loaded");

                // Converts the customer's plain-text enquiry to HTML before it is embedded in the
                // HTML body.
                var enquiry = HtmlHelper.FormatText(model.Enquiry, false, true, false, false, false, false);
                var body = new StringBuilder();
                // Values typed by the customer or stored on the product are HTML-encoded because
                // the body is sent as HTML.
                body.Append(string.Format("<p><strong>{0}</strong>: {1}</p>", await _localizationService.GetResourceAsync("ProductField"), WebUtility.HtmlEncode(await _localizationService.GetLocalizedAsync(product, x => x.Name))));
                body.Append(string.Format("<p><strong>FullName</strong>: {0}</p>", WebUtility.HtmlEncode(fullName)));
                body.Append(string.Format("<p><strong>Email</strong>: {0}</p>", WebUtility.HtmlEncode(email)));
                // Passing a protocol makes RouteUrl return an absolute link, https when the
                // current connection is secured, so the link works from a mail client.
                body.Append(string.Format("<p><strong>{0}</strong>: <a href=\"{1}\">{2}</a></p>", await _localizationService.GetResourceAsync("ProductLink"), Url.RouteUrl("Product", new { productId = product.Id, SeName = await _urlRecordService.GetSeNameAsync(product, (await _workContext.GetWorkingLanguageAsync()).Id) }, _webHelper.IsCurrentConnectionSecured() ? "https" : "http"), await _localizationService.GetLocalizedAsync(product, x => x.Name, (await _workContext.GetWorkingLanguageAsync()).Id)));
               
                // SKU, GTIN and manufacturer part number lines are added only when the product has
                // a non-blank value.
                if (!string.IsNullOrWhiteSpace(product.Sku))
                    body.Append(string.Format("<p><strong>{0}</strong>: {1}</p>", await _localizationService.GetResourceAsync("ProductSKU"), WebUtility.HtmlEncode(product.Sku)));
                
                if (!string.IsNullOrWhiteSpace(product.Gtin))
                    body.Append(string.Format("<p><strong>{0}</strong>: {1}</p>", await _localizationService.GetResourceAsync("ProductGTIN"), WebUtility.HtmlEncode(product.Gtin)));
                
                if (!string.IsNullOrWhiteSpace(product.ManufacturerPartNumber))
                    body.Append(string.Format("<p><strong>{0}</strong>: {1}</p>", await _localizationService.GetResourceAsync("ProductManufacturerPartNumber"), WebUtility.HtmlEncode(product.ManufacturerPartNumber)));
                
                // The product details block comes first, followed by the customer's enquiry.
                enquiry = string.Format("{0}<br /><br /><p><strong>Customer enquiry</strong>:</p><p>{1}</p>", body.ToString(), enquiry);
                // When the system email setting is on, the message is sent from the store account;
                // otherwise it appears to come from the customer. In both cases it goes to the
                // store account, and ReplyTo points at the customer.
                var from = _commonSettings.UseSystemEmailForContactUsForm ? emailAccount.Email : email;
                var fromName = _commonSettings.UseSystemEmailForContactUsForm ? emailAccount.DisplayName : fullName;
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
                    Body = enquiry,
                    CreatedOnUtc = DateTime.UtcNow,
                    EmailAccountId = emailAccount.Id
                });

                //activity log
                await _customerActivityService.InsertActivityAsync("PublicStore.ContactUs",
                    string.Format(await _localizationService.GetResourceAsync("ActivityLog.PublicStore.ContactUs"), await _localizationService.GetLocalizedAsync(product, x => x.Name)));

                // The client reads success and shows result as the confirmation text.
                return Json(new
                {
                    success = true,
                    result = await _localizationService.GetResourceAsync("Products.ContactUs.YourEnquiryHasBeenSent")
                });
            }

            //If we got this far, something failed
            var stringBuilder = new StringBuilder();
            // Flattens errors from every ModelState entry, including field validation errors, into
            // one string of <p> elements; messages are not encoded here.
            foreach (var error in ModelState.Select(x => x.Value.Errors).ToList())
            {
                foreach (var modelError in error)
                {
                    stringBuilder.Append(string.Format("<p> {0} </p>", modelError.ErrorMessage));
                }
            }

            // Returned with a normal status code, so the client must check success to detect
            // failure.
            return Json(new { success = false, result = stringBuilder.ToString() });
        }
        #endregion ContactUs

        #region ProductReviews

        /// <summary>
        /// Renders the review list and review form for a product; it returns empty when the plugin
        /// is off or the product cannot take reviews.
        /// </summary>
        public async Task<IActionResult> ProductReviews(int productId)
        {
            if (!_speedTabSettings.Enabled)
                return new EmptyResult();

            var product = await _productService.GetProductByIdAsync(productId);
            if (product == null || product.Deleted || !product.Published || !product.AllowCustomerReviews)
                return new EmptyResult();

            var model = new ProductReviewsModel();
            // The factory fills the existing model with the product's approved reviews and form
            // data.
            model = await _productModelFactory.PrepareProductReviewsModelAsync(model, product);
            // Any errors added here end up in ModelState, which the rendered view receives, so a
            // customer who may not review sees why before submitting.
            await ValidateProductReviewAvailabilityAsync(product);

            // Presets the form's rating to the catalog default.
            model.AddProductReview.Rating = _catalogSettings.DefaultProductRatingValue;
            // Resolves the theme-specific path for the ProductReviews view.
            var viewPath = await ResolveViewPathHelper.GetThemesPathAsync("ProductReviews");
            return View(viewPath, model);
        }

        /// <summary>
        /// Accepts a review posted by Ajax and answers with JSON like ContactUsSend.
        /// </summary>
        [HttpPost]
        [ValidateCaptcha("captchaValid")]
        public async Task<IActionResult> ProductReviewsAdd(int productId, ProductReviewsModel model, bool captchaValid)
        {
            var product = await _productService.GetProductByIdAsync(productId);
            // An unavailable product adds an error, but the method still reaches the captcha and
            // availability checks below.
            if (product == null || product.Deleted || !product.Published || !product.AllowCustomerReviews)
                ModelState.AddModelError("", await _localizationService.GetResourceAsync("Reviews.ProductReviewAlreadyExists"));

            if (_captchaSettings.Enabled && _captchaSettings.ShowOnProductReviewPage && !captchaValid)
            {
                ModelState.AddModelError("", await _localizationService.GetResourceAsync("Common.WrongCaptchaMessage"));
            }
            // The availability check reads product fields, so it runs only for a product that was
            // found.
            if (product != null)
                await ValidateProductReviewAvailabilityAsync(product);

            if (ModelState.IsValid)
            {
                //save review
                var rating = model.AddProductReview.Rating;
                // Out-of-range ratings are replaced, not rejected: 0 or 6 becomes
                // DefaultProductRatingValue, while 3 is kept.
                if (rating < 1 || rating > 5)
                    rating = _catalogSettings.DefaultProductRatingValue;
                // Reviews start approved unless the catalog requires approval.
                var isApproved = !_catalogSettings.ProductReviewsMustBeApproved;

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
                    StoreId = (await _storeContext.GetCurrentStoreAsync()).Id,
                };

                // Inserted before the loop because each type mapping needs productReview.Id, which
                // is set by this insert.
                await _productService.InsertProductReviewAsync(productReview);

                //add product review and review review type mapping                
                foreach (var additionalReview in model.AddAdditionalProductReviewList)
                {
                    // Ratings for review types that no longer exist are skipped silently rather
                    // than failing the request.
                    var reviewType = await _reviewTypeService.GetReviewTypeByIdAsync(additionalReview.ReviewTypeId);
                    if (reviewType == null)
                        continue;

                    // Per-type ratings are clamped with the same 1 to 5 rule as the main rating.
                    var additionalRating = additionalReview.Rating;
                    if (additionalRating < 1 || additionalRating > 5)
                        additionalRating = _catalogSettings.DefaultProductRatingValue;

                    var additionalProductReview = new ProductReviewReviewTypeMapping
                    {
                        ProductReviewId = productReview.Id,
                        ReviewTypeId = reviewType.Id,
                        Rating = additionalRating
                    };

                    // One mapping row is inserted per valid review type.
                    await _reviewTypeService.InsertProductReviewReviewTypeMappingsAsync(additionalProductReview);
                }
                //update product totals
                await _productService.UpdateProductReviewTotalsAsync(product);

                //notify store owner
                if (_catalogSettings.NotifyStoreOwnerAboutNewProductReviews)
                    await _workflowMessageService.SendProductReviewNotificationMessageAsync(productReview, _localizationSettings.DefaultAdminLanguageId);

                //activity log
                await _customerActivityService.InsertActivityAsync("PublicStore.AddProductReview",
                    string.Format(await _localizationService.GetResourceAsync("ActivityLog.PublicStore.AddProductReview"), product.Name), product);

                //raise event
                if (productReview.IsApproved)
                    await _eventPublisher.PublishAsync(new ProductReviewApprovedEvent(productReview));

                // Reloads the review data and clears the text fields so the model no longer holds
                // the submitted entry.
                model = await _productModelFactory.PrepareProductReviewsModelAsync(model, product);
                model.AddProductReview.Title = null;
                model.AddProductReview.ReviewText = null;

                model.AddProductReview.SuccessfullyAdded = true;
                var result = "";
                // The message tells the customer whether the review awaits moderation or is
                // already published.
                if (!isApproved)
                    result = await _localizationService.GetResourceAsync("SpeedTab.ProductReviews.YourReviewWillBeChecked");
                else
                    result = await _localizationService.GetResourceAsync("SpeedTab.ProductReviews.YourReviewWasSuccessfully");
                return Json(new
                {
                    success = true,
                    result
                });
            }

            // Failure path: joins every ModelState error into <p> elements, in the same way as
            // ContactUsSend.
            var stringBuilder = new StringBuilder();
            //If we got this far, something failed
            foreach (var error in ModelState.Select(x => x.Value.Errors).ToList())
            {
                foreach (var modelError in error)
                {
                    stringBuilder.Append(string.Format("<p> {0} </p>", modelError.ErrorMessage));
                }
            }
            // Returned with a normal status code; the client tells success from failure only by
            // the success flag.
            return Json(new
            {
                success = false,
                result = stringBuilder.ToString()
            });
        }

        #endregion ProductReviews

    }
}
