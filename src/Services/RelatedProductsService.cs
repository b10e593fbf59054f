/*
 * Reads and writes RelatedProductItem rows through the repository, and resolves an entity's linked
 * items into Product objects. Each insert, update and delete publishes the matching entity event
 * after the repository call; the cache event consumer handles those events to clear cached
 * related-product lists. Lookups by group and entity go straight to the repository table, and the
 * matching products are then loaded through the product service.
 */
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Catalog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Services
{
    public class RelatedProductsService : IRelatedProductsService
    {
        private readonly IRepository<RelatedProductItem> _relatedProductItemRepository;
        private readonly IProductService _productService;
        private readonly IEventPublisher _eventPublisher;

        public RelatedProductsService(
            IRepository<RelatedProductItem> relatedProductItemRepository,
            IProductService productService,
            IEventPublisher eventPublisher)
        {
            _relatedProductItemRepository = relatedProductItemRepository;
            _productService = productService;
            _eventPublisher = eventPublisher;
        }

        /// <summary>
        /// A zero filter argument skips that filter, so a call with all defaults returns every row.
        /// The default page size effectively turns paging off.
        /// </summary>
        public virtual async Task<IPagedList<RelatedProductItem>> GetRelatedProductItemsAsync(int entityGroupId = 0, int entityId = 0, int productId = 0, int pageIndex = 0, int pageSize = int.MaxValue - 1)
        {
            return await _relatedProductItemRepository.GetAllPagedAsync(query =>
            {
                if (entityGroupId != 0)
                    query = query.Where(c => c.EntityGroupId == entityGroupId);

                if (entityId != 0)
                    query = query.Where(c => c.EntityId == entityId);

                if (productId != 0)
                    query = query.Where(c => c.ProductId == productId);


                // Ordering by Id keeps row order stable from one page to the next.
                return query.OrderBy(r => r.Id);
            }, pageIndex, pageSize);
        }
        public virtual async Task<RelatedProductItem> GetRelatedProductItemByIdAsync(int relatedProductItemId)
        {
            // Zero is treated as no item and answered with null without querying.
            if (relatedProductItemId == 0)
                return null;

            return await _relatedProductItemRepository.GetByIdAsync(relatedProductItemId);
        }
        public virtual async Task DeleteRelatedProductItemAsync(RelatedProductItem relatedProductItem)
        {
            if (relatedProductItem == null)
                throw new ArgumentNullException(nameof(relatedProductItem));

            // The event is published only after the repository call returns, so if the write
            // throws, no event is raised and the caches cleared by these events stay as they were.
            await _relatedProductItemRepository.DeleteAsync(relatedProductItem);

            //event notification
            await _eventPublisher.EntityDeletedAsync(relatedProductItem);
        }
        public virtual async Task InsertRelatedProductItemAsync(RelatedProductItem relatedProductItem)
        {
            if (relatedProductItem == null)
                throw new ArgumentNullException(nameof(relatedProductItem));

            await _relatedProductItemRepository.InsertAsync(relatedProductItem);

            //event notification
            await _eventPublisher.EntityInsertedAsync(relatedProductItem);
        }

        public virtual async Task UpdateRelatedProductItemAsync(RelatedProductItem relatedProductItem)
        {
            if (relatedProductItem == null)
                throw new ArgumentNullException(nameof(relatedProductItem));

            await _relatedProductItemRepository.UpdateAsync(relatedProductItem);

            //event notification
            await _eventPublisher.EntityUpdatedAsync(relatedProductItem);
        }

        public virtual async Task<IList<Product>> GetRelatedProductsAsync(EntityGroupEnum entityGroup, int entityId)
        {
            // A zero entity id short-circuits to an empty list without touching the database.
            if (entityId == 0)
                return new List<Product>();

            // Product ids for the given group and entity come back sorted by DisplayOrder.
            var productIds = await _relatedProductItemRepository.Table
                .Where(srp => srp.EntityGroupId == (int)entityGroup && srp.EntityId == entityId).OrderBy(p => p.DisplayOrder).Select(p => p.ProductId).ToListAsync();
            if (!productIds.Any())
                return new List<Product>();

            // Duplicate ids are dropped before the products are loaded; for example, ids 5, 3, 5
            // become 5, 3.
            return await _productService.GetProductsByIdsAsync(productIds.Distinct().ToArray());
        }
        
    }
}
