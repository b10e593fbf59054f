using Nop.Core.Caching;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Infrastructure.Cache
{
    public partial class ModelCacheEventConsumer
    {
        /// <summary>
        /// Key for the news items and blog posts of a product page
        /// </summary>
        /// <remarks>{0} : store id, {1} : language id, {2} : product id, {3} : widget zone</remarks>
        public static CacheKey RelatedProducts_BlogPost_CacheKey => new(PluginCachingConstants.RelatedProductItemPatternKey + "blogpost-{0}-{1}-{2}-{3}");

        /// <summary>
        /// Key for the products of a blog post, category, manufacturer or vendor page
        /// </summary>
        /// <remarks>{0} : store id, {1} : language id, {2} : customer roles, {3} : entity group id, {4} : entity id</remarks>
        public static CacheKey RelatedProducts_Product_CacheKey => new(PluginCachingConstants.RelatedProductItemPatternKey + "product-{0}-{1}-{2}-{3}-{4}");
    }
}
