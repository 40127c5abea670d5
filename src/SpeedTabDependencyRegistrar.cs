/*
 * Wires the plugin's services and its admin and public model factories into dependency injection,
 * registering each interface against one implementation with scoped lifetime, so one instance is
 * shared within a single scope.
 */
using MelveVo.Plugin.Misc.SpeedTab.Factories;
using MelveVo.Plugin.Misc.SpeedTab.Factories.Admin;
using MelveVo.Plugin.Misc.SpeedTab.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;

namespace MelveVo.Plugin.Misc.SpeedTab
{
    public class SpeedTabDependencyRegistrar : IDependencyRegistrar
    {
        public virtual void Register(IServiceCollection services, ITypeFinder typeFinder, AppSettings appSettings)
        {
            services.AddScoped<ISpeedTabService, SpeedTabService>();
            services.AddScoped<ISpeedTabProcessingService, SpeedTabProcessingService>();

            //admin factories
            services.AddScoped<ISpeedTabModelFactory, SpeedTabModelFactory>();

            //public factories
            services.AddScoped<IProductTabModelFactory, ProductTabModelFactory>();
        }

        /// <summary>
        /// Position of this registrar among the others; nopCommerce runs registrars sorted by this
        /// value.
        /// </summary>
        public int Order => 10;
    }
}
