/*
 * Holds the plugin's configuration as an nopCommerce ISettings class. The platform's settings
 * service stores and loads these values property by property, covering on/off switches, per-page
 * counts, widget zone names and a version number.
 */
using System;
using Nop.Core.Configuration;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts
{
    public class RelatedProductsSettings : ISettings
    {
        public bool Enabled { get; set; }
        public bool showDebugInfo { get; set; }
        public string SerialNumber { get; set; }

        public bool DisplayProducts { get; set; }

        public int BlogPageProductsPerPage { get; set; }

        public bool DisplayBlogPosts { get; set; }

        public int ProductPageBlogsPerPage { get; set; }
        public string WidgetZoneForProductDetailsPageBlogPosts { get; set; }

        public bool DisplayNews { get; set; }

        public int ProductPageNewsPerPage { get; set; }
        public string WidgetZoneProductDetailsPageForNews { get; set; }

        public string WidgetZones { get; set; }

        public int Version { get; set; }
    }
}
