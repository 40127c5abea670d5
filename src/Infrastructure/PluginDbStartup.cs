/*
 * Registers at startup the FluentValidation validators for the SpeedTab model and the contact form
 * model. They are transient, so each resolve gets a new validator. The application-builder hook
 * does nothing.
 */
using FluentValidation;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MelveVo.Plugin.Misc.SpeedTab.Models.Admin;
using MelveVo.Plugin.Misc.SpeedTab.Validators.Admin;
using MelveVo.Plugin.Misc.SpeedTab.Models;
using MelveVo.Plugin.Misc.SpeedTab.Validators;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.SpeedTab.Infrastructure
{
    public class PluginDbStartup : INopStartup
    {
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddTransient<IValidator<SpeedTabModel>, SpeedTabItemValidator>();
            services.AddTransient<IValidator<ContactUsModel>, ContactUsValidator>();
        }

        public void Configure(IApplicationBuilder application) { }

        /// <summary>
        /// Sets where this startup runs relative to the application's other startups.
        /// </summary>
        public int Order => 11;
    }
}
