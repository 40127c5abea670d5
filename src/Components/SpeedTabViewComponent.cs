/*
 * Renders the product tab block for a product detail widget zone, but only after a chain of checks
 * passes. The plugin must be enabled, the zone named, a product id found in the extra data, the
 * license status read and not expired, and the product present and published. The factory-built
 * model must also hold at least one simple tab. A failed check returns empty content, so the zone
 * stays blank instead of raising an error. Debug messages go to the plugin's own file logger only
 * when debug output is enabled in settings.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SpeedTab.Factories;
using MelveVo.Plugin.Misc.SpeedTab.Helpers;
using MelveVo.Plugin.Misc.SpeedTab.Logger;
using MelveVo.Plugin.Misc.SpeedTab.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Logging;
using Nop.Web.Framework.Components;
using Nop.Web.Models.Catalog;

namespace MelveVo.Plugin.Misc.SpeedTab.Components;

/// <summary>
/// Represents the speed tab view component
/// Displays the product tabs on the product detail page.
/// </summary>
[ViewComponent(Name = "SpeedTab")]
public class SpeedTabViewComponent(IProductTabModelFactory productTabModelFactory,
                                    IProductService productService,
                                    SpeedTabSettings speedTabSettings,
                                    TestDataPlugin vsn,
                                    ZENDATRALogger zendatraLogger,
                                    ILogger logger) : NopViewComponent
{
    #region Fields
    private readonly IProductTabModelFactory _productTabModelFactory = productTabModelFactory;
    private readonly IProductService _productService = productService;
    private readonly SpeedTabSettings _speedTabSettings = speedTabSettings;
    private readonly TestDataPlugin _vsn = vsn;
    private readonly ILogger _logger = logger;
    /// <summary>
    /// Copied from settings once, when the component is built, so later changes to the setting do
    /// not reach this instance.
    /// </summary>
    private bool _showDebugInfo = speedTabSettings.showDebugInfo;
    private readonly ZENDATRALogger _zendatraLogger = zendatraLogger;
    #endregion

        /// <summary>
        /// Drops the message unless debug output was enabled when this component was built.
        /// </summary>
        private async Task LogMessageAsync(string message)
        {
            if (_showDebugInfo)
            {
                await _zendatraLogger.LogMessageAsync(message);
            }
        }

        /// <summary>
        /// Renders insert into Product Page if license is valid
        /// </summary>
        /// <param name="widgetZone"> Zone name </param>
        /// <param name="additionalData">Any relevant data</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            if (!_speedTabSettings.Enabled)
            {
                // Empty content rather than an error keeps the page rendering with nothing in this
                // zone.
                return Content("");
            }
            if (string.IsNullOrWhiteSpace(widgetZone))
                return Content("");


            await LogMessageAsync(string.Format( "Tabbed product info widget injected into {0}", widgetZone));
            var productId = 0;
            // The extra data may be a bare int id or a ProductDetailsModel. Any other type leaves
            // productId at 0, so, for example, a string ends up on the empty result below.
            if (additionalData != null)
            {
                if (additionalData is int id)
                    productId = id;
                if (additionalData is ProductDetailsModel productDetailsModel)
                    productId = productDetailsModel.Id;
            }

            if (productId == 0)
            {
                return Content("");
            }

            LicenseStatus licenseStatus;
            // A failed license lookup is logged and turns into empty content. The inner empty
            // catch keeps a failure of the logger itself from breaking the page.
            try
            {
                licenseStatus = await _vsn.GetLicenseStatusAsync();
            }
            catch (Exception exc)
            {
                try { await _logger.ErrorAsync(exc.Message, exc); } catch { }
                return Content("");
            }

            // Only these two statuses block rendering. Every other status value goes on to render
            // the tabs.
            if (
                 licenseStatus == LicenseStatus.Expired
            || licenseStatus == LicenseStatus.TrialExpired)
            {
                await LogMessageAsync(string.Format("Not valid license {0}", licenseStatus));
                return Content("");
            }
            else
            {

                var product = await _productService.GetProductByIdAsync(productId);
                // Deleted or unpublished products show no tabs, just as a missing one does.
                if (product is null || product.Deleted || !product.Published)
                {
                    return Content("");
                }

                ProductTabModel model = new ProductTabModel();

                // The model returned by the factory replaces the empty instance passed in.
                model = await _productTabModelFactory.PrepareProductTabModelAsync(model, product);

                // Nothing is rendered unless there is at least one simple tab.
                if (!model.SimpleTabs.Any())
                {
                    return Content("");
                }

                // Looks up the theme-specific view path for SpeedTab and renders the model with
                // it.
                string? themePath = await ResolveViewPathHelper.GetThemesPathAsync("SpeedTab");
                return await ViewAsync(themePath, model);
            }
        }
}
