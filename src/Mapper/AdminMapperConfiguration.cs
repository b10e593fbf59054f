/*
 * Registers the AutoMapper maps between the plugin settings and the admin settings model, in both
 * directions.
 */
using AutoMapper;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Models;
using Nop.Core.Infrastructure.Mapper;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Mapper
{
    public class AdminMapperConfiguration : Profile, IOrderedMapperProfile
    {
        public AdminMapperConfiguration()
        {
            // The members ignored here get no value from the settings and keep their defaults.
            // Ignoring them keeps AutoMapper's configuration validation from reporting them as
            // unmapped.
            CreateMap<RelatedProductsSettings, RelatedProductsSettingsModel>()
                 .ForMember(dest => dest.StoreUrl, mo => mo.Ignore())
                .ForMember(dest => dest.IsRegisted, mo => mo.Ignore())
                 .ForMember(dest => dest.ActiveStoreScopeConfiguration, mo => mo.Ignore())
                 .ForMember(dest => dest.BlogPageProductsPerPage_OverrideForStore, mo => mo.Ignore())
                 .ForMember(dest => dest.ProductPageBlogsPerPage_OverrideForStore, mo => mo.Ignore())
                 .ForMember(dest => dest.CheckedWidgetZones_OverrideForStore, mo => mo.Ignore())
                .ForMember(dest => dest.CustomProperties, mo => mo.Ignore());

            // The reverse map matches members by name only, so model members with no same-named
            // settings member are not copied.
            CreateMap<RelatedProductsSettingsModel, RelatedProductsSettings>();
        }

        public int Order => 0;
    }
}
