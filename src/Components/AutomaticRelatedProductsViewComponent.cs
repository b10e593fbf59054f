/*
 * Renders a storefront widget that lists items related to the page being viewed, with the page
 * type taken from the current route. On product detail pages it lists related news items and blog
 * posts. On blog post, category, manufacturer and vendor pages it lists related products.
 * InvokeAsync checks the plugin setting, the controller/action pair and the license status first.
 * It then takes the entity id from additionalData or the route values and fills a
 * NewsBlogItemListModel through the static cache, returning empty content whenever there is
 * nothing to show. Related ids come from IRelatedProductsService and are filtered by availability,
 * store mapping, language or ACL before the model factories build the view models.
 */
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Helpers;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Infrastructure.Cache;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Logger;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Models;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Services;
using Nop.Services.Blogs;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Logging;
using Nop.Services.News;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Factories;
using Nop.Web.Framework.Components;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Components
{
    /// <summary>
    /// Registered under this name, so callers invoke the component by this string rather than by
    /// its class name.
    /// </summary>
    [ViewComponent(Name = "AutomaticRelatedProducts")]
    public class AutomaticRelatedProductsViewComponent : NopViewComponent
    {
        private readonly IProductModelFactory _productModelFactory;
        private readonly INewsModelFactory _newsModelFactory;
        private readonly IBlogModelFactory _blogModelFactory;
        private readonly IRelatedProductsService _relatedProductsService;
        private readonly IProductService _productService;
        private readonly ICustomerService _customerService;
        private readonly IBlogService _blogService;
        private readonly INewsService _newsService;
        private readonly IStoreMappingService _storeMappingService;
        private readonly IAclService _aclService;
        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;
        private readonly IStaticCacheManager _staticCacheManager;
        private readonly RelatedProductsSettings _relatedProductsSettings;
        readonly TestDataPlugin _vsn;
        /// <summary>
        /// Copied from the settings once, in the constructor, so a change to showDebugInfo only
        /// takes effect for instances created after the change.
        /// </summary>
        readonly bool _showDebugInfo;
        readonly ZENDATRALogger _zendatraLogger;
        readonly ILogger _logger;
        /// <summary>
        /// All collaborators arrive by dependency injection; the only work done here besides
        /// storing them is reading showDebugInfo from the settings.
        /// </summary>
        public AutomaticRelatedProductsViewComponent(
            IProductModelFactory productModelFactory,
            INewsModelFactory newsModelFactory,
            IBlogModelFactory blogModelFactory,
            IRelatedProductsService relatedProductsService,
            IProductService productService,
            ICustomerService customerService,
            IBlogService blogService,
            INewsService newsService,
            IStoreMappingService storeMappingService,
            IAclService aclService,
            IWorkContext workContext,
            IStoreContext storeContext,
            IStaticCacheManager staticCacheManager,
            RelatedProductsSettings relatedProductsSettings,
            TestDataPlugin vsn,
        ZENDATRALogger zendatraLogger,
            ILogger logger
            )
        {
            this._productModelFactory = productModelFactory;
            this._newsModelFactory = newsModelFactory;
            this._blogModelFactory = blogModelFactory;
            this._relatedProductsService = relatedProductsService;
            this._storeMappingService = storeMappingService;
            this._aclService = aclService;
            this._workContext = workContext;
            this._storeContext = storeContext;
            this._staticCacheManager = staticCacheManager;
            this._productService = productService;
            this._customerService = customerService;
            this._blogService = blogService;
            this._newsService = newsService;
            this._relatedProductsSettings = relatedProductsSettings;
            _vsn = vsn;
            _showDebugInfo = _relatedProductsSettings.showDebugInfo;
            _zendatraLogger = zendatraLogger;
            _logger = logger;
        }
        /// <summary>
        /// Writes to the plugin's own logger only when debug info is enabled; otherwise every call
        /// is a no-op, so callers can log freely.
        /// </summary>
        async Task LogAsync(string message)
        {
            if (_showDebugInfo)
                await _zendatraLogger.LogMessageAsync(message);
        }
        /// <summary>
        /// widgetZone is the zone being rendered and additionalData may carry the entity id as a
        /// boxed int. Every path that has nothing to render returns empty content instead of a
        /// view.
        /// </summary>
        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            if (!_relatedProductsSettings.Enabled)
                return Content("");

            var controller = "";
            var action = "";
            var routeData = this.RouteData;
            // Reading the route values can throw, for example when a value is not a string and the
            // cast fails; any such failure renders nothing.
            try
            {
                controller = (string)routeData.Values["controller"];
                action = (string)routeData.Values["action"];
            }
            catch
            {
                return Content("");
            }
            if(string.IsNullOrEmpty(controller) || string.IsNullOrEmpty(action))
                return Content("");

            // Only five controller/action pairs are served, compared case-insensitively: product
            // details, and category, manufacturer, vendor and blog post pages. Any other page gets
            // empty content before any license or database work is done.
            if (
                !(controller.Equals("Product", StringComparison.InvariantCultureIgnoreCase) && action.Equals("ProductDetails", StringComparison.InvariantCultureIgnoreCase))
                &&
                !(controller.Equals("Catalog", StringComparison.InvariantCultureIgnoreCase) && action.Equals("Category", StringComparison.InvariantCultureIgnoreCase))
                &&
                !(controller.Equals("Catalog", StringComparison.InvariantCultureIgnoreCase) && action.Equals("Manufacturer", StringComparison.InvariantCultureIgnoreCase))
                &&
                !(controller.Equals("Catalog", StringComparison.InvariantCultureIgnoreCase) && action.Equals("Vendor", StringComparison.InvariantCultureIgnoreCase))
                &&
                !(controller.Equals("Blog", StringComparison.InvariantCultureIgnoreCase) && action.Equals("BlogPost", StringComparison.InvariantCultureIgnoreCase))
            )
                return Content("");

            await LogAsync($"Request widget zone: { widgetZone }, controller: { controller }, action = { action }");

            LicenseStatus licenseStatus;
            // A failure while getting the license status is logged to the shop log and the widget
            // renders nothing. The inner empty catch keeps a failing log write from escaping the
            // component.
            try
            {
                licenseStatus = await _vsn.GetLicenseStatusAsync();
            }
            catch(Exception e)
            {
                try
                {
                    await _logger.ErrorAsync(e.Message, e, null);
                }
                catch { }
                return Content("");
            }
            // Only Expired and TrialExpired hide the widget; every other license status lets
            // rendering continue.
            if (licenseStatus == LicenseStatus.Expired || licenseStatus == LicenseStatus.TrialExpired)
            {
                await LogAsync($"License status: { licenseStatus }");
                return Content("");
            }

            var entityId = 0;
            try
            {
                // An int passed in additionalData takes priority. The route values are read only
                // when the id is still 0 afterwards.
                if (additionalData != null && additionalData is int)
                {
                    entityId = (int)additionalData;
                }
            }
            catch { entityId = 0; }

            var store = await _storeContext.GetCurrentStoreAsync();
            var language = await _workContext.GetWorkingLanguageAsync();

            // These hold defaults; the branch that matches the route replaces them.
            var cacheKeyParam = default(CacheKey);
            var model = new NewsBlogItemListModel();
            int? entityGroupId = null;


            //related blog posts
            if (controller.Equals("Blog", StringComparison.InvariantCultureIgnoreCase) &&
                action.Equals("BlogPost", StringComparison.InvariantCultureIgnoreCase))
            {
                // The same fallback pattern repeats for each page type, each reading its own route
                // key: blogPostId, categoryId, manufacturerId, vendorId or productId.
                if (entityId == 0 && routeData.Values.ContainsKey("blogPostId"))
                    entityId = (int)routeData.Values["blogPostId"];

                entityGroupId = (int)EntityGroupEnum.Blog;
            }


            //related categories
            if (controller.Equals("Catalog", StringComparison.InvariantCultureIgnoreCase) &&
                action.Equals("Category", StringComparison.InvariantCultureIgnoreCase))
            {
                if (entityId == 0 && routeData.Values.ContainsKey("categoryId"))
                    entityId = (int)routeData.Values["categoryId"];

                entityGroupId = (int)EntityGroupEnum.ProductCategory;
            }

            //related manufacturers
            if (controller.Equals("Catalog", StringComparison.InvariantCultureIgnoreCase) &&
               action.Equals("Manufacturer", StringComparison.InvariantCultureIgnoreCase))
            {
                if (entityId == 0 && routeData.Values.ContainsKey("manufacturerId"))
                    entityId = (int)routeData.Values["manufacturerId"];

                entityGroupId = (int)EntityGroupEnum.Manufacturer;
            }

            //related vendors
            if (controller.Equals("Catalog", StringComparison.InvariantCultureIgnoreCase) &&
                action.Equals("Vendor", StringComparison.InvariantCultureIgnoreCase))
            {
                if (entityId == 0 && routeData.Values.ContainsKey("vendorId"))
                    entityId = (int)routeData.Values["vendorId"];

                entityGroupId = (int)EntityGroupEnum.Vendor;
            }

            #region related blogs and news
            if (controller.Equals("Product", StringComparison.InvariantCultureIgnoreCase) &&
                action.Equals("ProductDetails", StringComparison.InvariantCultureIgnoreCase))
            {
                if (entityId == 0 && routeData.Values.ContainsKey("productId"))
                    entityId = (int)routeData.Values["productId"];

                // The product id is moved into productId and entityId is zeroed. This branch
                // returns on every path, so the code after the region never handles a product
                // request.
                var productId = entityId;

                entityId = 0;

                entityGroupId = (int)EntityGroupEnum.Product;

                if (_showDebugInfo)
                {
                    await LogAsync($"Widget zone: { widgetZone }, product id: { productId }");
                }

                if (productId == 0)
                    return Content("");

                //model cache (depends on store and language)
                cacheKeyParam = _staticCacheManager.PrepareKeyForDefaultCache(
                    ModelCacheEventConsumer.RelatedProducts_BlogPost_CacheKey,
                    store.Id,
                    language.Id,
                    productId,
                    widgetZone);

                // The factory runs only on a cache miss. It gathers news first and blog posts
                // second into one submodel.
                model = await _staticCacheManager.GetAsync(cacheKeyParam, async () =>
                {
                    var submodel = new NewsBlogItemListModel
                    {
                        WorkingLanguageId = language.Id
                    };

                    // News needs both the display flag and a positive per-page count. The widget
                    // zone must also appear inside the configured zone string, where a null
                    // setting is treated as an empty string.
                    if (_relatedProductsSettings.DisplayNews && _relatedProductsSettings.ProductPageNewsPerPage > 0)
                    {
                        //show news posts on the product page
                        if ((_relatedProductsSettings.WidgetZoneProductDetailsPageForNews ?? "").Contains(widgetZone))
                        {
                            // The related-product service is asked for at most
                            // ProductPageNewsPerPage news ids related to this product.
                            var newsItemIds = await _relatedProductsService.GetRelatedProductItemsAsync((int)EntityGroupEnum.News, 0, productId, 0, _relatedProductsSettings.ProductPageNewsPerPage);

                            foreach (var newsItemId in newsItemIds)
                            {
                                var newsItem = await _newsService.GetNewsByIdAsync(newsItemId.EntityId);
                                // A news item is kept only if it exists, is published, is
                                // available and is mapped to the current store.
                                if (newsItem != null && newsItem.Published && _newsService.IsNewsAvailable(newsItem) &&
                                    //store mapping
                                    await _storeMappingService.AuthorizeAsync(newsItem))
                                {
                                    // An item with LanguageId 0 passes for any working language;
                                    // otherwise it must match the current language.
                                    if (newsItem.LanguageId == 0 || newsItem.LanguageId == language.Id)
                                    {
                                        var newsModel = new Nop.Web.Models.News.NewsItemModel();
                                        await _newsModelFactory.PrepareNewsItemModelAsync(newsModel, newsItem, false);
                                        submodel.NewsItems.Add(newsModel);
                                    }
                                }
                            }
                        }
                    }

                    // Blog posts follow the same rules as news, using their own flag, per-page
                    // count and widget-zone setting.
                    if (_relatedProductsSettings.DisplayBlogPosts && _relatedProductsSettings.ProductPageBlogsPerPage > 0)
                    {
                        //show blog posts on the product page
                        if ((_relatedProductsSettings.WidgetZoneForProductDetailsPageBlogPosts ?? "").Contains(widgetZone))
                        {
                            var blogPostIds = await _relatedProductsService.GetRelatedProductItemsAsync((int)EntityGroupEnum.Blog, 0, productId, 0, _relatedProductsSettings.ProductPageBlogsPerPage);

                            foreach (var blogPostItem in blogPostIds)
                            {
                                var blogPost = await _blogService.GetBlogPostByIdAsync(blogPostItem.EntityId);
                                // Unlike news, there is no separate Published check here;
                                // availability and store mapping decide.
                                if (blogPost != null && _blogService.BlogPostIsAvailable(blogPost) &&
                                    //store mapping
                                    await _storeMappingService.AuthorizeAsync(blogPost))
                                {
                                    if (blogPost.LanguageId == 0 || blogPost.LanguageId == language.Id)
                                    {
                                        var blogPostModel = new Nop.Web.Models.Blogs.BlogPostModel();
                                        await _blogModelFactory.PrepareBlogPostModelAsync(blogPostModel, blogPost, false);
                                        submodel.BlogPosts.Add(blogPostModel);
                                    }
                                }
                            }
                        }
                    }

                    return submodel;
                });

                if (_showDebugInfo)
                    await LogAsync($"Widget zone: { widgetZone }, product id: { productId }, blog posts: { model.BlogPosts.Count }, news: { model.NewsItems.Count }");

                // The view is rendered only when at least one news item or blog post survived the
                // filters.
                if (!model.BlogPosts.Any() && !model.NewsItems.Any())
                {
                    return Content("");
                }
                else
                {
                    return View(await ResolveViewPathHelper.GetThemesPathAsync("/Product.cs"), model);
                }
            }
            #endregion

            // From here on, entityGroupId names the blog, category, manufacturer or vendor group
            // set by the matching branch above.
            if (!entityGroupId.HasValue)
                return Content("");
            if (entityGroupId.Value == (int)EntityGroupEnum.Product)
                return Content("");

            // An id of 0 means neither additionalData nor the route supplied one, so there is
            // nothing to relate products to.
            if (entityId == 0)
                return Content("");

            // Product lists need the display flag, a non-zero BlogPageProductsPerPage (used here
            // for every page type) and the widget zone inside the configured WidgetZones string.
            if (!_relatedProductsSettings.DisplayProducts) return Content("");

            if (_relatedProductsSettings.BlogPageProductsPerPage == 0) return Content("");

            if (!(_relatedProductsSettings.WidgetZones ?? "").Contains(widgetZone))
                return Content("");

            // The key includes the customer's role ids joined by commas, for example roles 3 and 5
            // give "3,5". Customers whose roles differ therefore never share a list that was
            // filtered by ACL.
            cacheKeyParam = this._staticCacheManager.PrepareKeyForDefaultCache(
                ModelCacheEventConsumer.RelatedProducts_Product_CacheKey,
                store.Id,
                language.Id,
                string.Join(",", await _customerService.GetCustomerRoleIdsAsync(await _workContext.GetCurrentCustomerAsync())),
                entityGroupId.Value,
                entityId
                );

            model = await _staticCacheManager.GetAsync(cacheKeyParam, async () =>
            {
                var submodel = new NewsBlogItemListModel
                {
                    WorkingLanguageId = language.Id
                };

                {
                    // GetRelatedProductsAsync returns product entities for the given group and
                    // entity id. An empty result leaves submodel.Products unchanged.
                    var productIds = await _relatedProductsService.GetRelatedProductsAsync((EntityGroupEnum)entityGroupId.Value, entityId);
                    if (productIds.Any())
                    {
                        // ACL and store mapping are checked asynchronously per product, and
                        // availability is checked afterwards. The page limit is applied only after
                        // both filters. For example, 10 related products with 3 filtered out and a
                        // limit of 4 yield the first 4 of the remaining 7.
                        productIds = await productIds
                        .WhereAwait(async p =>
                        await _aclService.AuthorizeAsync(p) &&
                        await _storeMappingService.AuthorizeAsync(p)).ToListAsync();

                        productIds = productIds
                        .Where(p => _productService.ProductIsAvailable(p)).ToList();
                        if (productIds.Any())
                        {
                            productIds = productIds
                                .Take(_relatedProductsSettings.BlogPageProductsPerPage)
                                .ToList();

                            // Overview models are built only for the products that survived
                            // filtering and the limit.
                            submodel.Products = (await _productModelFactory.PrepareProductOverviewModelsAsync(productIds, true, true))
                                .ToList();
                        }
                    }
                }

                return submodel;
            });

            // An empty product list renders nothing, so the layout gets no empty widget frame.
            if (!model.Products.Any())
                return Content("");

            // The separator partial's path is resolved through the active theme and passed to the
            // view in ViewBag.Separator, alongside the theme-resolved main view.
            ViewBag.Separator = await ResolveViewPathHelper.GetThemesPathAsync("/ProductBox/_Separator.Grid.Line.cs");
            var path = await ResolveViewPathHelper.GetThemesPathAsync("/Product.cs");
            return View(path, model);
        }
    }
}
