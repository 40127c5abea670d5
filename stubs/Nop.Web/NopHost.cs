// The stand-in host's start-up: services, plug-in loading (plugin.json, INopStartup classes,
// application part, consumers, settings, migrations), the database and its seed.
using System.Reflection;
using System.Text.Json;
using FluentMigrator.Runner;
using FluentValidation;
using FluentValidation.AspNetCore;
using LinqToDB;
using LinqToDB.Data;
using Microsoft.AspNetCore.Mvc.Razor.RuntimeCompilation;
using Microsoft.Extensions.FileProviders;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Data;
using Nop.Services;
using Nop.Services.Attributes;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Html;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Themes;
using Nop.Web.Factories;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Web;

public static class NopHost
{
    /// <summary>The host's root: plug-ins, themes and host files are laid out in the output folder as nopCommerce lays them</summary>
    public static string Root => AppContext.BaseDirectory;

    private static readonly HashSet<Type> MadeMapperProfiles = [];

    public static void AddNopHost(this IServiceCollection services, IConfiguration configuration)
    {
        var databasePath = Path.Combine(Root, configuration["Nop:DatabasePath"] ?? "App_Data/nop.db");
        Directory.CreateDirectory(Path.GetDirectoryName(databasePath));
        // The database is a SQLite file with foreign keys enforced; nopCommerce itself offers SQL
        // Server, MySQL and PostgreSQL data providers.
        var connectionString = $"Data Source={databasePath};Foreign Keys=True";

        var plugins = PluginManager.LoadDescriptors();
        var assemblies = new[] { typeof(BaseEntity).Assembly }.Concat(plugins.Select(p => p.PluginType.Assembly)).Distinct().ToList();
        SqliteNopDataProvider.MapEntities(assemblies);

        var mvc = services.AddControllersWithViews().AddRazorRuntimeCompilation();
        foreach (var assembly in assemblies.Skip(1))
            mvc.AddApplicationPart(assembly);
        services.Configure<MvcRazorRuntimeCompilationOptions>(o => o.FileProviders.Add(new PhysicalFileProvider(Root)));
        services.AddFluentValidationAutoValidation();
        services.AddHttpContextAccessor();
        services.AddHttpClient("LicenceServer");

        services.AddSingleton<INopFileProvider>(new NopFileProvider(Root));
        services.AddSingleton<IStaticCacheManager, MemoryStaticCacheManager>();
        services.AddSingleton(plugins);
        services.AddScoped<INopDataProvider>(_ => new SqliteNopDataProvider(connectionString));
        services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));
        services.AddScoped<IEventPublisher, EventPublisher>();
        services.AddScoped<IWebHelper, WebHelper>();
        services.AddScoped<WebWorkContext>();
        services.AddScoped<IWorkContext>(sp => sp.GetRequiredService<WebWorkContext>());
        services.AddScoped<IStoreContext>(sp => sp.GetRequiredService<WebWorkContext>());
        services.AddScoped<ISettingService, SettingService>();
        services.AddScoped<LocalizationService>();
        services.AddScoped<ILocalizationService>(sp => sp.GetRequiredService<LocalizationService>());
        services.AddScoped<ILocalizedEntityService>(sp => sp.GetRequiredService<LocalizationService>());
        services.AddScoped<ILanguageService, LanguageService>();
        services.AddScoped<IPermissionService, PermissionService>();
        services.AddScoped<IAclService, AclService>();
        services.AddScoped<IStoreService, StoreService>();
        services.AddScoped<IStoreMappingService, StoreMappingService>();
        services.AddScoped<ICustomerService, CustomerService>();
        services.AddScoped<IProductService, ProductService>();
        services.AddScoped<ICategoryService, CategoryService>();
        services.AddScoped<IManufacturerService, ManufacturerService>();
        services.AddScoped<ISpecificationAttributeService, SpecificationAttributeService>();
        services.AddScoped<IProductReviewService, ProductReviewService>();
        services.AddScoped<IReviewTypeService, ReviewTypeService>();
        services.AddScoped<IOrderService, OrderService>();
        services.AddScoped<INotificationService, NotificationService>();
        services.AddScoped<IEmailAccountService, EmailAccountService>();
        services.AddScoped<IQueuedEmailService, QueuedEmailService>();
        services.AddScoped<IWorkflowMessageService, WorkflowMessageService>();
        services.AddScoped<Nop.Services.Logging.ILogger, DefaultLogger>();
        services.AddScoped<ICustomerActivityService, CustomerActivityService>();
        services.AddScoped<IUrlRecordService, UrlRecordService>();
        services.AddScoped<IHtmlFormatter, HtmlFormatter>();
        services.AddScoped<IThemeContext, ThemeContext>();
        services.AddScoped<IAttributeService<Core.Domain.Common.ContactFormAttribute, Core.Domain.Common.ContactFormAttributeValue>, ContactFormAttributeService>();
        services.AddScoped<INopUrlHelper, NopUrlHelper>();
        services.AddScoped<IProductModelFactory, ProductModelFactory>();
        services.AddScoped<Framework.Factories.ILocalizedModelFactory, Framework.Factories.LocalizedModelFactory>();
        services.AddScoped<Framework.Factories.IStoreMappingSupportedModelFactory, Framework.Factories.StoreMappingSupportedModelFactory>();
        services.AddScoped<Areas.Admin.Factories.IAclSupportedModelFactory, Areas.Admin.Factories.AclSupportedModelFactory>();
        services.AddScoped<IPluginService, PluginManager>();
        services.AddScoped<PluginManager>();
        services.AddScoped<WidgetService>();
        services.AddTransient<IValidator<Models.Catalog.ProductReviewsModel>, Validators.Catalog.ProductReviewsValidator>();

        var types = assemblies.Append(typeof(NopHost).Assembly).SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition).ToList();

        //settings, loaded from the database in each scope
        foreach (var type in types.Where(t => typeof(ISettings).IsAssignableFrom(t)))
            services.AddScoped(type, sp => sp.GetRequiredService<ISettingService>().LoadSettingAsync(type).GetAwaiter().GetResult());

        //event consumers of the host and the plug-in
        foreach (var type in types)
            foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
                services.AddScoped(consumer, type);

        //mapper profiles (Mapster's global configuration lives once per process, so each is made once)
        foreach (var type in types.Where(t => t.IsSubclassOf(typeof(BaseMapperProfile)) && MadeMapperProfiles.Add(t)))
            Activator.CreateInstance(type);

        //plug-ins and their start-up classes
        foreach (var plugin in plugins)
            services.AddScoped(plugin.PluginType);
        // Only ConfigureServices is called on each start-up class; nopCommerce also calls each
        // INopStartup's Configure on the application builder, in the same Order.
        foreach (var startup in types.Where(t => typeof(INopStartup).IsAssignableFrom(t)).Select(t => (INopStartup)Activator.CreateInstance(t)).OrderBy(s => s.Order))
            startup.ConfigureServices(services, configuration);

        services.AddFluentMigratorCore().ConfigureRunner(runner => runner.AddSQLite().WithGlobalConnectionString(connectionString)
            .ScanIn(plugins.Select(p => p.PluginType.Assembly).ToArray()).For.Migrations());
    }

    public static async Task UseNopHostAsync(this WebApplication app)
    {
        EngineContext.Current.ServiceProvider = app.Services;
        using (var scope = EngineContext.Current.BeginScope())
        {
            await CreateDatabaseAsync(scope.ServiceProvider);
            await scope.ServiceProvider.GetRequiredService<PluginManager>().UpdatePluginsAsync();
        }

        app.UseStaticFiles();
        app.UseRouting();
        // Only conventional routes are mapped, so a product page answers at /Product/Details/{id};
        // nopCommerce routes it by the product's SEO name.
        app.MapControllerRoute("areas", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
        app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
        app.MapPost("/licence-server/trial", LicenceServerStandIn.RefuseTrialAsync);
    }

    /// <summary>
    /// Creates the host's tables and, on a new database, the plain seed
    /// </summary>
    private static async Task CreateDatabaseAsync(IServiceProvider services)
    {
        var connection = services.GetRequiredService<INopDataProvider>().Connection;
        var create = typeof(NopHost).GetMethod(nameof(CreateTable), BindingFlags.NonPublic | BindingFlags.Static);
        foreach (var type in typeof(BaseEntity).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(BaseEntity))))
            create.MakeGenericMethod(type).Invoke(null, [connection]);

        var stores = services.GetRequiredService<IRepository<Store>>();
        if (await stores.Table.AnyAsync())
            return;

        var configuration = services.GetRequiredService<IConfiguration>();
        await stores.InsertAsync(new Store { Name = "Your store name", Url = configuration["Nop:StoreUrl"] });
        await services.GetRequiredService<IRepository<Language>>().InsertAsync(new Language { Name = "English", LanguageCulture = "en-US", DisplayOrder = 1 });

        var roles = services.GetRequiredService<IRepository<CustomerRole>>();
        var roleIds = new Dictionary<string, int>();
        foreach (var name in new[] { NopCustomerDefaults.AdministratorsRoleName, NopCustomerDefaults.RegisteredRoleName, NopCustomerDefaults.GuestsRoleName })
        {
            var role = new CustomerRole { Name = name, SystemName = name };
            await roles.InsertAsync(role);
            roleIds[name] = role.Id;
        }

        var customers = services.GetRequiredService<IRepository<Customer>>();
        var mappings = services.GetRequiredService<IRepository<CustomerCustomerRoleMapping>>();
        var admin = new Customer { Username = "admin", Email = "admin@yourstore.com", FirstName = "John", LastName = "Smith" };
        var guest = new Customer { Username = "guest" };
        await customers.InsertAsync([admin, guest]);
        await mappings.InsertAsync([
            new CustomerCustomerRoleMapping { CustomerId = admin.Id, CustomerRoleId = roleIds[NopCustomerDefaults.AdministratorsRoleName] },
            new CustomerCustomerRoleMapping { CustomerId = admin.Id, CustomerRoleId = roleIds[NopCustomerDefaults.RegisteredRoleName] },
            new CustomerCustomerRoleMapping { CustomerId = guest.Id, CustomerRoleId = roleIds[NopCustomerDefaults.GuestsRoleName] }]);

        // Only the plug-in management permission is seeded, for administrators alone;
        // nopCommerce's installation seeds its full set of permission records and role grants.
        var permission = new PermissionRecord { Name = "Manage plugins", SystemName = StandardPermission.Configuration.MANAGE_PLUGINS, Category = "Configuration" };
        await services.GetRequiredService<IRepository<PermissionRecord>>().InsertAsync(permission);
        await services.GetRequiredService<IRepository<PermissionRecordCustomerRoleMapping>>().InsertAsync(
            new PermissionRecordCustomerRoleMapping { PermissionRecordId = permission.Id, CustomerRoleId = roleIds[NopCustomerDefaults.AdministratorsRoleName] });

        var emailAccount = new EmailAccount { Email = "shop@yourstore.com", DisplayName = "Store owner" };
        await services.GetRequiredService<IRepository<EmailAccount>>().InsertAsync(emailAccount);
        var settings = services.GetRequiredService<ISettingService>();
        await settings.SaveSettingAsync(new EmailAccountSettings { DefaultEmailAccountId = emailAccount.Id });

        //the host's own texts that the plug-in reads
        var resources = JsonSerializer.Deserialize<Dictionary<string, string>>(await File.ReadAllTextAsync(Path.Combine(Root, "App_Data", "host-resources.en.json")));
        await services.GetRequiredService<ILocalizationService>().AddOrUpdateLocaleResourceAsync(resources);
    }

    private static void CreateTable<T>(DataConnection connection) where T : BaseEntity =>
        connection.CreateTable<T>(tableOptions: TableOptions.CreateIfNotExists);
}
