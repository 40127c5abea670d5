// Stand-in for nopCommerce's web framework (Nop.Web.Framework, Nop.Web models, factories and admin
// bases) as the plug-in calls it: MVC bases, filters, models, grid helpers, validators and mapper.
using System.ComponentModel;
using System.Linq.Expressions;
using FluentValidation;
using Mapster;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Models;

namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string ADMIN = "Admin";
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BaseController : Controller
    {
    }
}

namespace Nop.Web.Controllers
{
    public abstract class BasePublicController : Framework.Controllers.BaseController
    {
    }
}

namespace Nop.Web.Areas.Admin.Controllers
{
    [Area(Framework.AreaNames.ADMIN)]
    public abstract class BaseAdminController : Framework.Controllers.BaseController
    {
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>
    /// Lets the action run only for a customer granted the permission
    /// </summary>
    public class CheckPermissionAttribute : TypeFilterAttribute
    {
        public CheckPermissionAttribute(string permission) : base(typeof(CheckPermissionFilter))
        {
            Arguments = [permission];
        }

        private class CheckPermissionFilter(string permission, IPermissionService permissionService) : IAsyncAuthorizationFilter
        {
            public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
            {
                if (!await permissionService.AuthorizeAsync(permission))
                    context.Result = new StatusCodeResult(StatusCodes.Status403Forbidden);
            }
        }
    }

    /// <summary>
    /// Sets the action's captcha argument. The captcha provider is an outside service; the stand-in
    /// takes a non-empty g-recaptcha-response form field as a solved captcha.
    /// </summary>
    public class ValidateCaptchaAttribute : TypeFilterAttribute
    {
        public ValidateCaptchaAttribute(string actionParameterName = "captchaValid") : base(typeof(ValidateCaptchaFilter))
        {
            Arguments = [actionParameterName];
        }

        private class ValidateCaptchaFilter(string actionParameterName) : IActionFilter
        {
            public void OnActionExecuting(ActionExecutingContext context)
            {
                var request = context.HttpContext.Request;
                context.ActionArguments[actionParameterName] = request.HasFormContentType && !string.IsNullOrEmpty(request.Form["g-recaptcha-response"]);
            }

            public void OnActionExecuted(ActionExecutedContext context)
            {
            }
        }
    }
}

namespace Nop.Web.Framework.Components
{
    public abstract class NopViewComponent : ViewComponent
    {
        public Task<IViewComponentResult> ViewAsync<TModel>(string viewName, TModel model) =>
            Task.FromResult<IViewComponentResult>(View(viewName, model));
    }
}

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel
    {
        public Dictionary<string, string> CustomProperties { get; set; } = [];
    }

    public record BaseNopEntityModel : BaseNopModel
    {
        public virtual int Id { get; set; }
    }

    public record BaseSearchModel : BaseNopModel
    {
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 15;
        public int Draw { get; set; }

        /// <summary>Sets the page size used by the admin grids when none is asked for</summary>
        public void SetGridPageSize(int pageSize = 15)
        {
            if (PageSize <= 0)
                PageSize = pageSize;
            if (Page <= 0)
                Page = 1;
        }
    }

    public record BasePagedListModel<T> : BaseNopModel
    {
        public IEnumerable<T> Data { get; set; } = [];
        public int Draw { get; set; }
        public int RecordsFiltered { get; set; }
        public int RecordsTotal { get; set; }
    }

    public interface ILocalizedLocaleModel
    {
        int LanguageId { get; set; }
    }

    public interface ILocalizedModel<TLocalizedModel>
    {
        IList<TLocalizedModel> Locales { get; set; }
    }

    public interface IAclSupportedModel
    {
        IList<int> SelectedCustomerRoleIds { get; set; }
        IList<SelectListItem> AvailableCustomerRoles { get; set; }
    }

    public interface IStoreMappingSupportedModel
    {
        IList<int> SelectedStoreIds { get; set; }
        IList<SelectListItem> AvailableStores { get; set; }
    }

    public interface ISettingsModel
    {
        int ActiveStoreScopeConfiguration { get; set; }
    }
}

namespace Nop.Web.Framework.Models.Extensions
{
    public static class PagedListModelExtensions
    {
        public static IPagedList<T> ToPagedList<T>(this IList<T> list, BaseSearchModel searchModel) =>
            new PagedList<T>(list, Math.Max(searchModel.Page - 1, 0), searchModel.PageSize);

        public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel, BaseSearchModel searchModel,
            IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction) where TListModel : BasePagedListModel<TModel>
        {
            listModel.Data = await dataFillFunction().ToListAsync();
            listModel.Draw = searchModel?.Draw ?? 0;
            listModel.RecordsTotal = objectList?.TotalCount ?? 0;
            listModel.RecordsFiltered = objectList?.TotalCount ?? 0;
            return listModel;
        }
    }
}

namespace System.Linq
{
    /// <summary>
    /// Async selectors the plug-in calls on lists
    /// </summary>
    public static class NopAsyncEnumerableExtensions
    {
        public static async IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, ValueTask<TResult>> selector)
        {
            foreach (var item in source)
                yield return await selector(item);
        }

        public static async Task<bool> AnyAwaitAsync<TSource>(this IEnumerable<TSource> source, Func<TSource, ValueTask<bool>> predicate)
        {
            foreach (var item in source)
                if (await predicate(item))
                    return true;
            return false;
        }
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>
    /// Display name read from the locale resources
    /// </summary>
    public class NopResourceDisplayNameAttribute(string resourceKey) : DisplayNameAttribute(resourceKey)
    {
        public string ResourceKey { get; } = resourceKey;

        public override string DisplayName =>
            EngineContext.Current.Resolve<ILocalizationService>()?.GetResourceAsync(ResourceKey).GetAwaiter().GetResult() ?? ResourceKey;
    }
}

namespace Nop.Web.Framework.Validators
{
    public abstract class BaseNopValidator<TModel> : AbstractValidator<TModel> where TModel : class
    {
    }

    public static class ValidatorExtensions
    {
        public static IRuleBuilderOptions<T, TProperty> WithMessageAwait<T, TProperty>(this IRuleBuilderOptions<T, TProperty> rule, Task<string> errorMessage) =>
            rule.WithMessage(_ => errorMessage.GetAwaiter().GetResult());
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    public static class AdminWidgetZones
    {
        public static string ProductDetailsBlock => "admin_product_details_block";
        public static string CategoryDetailsBlock => "admin_category_details_block";
        public static string ManufacturerDetailsBlock => "admin_manufacturer_details_block";
    }

    public static class PublicWidgetZones
    {
        public static string ProductDetailsInsideOverviewTop => "productdetails_inside_overview_top";
    }

    public static class NopHttpDefaults
    {
        public static string CustomHeader => "X-Robots-Tag";
        public static string CustomHeaderValue => "noindex";
    }
}

namespace Nop.Web.Framework.Events
{
    public class ModelPreparedEvent<T>(T model)
    {
        public T Model { get; } = model;
    }

    public class AdminTabStripCreated(IHtmlHelper helper, string tabStripName)
    {
        public IHtmlHelper Helper { get; } = helper;
        public string TabStripName { get; } = tabStripName;
        public IList<IHtmlContent> BlocksToRender { get; } = [];
    }
}

namespace Nop.Web.Framework.Menu
{
    public class AdminMenuItem
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string IconClass { get; set; }
        public bool Visible { get; set; }
        public List<AdminMenuItem> ChildNodes { get; set; } = [];
    }

    public class AdminMenuCreatedEvent(AdminMenuItem rootMenuItem)
    {
        public AdminMenuItem RootMenuItem { get; } = rootMenuItem;
    }
}

namespace Nop.Web.Framework.Mvc.Routing
{
    public interface INopUrlHelper
    {
        Task<string> RouteGenericUrlAsync<TEntity>(object values = null, string protocol = null, string host = null, string fragment = null) where TEntity : BaseEntity;
    }

    /// <summary>
    /// URL of an entity page by its search engine name
    /// </summary>
    public class NopUrlHelper(IHttpContextAccessor httpContextAccessor) : INopUrlHelper
    {
        public Task<string> RouteGenericUrlAsync<TEntity>(object values = null, string protocol = null, string host = null, string fragment = null) where TEntity : BaseEntity
        {
            // Only an SeName property of values is read; TEntity and any other values are ignored,
            // host is used only together with a protocol, and no language segment is added, so
            // every entity type gets /{SeName}. nopCommerce instead builds the URL through its
            // generic route, whose path can depend on the entity type and the store's URL
            // settings.
            var seName = values?.GetType().GetProperty("SeName")?.GetValue(values)?.ToString();
            var request = httpContextAccessor.HttpContext?.Request;
            var url = $"/{seName}";
            if (!string.IsNullOrEmpty(protocol) && (host ?? request?.Host.Value) is { Length: > 0 } h)
                url = $"{protocol}://{h}{url}";
            return Task.FromResult(string.IsNullOrEmpty(fragment) ? url : $"{url}#{fragment}");
        }
    }
}

namespace Nop.Web.Framework.Factories
{
    public interface ILocalizedModelFactory
    {
        Task<IList<T>> PrepareLocalizedModelsAsync<T>(Func<T, int, Task> configure = null) where T : ILocalizedLocaleModel, new();
    }

    public interface IStoreMappingSupportedModelFactory
    {
        Task PrepareModelStoresAsync<TModel>(TModel model) where TModel : IStoreMappingSupportedModel;
        Task PrepareModelStoresAsync<TModel, TEntity>(TModel model, TEntity entity, bool ignoreStoreMappings)
            where TModel : IStoreMappingSupportedModel where TEntity : BaseEntity, Core.Domain.Stores.IStoreMappingSupported;
    }

    public class LocalizedModelFactory(ILanguageService languageService) : ILocalizedModelFactory
    {
        public async Task<IList<T>> PrepareLocalizedModelsAsync<T>(Func<T, int, Task> configure = null) where T : ILocalizedLocaleModel, new()
        {
            var result = new List<T>();
            foreach (var language in await languageService.GetAllLanguagesAsync(true))
            {
                var locale = new T { LanguageId = language.Id };
                if (configure is not null)
                    await configure(locale, language.Id);
                result.Add(locale);
            }
            return result;
        }
    }

    public class StoreMappingSupportedModelFactory(Services.Stores.IStoreService storeService, Services.Stores.IStoreMappingService storeMappingService)
        : IStoreMappingSupportedModelFactory
    {
        public async Task PrepareModelStoresAsync<TModel>(TModel model) where TModel : IStoreMappingSupportedModel
        {
            foreach (var store in await storeService.GetAllStoresAsync())
                model.AvailableStores.Add(new SelectListItem(store.Name, store.Id.ToString(), model.SelectedStoreIds.Contains(store.Id)));
        }

        public async Task PrepareModelStoresAsync<TModel, TEntity>(TModel model, TEntity entity, bool ignoreStoreMappings)
            where TModel : IStoreMappingSupportedModel where TEntity : BaseEntity, Core.Domain.Stores.IStoreMappingSupported
        {
            if (!ignoreStoreMappings && entity is not null)
                model.SelectedStoreIds = (await storeMappingService.GetStoresIdsWithAccessAsync(entity)).ToList();
            await PrepareModelStoresAsync(model);
        }
    }
}

namespace Nop.Web.Areas.Admin.Factories
{
    public interface IAclSupportedModelFactory
    {
        Task PrepareModelCustomerRolesAsync<TModel>(TModel model) where TModel : IAclSupportedModel;
        Task PrepareModelCustomerRolesAsync<TModel, TEntity>(TModel model, TEntity entity, bool ignoreAclMappings)
            where TModel : IAclSupportedModel where TEntity : BaseEntity, Core.Domain.Security.IAclSupported;
    }

    public class AclSupportedModelFactory(Services.Customers.ICustomerService customerService, IAclService aclService) : IAclSupportedModelFactory
    {
        public async Task PrepareModelCustomerRolesAsync<TModel>(TModel model) where TModel : IAclSupportedModel
        {
            foreach (var role in await customerService.GetAllCustomerRolesAsync(true))
                model.AvailableCustomerRoles.Add(new SelectListItem(role.Name, role.Id.ToString(), model.SelectedCustomerRoleIds.Contains(role.Id)));
        }

        public async Task PrepareModelCustomerRolesAsync<TModel, TEntity>(TModel model, TEntity entity, bool ignoreAclMappings)
            where TModel : IAclSupportedModel where TEntity : BaseEntity, Core.Domain.Security.IAclSupported
        {
            if (!ignoreAclMappings && entity is not null)
                model.SelectedCustomerRoleIds = (await aclService.GetCustomerRoleIdsWithAccessAsync(entity)).ToList();
            await PrepareModelCustomerRolesAsync(model);
        }
    }
}

namespace Nop.Core.Infrastructure.Mapper
{
    /// <summary>
    /// A mapping profile; its maps are handed on to Mapster's global configuration
    /// </summary>
    public abstract class BaseMapperProfile
    {
        public MapConfig<TSource, TDestination> CreateMap<TSource, TDestination>() =>
            new(TypeAdapterConfig.GlobalSettings.ForType<TSource, TDestination>());
    }

    public class MapConfig<TSource, TDestination>(TypeAdapterSetter<TSource, TDestination> setter)
    {
        /// <summary>
        /// Only Ignore reaches Mapster here. Options that leave Ignored false change nothing, and
        /// MemberOptions has no way to name a source value. AutoMapper's ForMember, which
        /// nopCommerce's mapping profiles use, also lets member options set how a value is mapped.
        /// </summary>
        public MapConfig<TSource, TDestination> ForMember(Expression<Func<TDestination, object>> destinationMember, Action<MemberOptions> options)
        {
            var memberOptions = new MemberOptions();
            options(memberOptions);
            if (memberOptions.Ignored)
                setter.Ignore(destinationMember);
            return this;
        }
    }

    public class MemberOptions
    {
        public bool Ignored { get; private set; }
        public void Ignore() => Ignored = true;
    }
}

namespace Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions
{
    public static class MappingExtensions
    {
        public static TModel ToModel<TModel>(this BaseEntity entity) => entity.Adapt<TModel>();
        public static TEntity ToEntity<TEntity>(this BaseNopModel model) where TEntity : BaseEntity => model.Adapt<TEntity>();
        public static TEntity ToEntity<TEntity, TModel>(this TModel model, TEntity entity) where TEntity : BaseEntity where TModel : BaseNopModel => model.Adapt(entity);
        public static TModel ToSettingsModel<TModel>(this ISettings settings) where TModel : ISettingsModel => settings.Adapt(settings.GetType(), typeof(TModel)) is TModel m ? m : default;
        public static TSettings ToSettings<TSettings, TModel>(this TModel model, TSettings settings) where TSettings : ISettings where TModel : ISettingsModel => model.Adapt(settings);
    }
}

namespace Nop.Web.Areas.Admin.Models.Catalog
{
    public record ProductModel : BaseNopEntityModel { public string Name { get; set; } }
    public record CategoryModel : BaseNopEntityModel { public string Name { get; set; } }
    public record ManufacturerModel : BaseNopEntityModel { public string Name { get; set; } }
}

namespace Nop.Web.Areas.Admin.Models.Common
{
    public enum SystemWarningLevel { Pass, Recommendation, CopyrightRemovalKey, Warning, Fail }

    public record SystemWarningModel : BaseNopModel
    {
        public SystemWarningLevel Level { get; set; }
        public string Text { get; set; }
        public bool DontEncode { get; set; }
    }

    public class SystemWarningCreatedEvent
    {
        public IList<SystemWarningModel> SystemWarnings { get; } = [];
    }
}

namespace Nop.Web.Models.Common
{
    public record ContactFormAttributeValueModel : BaseNopEntityModel
    {
        public string Name { get; set; }
        public bool IsPreSelected { get; set; }
    }

    public record ContactFormAttributeModel : BaseNopEntityModel
    {
        public string Name { get; set; }
        public bool IsRequired { get; set; }
        public string DefaultValue { get; set; }
        public Core.Domain.Catalog.AttributeControlType AttributeControlType { get; set; }
        public IList<ContactFormAttributeValueModel> Values { get; set; } = [];
    }
}

namespace Nop.Web.Models.Catalog
{
    public record ProductReviewOverviewModel : BaseNopModel
    {
        public int ProductId { get; set; }
        public int RatingSum { get; set; }
        public int TotalReviews { get; set; }
        public bool AllowCustomerReviews { get; set; }
    }

    public record ProductSpecificationAttributeModel : BaseNopEntityModel
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public record ProductDetailsModel : BaseNopEntityModel
    {
        public string Name { get; set; }
        public string FullDescription { get; set; }
        public ProductReviewOverviewModel ProductReviewOverview { get; set; } = new();
        public IList<ProductSpecificationAttributeModel> ProductSpecificationModel { get; set; } = [];
        public IList<ProductDetailsModel> RelatedProducts { get; set; } = [];
    }

    public record ProductReviewModel : BaseNopEntityModel
    {
        public string Title { get; set; }
        public string ReviewText { get; set; }
        public int Rating { get; set; }
    }

    public record AddProductReviewModel : BaseNopModel
    {
        public string Title { get; set; }
        public string ReviewText { get; set; }
        public int Rating { get; set; }
        public bool DisplayCaptcha { get; set; }
    }

    public record AddProductReviewReviewTypeMappingModel : BaseNopEntityModel
    {
        public int ReviewTypeId { get; set; }
        public string Name { get; set; }
        public int Rating { get; set; }
    }

    public record ProductReviewsModel : BaseNopModel
    {
        public int ProductId { get; set; }
        public string ProductName { get; set; }
        public IList<ProductReviewModel> Items { get; set; } = [];
        public AddProductReviewModel AddProductReview { get; set; } = new();
        public IList<AddProductReviewReviewTypeMappingModel> AddAdditionalProductReviewList { get; set; } = [];
    }
}

namespace Nop.Web.Factories
{
    public interface IProductModelFactory
    {
        Task<Models.Catalog.ProductReviewsModel> PrepareProductReviewsModelAsync(Core.Domain.Catalog.Product product);
    }

    /// <summary>
    /// Builds the reviews model from the product's approved reviews and the review types
    /// </summary>
    public class ProductModelFactory(Data.IRepository<Core.Domain.Catalog.ProductReview> reviewRepository, Services.Catalog.IReviewTypeService reviewTypeService,
        ILocalizationService localizationService, Core.Domain.Security.CaptchaSettings captchaSettings) : IProductModelFactory
    {
        public async Task<Models.Catalog.ProductReviewsModel> PrepareProductReviewsModelAsync(Core.Domain.Catalog.Product product)
        {
            var model = new Models.Catalog.ProductReviewsModel
            {
                ProductId = product.Id,
                ProductName = await localizationService.GetLocalizedAsync(product, p => p.Name),
                AddProductReview = new() { DisplayCaptcha = captchaSettings.Enabled && captchaSettings.ShowOnProductReviewPage }
            };
            // Takes the product's approved reviews from every store, oldest first, and fills only
            // id, title, text and rating. nopCommerce's factory can also limit reviews to the
            // current store and orders them by the catalog's review sort setting.
            foreach (var review in await reviewRepository.Table.Where(r => r.ProductId == product.Id && r.IsApproved).OrderBy(r => r.CreatedOnUtc).ToListAsync())
                model.Items.Add(new() { Id = review.Id, Title = review.Title, ReviewText = review.ReviewText, Rating = review.Rating });
            foreach (var reviewType in await reviewTypeService.GetAllReviewTypesAsync())
                model.AddAdditionalProductReviewList.Add(new() { ReviewTypeId = reviewType.Id, Name = await localizationService.GetLocalizedAsync(reviewType, t => t.Name) });
            return model;
        }
    }
}
