using MelveVo.Plugin.Misc.SpeedTab.Infrastructure.Cache;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Services.Themes;
using System;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.SpeedTab.Helpers;

public class ResolveViewPathHelper
{
    #region Methods
    /// <summary>
    /// Получить путь к шаблону
    /// </summary>
    /// <param name="viewname">имя файла</param>
    /// <returns></returns>
    public static async Task<string> GetViewPathAsync(string viewname)
    {
        if (!viewname.EndsWith(".cshtml", StringComparison.InvariantCultureIgnoreCase))
            viewname += ".cshtml";

        return await GetThemesPathAsync(viewname);
    }

    /// <summary>
    /// Получить путь к шаблону
    /// </summary>
    /// <param name="file">имя файла</param>
    /// <returns></returns>
    public static async Task<string> GetThemesPathAsync(string file)
    {
        if (!file.EndsWith(".cshtml", StringComparison.InvariantCultureIgnoreCase))
            file += ".cshtml";

        var themeContext = EngineContext.Current.Resolve<IThemeContext>();
        var currentThemeName = await themeContext.GetWorkingThemeNameAsync();
        var cacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
        var cacheKey = cacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.THEMES_PATH_CacheKey, currentThemeName, file);
        return await cacheManager.GetAsync(cacheKey, () =>
        {
            //get fileProvider
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();

            //try to get the path of the view in the current theme folder
            var templatePath = $"/Themes/{currentThemeName}/Views/{file}";

            //if not, try to get the path of the view in the default theme folder
            if (!fileProvider.FileExists(fileProvider.MapPath(templatePath)))
            {
                templatePath = $"/Themes/Default/Views/{file}";
            }

            if (!fileProvider.FileExists(fileProvider.MapPath(templatePath)))
            {
                templatePath = $"{PluginLog.Folder}/Themes/{currentThemeName}/Views/{file}";
            }

            if (!fileProvider.FileExists(fileProvider.MapPath(templatePath)))
            {
                templatePath = $"{PluginLog.Folder}/Themes/Default/Views/{file}";
            }

            return templatePath;
        });
    }

    /// <summary>
    /// Получить путь к шаблону
    /// </summary>
    /// <param name="file">имя файла</param>
    /// <returns></returns>
    public static async Task<string> GetThemesCSSPathAsync(string file)
    {
        if (!file.EndsWith(".css", StringComparison.InvariantCultureIgnoreCase))
            file += ".css";

        var themeContext = EngineContext.Current.Resolve<IThemeContext>();
        var currentThemeName = await themeContext.GetWorkingThemeNameAsync();
        var cacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
        var cacheKey = cacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.THEMES_PATH_CacheKey, currentThemeName, $"/wwwroot/{file}");
        return await cacheManager.GetAsync(cacheKey, () =>
        {
            //get fileProvider
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();

            //try to get the path of the view in the plugin folder
            var templatePath = $"{PluginLog.Folder}/Themes/{currentThemeName}/Content/{file}";

            //if not, use the plugin folder
            if (!fileProvider.FileExists(fileProvider.MapPath(templatePath)))
            {
                templatePath = $"{PluginLog.Folder}/{file}";
            }

            return templatePath;
        });
    }
    #endregion
}
