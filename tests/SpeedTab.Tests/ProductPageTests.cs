/*
 * Checks what the product page gets from the plug-in. This covers the widget registration and
 * licence gate on the rendered page, which custom tabs a product collects and in what order, and
 * how titles follow the language and an edit. It also covers which built-in tabs the settings and
 * product data produce, and the HTML the tab view renders. Data is seeded straight into
 * repositories through the static helpers, which PublicActionsTests also uses. Each step opens a
 * fresh scope, so later steps see only what was stored or left in shared caches by earlier ones.
 */
using MelveVo.Plugin.Misc.SpeedTab;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using MelveVo.Plugin.Misc.SpeedTab.Factories;
using MelveVo.Plugin.Misc.SpeedTab.Helpers;
using MelveVo.Plugin.Misc.SpeedTab.Models;
using MelveVo.Plugin.Misc.SpeedTab.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Localization;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Services.Stores;
using Xunit;

namespace SpeedTab.Tests;

/// <summary>
/// The public product page and, behind the licence check, the tabs the plug-in builds for it
/// </summary>
public class ProductPageTests
{
    /// <summary>
    /// Seeds a published product with SKU "&lt;name&gt;-1" and the full description "&lt;p&gt;About
    /// &lt;name&gt;&lt;/p&gt;", which the page test looks for. reviews sets AllowCustomerReviews,
    /// which decides whether the product gets the built-in reviews tab. The insert gives the
    /// product the Id that callers read.
    /// </summary>
    internal static async Task<Product> AddProductAsync(IServiceProvider sp, string name, bool reviews = true)
    {
        var product = new Product { Name = name, Sku = name + "-1", FullDescription = $"<p>About {name}</p>", AllowCustomerReviews = reviews, Published = true };
        await sp.GetRequiredService<IRepository<Product>>().InsertAsync(product);
        return product;
    }

    /// <summary>
    /// Seeds a published tab whose name and title are both title, with body "&lt;p&gt;&lt;title&gt;
    /// body&lt;/p&gt;" and DisplayOrder 10. set runs before the insert, so its changes are the
    /// values that get stored.
    /// </summary>
    internal static async Task<SpeedTabItem> AddTabAsync(IServiceProvider sp, string title, Action<SpeedTabItem> set = null)
    {
        var tab = new SpeedTabItem { Name = title, Title = title, Body = $"<p>{title} body</p>", Published = true, DisplayOrder = 10 };
        set?.Invoke(tab);
        await sp.GetRequiredService<IRepository<SpeedTabItem>>().InsertAsync(tab);
        return tab;
    }

    /// <summary>Makes the scope act for a request with the given cookies (customer, language)</summary>
    private static void ActAs(IServiceProvider sp, string cookies)
    {
        // The scope otherwise has no request of its own. Setting this one on the scope's
        // IHttpContextAccessor lets services resolved later in the scope read its cookie header as
        // the current request's.
        var context = new DefaultHttpContext { RequestServices = sp };
        context.Request.Headers.Cookie = cookies;
        sp.GetRequiredService<IHttpContextAccessor>().HttpContext = context;
    }

    /// <summary>
    /// GetSimpleTabsAsync also returns the built-in tabs, such as description and contact us. With
    /// simpleOnly set, only the custom Simple tabs are kept, in the order the service returned
    /// them.
    /// </summary>
    private static async Task<List<string>> TitlesAsync(IServiceProvider sp, int productId, bool simpleOnly = true) =>
        (await sp.GetRequiredService<ISpeedTabProcessingService>().GetSimpleTabsAsync(productId))
            .Where(t => !simpleOnly || t.TabType == SpeedTabType.Simple).Select(t => t.Title).ToList();

    [Fact]
    public async Task Product_page_renders_no_tabs_without_a_serial_and_hides_the_review_overview_while_the_reviews_tab_is_on()
    {
        using var host = new HostFixture();
        var product = await host.InScopeAsync(async sp =>
        {
            await AddTabAsync(sp, "Shipping for all", t => t.ShowForAllProducts = true);
            return await AddProductAsync(sp, "Phone");
        });

        // The view component must be registered for the productdetails_inside_overview_top zone.
        // The host's licence status is TrialExpired, and the page checks below depend on that.
        Assert.Contains(typeof(MelveVo.Plugin.Misc.SpeedTab.Components.SpeedTabViewComponent),
            await host.InScopeAsync(sp => sp.GetRequiredService<Nop.Web.WidgetService>().GetWidgetComponentsAsync("productdetails_inside_overview_top")));
        Assert.Equal(MelveVo.Plugin.Misc.SpeedTab.Logger.LicenseStatus.TrialExpired,
            await host.InScopeAsync(sp => sp.GetRequiredService<MelveVo.Plugin.Misc.SpeedTab.Logger.TestDataPlugin>().GetLicenseStatusAsync()));
        // With the licence expired, the guest's page still shows the product's own description. It
        // shows none of the plug-in's markup, not even the tab marked for all products.
        var page = await host.ClientAs("guest").GetStringAsync($"/Product/Details/{product.Id}");
        Assert.Contains("<p>About Phone</p>", page);
        Assert.DoesNotContain("Shipping for all", page);
        Assert.DoesNotContain("speedtab", page);
        // The review overview stays hidden while EnableProductReviews is on, even though no tabs
        // are drawn. Turning the setting off below brings it back on the next page load.
        Assert.DoesNotContain("product-review-overview", page);

        await host.InScopeAsync(async sp =>
        {
            var settingService = sp.GetRequiredService<ISettingService>();
            var settings = await settingService.LoadSettingAsync<SpeedTabSettings>();
            settings.EnableProductReviews = false;
            await settingService.SaveSettingAsync(settings);
        });
        Assert.Contains("product-review-overview", await host.ClientAs("guest").GetStringAsync($"/Product/Details/{product.Id}"));
    }

    [Fact]
    public async Task Tabs_of_the_product_its_category_parents_manufacturers_and_all_products_when_visible_to_the_customer()
    {
        using var host = new HostFixture();
        await host.InScopeAsync(async sp =>
        {
            // In this fresh host the product gets id 1 and the other product id 2. The second
            // scope relies on that when it asks for product 2.
            var product = await AddProductAsync(sp, "Phone");
            var other = await AddProductAsync(sp, "Case");
            var parent = new Category { Name = "Electronics", Published = true };
            await sp.GetRequiredService<IRepository<Category>>().InsertAsync(parent);
            // The tab is later attached to the parent category only, so "Category" reaching the
            // product shows that the product's category parents are searched too.
            var child = new Category { Name = "Phones", ParentCategoryId = parent.Id, Published = true };
            await sp.GetRequiredService<IRepository<Category>>().InsertAsync(child);
            await sp.GetRequiredService<IRepository<ProductCategory>>().InsertAsync(new ProductCategory { ProductId = product.Id, CategoryId = child.Id });
            var maker = new Manufacturer { Name = "Maker", Published = true };
            await sp.GetRequiredService<IRepository<Manufacturer>>().InsertAsync(maker);
            await sp.GetRequiredService<IRepository<ProductManufacturer>>().InsertAsync(new ProductManufacturer { ProductId = product.Id, ManufacturerId = maker.Id });

            var own = await AddTabAsync(sp, "Own", t => t.DisplayOrder = 1);
            await sp.GetRequiredService<IRepository<SpeedTabProduct>>().InsertAsync(new SpeedTabProduct { SpeedTabItemId = own.Id, ProductId = product.Id });
            var ofParent = await AddTabAsync(sp, "Category", t => t.DisplayOrder = 2);
            await sp.GetRequiredService<IRepository<SpeedTabCategory>>().InsertAsync(new SpeedTabCategory { SpeedTabItemId = ofParent.Id, CategoryId = parent.Id });
            var ofMaker = await AddTabAsync(sp, "Manufacturer", t => t.DisplayOrder = 3);
            await sp.GetRequiredService<IRepository<SpeedTabManufacturer>>().InsertAsync(new SpeedTabManufacturer { SpeedTabItemId = ofMaker.Id, ManufacturerId = maker.Id });
            await AddTabAsync(sp, "All", t => { t.ShowForAllProducts = true; t.DisplayOrder = 4; });
            // Each of these four is excluded for a different reason: unpublished, ended yesterday,
            // limited to store 99 only, and restricted by ACL to role 1.
            await AddTabAsync(sp, "Unpublished", t => { t.ShowForAllProducts = true; t.Published = false; });
            await AddTabAsync(sp, "Expired", t => { t.ShowForAllProducts = true; t.DatenEndUtc = DateTime.UtcNow.AddDays(-1); });
            var otherStore = await AddTabAsync(sp, "Other store", t => { t.ShowForAllProducts = true; t.LimitedToStores = true; });
            await sp.GetRequiredService<IStoreMappingService>().InsertStoreMappingAsync(otherStore, 99);
            var adminsOnly = await AddTabAsync(sp, "Admins", t => { t.ShowForAllProducts = true; t.SubjectToAcl = true; t.DisplayOrder = 5; });
            await sp.GetRequiredService<IAclService>().InsertAclRecordAsync(adminsOnly, 1);

            // The expected order follows DisplayOrder 1 to 4, and the other product only gets the
            // all-products tab. No ActAs has run in this scope, so the ACL tab stays hidden here.
            Assert.Equal(["Own", "Category", "Manufacturer", "All"], await TitlesAsync(sp, product.Id));
            Assert.Equal(["All"], await TitlesAsync(sp, other.Id));
        });

        await host.InScopeAsync(async sp =>
        {
            // Acting as customer 1 through the cookie makes the tab restricted to role 1 appear.
            // It comes after "All" because its DisplayOrder is 5, while the unpublished, expired
            // and other-store tabs stay out.
            ActAs(sp, "Nop.StandIn.Customer=1");
            Assert.Equal(["All", "Admins"], await TitlesAsync(sp, 2));
        });
    }

    [Fact]
    public async Task Titles_follow_the_working_language_and_an_edit_shows_on_the_next_call()
    {
        using var host = new HostFixture();
        var (productId, tabId) = await host.InScopeAsync(async sp =>
        {
            // The cookie below selects language 2, so the test relies on this insert receiving id
            // 2, meaning exactly one language exists before it.
            var german = new Language { Name = "Deutsch", LanguageCulture = "de-DE", DisplayOrder = 2 };
            await sp.GetRequiredService<IRepository<Language>>().InsertAsync(german);
            var tab = await AddTabAsync(sp, "Shipping", t => t.ShowForAllProducts = true);
            // Only Title is localized for German. The call right after, with no language cookie,
            // still returns "Shipping".
            await sp.GetRequiredService<ILocalizedEntityService>().SaveLocalizedValueAsync(tab, t => t.Title, "Versand", german.Id);
            var product = await AddProductAsync(sp, "Phone");
            Assert.Equal(["Shipping"], await TitlesAsync(sp, product.Id));
            return (product.Id, tab.Id);
        });

        await host.InScopeAsync(async sp =>
        {
            ActAs(sp, "Nop.StandIn.Language=2");
            Assert.Equal(["Versand"], await TitlesAsync(sp, productId));
        });

        await host.InScopeAsync(async sp =>
        {
            var tabs = sp.GetRequiredService<ISpeedTabService>();
            var tab = await tabs.GetSpeedTabItemByIdAsync(tabId);
            tab.Title = "Delivery";
            // The edit goes through the service in its own scope. No cache removal follows, unlike
            // the settings change in the next test, so UpdateSpeedTabItemAsync alone has to make
            // "Delivery" visible to the next scope.
            await tabs.UpdateSpeedTabItemAsync(tab);
        });
        await host.InScopeAsync(async sp => Assert.Equal(["Delivery"], await TitlesAsync(sp, productId)));
    }

    [Fact]
    public async Task Built_in_tabs_follow_the_settings_and_what_the_product_has()
    {
        using var host = new HostFixture();
        var (full, bare) = await host.InScopeAsync(async sp =>
        {
            // Phone gets a specification attribute and a related product and allows reviews. Case
            // has none of these and reviews off, so it is the contrast case.
            var full = await AddProductAsync(sp, "Phone");
            var bare = await AddProductAsync(sp, "Case", reviews: false);
            await sp.GetRequiredService<IRepository<ProductSpecificationAttribute>>().InsertAsync(new ProductSpecificationAttribute { ProductId = full.Id, CustomValue = "Blue" });
            await sp.GetRequiredService<IRepository<RelatedProduct>>().InsertAsync(new RelatedProduct { ProductId1 = full.Id, ProductId2 = bare.Id });
            return (full.Id, bare.Id);
        });

        // Each call opens its own scope, so calls made after the settings change do not reuse an
        // earlier scope's services.
        async Task<List<SpeedTabType>> TypesAsync(int productId) => await host.InScopeAsync(async sp =>
            (await sp.GetRequiredService<ISpeedTabProcessingService>().GetSimpleTabsAsync(productId)).Select(t => t.TabType).ToList());

        // By default Phone gets description, specifications, reviews and contact us. It gets no
        // related-products tab even though it has a related product. Case loses specifications and
        // reviews and keeps only description and contact us.
        Assert.Equal([SpeedTabType.Description, SpeedTabType.ProductSpecifications, SpeedTabType.ProductReviews, SpeedTabType.ContactUs], await TypesAsync(full));
        Assert.Equal([SpeedTabType.Description, SpeedTabType.ContactUs], await TypesAsync(bare));

        await host.InScopeAsync(async sp =>
        {
            var settingService = sp.GetRequiredService<ISettingService>();
            var settings = await settingService.LoadSettingAsync<SpeedTabSettings>();
            settings.EnableRelatedProducts = true;
            settings.EnableProductDescription = false;
            settings.EnabledContactUs = false;
            await settingService.SaveSettingAsync(settings);
            //as the settings page does after saving
            await sp.GetRequiredService<Nop.Core.Caching.IStaticCacheManager>().RemoveByPrefixAsync(MelveVo.Plugin.Misc.SpeedTab.Infrastructure.Cache.ModelCacheEventConsumer.SpeedTab_Pattern_PrefixCacheKey);
        });
        // Worked case: turning related products on and description and contact us off turns
        // Phone's four tabs into three. They are specifications, related products and reviews,
        // with related products placed between the other two.
        Assert.Equal([SpeedTabType.ProductSpecifications, SpeedTabType.RelatedProducts, SpeedTabType.ProductReviews], await TypesAsync(full));
    }

    [Fact]
    public async Task The_view_renders_the_tabs_of_the_factory_model()
    {
        using var host = new HostFixture();
        var html = await host.InScopeAsync(async sp =>
        {
            var product = await AddProductAsync(sp, "Phone");
            await AddTabAsync(sp, "Inline", t => { t.ShowForAllProducts = true; t.DisplayOrder = 2; });
            var ajax = await AddTabAsync(sp, "Lazy", t => { t.ShowForAllProducts = true; t.UseAjax = true; t.DisplayOrder = 3; });
            // This is the first contact form attribute inserted, so its input is named with id 1
            // in the rendered form.
            await sp.GetRequiredService<IRepository<ContactFormAttribute>>().InsertAsync(new ContactFormAttribute { Name = "Phone number", AttributeControlType = AttributeControlType.TextBox });
            var model = await sp.GetRequiredService<IProductTabModelFactory>().PrepareProductTabModelAsync(new ProductTabModel(), product);

            var httpContext = new DefaultHttpContext { RequestServices = sp };
            var actionContext = new ActionContext(httpContext, new RouteData(), new ActionDescriptor());
            // The view path comes from the plug-in's theme-aware helper. GetView is called with a
            // null executing path and isMainPage false, so the path is resolved as given and
            // rendered as a partial.
            var path = await ResolveViewPathHelper.GetThemesPathAsync("SpeedTab");
            var view = sp.GetRequiredService<ICompositeViewEngine>().GetView(null, path, false).View;
            using var writer = new StringWriter();
            // ViewData only needs to carry the model. Empty metadata and model state are enough
            // for the view to render.
            var viewData = new ViewDataDictionary<ProductTabModel>(new EmptyModelMetadataProvider(), new ModelStateDictionary()) { Model = model };
            // The view context needs TempData, built here on the scope's ITempDataProvider.
            await view.RenderAsync(new ViewContext(actionContext, view, viewData, new TempDataDictionary(httpContext, sp.GetRequiredService<ITempDataProvider>()), writer, new HtmlHelperOptions()));
            return (html: writer.ToString(), ajaxId: ajax.Id, productId: product.Id);
        });

        var text = html.html;
        // The built-in description tab must come first and the contact tab last. The custom tabs
        // sit between them in their DisplayOrder, 2 then 3.
        Assert.True(text.IndexOf(">Description<") < text.IndexOf(">Inline<") && text.IndexOf(">Inline<") < text.IndexOf(">Lazy<") && text.IndexOf(">Lazy<") < text.IndexOf(">Contact us<"));
        Assert.Contains("<p>Inline body</p>", text);
        // The UseAjax tab renders only its title and a /SpeedTab/AjaxTab/{id} URL instead of its
        // body. Reviews are likewise loaded from /SpeedTab/ProductReviews.
        Assert.DoesNotContain("<p>Lazy body</p>", text);
        Assert.Contains($"/SpeedTab/AjaxTab/{html.ajaxId}", text);
        Assert.Contains($"/SpeedTab/ProductReviews?productId={html.productId}", text);
        Assert.Contains("data-speedtab-block=\"product-full-description\"", text);
        // The contact form posts to ContactUsSend and names each extra field after its attribute
        // id.
        Assert.Contains("name=\"speedtab_contact_form_attribute_1\"", text);
        Assert.Contains("action=\"/SpeedTab/ContactUsSend\"", text);
    }
}
