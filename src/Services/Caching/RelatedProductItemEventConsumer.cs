/*
 * Removes every cache entry under the related-product-item prefix whenever the platform raises an
 * insert, update or delete event for a RelatedProductItem.
 */
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain;
using Nop.Services.Caching;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Services.Caching
{
    public class RelatedProductItemEventConsumer : CacheEventConsumer<RelatedProductItem>
    {
        protected override async Task ClearCacheAsync(RelatedProductItem entity)
        {
            await RemoveByPrefixAsync(PluginCachingConstants.RelatedProductItemPatternKey);
        }
    }
}
