namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts
{
    public static class PluginCachingConstants
    {
        /// <summary>
        /// The start of every cache key of the plugin's public models
        /// </summary>
        public static string RelatedProductItemPatternKey => "MelveVo.AutomaticRelatedProducts.relatedproducts.";
    }
}
