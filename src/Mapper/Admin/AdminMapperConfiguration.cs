/*
 * Defines AutoMapper maps in both directions between the plugin's settings object and its admin
 * settings model, with Order 0 placing this profile among ordered mapper profiles.
 */
using AutoMapper;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Models.Admin;
using Nop.Core.Infrastructure.Mapper;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Mapper.Admin;

/// <summary>
/// Represents AutoMapper configuration for admin area models
/// </summary>
public class AdminMapperConfiguration : Profile, IOrderedMapperProfile
{
    public AdminMapperConfiguration()
    {

        // Model-only members such as store scope, per-store override flags, license status and
        // store URL are ignored, so configuration validation passes and they keep their defaults
        // after mapping.
        CreateMap<RelatedProductsSettings, RelatedProductsSettingsModel>()
              .ForMember(dest => dest.StoreUrl, mo => mo.Ignore())
              .ForMember(dest => dest.LicenseStatus, mo => mo.Ignore())
              .ForMember(dest => dest.ActiveStoreScopeConfiguration, mo => mo.Ignore())
              .ForMember(dest => dest.BlogPageProductsPerPage_OverrideForStore, mo => mo.Ignore())
              .ForMember(dest => dest.ProductPageBlogsPerPage_OverrideForStore, mo => mo.Ignore())
              .ForMember(dest => dest.CheckedWidgetZones_OverrideForStore, mo => mo.Ignore())
              .ForMember(dest => dest.CustomProperties, mo => mo.Ignore());
              
        // Needs no ignores, since only settings members are checked as destinations.
        CreateMap<RelatedProductsSettingsModel, RelatedProductsSettings>();
    }


    /// <summary>
    /// Order of this mapper implementation
    /// </summary>
    public int Order => 0;
}
