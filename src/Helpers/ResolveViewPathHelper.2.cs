/*
 * Maps a view or stylesheet name to a virtual path. The working theme's copy is preferred, and
 * fixed fallback locations built from the aliased plugin info constants are tried after it. Each
 * lookup resolves the theme context, static cache and file provider from the engine container. The
 * chosen path is cached per theme and file under the themes-path key, so file existence is checked
 * once per pair until that cache entry is removed.
 */
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Tax;
using Nop.Core.Http;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Forums;
using Nop.Services.Helpers;
using Nop.Services.Html;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Web.Framework.Themes;
using Nop.Web.Models.Catalog;
using MelveVo.Plugin.Misc.SpeedTab.Factories;
using MelveVo.Plugin.Misc.SpeedTab.Infrastructure.Cache;
using System;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SpeedTab.Extensions;
using b = MelveVo.Plugin.Misc.SpeedTab.PluginInfo;


namespace MelveVo.Plugin.Misc.SpeedTab.Helpers
{
    public class ResolveViewPathHelper
    {
        public static async Task<string> GetViewPathAsync(string viewname)
        {
            // The view suffix is added only when it is missing. GetThemesPathAsync then applies
            // its own cshtml suffix check to the result.
            if (!viewname.EndsWith(b.Viewcshtml, StringComparison.InvariantCultureIgnoreCase))
            {
                viewname += b.Viewcshtml;
            }

            return await GetThemesPathAsync(viewname);
        }

        public static async Task<string> GetThemesPathAsync(string file)
        {
            if (!file.EndsWith(b.cshtml, StringComparison.InvariantCultureIgnoreCase))
            {
                file += b.cshtml;
            }

            string currentThemeName = await EngineContext.Current.Resolve<IThemeContext>()!.GetWorkingThemeNameAsync();

            IStaticCacheManager? cacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
            // The key includes the theme name, so each theme gets its own entry. The cached value
            // is a path string, not file contents.
            var cacheKey = cacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.THEMES_PATH_CacheKey, currentThemeName, file);
            return await cacheManager.GetAsync(cacheKey, () =>
            {
                var fileProvider = EngineContext.Current.Resolve<INopFileProvider>()!;

                // Candidates are tried in this order: the theme location, then the b.caminho
                // location, then the plugin folder's design location for this theme, then the
                // plugin root. The last is returned without any existence check, so a path always
                // comes back.
                string theCurrentPath = b.themes + currentThemeName + b.designshared + file;
                if (!fileProvider.FileExists(fileProvider.MapPath(theCurrentPath)))
                {
                    theCurrentPath = b.caminho + file;

                    if (!fileProvider.FileExists(fileProvider.MapPath(theCurrentPath)))
                    {
                        theCurrentPath = Logger.PluginLog.Folder + b.designPath + currentThemeName + b.designshared + file;

                        if (!fileProvider.FileExists(fileProvider.MapPath(theCurrentPath)))
                        {
                            theCurrentPath = Logger.PluginLog.Folder + b.root + file;
                        }
                    }
                }

                return theCurrentPath;
            });
        }

        public static async Task<string> GetThemesCSSPathAsync(string file)
        {
            if (!file.EndsWith(b.csstile, StringComparison.InvariantCultureIgnoreCase))
            {
                file += b.csstile;
            }

            string currentThemeName = await EngineContext.Current.Resolve<IThemeContext>()!.GetWorkingThemeNameAsync();

            IStaticCacheManager? cacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
            // Prefixing the css constant to the file part keeps a stylesheet's entry apart from a
            // view with the same name under the shared key template.
            var cacheKey = cacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.THEMES_PATH_CacheKey, currentThemeName, b.css + file);
            return await cacheManager.GetAsync(cacheKey, () =>
            {
                var fileProvider = EngineContext.Current.Resolve<INopFileProvider>()!;

                // There are only two candidates here: the theme's shared location under the plugin
                // folder, or else the file directly in the plugin folder. The second is returned
                // unchecked.
                string theCurrentPath = Logger.PluginLog.Folder + b.themes + currentThemeName + b.shared + file;
                if (!fileProvider.FileExists(fileProvider.MapPath(theCurrentPath)))
                {
                    theCurrentPath = Logger.PluginLog.Folder + "/" + file;
                }

                return theCurrentPath;
            });
        }
    }
}
