/*
 * Turns off customer review posting on product details pages when the plugin and its product
 * review option are both enabled in settings. It does this by editing the prepared model in place
 * before it reaches the view.
 */
using MelveVo.Plugin.Misc.SpeedTab;
using MelveVo.Utils.Core;
using Nop.Services.Events;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Models;
using Nop.Web.Models.Catalog;

namespace MelveVo.Plugin.Misc.SpeedTab;
public class EventConsumer : IConsumer<ModelPreparedEvent<BaseNopModel>>
{
    #region Fields

    private readonly SpeedTabSettings _settings;

    #endregion

    #region Ctor

    public EventConsumer(SpeedTabSettings pluginSettings)
    {
        _settings = pluginSettings;
    }

    #endregion

    #region Methods

    public Task HandleEventAsync(ModelPreparedEvent<BaseNopModel> eventMessage)
    {
        // A null event, other model types, and models that already disallow reviews pass through
        // unchanged; nothing is awaited, so the handler completes synchronously.
        if(eventMessage?.Model is ProductDetailsModel model)
            if (_settings.Enabled && _settings.EnableProductReviews)
                if (model.ProductReviewOverview?.AllowCustomerReviews == true)
                {
                    model.ProductReviewOverview.AllowCustomerReviews = false;
                }
        return Task.CompletedTask;
    }

    #endregion
}
