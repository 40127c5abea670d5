/*
 * Declares the admin model builders behind the tab controller: each search model yields a form
 * model or a paged grid list, which the controller returns as a view or JSON.
 */
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using MelveVo.Plugin.Misc.SpeedTab.Models.Admin;

namespace MelveVo.Plugin.Misc.SpeedTab.Factories.Admin;

/// <summary>
/// Represents the Speed Tab admin model factory
/// </summary>
public interface ISpeedTabModelFactory
{
    Task<SpeedTabSearchModel> PrepareSpeedTabSearchModelAsync(SpeedTabSearchModel searchModel);

    Task<SpeedTabListModel> PrepareSpeedTabListModelAsync(SpeedTabSearchModel searchModel);

    /// <summary>
    /// The controller passes a model and no tab on create, a tab and no model on edit, and both
    /// when redisplaying an invalid form; it always passes false for the flag.
    /// </summary>
    Task<SpeedTabModel> PrepareSpeedTabModelAsync(SpeedTabModel model, SpeedTabItem speedTabItem, bool excludeProperties);

    Task<SpeedTabProductListModel> PrepareSpeedTabProductListModelAsync(SpeedTabProductSearchModel searchModel);

    Task<SpeedTabCategoryListModel> PrepareSpeedTabCategoryListModelAsync(SpeedTabCategorySearchModel searchModel);

    Task<SpeedTabManufacturerListModel> PrepareSpeedTabManufacturerListModelAsync(SpeedTabManufacturerSearchModel searchModel);

    Task<AddSpeedTabModel> PrepareAddSpeedTabModelAsync(AddSpeedTabModel searchModel);

    Task<TabContentSearchModel> PrepareTabContentSearchModelAsync(TabContentSearchModel searchModel);

    Task<SpeedTabListModel> PrepareSpeedTabListModelAsync(TabContentSearchModel searchModel);
}
