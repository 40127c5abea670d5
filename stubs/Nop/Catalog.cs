// Stand-in for nopCommerce's catalog, customer, order, review, e-mail, activity, URL record, HTML,
// theme and contact-attribute services, as the plug-in calls them, over the host's tables.
using System.Net;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Catalog
{
    public static class NopCatalogDefaults
    {
        public static string ProductAttributeControlName => "product_attribute_{0}";
    }

    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
        Task<IList<Product>> GetProductsByIdsAsync(int[] productIds);
        Task<IList<Product>> GetProductsBySkuAsync(string[] skuArray, int vendorId = 0);
        Task<IList<Product>> GetAssociatedProductsAsync(int parentGroupedProductId, int storeId = 0, int vendorId = 0, bool showHidden = false);
        Task<IList<RelatedProduct>> GetRelatedProductsByProductId1Async(int productId1, bool showHidden = false);
    }

    public class ProductService(IRepository<Product> productRepository, IRepository<RelatedProduct> relatedRepository) : IProductService
    {
        public Task<Product> GetProductByIdAsync(int productId) => productRepository.GetByIdAsync(productId);

        public async Task<IList<Product>> GetProductsByIdsAsync(int[] productIds)
        {
            var ids = productIds.ToList();
            // Results keep database order; nopCommerce returns the products in the order of the
            // given identifiers.
            return await productRepository.Table.Where(p => ids.Contains(p.Id) && !p.Deleted).ToListAsync();
        }

        public async Task<IList<Product>> GetProductsBySkuAsync(string[] skuArray, int vendorId = 0)
        {
            var skus = skuArray.Select(s => s.Trim()).ToList();
            // vendorId is ignored; nopCommerce limits the match to that vendor's products when it
            // is not zero.
            return await productRepository.Table.Where(p => !p.Deleted && skus.Contains(p.Sku.Trim())).ToListAsync();
        }

        public async Task<IList<Product>> GetAssociatedProductsAsync(int parentGroupedProductId, int storeId = 0, int vendorId = 0, bool showHidden = false) =>
            await productRepository.Table.Where(p => p.ParentGroupedProductId == parentGroupedProductId && !p.Deleted && (showHidden || p.Published)).ToListAsync();

        public async Task<IList<RelatedProduct>> GetRelatedProductsByProductId1Async(int productId1, bool showHidden = false) =>
            await (from r in relatedRepository.Table
                   join p in productRepository.Table on r.ProductId2 equals p.Id
                   where r.ProductId1 == productId1 && !p.Deleted && (showHidden || p.Published)
                   select r).ToListAsync();
    }

    public interface ICategoryService
    {
        Task<Category> GetCategoryByIdAsync(int categoryId);
        Task<IList<Category>> GetAllCategoriesAsync(int storeId = 0, bool showHidden = false);
        Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId, bool showHidden = false);
        Task<IList<Category>> GetCategoryBreadCrumbAsync(Category category, IList<Category> allCategories = null, bool showHidden = false);
        Task<string> GetFormattedBreadCrumbAsync(Category category, IList<Category> allCategories = null, string separator = ">>", int languageId = 0);
    }

    public class CategoryService(IRepository<Category> categoryRepository, IRepository<ProductCategory> productCategoryRepository) : ICategoryService
    {
        public Task<Category> GetCategoryByIdAsync(int categoryId) => categoryRepository.GetByIdAsync(categoryId);

        public async Task<IList<Category>> GetAllCategoriesAsync(int storeId = 0, bool showHidden = false) =>
            await categoryRepository.Table.Where(c => !c.Deleted && (showHidden || c.Published)).OrderBy(c => c.Id).ToListAsync();

        public async Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId, bool showHidden = false) =>
            await (from pc in productCategoryRepository.Table
                   join c in categoryRepository.Table on pc.CategoryId equals c.Id
                   where pc.ProductId == productId && !c.Deleted && (showHidden || c.Published)
                   select pc).ToListAsync();

        public async Task<IList<Category>> GetCategoryBreadCrumbAsync(Category category, IList<Category> allCategories = null, bool showHidden = false)
        {
            var result = new List<Category>();
            while (category is not null && !category.Deleted && (showHidden || category.Published) && result.All(c => c.Id != category.Id))
            {
                result.Insert(0, category);
                category = allCategories?.FirstOrDefault(c => c.Id == category.ParentCategoryId) ?? await GetCategoryByIdAsync(category.ParentCategoryId);
            }
            return result;
        }

        public async Task<string> GetFormattedBreadCrumbAsync(Category category, IList<Category> allCategories = null, string separator = ">>", int languageId = 0) =>
            string.Join($" {separator} ", (await GetCategoryBreadCrumbAsync(category, allCategories, true)).Select(c => c.Name));
    }

    public interface IManufacturerService
    {
        Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId);
        Task<IPagedList<Manufacturer>> GetAllManufacturersAsync(string manufacturerName = "", int storeId = 0, int pageIndex = 0, int pageSize = int.MaxValue, bool showHidden = false);
    }

    public class ManufacturerService(IRepository<Manufacturer> manufacturerRepository) : IManufacturerService
    {
        public Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId) => manufacturerRepository.GetByIdAsync(manufacturerId);

        public Task<IPagedList<Manufacturer>> GetAllManufacturersAsync(string manufacturerName = "", int storeId = 0, int pageIndex = 0, int pageSize = int.MaxValue, bool showHidden = false) =>
            manufacturerRepository.Table.Where(m => !m.Deleted && (showHidden || m.Published) && (string.IsNullOrEmpty(manufacturerName) || m.Name.Contains(manufacturerName)))
                .OrderBy(m => m.Id).ToPagedListAsync(pageIndex, pageSize);
    }

    public interface ISpecificationAttributeService
    {
        Task<IList<ProductSpecificationAttribute>> GetProductSpecificationAttributesAsync(int productId = 0, int specificationAttributeOptionId = 0,
            bool? allowFiltering = null, bool? showOnProductPage = null, int? specificationAttributeGroupId = 0);
    }

    public class SpecificationAttributeService(IRepository<ProductSpecificationAttribute> repository) : ISpecificationAttributeService
    {
        public async Task<IList<ProductSpecificationAttribute>> GetProductSpecificationAttributesAsync(int productId = 0, int specificationAttributeOptionId = 0,
            bool? allowFiltering = null, bool? showOnProductPage = null, int? specificationAttributeGroupId = 0) =>
            await repository.Table.Where(a => (productId == 0 || a.ProductId == productId) && (showOnProductPage == null || a.ShowOnProductPage == showOnProductPage)).ToListAsync();
    }

    public interface IProductReviewService
    {
        Task InsertProductReviewAsync(ProductReview productReview, IList<ProductReviewReviewTypeMapping> reviewTypeMappings = null);
    }

    public class ProductReviewService(IRepository<ProductReview> reviewRepository, IRepository<ProductReviewReviewTypeMapping> mappingRepository) : IProductReviewService
    {
        public async Task InsertProductReviewAsync(ProductReview productReview, IList<ProductReviewReviewTypeMapping> reviewTypeMappings = null)
        {
            await reviewRepository.InsertAsync(productReview);
            foreach (var mapping in reviewTypeMappings ?? [])
            {
                mapping.ProductReviewId = productReview.Id;
                await mappingRepository.InsertAsync(mapping);
            }
        }
    }

    public interface IReviewTypeService
    {
        Task<IList<ReviewType>> GetAllReviewTypesAsync();
        Task InsertProductReviewReviewTypeMappingsAsync(ProductReviewReviewTypeMapping productReviewReviewType);
    }

    public class ReviewTypeService(IRepository<ReviewType> reviewTypeRepository, IRepository<ProductReviewReviewTypeMapping> mappingRepository) : IReviewTypeService
    {
        public async Task<IList<ReviewType>> GetAllReviewTypesAsync() => await reviewTypeRepository.Table.OrderBy(r => r.DisplayOrder).ThenBy(r => r.Id).ToListAsync();
        public Task InsertProductReviewReviewTypeMappingsAsync(ProductReviewReviewTypeMapping productReviewReviewType) => mappingRepository.InsertAsync(productReviewReviewType);
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task<Customer> GetCustomerByIdAsync(int customerId);
        Task<int[]> GetCustomerRoleIdsAsync(Customer customer, bool showHidden = false);
        Task<CustomerRole> GetCustomerRoleByIdAsync(int customerRoleId);
        Task<IList<CustomerRole>> GetAllCustomerRolesAsync(bool showHidden = false);
        Task<bool> IsGuestAsync(Customer customer, bool onlyActiveCustomerRoles = true);
        Task<string> GetCustomerFullNameAsync(Customer customer);
    }

    public class CustomerService(IRepository<Customer> customerRepository, IRepository<CustomerRole> roleRepository,
        IRepository<CustomerCustomerRoleMapping> mappingRepository) : ICustomerService
    {
        public Task<Customer> GetCustomerByIdAsync(int customerId) => customerRepository.GetByIdAsync(customerId);

        public async Task<int[]> GetCustomerRoleIdsAsync(Customer customer, bool showHidden = false) =>
            customer is null ? [] : (await (from m in mappingRepository.Table
                                            join r in roleRepository.Table on m.CustomerRoleId equals r.Id
                                            where m.CustomerId == customer.Id && (showHidden || r.Active)
                                            select r.Id).ToListAsync()).ToArray();

        public Task<CustomerRole> GetCustomerRoleByIdAsync(int customerRoleId) => roleRepository.GetByIdAsync(customerRoleId);

        public async Task<IList<CustomerRole>> GetAllCustomerRolesAsync(bool showHidden = false) =>
            await roleRepository.Table.Where(r => showHidden || r.Active).OrderBy(r => r.Id).ToListAsync();

        public async Task<bool> IsGuestAsync(Customer customer, bool onlyActiveCustomerRoles = true)
        {
            var roleIds = (await GetCustomerRoleIdsAsync(customer, !onlyActiveCustomerRoles)).ToList();
            return await roleRepository.Table.AnyAsync(r => roleIds.Contains(r.Id) && r.SystemName == NopCustomerDefaults.GuestsRoleName);
        }

        public Task<string> GetCustomerFullNameAsync(Customer customer) =>
            Task.FromResult($"{customer?.FirstName} {customer?.LastName}".Trim());
    }
}

namespace Nop.Services.Orders
{
    public interface IOrderService
    {
        Task<IPagedList<Order>> SearchOrdersAsync(int storeId = 0, int vendorId = 0, int customerId = 0, int productId = 0,
            List<int> osIds = null, int pageIndex = 0, int pageSize = int.MaxValue);
    }

    public class OrderService(IRepository<Order> orderRepository, IRepository<OrderItem> itemRepository) : IOrderService
    {
        public Task<IPagedList<Order>> SearchOrdersAsync(int storeId = 0, int vendorId = 0, int customerId = 0, int productId = 0,
            List<int> osIds = null, int pageIndex = 0, int pageSize = int.MaxValue)
        {
            var query = orderRepository.Table.Where(o => !o.Deleted && (storeId == 0 || o.StoreId == storeId) && (customerId == 0 || o.CustomerId == customerId));
            if (productId > 0)
                query = query.Where(o => itemRepository.Table.Any(i => i.OrderId == o.Id && i.ProductId == productId));
            if (osIds?.Count > 0)
                query = query.Where(o => osIds.Contains(o.OrderStatusId));
            return query.OrderByDescending(o => o.CreatedOnUtc).ToPagedListAsync(pageIndex, pageSize);
        }
    }
}

namespace Nop.Services.Messages
{
    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void ErrorNotification(string message, bool encode = true);
    }

    /// <summary>
    /// Notifications kept in TempData until a page shows them
    /// </summary>
    public class NotificationService(IHttpContextAccessor httpContextAccessor,
        Microsoft.AspNetCore.Mvc.ViewFeatures.ITempDataDictionaryFactory tempDataFactory) : INotificationService
    {
        public const string TempDataKey = "nop.notifications";

        private void Add(string type, string message, bool encode)
        {
            var tempData = tempDataFactory.GetTempData(httpContextAccessor.HttpContext);
            var list = (tempData.Peek(TempDataKey) as string[] ?? []).ToList();
            list.Add($"{type}: {(encode ? WebUtility.HtmlEncode(message) : message)}");
            tempData[TempDataKey] = list.ToArray();
        }

        public void SuccessNotification(string message, bool encode = true) => Add("success", message, encode);
        public void ErrorNotification(string message, bool encode = true) => Add("error", message, encode);
    }

    public interface IEmailAccountService
    {
        Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId);
        Task<IList<EmailAccount>> GetAllEmailAccountsAsync();
    }

    public class EmailAccountService(IRepository<EmailAccount> repository) : IEmailAccountService
    {
        public Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId) => repository.GetByIdAsync(emailAccountId);
        public async Task<IList<EmailAccount>> GetAllEmailAccountsAsync() => await repository.Table.OrderBy(a => a.Id).ToListAsync();
    }

    public interface IQueuedEmailService
    {
        Task InsertQueuedEmailAsync(QueuedEmail queuedEmail);
    }

    public class QueuedEmailService(IRepository<QueuedEmail> repository) : IQueuedEmailService
    {
        public Task InsertQueuedEmailAsync(QueuedEmail queuedEmail) => repository.InsertAsync(queuedEmail);
    }

    public interface IWorkflowMessageService
    {
        Task<IList<int>> SendProductReviewStoreOwnerNotificationMessageAsync(ProductReview productReview, int languageId);
    }

    /// <summary>
    /// Queues the store owner's notification to the default e-mail account
    /// </summary>
    public class WorkflowMessageService(IEmailAccountService emailAccountService, IQueuedEmailService queuedEmailService,
        EmailAccountSettings emailAccountSettings, Catalog.IProductService productService) : IWorkflowMessageService
    {
        public async Task<IList<int>> SendProductReviewStoreOwnerNotificationMessageAsync(ProductReview productReview, int languageId)
        {
            // Subject and body are fixed text; nopCommerce fills them from its product review
            // notification template and queues nothing when that template is missing or inactive.
            var account = await emailAccountService.GetEmailAccountByIdAsync(emailAccountSettings.DefaultEmailAccountId)
                ?? (await emailAccountService.GetAllEmailAccountsAsync()).FirstOrDefault();
            if (account is null)
                return [];
            var product = await productService.GetProductByIdAsync(productReview.ProductId);
            var email = new QueuedEmail
            {
                From = account.Email, FromName = account.DisplayName, To = account.Email, ToName = account.DisplayName,
                Subject = $"New product review: {product?.Name}",
                Body = $"<p>{WebUtility.HtmlEncode(productReview.Title)}</p><p>{WebUtility.HtmlEncode(productReview.ReviewText)}</p>",
                Priority = QueuedEmailPriority.High, CreatedOnUtc = DateTime.UtcNow, EmailAccountId = account.Id
            };
            await queuedEmailService.InsertQueuedEmailAsync(email);
            return [email.Id];
        }
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Task ErrorAsync(string message, Exception exception = null, Customer customer = null);
    }

    public class DefaultLogger(IRepository<Log> logRepository) : ILogger
    {
        /// <summary>
        /// The customer argument is ignored and no log level, IP address or page URL is stored;
        /// nopCommerce records each of them.
        /// </summary>
        public Task ErrorAsync(string message, Exception exception = null, Customer customer = null) =>
            logRepository.InsertAsync(new Log { ShortMessage = message, FullMessage = exception?.ToString(), CreatedOnUtc = DateTime.UtcNow });
    }

    public interface ICustomerActivityService
    {
        Task<ActivityLog> InsertActivityAsync(string systemKeyword, string comment, BaseEntity entity = null);
    }

    public class CustomerActivityService(IRepository<ActivityLog> activityRepository, IRepository<ActivityLogType> typeRepository,
        IWorkContext workContext) : ICustomerActivityService
    {
        public async Task<ActivityLog> InsertActivityAsync(string systemKeyword, string comment, BaseEntity entity = null)
        {
            // An unknown keyword gets a new activity type here; nopCommerce logs nothing and
            // returns null for an unknown or disabled type.
            var type = await typeRepository.Table.FirstOrDefaultAsync(t => t.SystemKeyword == systemKeyword);
            if (type is null)
                await typeRepository.InsertAsync(type = new ActivityLogType { SystemKeyword = systemKeyword, Name = systemKeyword });
            if (!type.Enabled)
                return null;
            var activity = new ActivityLog
            {
                ActivityLogTypeId = type.Id, EntityId = entity?.Id, EntityName = entity?.GetType().Name,
                CustomerId = (await workContext.GetCurrentCustomerAsync()).Id, Comment = comment, CreatedOnUtc = DateTime.UtcNow
            };
            await activityRepository.InsertAsync(activity);
            return activity;
        }
    }
}

namespace Nop.Services.Seo
{
    public interface IUrlRecordService
    {
        Task<string> GetSeNameAsync<T>(T entity, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where T : BaseEntity, ISlugSupported;
    }

    public class UrlRecordService(IRepository<UrlRecord> repository) : IUrlRecordService
    {
        public async Task<string> GetSeNameAsync<T>(T entity, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where T : BaseEntity, ISlugSupported
        {
            var name = typeof(T).Name;
            var records = await repository.Table.Where(r => r.EntityId == entity.Id && r.EntityName == name && r.IsActive).ToListAsync();
            // A null languageId means the standard (0) slug here and ensureTwoPublishedLanguages
            // is ignored; nopCommerce takes the working language instead.
            return (records.FirstOrDefault(r => r.LanguageId == (languageId ?? 0)) ?? (returnDefaultValue ? records.FirstOrDefault(r => r.LanguageId == 0) : null))?.Slug ?? string.Empty;
        }
    }
}

namespace Nop.Services.Html
{
    public interface IHtmlFormatter
    {
        string FormatText(string text, bool stripTags = false, bool convertPlainTextToHtml = true, bool allowHtml = false,
            bool allowBBCode = false, bool resolveLinks = false, bool addNoFollowTag = false);
    }

    public class HtmlFormatter : IHtmlFormatter
    {
        public string FormatText(string text, bool stripTags = false, bool convertPlainTextToHtml = true, bool allowHtml = false,
            bool allowBBCode = false, bool resolveLinks = false, bool addNoFollowTag = false)
        {
            // stripTags, allowBBCode, resolveLinks and addNoFollowTag are ignored; nopCommerce's
            // formatter acts on each.
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            if (!allowHtml)
                text = WebUtility.HtmlEncode(text);
            return convertPlainTextToHtml ? text.Replace("\r\n", "\n").Replace("\n", "<br />") : text;
        }
    }
}

namespace Nop.Services.Themes
{
    public interface IThemeContext
    {
        Task<string> GetWorkingThemeNameAsync();
    }

    /// <summary>
    /// The store's theme, from the StoreInformationSettings.DefaultStoreTheme setting
    /// </summary>
    public class ThemeContext(Configuration.ISettingService settingService) : IThemeContext
    {
        /// <summary>
        /// A customer's own theme choice is never read; nopCommerce uses it when customers may
        /// select themes, and checks that the theme is installed.
        /// </summary>
        public Task<string> GetWorkingThemeNameAsync() => settingService.GetSettingByKeyAsync("StoreInformationSettings.DefaultStoreTheme", "Default");
    }
}

namespace Nop.Services.Attributes
{
    public interface IAttributeService<TAttribute, TAttributeValue>
    {
        Task<IList<TAttribute>> GetAllAttributesAsync();
        Task<TAttributeValue> GetAttributeValueByIdAsync(int attributeValueId);
        Task<IList<TAttributeValue>> GetAttributeValuesAsync(int attributeId);
    }

    public class ContactFormAttributeService(IRepository<ContactFormAttribute> attributeRepository, IRepository<ContactFormAttributeValue> valueRepository)
        : IAttributeService<ContactFormAttribute, ContactFormAttributeValue>
    {
        public async Task<IList<ContactFormAttribute>> GetAllAttributesAsync() => await attributeRepository.Table.OrderBy(a => a.DisplayOrder).ThenBy(a => a.Id).ToListAsync();
        public Task<ContactFormAttributeValue> GetAttributeValueByIdAsync(int attributeValueId) => valueRepository.GetByIdAsync(attributeValueId);
        public async Task<IList<ContactFormAttributeValue>> GetAttributeValuesAsync(int attributeId) =>
            await valueRepository.Table.Where(v => v.AttributeId == attributeId).OrderBy(v => v.DisplayOrder).ThenBy(v => v.Id).ToListAsync();
    }
}

namespace Nop.Services
{
    /// <summary>
    /// The current customer (chosen by the host's stand-in sign-in cookie, else the guest), language and store
    /// </summary>
    public class WebWorkContext(IHttpContextAccessor httpContextAccessor, IRepository<Customer> customerRepository,
        IRepository<Language> languageRepository, IRepository<Store> storeRepository) : IWorkContext, IStoreContext
    {
        public const string CustomerCookieName = "Nop.StandIn.Customer";
        public const string LanguageCookieName = "Nop.StandIn.Language";

        private Customer _customer;

        public async Task<Customer> GetCurrentCustomerAsync()
        {
            if (_customer is not null)
                return _customer;
            var cookie = httpContextAccessor.HttpContext?.Request.Cookies[CustomerCookieName];
            if (int.TryParse(cookie, out var id))
                _customer = await customerRepository.GetByIdAsync(id);
            // Visitors without the cookie all share the seeded guest; nopCommerce creates a
            // separate guest customer for each anonymous visitor.
            return _customer ??= await customerRepository.Table.FirstOrDefaultAsync(c => c.Username == "guest");
        }

        public async Task<Language> GetWorkingLanguageAsync()
        {
            var cookie = httpContextAccessor.HttpContext?.Request.Cookies[LanguageCookieName];
            var language = int.TryParse(cookie, out var id) ? await languageRepository.GetByIdAsync(id) : null;
            return language ?? await languageRepository.Table.OrderBy(l => l.DisplayOrder).ThenBy(l => l.Id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// The store with the lowest identifier is always current; nopCommerce picks the store
        /// whose hosts match the request's host.
        /// </summary>
        public async Task<Store> GetCurrentStoreAsync() => await storeRepository.Table.OrderBy(s => s.Id).FirstOrDefaultAsync();
    }
}
