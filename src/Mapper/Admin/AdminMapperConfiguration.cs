/*
 * Declares two-way mappings between the tab item entity and its admin model, and between the
 * plugin settings and their admin model, leaving out members that the mapping must not fill.
 */
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using MelveVo.Plugin.Misc.SpeedTab.Models.Admin;
using Nop.Core.Infrastructure.Mapper;
using Mapster;

namespace MelveVo.Plugin.Misc.SpeedTab.Mapper.Admin
{
    public class AdminMapperConfiguration : BaseMapperProfile
    {
        public AdminMapperConfiguration()
        {
            // Locales, description, store lists and category or manufacturer counts are not mapped
            // from the entity, so they keep the model's defaults.
            this.CreateMap<SpeedTabItem, SpeedTabModel>()
                .ForMember(dest => dest.Locales, mo => mo.Ignore())
                .ForMember(dest => dest.Description, mo => mo.Ignore())
                .ForMember(dest => dest.AvailableStores, mo => mo.Ignore())
                .ForMember(dest => dest.SelectedStoreIds, mo => mo.Ignore())
                .ForMember(dest => dest.NumberOfAvailableCategories, mo => mo.Ignore())
                .ForMember(dest => dest.NumberOfAvailableManufacturers, mo => mo.Ignore());

            // Deleted is skipped so that mapping a posted model onto an item leaves its deleted
            // flag alone.
            this.CreateMap<SpeedTabModel, SpeedTabItem>()
                .ForMember(dest => dest.Deleted, mo => mo.Ignore());


            this.CreateMap<SpeedTabSettings, SpeedTabSettingsModel>()
               .ForMember(dest => dest.StoreUrl, mo => mo.Ignore())
               .ForMember(dest => dest.LicenseStatus, mo => mo.Ignore());

            // Version is skipped so that mapping the model back keeps the settings' existing
            // version value.
            this.CreateMap<SpeedTabSettingsModel, SpeedTabSettings>()
               .ForMember(dest => dest.Version, mo => mo.Ignore());
        }
    }
}
