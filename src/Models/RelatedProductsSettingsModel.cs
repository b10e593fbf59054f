/*
 * Carries the plugin settings to and from the admin settings page. These cover switches for
 * showing products, blog posts and news, per-page counts, widget-zone choices, and a serial
 * number, store URL and registration flag. Each NopResourceDisplayName attribute gives the locale
 * resource key for that field's label. A field's _OverrideForStore flag marks whether its value is
 * set for the store chosen in ActiveStoreScopeConfiguration rather than for all stores.
 */
using System.Collections.Generic;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Models
{
    public record RelatedProductsSettingsModel : BaseNopModel, ISettingsModel
    {
        public RelatedProductsSettingsModel()
        {
            // AvailableWidgetZones starts as an empty list, so code can add zones to it without a
            // null check.
            AvailableWidgetZones = new List<string>();
        }

        /// <summary>
        /// AdminMapperConfiguration ignores this field when mapping from settings, so the mapped
        /// model starts with 0 here.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.Settings.Enabled")]
        public bool Enabled { get; set; }
        public bool Enabled_OverrideForStore { get; set; }


        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.Settings.DisplayProducts")]
        public bool DisplayProducts { get; set; }
        public bool DisplayProducts_OverrideForStore { get; set; }


        /// <summary>
        /// showDebugInfo and SerialNumber have no _OverrideForStore flag.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.Settings.showDebugInfo")]
        public bool showDebugInfo { get; set; }


        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.Settings.SerialNumber")]
        public string SerialNumber { get; set; }


        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.Settings.BlogPageProductsPerPage")]
        public int BlogPageProductsPerPage { get; set; }
        /// <summary>
        /// The settings-to-model map ignores this flag, along with
        /// ProductPageBlogsPerPage_OverrideForStore and CheckedWidgetZones_OverrideForStore. The
        /// other override flags are not listed there.
        /// </summary>
        public bool BlogPageProductsPerPage_OverrideForStore { get; set; }


        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.Settings.DisplayBlogPosts")]
        public bool DisplayBlogPosts { get; set; }
        public bool DisplayBlogPosts_OverrideForStore { get; set; }


        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.Settings.ProductPageBlogsPerPage")]
        public int ProductPageBlogsPerPage { get; set; }
        public bool ProductPageBlogsPerPage_OverrideForStore { get; set; }


        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.Settings.WidgetZoneForProductDetailsPageBlogPosts")]
        public string WidgetZoneForProductDetailsPageBlogPosts { get; set; }
        public bool WidgetZoneForProductDetailsPageBlogPosts_OverrideForStore { get; set; }


        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.Settings.DisplayNews")]
        public bool DisplayNews { get; set; }
        public bool DisplayNews_OverrideForStore { get; set; }


        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.Settings.ProductPageNewsPerPage")]
        public int ProductPageNewsPerPage { get; set; }
        public bool ProductPageNewsPerPage_OverrideForStore { get; set; }


        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.Settings.WidgetZoneProductDetailsPageForNews")]
        public string WidgetZoneProductDetailsPageForNews { get; set; }
        public bool WidgetZoneProductDetailsPageForNews_OverrideForStore { get; set; }

        public string WidgetZones { get; set; }

        /// <summary>
        /// This IList&lt;string&gt; is the shape that the ToSelectList extension turns into
        /// dropdown options.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin..Misc.AutomaticRelatedProducts.Settings.WidgetZones")]
        public IList<string> AvailableWidgetZones { get; set; }
        public string[] CheckedWidgetZones { get; set; }
        public bool CheckedWidgetZones_OverrideForStore { get; set; }


        /// <summary>
        /// The settings-to-model map ignores StoreUrl and IsRegisted, so both keep their defaults
        /// unless they are set separately.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.Settings.StoreUrl")]
        public string StoreUrl { get; set; }


        public bool IsRegisted { get; set; }
    }
}
