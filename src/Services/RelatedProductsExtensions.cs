/*
 * Scans an in-memory list for the first item whose product, group and entity ids all match. It
 * returns null when nothing matches or the list is empty.
 */
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Services
{
    public static class RelatedProductsExtensions
    {
        public static MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain.RelatedProductItem FindRelatedProduct(
            this IList<MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain.RelatedProductItem> source,
            int productId, int entityGroupId, int entityId)
        {
            foreach (var srp in source)
                if (srp.ProductId == productId && srp.EntityGroupId == entityGroupId && srp.EntityId == entityId)
                    return srp;

            return null;
        }
    }
}
