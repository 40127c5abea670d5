using FluentValidation;
using MelveVo.Plugin.Misc.SpeedTab.Factories.Admin;
using MelveVo.Plugin.Misc.SpeedTab.Factories;
using MelveVo.Plugin.Misc.SpeedTab.Logger;
using MelveVo.Plugin.Misc.SpeedTab.Models;
using MelveVo.Plugin.Misc.SpeedTab.Models.Admin;
using MelveVo.Plugin.Misc.SpeedTab.Services;
using MelveVo.Plugin.Misc.SpeedTab.Validators;
using MelveVo.Plugin.Misc.SpeedTab.Validators.Admin;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.SpeedTab.Infrastructure;

/// <summary>
/// Represents object for the configuring services on application startup
/// </summary>
public class NopStartup : INopStartup
{
    #region Methods

    /// <summary>
    /// Add and configure any of the middleware
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <param name="configuration">Configuration of the application</param>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        //validators
        services.AddTransient<IValidator<SpeedTabModel>, SpeedTabItemValidator>();
        services.AddTransient<IValidator<ContactUsModel>, ContactUsValidator>();

        //services
        services.AddScoped<ISpeedTabService, SpeedTabService>();
        services.AddScoped<ISpeedTabExportImportService, SpeedTabExportImportService>();
        services.AddScoped<ISpeedTabProcessingService, SpeedTabProcessingService>();

        //factory method 
        services.AddScoped<ISpeedTabModelFactory, SpeedTabModelFactory>();
        services.AddScoped<IProductTabModelFactory, ProductTabModelFactory>();

        //test data
        services.AddScoped<TestDataPlugin>();
        services.AddScoped(_ => new ZENDATRALogger(true));
    }

    /// <summary>
    /// Configure the using of added middleware
    /// </summary>
    /// <param name="application">Builder for configuring an application's request pipeline</param>
    public void Configure(IApplicationBuilder application)
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets order of this startup configuration implementation
    /// </summary>
    public int Order => 11;

    #endregion
}
