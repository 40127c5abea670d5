using System.Net;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Web;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SpeedTab.Tests;

/// <summary>
/// The stand-in host on a database of its own, with the plug-in installed as the admin page installs it
/// </summary>
public class HostFixture : WebApplicationFactory<Program>
{
    public const string SystemName = "MelveVo.SpeedTab";

    private readonly string _databasePath = Path.Combine(Path.GetTempPath(), $"speedtab-{Guid.NewGuid():N}.db");

    public HostFixture() : this(true)
    {
    }

    internal HostFixture(bool install)
    {
        if (install)
            InScopeAsync(sp => sp.GetRequiredService<PluginManager>().InstallAsync(SystemName)).GetAwaiter().GetResult();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("Nop:DatabasePath", _databasePath);
        builder.UseSetting("SpeedTab:LicenceServerUrl", "http://localhost/licence-server/trial");
        builder.ConfigureServices(services => services.AddHttpClient("LicenceServer").ConfigurePrimaryHttpMessageHandler(() => Server.CreateHandler()));
    }

    /// <summary>A client acting as the given customer (admin, guest or an identifier)</summary>
    public HttpClient ClientAs(string customer)
    {
        var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        client.DefaultRequestHeaders.Add("Cookie", $"Nop.StandIn.Customer={CustomerId(customer)}");
        return client;
    }

    private string CustomerId(string customer) => customer switch { "admin" => "1", "guest" => "2", _ => customer };

    /// <summary>Runs work in a service scope of the host, as the host's start-up work runs</summary>
    public async Task InScopeAsync(Func<IServiceProvider, Task> work)
    {
        EngineContext.Current.ServiceProvider = Services;
        using var scope = EngineContext.Current.BeginScope();
        await work(scope.ServiceProvider);
    }

    public async Task<T> InScopeAsync<T>(Func<IServiceProvider, Task<T>> work)
    {
        var result = default(T);
        await InScopeAsync(async sp => { result = await work(sp); });
        return result;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(_databasePath);
    }
}
