/*
 * Builds the admin view models for related-product items: search models that carry the
 * entity-group dropdown and grid page size, and paged grid list models. The two list methods fetch
 * one page of RelatedProductItem records from the related-products service, filtered by entity
 * group, entity or product. PrepareToGridAsync then turns each record into a row through
 * PrepareRelatedProductModelAsync. That method looks up the product and the linked blog post, news
 * item or topic to fill in display names and storefront links. Grid page numbers start at 1 and
 * are converted to 0-based page indexes before querying.
 */
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Models.Admin;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Services;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.Routing;
using Nop.Services.Blogs;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.News;
using Nop.Services.Topics;
using System;
using System.Threading.Tasks;
using Nop.Web.Framework.Models.Extensions;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Blogs;
using Nop.Core.Domain.News;
using Nop.Core.Domain.Topics;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Factories.Admin
{
    /// <summary>
    /// Represents the related product factory implementation
    /// </summary>
    public class RelatedProductFactory : IRelatedProductFactory
    {
        #region Fields

        /// <summary>
        /// The action context accessor and URL helper factory are used together to build entity
        /// links relative to the current request.
        /// </summary>
        private readonly IActionContextAccessor _actionContextAccessor;
        private readonly IRelatedProductsService _relatedProductsService;
        private readonly IBlogService _blogService;
        private readonly INewsService _newsService;
        private readonly ITopicService _topicService;
        private readonly IProductService _productService;
        private readonly ILocalizationService _localizationService;
        private readonly IUrlHelperFactory _urlHelperFactory;

        #endregion

        #region Ctor

        public RelatedProductFactory(IActionContextAccessor actionContextAccessor,
            IRelatedProductsService relatedProductsService,
            IBlogService blogService,
            INewsService newsService,
            ITopicService topicService,
            IProductService productService,
            ILocalizationService localizationService,
            IUrlHelperFactory urlHelperFactory)
        {
            _actionContextAccessor = actionContextAccessor;
            _relatedProductsService = relatedProductsService;
            _blogService = blogService;
            _newsService = newsService;
            _topicService = topicService;
            _productService = productService;
            _localizationService = localizationService;
            _urlHelperFactory = urlHelperFactory;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Prepare relatedProduct Model
        /// </summary>
        /// <param name="item">RelatedProductItem</param>
        /// <returns>RelatedProductItemModel</returns>
        private async Task<RelatedProductItemModel> PrepareRelatedProductModelAsync(RelatedProductItem item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            // A product that no longer exists still yields a row rather than an error. For
            // example, ProductId 42 shows as "[42] Deleted" and unpublished.
            var product = await _productService.GetProductByIdAsync(item.ProductId);
            var productName = product?.Name ?? $"[{item.ProductId}] Deleted";
            var productPublished = product?.Published ?? false;

            // EntityName stays "Not defined" and EntityUrl stays unset unless the switch below
            // finds the linked entity.
            var relatedProductItem = new RelatedProductItemModel
            {
                Id = item.Id,
                ProductId = item.ProductId,
                ProductName = productName,
                Published = productPublished,
                DisplayOrder = item.DisplayOrder,
                EntityGroup = await _localizationService.GetLocalizedEnumAsync(item.EntityGroup),
                EntityName = "Not defined",
                EntityId = item.EntityId
            };

            // Only Blog, News and Topic have cases. Any other group value, or an entity id that no
            // longer resolves, keeps the defaults set above.
            switch (item.EntityGroup)
            {
                case EntityGroupEnum.Blog:
                    var blog = await _blogService.GetBlogPostByIdAsync(item.EntityId);
                    if (blog != null)
                    {
                        relatedProductItem.EntityName = blog.Title;
                        var blogUrlHelper = _urlHelperFactory.GetUrlHelper(_actionContextAccessor.ActionContext);
                        // Content resolves "~" against the application's base path. An EntityId of
                        // 7 becomes "/blogpost/7" when the site is hosted at the root.
                        relatedProductItem.EntityUrl = blogUrlHelper.Content($"~/blogpost/{relatedProductItem.EntityId}");
                    }
                    break;

                case EntityGroupEnum.News:
                    var news = await _newsService.GetNewsByIdAsync(item.EntityId);
                    if (news != null)
                    {
                        relatedProductItem.EntityName = news.Title;
                        var newsUrlHelper = _urlHelperFactory.GetUrlHelper(_actionContextAccessor.ActionContext);
                        // This works the same way as the blog link, but with the newsitem path,
                        // e.g. "/newsitem/7".
                        relatedProductItem.EntityUrl = newsUrlHelper.Content($"~/newsitem/{relatedProductItem.EntityId}");
                    }
                    break;

                case EntityGroupEnum.Topic:
                    var topic = await _topicService.GetTopicByIdAsync(item.EntityId);
                    if (topic != null)
                    {
                        relatedProductItem.EntityName = topic.Title;
                        var topicUrlHelper = _urlHelperFactory.GetUrlHelper(_actionContextAccessor.ActionContext);
                        // Topic links put the bare id straight after the root, e.g. "/5", with no
                        // topic path segment.
                        relatedProductItem.EntityUrl = topicUrlHelper.Content($"~/{relatedProductItem.EntityId}");
                    }
                    break;
            }

            return relatedProductItem;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Prepare related products search model
        /// </summary>
        public virtual async Task<RelatedProductSearchModel> PrepareRelatedProductSearchModelAsync(RelatedProductSearchModel searchModel)
        {
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            // The "All" entry with value 0 goes in first so it heads the dropdown. The list is
            // appended to, not replaced, so this method expects a model whose
            // AvailableEntityGroups is still empty.
            searchModel.AvailableEntityGroups.Add(new SelectListItem { Text = await _localizationService.GetResourceAsync("Plugins.MelveVo.AutomaticRelatedProducts.Common.All"), Value = "0" });

            // Each enum member gets one entry, with its localized name as text and its numeric
            // value as a string, so the posted SearchEntityGroupId matches the enum's integer.
            foreach (EntityGroupEnum entityGroup in Enum.GetValues(typeof(EntityGroupEnum)))
            {
                searchModel.AvailableEntityGroups.Add(new SelectListItem
                {
                    Text = await _localizationService.GetLocalizedEnumAsync(entityGroup),
                    Value = ((int)entityGroup).ToString(),
                    Selected = false
                });
            }

            // Fills in the grid's page size settings so the first list request has a valid
            // PageSize.
            searchModel.SetGridPageSize();

            return searchModel;
        }

        /// <summary>
        /// Serves the main grid, filtered by entity group only. Each row costs several lookups
        /// because every item is enriched separately.
        /// </summary>
        public virtual async Task<RelatedProductListModel> PrepareRelatedProductListModelAsync(RelatedProductSearchModel searchModel)
        {
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            // The grid sends 1-based pages, so Page 1 becomes pageIndex 0.
            var relatedProducts = await _relatedProductsService.GetRelatedProductItemsAsync(
                entityGroupId: searchModel.SearchEntityGroupId,
                pageIndex: searchModel.Page - 1,
                pageSize: searchModel.PageSize);

            // PrepareToGridAsync takes paging totals from the paged list, and the lambda supplies
            // the rows. SelectAwait maps each item through PrepareRelatedProductModelAsync,
            // awaiting each in turn.
            return await new RelatedProductListModel().PrepareToGridAsync(searchModel, relatedProducts, () =>
            {
                return relatedProducts.SelectAwait(async x => 
                {
                    return await PrepareRelatedProductModelAsync(x);
                });
            });
        }

        /// <summary>
        /// Serves a tab grid that shows the items linked either to one product or to one blog post,
        /// news item or topic.
        /// </summary>
        public virtual async Task<RelatedProductListModel> PrepareRelatedProductAdminPanelListModelAsync(TabContentSearchModel searchModel)
        {
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            IPagedList<RelatedProductItem> relatedProducts;
            // A ProductId of 0 means no product is given, so the query filters by entity group and
            // entity id. Otherwise it filters by product alone, and EntityGroupId and EntityId are
            // not passed.
            if (searchModel.ProductId == 0)
            {
                relatedProducts = await _relatedProductsService.GetRelatedProductItemsAsync(
                    entityGroupId: searchModel.EntityGroupId,
                    entityId: searchModel.EntityId,
                    pageIndex: searchModel.Page - 1,
                    pageSize: searchModel.PageSize);
            }
            else
            {
                relatedProducts = await _relatedProductsService.GetRelatedProductItemsAsync(
                    productId: searchModel.ProductId,
                    pageIndex: searchModel.Page - 1,
                    pageSize: searchModel.PageSize);
            }
            

            return await new RelatedProductListModel().PrepareToGridAsync(searchModel, relatedProducts, () =>
            {
                // The rows are mapped the same way as in PrepareRelatedProductListModelAsync.
                return relatedProducts.SelectAwait(async x =>
                {
                    return await PrepareRelatedProductModelAsync(x);
                });
            });
        }

        /// <summary>
        /// Does no asynchronous work. The model is returned through Task.FromResult to fit the
        /// task-returning signature.
        /// </summary>
        public virtual Task<TabContentSearchModel> PrepareTabContentSearchModelAsync(TabContentSearchModel searchModel)
        {
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            //prepare the model
            searchModel.SetGridPageSize();

            return Task.FromResult(searchModel);
        }

        #endregion
    }
}
