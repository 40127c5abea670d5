// Stand-in for nopCommerce's domain entities and settings that the plug-in reads (Nop.Core.Domain.*).
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Catalog
{
    public enum ProductType { SimpleProduct = 5, GroupedProduct = 10 }

    public enum AttributeControlType
    {
        DropdownList = 1, RadioList = 2, Checkboxes = 3, TextBox = 4, MultilineTextbox = 10,
        Datepicker = 20, FileUpload = 30, ColorSquares = 40, ImageSquares = 45, ReadonlyCheckboxes = 50
    }

    /// <summary>
    /// Product here implements neither IAclSupported nor IStoreMappingSupported, unlike
    /// nopCommerce's Product, which implements both. AclService and StoreMappingService therefore
    /// cannot be called with it in this stub.
    /// </summary>
    public class Product : BaseEntity, Localization.ILocalizedEntity, Seo.ISlugSupported
    {
        public string Name { get; set; }
        public string FullDescription { get; set; }
        public string Sku { get; set; }
        public string Gtin { get; set; }
        public string ManufacturerPartNumber { get; set; }
        public int ProductTypeId { get; set; } = (int)ProductType.SimpleProduct;
        [LinqToDB.Mapping.NotColumn]
        public ProductType ProductType { get => (ProductType)ProductTypeId; set => ProductTypeId = (int)value; }
        public int ParentGroupedProductId { get; set; }
        public bool AllowCustomerReviews { get; set; }
        public bool Published { get; set; }
        public bool Deleted { get; set; }
    }

    /// <summary>
    /// Category here implements neither IAclSupported, IStoreMappingSupported nor ISlugSupported,
    /// although nopCommerce's Category implements all three. ACL, store-mapping and slug calls
    /// therefore cannot take a Category in this stub.
    /// </summary>
    public class Category : BaseEntity, Localization.ILocalizedEntity
    {
        public string Name { get; set; }
        public int ParentCategoryId { get; set; }
        public bool Published { get; set; }
        public bool Deleted { get; set; }
    }

    /// <summary>
    /// Manufacturer here implements neither IAclSupported, IStoreMappingSupported nor
    /// ISlugSupported, unlike nopCommerce's Manufacturer. ACL, store-mapping and slug calls
    /// therefore cannot take it in this stub.
    /// </summary>
    public class Manufacturer : BaseEntity, Localization.ILocalizedEntity
    {
        public string Name { get; set; }
        public bool Published { get; set; }
        public bool Deleted { get; set; }
    }

    public class ProductCategory : BaseEntity
    {
        public int ProductId { get; set; }
        public int CategoryId { get; set; }
    }

    public class ProductManufacturer : BaseEntity
    {
        public int ProductId { get; set; }
        public int ManufacturerId { get; set; }
    }

    public class RelatedProduct : BaseEntity
    {
        public int ProductId1 { get; set; }
        public int ProductId2 { get; set; }
    }

    public class SpecificationAttribute : BaseEntity
    {
        public string Name { get; set; }
    }

    public class ProductSpecificationAttribute : BaseEntity
    {
        public int ProductId { get; set; }
        public int SpecificationAttributeId { get; set; }
        public string CustomValue { get; set; }
        public bool ShowOnProductPage { get; set; } = true;
    }

    public class ProductReview : BaseEntity
    {
        public int CustomerId { get; set; }
        public int ProductId { get; set; }
        public int StoreId { get; set; }
        public bool IsApproved { get; set; }
        public string Title { get; set; }
        public string ReviewText { get; set; }
        public int Rating { get; set; }
        public int HelpfulYesTotal { get; set; }
        public int HelpfulNoTotal { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class ReviewType : BaseEntity, Localization.ILocalizedEntity
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class ProductReviewReviewTypeMapping : BaseEntity
    {
        public int ProductReviewId { get; set; }
        public int ReviewTypeId { get; set; }
        public int Rating { get; set; }
    }

    public class ProductReviewApprovedEvent(ProductReview productReview)
    {
        public ProductReview ProductReview { get; } = productReview;
    }

    public class CatalogSettings : ISettings
    {
        public bool IgnoreAcl { get; set; }
        public bool IgnoreStoreLimitations { get; set; }
        public int DefaultProductRatingValue { get; set; } = 5;
        public bool ProductReviewsMustBeApproved { get; set; }
        public bool AllowAnonymousUsersToReviewProduct { get; set; }
        public bool ProductReviewPossibleOnlyAfterPurchasing { get; set; }
        public bool NotifyStoreOwnerAboutNewProductReviews { get; set; }
    }
}

namespace Nop.Core.Domain.Common
{
    public class ContactFormAttribute : BaseEntity, Localization.ILocalizedEntity
    {
        public string Name { get; set; }
        public bool IsRequired { get; set; }
        public int AttributeControlTypeId { get; set; }
        [LinqToDB.Mapping.NotColumn]
        public Catalog.AttributeControlType AttributeControlType
        {
            get => (Catalog.AttributeControlType)AttributeControlTypeId;
            set => AttributeControlTypeId = (int)value;
        }
        public int DisplayOrder { get; set; }
        [LinqToDB.Mapping.NotColumn]
        public bool ShouldHaveValues => AttributeControlType is Catalog.AttributeControlType.DropdownList
            or Catalog.AttributeControlType.RadioList or Catalog.AttributeControlType.Checkboxes;
    }

    public class ContactFormAttributeValue : BaseEntity, Localization.ILocalizedEntity
    {
        public int AttributeId { get; set; }
        public string Name { get; set; }
        public bool IsPreSelected { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class CommonSettings : ISettings
    {
        public bool UseSystemEmailForContactUsForm { get; set; } = true;
    }
}

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : ISettings
    {
        public List<string> ActiveWidgetSystemNames { get; set; } = [];
    }
}

namespace Nop.Core.Domain.Configuration
{
    public class Setting : BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    public static class NopCustomerDefaults
    {
        public static string AdministratorsRoleName => "Administrators";
        public static string RegisteredRoleName => "Registered";
        public static string GuestsRoleName => "Guests";
    }

    public class Customer : BaseEntity
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool Active { get; set; } = true;
        public bool Deleted { get; set; }
    }

    public class CustomerRole : BaseEntity
    {
        public string Name { get; set; }
        public string SystemName { get; set; }
        public bool Active { get; set; } = true;
    }

    public class CustomerCustomerRoleMapping : BaseEntity
    {
        public int CustomerId { get; set; }
        public int CustomerRoleId { get; set; }
    }
}

namespace Nop.Core.Domain.Localization
{
    /// <summary>Marks an entity with localized properties</summary>
    public interface ILocalizedEntity
    {
    }

    /// <summary>
    /// Language here does not implement IStoreMappingSupported, unlike nopCommerce's Language, so
    /// languages cannot be limited to stores in this stub.
    /// </summary>
    public class Language : BaseEntity
    {
        public string Name { get; set; }
        public string LanguageCulture { get; set; }
        public bool Published { get; set; } = true;
        public int DisplayOrder { get; set; }
    }

    public class LocaleStringResource : BaseEntity
    {
        public int LanguageId { get; set; }
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
    }

    public class LocalizedProperty : BaseEntity
    {
        public int EntityId { get; set; }
        public int LanguageId { get; set; }
        public string LocaleKeyGroup { get; set; }
        public string LocaleKey { get; set; }
        public string LocaleValue { get; set; }
    }

    public class LocalizationSettings : ISettings
    {
        public int DefaultAdminLanguageId { get; set; }
    }
}

namespace Nop.Core.Domain.Logging
{
    public class ActivityLogType : BaseEntity
    {
        public string SystemKeyword { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class ActivityLog : BaseEntity
    {
        public int ActivityLogTypeId { get; set; }
        public int? EntityId { get; set; }
        public string EntityName { get; set; }
        public int CustomerId { get; set; }
        public string Comment { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class Log : BaseEntity
    {
        public string ShortMessage { get; set; }
        public string FullMessage { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Messages
{
    public enum QueuedEmailPriority { Low = 0, High = 5 }

    public class EmailAccount : BaseEntity
    {
        public string Email { get; set; }
        public string DisplayName { get; set; }
    }

    public class EmailAccountSettings : ISettings
    {
        public int DefaultEmailAccountId { get; set; }
    }

    public class QueuedEmail : BaseEntity
    {
        public int PriorityId { get; set; }
        [LinqToDB.Mapping.NotColumn]
        public QueuedEmailPriority Priority { get => (QueuedEmailPriority)PriorityId; set => PriorityId = (int)value; }
        public string From { get; set; }
        public string FromName { get; set; }
        public string To { get; set; }
        public string ToName { get; set; }
        public string ReplyTo { get; set; }
        public string ReplyToName { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public int EmailAccountId { get; set; }
    }
}

namespace Nop.Core.Domain.Orders
{
    public enum OrderStatus { Pending = 10, Processing = 20, Complete = 30, Cancelled = 40 }

    public class Order : BaseEntity
    {
        public int CustomerId { get; set; }
        public int StoreId { get; set; }
        public int OrderStatusId { get; set; }
        public bool Deleted { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class OrderItem : BaseEntity
    {
        public int OrderId { get; set; }
        public int ProductId { get; set; }
        public int Quantity { get; set; }
    }
}

namespace Nop.Core.Domain.Security
{
    /// <summary>Marks an entity that may be limited to customer roles</summary>
    public interface IAclSupported
    {
        bool SubjectToAcl { get; set; }
    }

    public class AclRecord : BaseEntity
    {
        public int EntityId { get; set; }
        public string EntityName { get; set; }
        public int CustomerRoleId { get; set; }
    }

    public class PermissionRecord : BaseEntity
    {
        public string Name { get; set; }
        public string SystemName { get; set; }
        public string Category { get; set; }
    }

    public class PermissionRecordCustomerRoleMapping : BaseEntity
    {
        public int PermissionRecordId { get; set; }
        public int CustomerRoleId { get; set; }
    }

    public enum CaptchaType { CheckBoxReCaptchaV2 = 10, ReCaptchaV3 = 20 }

    public class CaptchaSettings : ISettings
    {
        public bool Enabled { get; set; }
        public CaptchaType CaptchaType { get; set; } = CaptchaType.CheckBoxReCaptchaV2;
        public bool ShowOnContactUsPage { get; set; }
        public bool ShowOnProductReviewPage { get; set; }
        public string ReCaptchaPublicKey { get; set; }
    }
}

namespace Nop.Core.Domain.Seo
{
    /// <summary>Marks an entity that has a search engine name</summary>
    public interface ISlugSupported
    {
    }

    public class UrlRecord : BaseEntity
    {
        public int EntityId { get; set; }
        public string EntityName { get; set; }
        public string Slug { get; set; }
        public bool IsActive { get; set; } = true;
        public int LanguageId { get; set; }
    }
}

namespace Nop.Core.Domain.Stores
{
    /// <summary>Marks an entity that may be limited to stores</summary>
    public interface IStoreMappingSupported
    {
        bool LimitedToStores { get; set; }
    }

    public class Store : BaseEntity, Localization.ILocalizedEntity
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }

    public class StoreMapping : BaseEntity
    {
        public int EntityId { get; set; }
        public string EntityName { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Plugins
{
    /// <summary>Installed plug-ins and their versions, as the host records them</summary>
    public class InstalledPlugin : BaseEntity
    {
        public string SystemName { get; set; }
        public string Version { get; set; }
    }
}
