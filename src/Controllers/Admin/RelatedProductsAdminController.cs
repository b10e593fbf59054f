/*
 * Serves the admin pages of a nopCommerce plugin that manage related-product items. These include
 * a searchable grid, display-order edits, deletion, a popup for attaching catalog products to an
 * entity group and entity, and JSON lists for admin tab strips. Every action first calls
 * HasAccessToCommon and is refused unless the user holds at least one of four standard
 * permissions. Read-only requests go through the plugin factory, or the category model factory for
 * the product popup, to build models. Write requests load and change entities through
 * IRelatedProductsService, then record an activity log entry and a notification.
 */
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Factories.Admin;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Infrastructure;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Models.Admin;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc;
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Areas.Admin.Models;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Logger;
using Nop.Web.Areas.Admin.Models.Catalog;
using RelatedProductsDefaults = MelveVo.Plugin.Misc.AutomaticRelatedProducts.AutomaticRelatedProductsDefaults;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Controllers.Admin
{
    /// <summary>
    /// Page actions that render views return AccessDeniedView when refused, while most grid and
    /// AJAX endpoints return AccessDeniedDataTablesJson.
    /// </summary>
    public class RelatedProductsAdminController : BaseAdminController
    {
        #region Fields

        private readonly IRelatedProductFactory _relatedProductFactory;
        private readonly ICategoryModelFactory _categoryModelFactory;
        private readonly RelatedProductsSettings _relatedProductsSettings;
        private readonly IRelatedProductsService _relatedProductsService;

        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly ICustomerActivityService _customerActivityService;
        private readonly IProductService _productService;
        private readonly IPermissionService _permissionService;

        /// <summary>
        /// Used here only to fetch a licence message for the List page.
        /// </summary>
        private readonly TestDataPlugin _testDataPlugin;

        /// <summary>
        /// Filled once from settings in the constructor, so a settings change is seen only by
        /// instances created afterwards.
        /// </summary>
        private bool _showDebugInfo;
        private readonly ZENDATRALogger _zendatraLogger;
        #endregion

        #region Ctor

        public RelatedProductsAdminController(IRelatedProductFactory relatedProductFactory,
            ICategoryModelFactory categoryModelFactory, RelatedProductsSettings relatedProductsSettings,
            IRelatedProductsService relatedProductsService,
            ILocalizationService localizationService, INotificationService notificationService,
            ICustomerActivityService customerActivityService, IProductService productService,
            IPermissionService permissionService, TestDataPlugin vsn, ZENDATRALogger zendatraLogger)
        {
            _relatedProductFactory = relatedProductFactory;
            _categoryModelFactory = categoryModelFactory;
            _relatedProductsSettings = relatedProductsSettings;
            _relatedProductsService = relatedProductsService;

            _localizationService = localizationService;
            _notificationService = notificationService;
            _customerActivityService = customerActivityService;
            _productService = productService;
            _permissionService = permissionService;
            _testDataPlugin = vsn;

            _showDebugInfo = _relatedProductsSettings.showDebugInfo;
            _zendatraLogger = zendatraLogger;
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Does nothing unless debug info is enabled, so callers may call it unconditionally.
        /// </summary>
        private async Task DebugLog(string message)
        {
            if (_showDebugInfo)
            {
                await _zendatraLogger.LogMessageAsync(message);
            }
        }

        /// <summary>
        /// persistForTheNextRequest defaults to true, so a message raised during an AJAX grid call
        /// can still be shown on the next page load.
        /// </summary>
        private void ErrorNotification(string message, bool persistForTheNextRequest = true)
        {
            _notificationService.ErrorNotification(message, persistForTheNextRequest);
        }

        private void SuccessNotification(string message, bool persistForTheNextRequest = true)
        {
            _notificationService.SuccessNotification(message, persistForTheNextRequest);
        }

        /// <summary>
        /// For example, an actionName of List yields ~/Plugins/ followed by the plugin system name,
        /// /Views/List.cshtml.
        /// </summary>
        private string GetViewPath(string actionName)
        {
            return "~/Plugins/" + RelatedProductsDefaults.SystemName + "/Views/" + actionName + ".cshtml";
        }

        private async Task CheckLicence()
        {
            var msg = await _testDataPlugin.GetMessageAboutLicenceAsync();
            // A null or empty message means nothing to report. A non-empty one becomes an error
            // notification but never blocks the page.
            if (!string.IsNullOrEmpty(msg))
            {
                ErrorNotification(msg);
            }
        }

        private async Task<bool> HasAccessToCommon()
        {
            // Access is denied only when all four checks fail. Because of && short-circuiting,
            // evaluation stops at the first permission the user holds.
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageBlog) &&
                !await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageNews) &&
                !await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageTopics) &&
                !await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageProducts))
            {
                return false;
            }
            return true;
        }

        #endregion
        #region Methods

        public async Task<IActionResult> List()
        {
            if (!await HasAccessToCommon())
                return AccessDeniedView();

            // Builds only the search model with its defaults. The grid rows come later from the
            // POST List action.
            var model = await _relatedProductFactory.PrepareRelatedProductSearchModelAsync(new RelatedProductSearchModel());

            // Runs after the model is ready and only adds a notification, so the view is returned
            // whatever the licence message says.
            await CheckLicence();

            return View(GetViewPath(RelatedProductsDefaults.ViewsPath.List), model);
        }

        [HttpPost]
        public async Task<IActionResult> List(RelatedProductSearchModel searchModel)
        {
            if (!await HasAccessToCommon())
                return await AccessDeniedDataTablesJson();

            // Called by the grid with paging and filter values, and returns the list model as
            // JSON.
            var model = await _relatedProductFactory.PrepareRelatedProductListModelAsync(searchModel);

            return Json(model);
        }

        [HttpPost]
        public async Task<IActionResult> RelatedProductUpdate(RelatedProductItemModel model)
        {
            if (!await HasAccessToCommon())
                return await AccessDeniedDataTablesJson();

            // An unknown id throws ArgumentException, unlike RelatedProductDelete, which returns
            // quietly for a missing item.
            var entityItem = await _relatedProductsService.GetRelatedProductItemByIdAsync(model.Id)
                              ?? throw new ArgumentException(RelatedProductsDefaults.AdminMessages.NoItemFound);

            // Only DisplayOrder is taken from the posted model, and every other stored field stays
            // as loaded.
            entityItem.DisplayOrder = model.DisplayOrder;

            await _relatedProductsService.UpdateRelatedProductItemAsync(entityItem);

            //activity log
            await _customerActivityService.InsertActivityAsync(
                RelatedProductsDefaults.ActivityLog.EditRelatedProductItem,
                string.Format(await _localizationService.GetResourceAsync(
                    RelatedProductsDefaults.Resource.ActivityLogEdited), entityItem.Id), entityItem);
            string updateMsg = await _localizationService.GetResourceAsync(RelatedProductsDefaults.Resource.RelatedProductItemUpdated);
            SuccessNotification(updateMsg);

            // The grid expects an empty JSON reply, and the success notification is persisted for
            // the next request.
            return new NullJsonResult();
        }

        [HttpPost]
        public async Task<IActionResult> RelatedProductDelete(int id)
        {
            if (!await HasAccessToCommon())
                return await AccessDeniedDataTablesJson();

            var entityItem = await _relatedProductsService.GetRelatedProductItemByIdAsync(id);
            // A missing item gives the same empty reply as a successful delete, with no log entry
            // or notification.
            if (entityItem == null)
                return new NullJsonResult();

            await _relatedProductsService.DeleteRelatedProductItemAsync(entityItem);

            //activity log
            await _customerActivityService.InsertActivityAsync(
                RelatedProductsDefaults.ActivityLog.DeleteRelatedProductItem,
                string.Format(await _localizationService.GetResourceAsync(
                    RelatedProductsDefaults.Resource.ActivityLogDeleted), entityItem.Id), entityItem);
            string deleteMsg = await _localizationService.GetResourceAsync(RelatedProductsDefaults.Resource.RelatedProductItemDeleted);
            SuccessNotification(deleteMsg);


            return new NullJsonResult();
        }

        public async Task<IActionResult> ProductAddPopup(int entityGroupId, int entityId)
        {
            if (!await HasAccessToCommon())
                return AccessDeniedView();

            // Reuses the category add-product search model, so the popup shares that model's
            // search fields.
            var searchModel= await _categoryModelFactory.PrepareAddProductToCategorySearchModelAsync(new AddProductToCategorySearchModel());

            return View(GetViewPath(RelatedProductsDefaults.ViewsPath.ProductAddPopup), searchModel);
        }

        [HttpPost]
        public virtual async Task<IActionResult> ProductAddPopupList(AddProductToCategorySearchModel searchModel)
        {
            if (!await HasAccessToCommon())
                return await AccessDeniedDataTablesJson();

            // Product rows for the popup grid come from the category factory's list model.
            var productModels = await _categoryModelFactory.PrepareAddProductToCategoryListModelAsync(searchModel);

            return Json(productModels);
        }

        [HttpPost]
        [FormValueRequired("save")]
        public async Task<IActionResult> ProductAddPopup(AddProductToRelatedProductModel model)
        {
            if (!await HasAccessToCommon())
                return AccessDeniedView();

            //get selected products
            var selectedProducts = await _productService.GetProductsByIdsAsync(model.SelectedProductIds.ToArray());
            if (selectedProducts.Any())
            {
                // Existing items for this group and entity are loaded once, before the loop, and
                // are not refreshed as inserts happen.
                var existingRelatedProducts = await _relatedProductsService.GetRelatedProductItemsAsync(
                    model.EntityGroupId, model.EntityId);
               
                foreach (var product in selectedProducts)
                {
                    // A product is inserted only when no existing item matches its id, group and
                    // entity. Adding a product that is already linked therefore creates no
                    // duplicate.
                    if (existingRelatedProducts.FindRelatedProduct(product.Id, model.EntityGroupId, model.EntityId) ==
                        null)
                    {
                        await _relatedProductsService
                            .InsertRelatedProductItemAsync(new Domain.RelatedProductItem
                            {
                                EntityGroup = (Domain.EntityGroupEnum)model.EntityGroupId,
                                EntityId = model.EntityId,
                                ProductId = product.Id
                            });
                    }
                }    
            }

            // Set even when nothing was selected or inserted, so the popup view receives the flag
            // after every save post.
            ViewBag.RefreshPage = true;
      
            // Returns an empty search model rather than the posted one.
            return View(GetViewPath(RelatedProductsDefaults.ViewsPath.ProductAddPopup), new AddProductToCategorySearchModel());
        }

        #endregion

        #region AdminPanelInfo

        [HttpPost]
        public async Task<IActionResult> AdminTabStripContentList(TabContentSearchModel searchModel)
        {
            if (!await HasAccessToCommon())
                return AccessDeniedView();

            // The outer check skips building the interpolated string when debug info is off,
            // although DebugLog checks the flag too.
            if (_showDebugInfo)
            {
                await DebugLog(
                    $"AdminTabStripContentList, EntityGroupId={searchModel.EntityGroupId}, EntityId={searchModel.EntityId}");
            }

            // Both tab-strip endpoints call the same factory method. The search model's fields
            // decide what is listed, whether EntityGroupId and EntityId here or ProductId below.
            var model = await _relatedProductFactory.PrepareRelatedProductAdminPanelListModelAsync(searchModel);

            return Json(model);
        }

        [HttpPost]
        public async Task<IActionResult> AdminTabStripContentProductList(TabContentSearchModel searchModel)
        {
            // Unlike AdminTabStripContentList, a refused request here gets the DataTables JSON
            // denial instead of a view.
            if (!await HasAccessToCommon())
                return await AccessDeniedDataTablesJson();

            if (_showDebugInfo)
            {
                await DebugLog(
                    $"AdminTabStripContentProductList, ProductId={searchModel.ProductId}");
            }

            // Same factory call as AdminTabStripContentList, but the debug line records only the
            // product id.
            var model = await _relatedProductFactory.PrepareRelatedProductAdminPanelListModelAsync(searchModel);

            return Json(model);
        }

        #endregion
    }
}
