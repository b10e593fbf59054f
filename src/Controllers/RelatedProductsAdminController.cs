/*
 * Admin MVC controller for a related-products plugin that links store products to blog posts, news
 * items and topics. It lists those links, changes their display order, deletes them and adds new
 * ones. Every action except Index first calls CheckAccess. Grid actions take paged results from
 * IRelatedProductsService and turn each row into a view model through
 * PrepareRelatedProductItemModel, which looks up the product and the linked entity to get their
 * names. Adding links takes three calls: the ProductAddPopup GET builds the search filters,
 * ProductAddPopupList feeds the product search grid, and the ProductAddPopup POST inserts the
 * selected products. The tab-strip actions render one entity's or one product's links, each with
 * its own grid list action.
 */
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Logger;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Models;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Topics;
using Nop.Services.Blogs;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.News;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Services.Topics;
using Nop.Services.Vendors;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Kendoui;
using Nop.Web.Framework.Mvc;
using Nop.Web.Models.News;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Controllers
{
    public class RelatedProductsAdminController : BaseAdminController
    {
        #region Fields

        private readonly RelatedProductsSettings _relatedProductsSettings;
        private readonly IRelatedProductsService _relatedProductsService;
        private readonly ILocalizationService _localizationService;
        private readonly ICustomerActivityService _customerActivityService;
        private readonly IProductService _productService;
        private readonly ICategoryService _categoryService;
        private readonly IManufacturerService _manufacturerService;
        private readonly IVendorService _vendorService;
        private readonly IBlogService _blogService;
        private readonly INewsService _newsService;
        private readonly ITopicService _topicService;
        private readonly IPermissionService _permissionService;
        private readonly IStoreService _storeService;
        private readonly IWorkContext _workContext;
        private readonly TestDataPlugin _vsn;
        /// <summary>
        /// Read once from settings in the constructor and passed to the logger. A settings change
        /// reaches only controller instances built afterwards, and ASP.NET Core builds a controller
        /// for each request.
        /// </summary>
        bool debugMode;
        private readonly ZENDATRALogger _zendatraLogger;

        #endregion

        #region Constructor

        public RelatedProductsAdminController(
            RelatedProductsSettings relatedProductsSettings,
            IRelatedProductsService relatedProductsService,
            ILocalizationService localizationService,
            ICustomerActivityService customerActivityService,
            IProductService productService,
            ICategoryService categoryService,
            IManufacturerService manufacturerService,
            IVendorService vendorService,
            IBlogService blogService,
            INewsService newsService,
            ITopicService topicService,
            IPermissionService permissionService,
            IStoreService storeService,
            IWorkContext workContext,
            TestDataPlugin vsn
            )
        {
            _relatedProductsSettings = relatedProductsSettings;
            _relatedProductsService = relatedProductsService;
            _localizationService = localizationService;
            _customerActivityService = customerActivityService;
            _productService = productService;
            _categoryService = categoryService;
            _manufacturerService = manufacturerService;
            _vendorService = vendorService;
            _blogService = blogService;
            _newsService = newsService;
            _topicService = topicService;
            _permissionService = permissionService;
            _storeService = storeService;
            _workContext = workContext;
            _vsn = vsn;
            // debugMode must be set before the logger is built, because its value is passed to the
            // logger's constructor.
            debugMode = _relatedProductsSettings.showDebugInfo;
            _zendatraLogger = new ZENDATRALogger(debugMode);
        }

        #endregion

        #region Static Methods

        #endregion

        #region Utilities

        /// <summary>
        /// Does nothing unless debugMode is on, so callers can log freely without checking the
        /// flag.
        /// </summary>
        private void DebugMessage(string message)
        {
            if (debugMode)
            {
                _zendatraLogger.LogMessage(message);
            }
        }
        /// <summary>
        /// Builds the grid row for one stored link. A missing product gives an empty name and
        /// Published false rather than an error. EntityName stays empty, and EntityUrl stays unset,
        /// unless the group is Blog, News or Topic and the entity still exists. For example, a Blog
        /// link with EntityId 5 whose post exists gets that post's title and the URL "/blog/5".
        /// </summary>
        private RelatedProductItemModel PrepareRelatedProductItemModel(MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain.RelatedProductItem entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            var model = new RelatedProductItemModel();
            string productName = "";
            var product = _productService.GetProductById(entity.ProductId);
            if (product != null)
            {
                productName = product.Name;
            }
            // The null check has to come first, so a deleted product reads as unpublished instead
            // of throwing.
            bool productIsPublished = (product != null && product.Published == true);

            string entityName = "";

            model.Id = entity.Id;
            model.ProductId = entity.ProductId;
            model.ProductName = productName;
            model.Published = productIsPublished;
            model.DisplayOrder = entity.DisplayOrder;
            // The enum is shown as its localized text, so the grid receives a display string, not
            // the numeric group.
            model.EntityGroup = _localizationService.GetLocalizedEnum<Domain.EntityGroupEnum>(entity.EntityGroup);
            model.EntityName = entityName;
            model.EntityId = entity.EntityId;

            //add an url
            if (entity.EntityGroup == Domain.EntityGroupEnum.Blog)
            {
                var blogPost = _blogService.GetBlogPostById(entity.EntityId);
                if (blogPost != null)
                {
                    model.EntityName = blogPost.Title;
                    // The path is built from the entity id alone. It does not start with "~", so
                    // Url.Content returns it as a root-relative path unchanged.
                    model.EntityUrl = Url.Content(string.Format("/blog/{0}", model.EntityId));
                }
            }
            else
                if (entity.EntityGroup == Domain.EntityGroupEnum.News)
            {
                var newsItem = _newsService.GetNewsById(entity.EntityId);
                if (newsItem != null)
                {
                    model.EntityName = newsItem.Title;
                    model.EntityUrl = Url.Content(string.Format("/n/{0}", model.EntityId));
                }
            }
            else
                if (entity.EntityGroup == Domain.EntityGroupEnum.Topic)
            {
                var topicItem = _topicService.GetTopicById(entity.EntityId);
                if (topicItem != null)
                {
                    model.EntityName = topicItem.Title;
                    model.EntityUrl = Url.Content(string.Format("/t/{0}", model.EntityId));
                }
            }

            return model;
        }
        /// <summary>
        /// Maps a short view name to the plugin's view path; "List" becomes
        /// "~/Plugins/MelveVo.AutomaticRelatedProducts/Views/Admin/List.cshtml".
        /// </summary>
        private string AdminViewFileName(string viewName)
        {
            return "~/Plugins/MelveVo.AutomaticRelatedProducts/Views/Admin/" + viewName + ".cshtml";
        }
        /// <summary>
        /// Expiry is tested before registration, so at most one error notification is added. The
        /// method only adds a notification; the calling action still renders its view.
        /// </summary>
        private void CheckLicense()
        {
            if (_vsn.IsExpired)
            {
                ErrorNotification(_localizationService.GetResource("ZENDATRA.AutomaticRelatedProducts.Errors.LicenseExpired"));
            }
            else if (!_vsn.IsRegisted)
            {
                ErrorNotification(_localizationService.GetResource("ZENDATRA.Errors.UnRegisterUnPermitted"));
            }
        }
        /// <summary>
        /// Grants access if the current user holds any one of the four permissions. The checks stop
        /// at the first match, so their order does not change the result.
        /// </summary>
        private bool CheckAccess()
        {
            if (_permissionService.Authorize(StandardPermissionProvider.ManageBlog))
                return true;
            if (_permissionService.Authorize(StandardPermissionProvider.ManageNews))
                return true;
            if (_permissionService.Authorize(StandardPermissionProvider.ManageTopics))
                return true;
            if (_permissionService.Authorize(StandardPermissionProvider.ManageProducts))
                return true;
            return false;
        }
        #endregion

        #region Methods

        public IActionResult Index()
        {
            return RedirectToAction("List");
        }

        /// <summary>
        /// Builds the search page. The first dropdown entry has value "0" and stands for all
        /// groups; after it comes one entry per EntityGroupEnum value, whose value is the enum's
        /// integer.
        /// </summary>
        public IActionResult List()
        {
            if (!CheckAccess())
                return AccessDeniedView();

            var model = new RelatedProductListModel();
            //entity group
            model.AvailableEntityGroups.Add(new SelectListItem
            {
                Text = _localizationService.GetResource("ZENDATRA.AutomaticRelatedProducts.Fields.EntityGroup.All"),
                Value = "0"
            });
            var itemEntityGroups = Enum.GetValues(typeof(Domain.EntityGroupEnum));
            foreach (var item in itemEntityGroups)
            {
                model.AvailableEntityGroups.Add(new SelectListItem
                {
                    Text = _localizationService.GetLocalizedEnum((Domain.EntityGroupEnum)item),
                    Value = ((int)item).ToString(),
                    Selected = false
                });
            }

            // Runs after the model is built, so a license problem shows as a notification on a
            // page that still renders.
            CheckLicense();

            return View(AdminViewFileName("List"), model);
        }

        /// <summary>
        /// Grid data source for the list page. The grid sends 1-based page numbers and the service
        /// takes a 0-based index, so Page 1 becomes index 0.
        /// </summary>
        [HttpPost]
        public IActionResult List(DataSourceRequest command, RelatedProductListModel model)
        {
            if (!CheckAccess())
                return AccessDeniedKendoGridJson();

            var relatedProductItems = _relatedProductsService.GetRelatedProductItems(
                model.SearchEntityGroupId,
                pageIndex: command.Page - 1,
                pageSize: command.PageSize);

            // Select is deferred, so PrepareRelatedProductItemModel runs for each row only when
            // Json serializes the data. Total comes from the paged list's TotalCount, not from the
            // row count of the current page.
            var gridModel = new DataSourceResult
            {
                Data = relatedProductItems.Select(x =>
                {
                    return PrepareRelatedProductItemModel(x);
                }),
                Total = relatedProductItems.TotalCount
            };

            return Json(gridModel);
        }

        /// <summary>
        /// Only DisplayOrder is copied from the posted model. Product, group and entity of an
        /// existing link cannot be changed here.
        /// </summary>
        [HttpPost]
        public IActionResult RelatedProductUpdate(RelatedProductItemModel model)
        {
            if (!CheckAccess())
                return AccessDeniedKendoGridJson();

            //try to get a relatedProduct item by id
            var relatedProductItem = _relatedProductsService.GetRelatedProductItemById(model.Id)
                ?? throw new ArgumentException("No relatedProduct item found with the specified id");

            relatedProductItem.DisplayOrder = model.DisplayOrder;
            _relatedProductsService.UpdateRelatedProductItem(relatedProductItem);

            // The localized resource is a format string, and the item's id is put into its first
            // placeholder.
            _customerActivityService.InsertActivity("EditRelatedProductItem",
                string.Format(_localizationService.GetResource("ZENDATRA.AutomaticRelatedProducts.RelatedProductItemEdited"), relatedProductItem.Id), relatedProductItem);
            this.SuccessNotification(_localizationService.GetResource("ZENDATRA.AutomaticRelatedProducts.RelatedProductItemUpdated"));

            return new NullJsonResult();
        }

        /// <summary>
        /// An id that no longer exists returns an empty JSON result without logging, so a repeated
        /// delete of the same row does nothing.
        /// </summary>
        [HttpPost]
        public IActionResult RelatedProductDelete(int id)
        {
            if (!CheckAccess())
                return AccessDeniedKendoGridJson();

            //try to get a relatedProduct item with the specified id
            var relatedProductItem = _relatedProductsService.GetRelatedProductItemById(id);
            if (relatedProductItem == null)
                return new NullJsonResult();

            _relatedProductsService.DeleteRelatedProductItem(relatedProductItem);

            //activity log
            _customerActivityService.InsertActivity("DeleteRelatedProductItem",
                string.Format(_localizationService.GetResource("ZENDATRA.AutomaticRelatedProducts.RelatedProductItemDeleted"), relatedProductItem.Id), relatedProductItem);

            this.SuccessNotification(_localizationService.GetResource("ZENDATRA.AutomaticRelatedProducts.RelatedProductItemUpdated"));

            return new NullJsonResult();
        }

        /// <summary>
        /// Opens the popup for adding products to one entity. Every filter list starts with a
        /// "Common.All" entry of value "0". The group and entity ids are kept in the model so the
        /// save post knows where the products go.
        /// </summary>
        public IActionResult ProductAddPopup(int entityGroupId, int entityId)
        {
            if (!CheckAccess())
                return AccessDeniedView();

            var model = new RelatedProductItemModel.AddProductModel();

            //categories
            model.AvailableCategories.Add(new SelectListItem { Text = _localizationService.GetResource("Common.All"), Value = "0" });
            // showHidden is true for categories, manufacturers and vendors, so unpublished ones
            // can be chosen as filters too.
            var categories = _categoryService.GetAllCategories(showHidden: true);
            foreach (var c in categories)
                model.AvailableCategories.Add(new SelectListItem { Text = _categoryService.GetFormattedBreadCrumb(c), Value = c.Id.ToString() });

            model.AvailableManufacturers.Add(new SelectListItem { Text = _localizationService.GetResource("Common.All"), Value = "0" });
            var manufacturers = _manufacturerService.GetAllManufacturers(showHidden: true);
            foreach (var m in manufacturers)
                model.AvailableManufacturers.Add(new SelectListItem { Text = m.Name, Value = m.Id.ToString() });

            //stores
            model.AvailableStores.Add(new SelectListItem { Text = _localizationService.GetResource("Common.All"), Value = "0" });
            foreach (var s in _storeService.GetAllStores())
                model.AvailableStores.Add(new SelectListItem { Text = s.Name, Value = s.Id.ToString() });

            //vendors
            model.AvailableVendors.Add(new SelectListItem { Text = _localizationService.GetResource("Common.All"), Value = "0" });
            var vendors = _vendorService.GetAllVendors(showHidden: true);
            foreach (var v in vendors)
                model.AvailableVendors.Add(new SelectListItem { Text = v.Name, Value = v.Id.ToString() });

            //product types
            model.AvailableProductTypes = ProductType.SimpleProduct.ToSelectList(false).ToList();
            model.AvailableProductTypes.Insert(0, new SelectListItem { Text = _localizationService.GetResource("Common.All"), Value = "0" });

            model.EntityGroupId = entityGroupId;
            model.EntityId = entityId;

            return View(AdminViewFileName("AddProductPopup"), model);
        }

        /// <summary>
        /// Product search behind the popup grid. The one selected category is wrapped in a list,
        /// which holds 0 when "All" is chosen.
        /// </summary>
        [HttpPost]
        public IActionResult ProductAddPopupList(DataSourceRequest command, RelatedProductItemModel.AddProductModel model)
        {
            if (!CheckAccess())
                return AccessDeniedKendoGridJson();

            var gridModel = new DataSourceResult();
            var products = _productService.SearchProducts(
                categoryIds: new List<int> { model.SearchCategoryId },
                manufacturerId: model.SearchManufacturerId,
                storeId: model.SearchStoreId,
                vendorId: model.SearchVendorId,
                productType: model.SearchProductTypeId > 0 ? (ProductType?)model.SearchProductTypeId : null,
                keywords: model.SearchProductName,
                showHidden: true,
                pageIndex: command.Page - 1,
                pageSize: command.PageSize);

            gridModel.Data = products.Select(x => x.ToModel<ProductModel>());
            gridModel.Total = products.TotalCount;

            return Json(gridModel);
        }

        /// <summary>
        /// Runs only when the form was posted with the "save" button. It adds a link for each
        /// selected product id that exists and is not already linked to the same group and entity;
        /// ids with no product are skipped without an error.
        /// </summary>
        [HttpPost]
        [FormValueRequired("save")]
        public IActionResult ProductAddPopup(string btnId, string formId, RelatedProductItemModel.AddProductModel model)
        {
            if (!CheckAccess())
                return AccessDeniedView();

            //products
            if (model.SelectedProductIds != null)
            {
                foreach (int id in model.SelectedProductIds)
                {
                    var product = _productService.GetProductById(id);
                    if (product != null)
                    {
                        // Uses a page size of one below int.MaxValue, so all of this product's
                        // links come back in one page and the duplicate check sees every one of
                        // them.
                        var relatedProductItems = _relatedProductsService.GetRelatedProductItems(productId: id, pageSize: 2147483646);
                        // A non-null result from FindRelatedProduct means no insert happens, so
                        // posting the same selection twice adds nothing the second time.
                        var relatedProductExists = relatedProductItems.FindRelatedProduct(id, model.EntityGroupId, model.EntityId) != null;

                        if (!relatedProductExists)
                            _relatedProductsService.InsertRelatedProductItem(new MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain.RelatedProductItem
                            {
                                EntityGroup = (Domain.EntityGroupEnum)model.EntityGroupId,
                                EntityId = model.EntityId,
                                ProductId = id
                            });
                    }
                }
            }

            // These ViewBag values go to the re-rendered popup view, so that view can refresh the
            // page that opened it through the given button and form ids.
            ViewBag.RefreshPage = true;
            ViewBag.btnId = btnId;
            ViewBag.formId = formId;

            return View(AdminViewFileName("AddProductPopup"), model);
        }

        /// <summary>
        /// Renders the related-products tab for one entity. A group or entity id of 0 returns an
        /// empty result instead of a view.
        /// </summary>
        public IActionResult AdminTabStripContent(int entityGroupId, int entityId)
        {
            if (!CheckAccess())
                return new EmptyResult();

            if (entityGroupId == 0) return new EmptyResult();
            if (entityId == 0) return new EmptyResult();

            var model = new TabContentModel();
            model.EntityGroupId = entityGroupId;
            model.EntityId = entityId;

            // Topic is the default name; only Blog and News replace it. Any other non-zero group,
            // Topic included, gives "relatedproduct-Topic-form", while Blog gives
            // "relatedproduct-Blog-form".
            string controllerName = "Topic";
            if (entityGroupId == (int)Domain.EntityGroupEnum.Blog)
            {
                controllerName = "Blog";
            }
            if (entityGroupId == (int)Domain.EntityGroupEnum.News)
            {
                controllerName = "News";
            }

            model.FormId = string.Format("relatedproduct-{0}-form", controllerName);

            return View(AdminViewFileName("AdminTabStripContent"), model);
        }

        /// <summary>
        /// Grid data for one entity's tab. Its paging and row preparation work the same way as in
        /// the list grid.
        /// </summary>
        [HttpPost]
        public IActionResult AdminTabStripContentList(DataSourceRequest command, int entityGroupId, int entityId)
        {
            if (!CheckAccess())
                return AccessDeniedKendoGridJson();

            if (debugMode) DebugMessage($"entityGroupId: {entityGroupId}, entityId: {entityId}");

            // The arguments are positional: group id, entity id, a literal 0 as the third
            // argument, then the 0-based page index and the page size.
            var relatedProductItems = _relatedProductsService.GetRelatedProductItems(
                entityGroupId,
                entityId, 0,
                command.Page - 1,
                command.PageSize);

            var gridModel = new DataSourceResult
            {
                Data = relatedProductItems.Select(x =>
                {
                    return PrepareRelatedProductItemModel(x);
                }),
                Total = relatedProductItems.TotalCount
            };
            return Json(gridModel);
        }

        /// <summary>
        /// Renders the tab on the product side. The default of 0, which is also used when no
        /// productId is bound, returns an empty result.
        /// </summary>
        public IActionResult AdminTabStripContentProduct(int productId = 0)
        {
            if (!CheckAccess())
                return AccessDeniedView();

            if (productId == 0) return new EmptyResult();

            var model = new TabContentModel();
            model.ProductId = productId;

            // This form id is fixed, unlike the entity tab's, because there is only one product
            // form.
            model.FormId = "relatedproduct-product-form";

            return View(AdminViewFileName("AdminTabStripContentProduct"), model);
        }

        /// <summary>
        /// Grid data for a product's tab. It lists every link whose product is productId, across
        /// all entity groups.
        /// </summary>
        [HttpPost]
        public IActionResult AdminTabStripContentProductList(DataSourceRequest command, int productId = 0)
        {
            if (!CheckAccess())
                return AccessDeniedKendoGridJson();

            if (debugMode) DebugMessage($"productId: {productId}");

            // Named arguments leave the group and entity filters at the service's defaults; only
            // the product id and paging are passed.
            var relatedProductItems = _relatedProductsService.GetRelatedProductItems(
                productId: productId,
                pageIndex: command.Page - 1,
                pageSize: command.PageSize);

            var gridModel = new DataSourceResult
            {
                Data = relatedProductItems.Select(x =>
                {
                    return PrepareRelatedProductItemModel(x);
                }),
                Total = relatedProductItems.TotalCount
            };
            return Json(gridModel);
        }
        #endregion

    }
}
