/*
 * Admin settings page for the plugin, with every action behind the same permission. The GET
 * Configure loads the stored settings and adds license status, store URL and trial end from the
 * license object. It also lists widget zones read as XML from the public site's widget view and
 * shows any license message as an error. The POST saves the settings, clears the settings
 * dictionary cache and the plugin's prefixed cache entries, refreshes registration, then rebuilds
 * the page through the GET action. The remaining actions clear or download the debug log or ask
 * for a trial extension, then return to Configure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Services.Logging;
using MelveVo.Plugin.Misc.SpeedTab.Logger;
using MelveVo.Plugin.Misc.SpeedTab.Models.Admin;

namespace MelveVo.Plugin.Misc.SpeedTab.Controllers.Admin;

public class SpeedTabSettingsController : BaseAdminController
{
    #region Fields
    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly IStaticCacheManager _staticCacheManager;
    private readonly TestDataPlugin _vsn;
    /// <summary>
    /// Copied from settings at construction, so it controls LogMessageAsync for the life of this
    /// controller.
    /// </summary>
    private bool _showDebugInfo;
    private readonly ZENDATRALogger _zendatraLogger;
    #endregion
    #region Ctor
    public SpeedTabSettingsController(ISettingService settingService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IStaticCacheManager cacheManager,
        SpeedTabSettings pluginSettings,
        TestDataPlugin vsn,
        ZENDATRALogger zendatraLogger)
    {
        _settingService = settingService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _staticCacheManager = cacheManager;
        _vsn = vsn;
        _showDebugInfo = pluginSettings.showDebugInfo;
        _zendatraLogger = zendatraLogger;
    }
    #endregion
    #region Actions
    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    public async Task<IActionResult> Configure()
    {
        // Locale resources are refreshed each time the page opens, before the model is built.
        await InstallLocaleResources.UpdateAsync();
        SpeedTabSettings settings = await _settingService.LoadSettingAsync<SpeedTabSettings>();
        var model = settings.ToSettingsModel<SpeedTabSettingsModel>();
        model.LicenseStatus = await _vsn.GetLicenseStatusAsync();
        model.StoreUrl = await _vsn.GetStoreUrlAsync();
        model.TrialPeriodEnd = _vsn.GetTrialPeriodEnd();

        foreach (var widgetZone in await GetWidgetZonesAsync())
        {
            // The comparison ignores case, so a stored zone that differs from the listed one only
            // in letter case is still marked selected.
            model.AvailableWidgetZones.Add(new SelectListItem
            {
                Text = widgetZone,
                Value = widgetZone,
                Selected = widgetZone.Equals(model.WidgetZone, StringComparison.InvariantCultureIgnoreCase)
            });
        }

        // The license message is added before the view renders, so it appears on this same page.
        await ShowErrorMessageIfLicenseIsNoValidAsync();
        return View(GetViewPath("Configure"), model);
    }

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    [HttpPost]
    public async Task<IActionResult> Configure(SpeedTabSettingsModel model)
    {
        // An invalid post rebuilds the page from stored settings, not from the posted model.
        if (!ModelState.IsValid)
            return await Configure();

        SpeedTabSettings settings = await _settingService.LoadSettingAsync<SpeedTabSettings>();
        settings = model.ToSettings(settings);
        await _settingService.SaveSettingAsync(settings);
        // Removing the cached settings dictionary makes later setting reads return the values just
        // saved.
        await _staticCacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);
        await _vsn.RefreshRegisterAsync();
        // Drops every cache entry under the plugin's prefix, so cached data built under the old
        // settings is rebuilt.
        await _staticCacheManager.RemoveByPrefixAsync(Infrastructure.Cache.ModelCacheEventConsumer.SpeedTab_Pattern_PrefixCacheKey);
        SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
        // Returns the page directly instead of redirecting, so the success notification shows with
        // the refreshed model.
        return await Configure();
    }

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    public IActionResult ClearLogFile()
    {
        _zendatraLogger.ClearLogFile();
        return RedirectToAction("Configure", "SpeedTabSettings", new { area = AreaNames.ADMIN });
    }

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    public async Task<IActionResult> GetLogFile()
    {
        byte[] fileContent = await _zendatraLogger.ReadAllBytesAsync();
        // A null result means there is nothing to download, and the user is sent back to
        // Configure.
        if (fileContent != null)
        {
            // The download is named after the log file's name, without its directory.
            return File(fileContent, "application/plain",
                Path.GetFileName(_zendatraLogger.GetLogFilePath()));
        }
        else
        {
            return RedirectToAction("Configure", "SpeedTabSettings", new { area = AreaNames.ADMIN });
        }
    }

    [CheckPermission("MelveVo.SpeedTab.AccessManageSpeedTab")]
    public async Task<IActionResult> ExtendTrial()
    {
        // When renewal fails, the debug text is logged (only if debug output is on) and each error
        // becomes its own notification. Either outcome redirects to Configure.
        if (!await _vsn.RenewTrialPeriodAsync())
        {
            await LogMessageAsync(_vsn.GetDebug());

            if (_vsn.HasErrors())
            {
                foreach (string sErrorTxt in _vsn.GetErrors())
                {
                    ErrorNotification(sErrorTxt, true);
                }
            }
        }
        else
        {
                SuccessNotification("Trial Granted Expires in 10 days");
        }
        return RedirectToAction("Configure", "SpeedTabSettings", new { area = AreaNames.ADMIN });
    }
    #endregion
    #region Utilities
    /// <summary>
    /// Shows an error notification
    /// </summary>
    /// <param name="message">Message</param>
    /// <param name="encode">Whether to encode the message</param>
    private void ErrorNotification(string message, bool encode = true)
    {
        _notificationService.ErrorNotification(message, encode);
    }

    /// <summary>
    /// Shows a success notification
    /// </summary>
    /// <param name="message">Message</param>
    /// <param name="encode">Whether to encode the message</param>
    private void SuccessNotification(string message, bool encode = true)
    {
        _notificationService.SuccessNotification(message, encode);
    }

    /// <summary>
    /// Get available widget zones
    /// </summary>
    /// <returns><see cref="Task"/> containing the collection of widget zones</returns>
    private async Task<IList<string>> GetWidgetZonesAsync()
    {
        var list = new List<string>();
        // Resolved from the engine container at call time rather than injected through the
        // constructor.
        var fileProvider = EngineContext.Current.Resolve<Nop.Core.Infrastructure.INopFileProvider>();
        var filePath = fileProvider.MapPath("~/Presentation/Nop.Web/Views/Widget.Index.cshtml");

        try
        {
            // The view is read as XML with DTD processing ignored. Each Text node's value is added
            // as a zone name, in document order. Whitespace-only runs come back as whitespace node
            // types and are not added.
            using var dataReader = new XmlTextReader(filePath);
            dataReader.DtdProcessing = DtdProcessing.Ignore;
            while (dataReader.Read())
            {
                switch (dataReader.NodeType)
                {
                    case XmlNodeType.Text:
                        list.Add(dataReader.Value);
                        break;
                    default:
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            var logger = EngineContext.Current.Resolve<Nop.Services.Logging.ILogger>();
            if (logger is not null)
                await logger.ErrorAsync(ex.Message, ex);
        }
        return list;
    }

    /// <summary>
    /// Log to txt file
    /// </summary>
    /// <param name="message"></param>
    /// <returns></returns>
    private async Task LogMessageAsync(string message)
    {
        if (_showDebugInfo)
        {
            await _zendatraLogger.LogMessageAsync(message);
        }
    }

    /// <summary>
    /// Displays  the cashed license msg if not valid
    /// </summary>
    /// <returns></returns>
    private async Task ShowErrorMessageIfLicenseIsNoValidAsync()
    {
        // Shows the license message as an error when it is non-empty. A null or empty message
        // shows nothing.
        string strErrorTxt = await _vsn.GetMessageAboutLicenceAsync();
        if (!string.IsNullOrEmpty(strErrorTxt))
        {
            ErrorNotification(strErrorTxt, true);
        }
    }

    /// <summary>
    /// Get View Path
    /// </summary>
    /// <param name="viewName">The view name.</param>
    /// <returns>The view path </returns>
    private string GetViewPath(string viewName)
    {
        // A full app-relative path lets the view be found without the controller's default view
        // locations.
        return "~/Plugins/MelveVo.SpeedTab/Views/Admin/SpeedTab/" + viewName + ".cshtml";
    }

    #endregion
}
