/*
 * Handles the admin tab-strip event for the product, category and manufacturer edit pages. It
 * first checks that the event has a helper and one of those three tab-strip names, and that the
 * plugin is installed. It then takes the item type and id from the view's model and builds three
 * strings: a "Type/Edit/Id" path, a SpeedTabLink call and a javascript: string. A query-string
 * value, keyed by the tab-strip name, picks which string the response is redirected to. A failed
 * check returns without touching the response.
 */
using System;
using System.Text;
using Microsoft.AspNetCore.Html;
using Nop.Core.Infrastructure;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Events;

namespace MelveVo.Plugin.Misc.SpeedTab
{
    public class AdminTabStripCreatedEventConsumer : IConsumer<AdminTabStripCreated>
    {
        #region Methods

        /// <summary>
        /// Handle admin tabstrip created event
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        public async Task HandleEventAsync(AdminTabStripCreated eventMessage)
        {
            // The null-conditional covers both a null event and a null helper, and the helper is
            // needed later for the view data and the HTTP context.
            if (eventMessage?.Helper == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(eventMessage.TabStripName))
            {
                return;
            }

            // Equals is an ordinal, case-sensitive match, so "Product-Edit" is ignored.
            if (!eventMessage.TabStripName.Equals("product-edit") && !eventMessage.TabStripName.Equals("category-edit")
                && !eventMessage.TabStripName.Equals("manufacturer-edit"))
            {
                return;
            }

            var tabStripName = eventMessage.TabStripName;

            var pluginDescriptor = await EngineContext.Current.Resolve<IPluginService>()
                .GetPluginDescriptorBySystemNameAsync<SpeedTabPlugin>(PluginLog.SystemName, LoadPluginsMode.InstalledOnly);

            // The lookup already asks for installed plugins only, and this check also stops when
            // no descriptor is found.
            if (pluginDescriptor == null || !pluginDescriptor.Installed)
            {
                return;
            }

            
            // These keep their empty and zero values when the model is not of the type expected
            // for the tab strip.
            var itemType = "";
            var itemId = 0;
            if (tabStripName.Equals("product-edit"))
            {
                if (eventMessage.Helper.ViewData.Model is ProductModel product)
                {
                    itemType = "Product";
                    itemId = product.Id;
                }
            }
            else if (tabStripName.Equals("category-edit"))
            {
                if (eventMessage.Helper.ViewData.Model is CategoryModel category)
                {
                    itemType = "Category";
                    itemId = category.Id;
                }
            }
            else if (tabStripName.Equals("manufacturer-edit"))
            {
                if (eventMessage.Helper.ViewData.Model is ManufacturerModel manufacturer)
                {
                    itemType = "Manufacturer";
                    itemId = manufacturer.Id;
                }
            }

            // A zero id covers both a model of the wrong type and a model whose Id is 0.
            if (itemId == 0) return;

            var item = await EngineContext.Current.Resolve<ILocalizationService>().GetResourceAsync("Hooks.ItemId");
            // For example, product 15 gives "Product/Edit/15".
            var url = string.Format("{0}/Edit/{1}", itemType, itemId);
            var plugin = "MelveVo.Plugin.Misc.SpeedTab";
            var onclick = string.Format("SpeedTabLink('{0}','{1}', '{2}');", plugin, url, item);
            var href = string.Format("javascript:{0}", plugin);
            var context = eventMessage.Helper.ViewContext.HttpContext;

            // A missing query key matches none of the three values, and only the last match
            // returns early.
            if (context.Request.Query[tabStripName] == "speedtab.") {context.Response.Redirect(onclick);}
            if (context.Request.Query[tabStripName] == "textprompts") {context.Response.Redirect(href);}
            if (context.Request.Query[tabStripName] == "plugin") {context.Response.Redirect(plugin); return;}
        }
        
        #endregion
    }
}
