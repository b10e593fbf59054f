using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Services;

/// <summary>
/// Represents a related products service interface
/// </summary>
public interface IRelatedProductsService
{
    /// <summary>
    /// Returns the paged list of the given RelatedProduct entities based on input params
    /// </summary>
    /// <param name="entityGroupId">Related entity group indetificator</param>
    /// <param name="entityId">Related entity indetificator</param>
    /// <param name="productId">Target product indentificator</param>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>Paged list the given RelatedProduct entities</returns>
    Task<IPagedList<RelatedProductItem>?> GetRelatedProductItemsAsync(int entityGroupId = 0, int entityId = 0, int productId = 0,
        int pageIndex = 0, int pageSize = int.MaxValue - 1);

    /// <summary>
    /// Gets a RelatedProduct domain entity by specified id
    /// </summary>
    /// <param name="relatedProductItemId">RelatedProduct domain entity indetificator</param>
    /// <returns>RelatedProduct domain entity found by the given id</returns>
    Task<RelatedProductItem?> GetRelatedProductItemByIdAsync(int relatedProductItemId);

    /// <summary>
    /// Delete domain RelatedProduct entity
    /// </summary>
    /// <param name="relatedProductItem">Domain RelatedProductitem entity for deleting</param>
    Task DeleteRelatedProductItemAsync(RelatedProductItem relatedProductItem);

    /// <summary>
    /// Insert domain RelatedProduct entity
    /// </summary>
    /// <param name="relatedProductItem">Domain RelatedProductItem entity for Inserting</param>
    Task InsertRelatedProductItemAsync(RelatedProductItem relatedProductItem);

    /// <summary>
    /// Update domain RelatedProduct entity
    /// </summary>
    /// <param name="relatedProductItem">Domain RelatedProduct entity for updating</param>
    Task UpdateRelatedProductItemAsync(RelatedProductItem relatedProductItem);

    /// <summary>
    /// Returns the list of the related products based on input params
    /// </summary>
    /// <param name="entityGroup"> Related entity group </param>
    /// <param name="entityId"> Related entity indetificator </param>
    /// <returns>List the given related products</returns>
    Task<IList<Product>?> GetRelatedProductsAsync(EntityGroupEnum entityGroup, int entityId);

}
