/*
 * Renders a related-products tab inside the admin edit pages for products, blog posts, news items
 * and topics. InvokeAsync first requires at least one of four management permissions and a
 * non-vendor user. It then asks the factory for a base tab search model and fills in the target
 * ids, form id, localized tab name and helper view path, chosen by widget zone. Zones or models
 * that give no usable id produce empty content instead of a view.
 */
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Factories.Admin;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Logger;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Infrastructure;
using Nop.Web.Areas.Admin.Models.Blogs;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Areas.Admin.Models.News;
using Nop.Web.Areas.Admin.Models.Topics;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;
using System.Threading.Tasks;
using System;
using AutoMapper;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Models.Admin;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Components.Admin;

[ViewComponent(Name = "AutomaticRelatedProductsAdmin")]
public class AutomaticRelatedProductsAdminViewComponent : NopViewComponent
{
	#region Fields

	private readonly IRelatedProductFactory _relatedProductFactory;
    private readonly ILocalizationService _localizationService;
    private readonly IPermissionService _permissionService;
    private readonly IWorkContext _workContext;
    private readonly RelatedProductsSettings _relatedProductsSettings;
    /// <summary>
    /// Copied once from settings in the constructor, so a later settings change only affects
    /// instances built afterwards.
    /// </summary>
    private readonly bool _showDebugInfo;
    private readonly ZENDATRALogger _zendatraLogger;

    #endregion

    #region Ctor

    public AutomaticRelatedProductsAdminViewComponent(IRelatedProductFactory relatedProductFactory, 
        ILocalizationService localizationService, 
        IPermissionService permissionService,
        IWorkContext workContext,
        RelatedProductsSettings relatedProductsSettings,
        ZENDATRALogger zendatraLogger)
    {
            _relatedProductFactory = relatedProductFactory;
            _localizationService = localizationService;
            _permissionService = permissionService;
            _workContext = workContext;
            _relatedProductsSettings = relatedProductsSettings;
            _showDebugInfo = _relatedProductsSettings.showDebugInfo;
            _zendatraLogger = zendatraLogger;
    }
	#endregion

	/// <summary>
	/// Forwards the message to the plugin logger only when debug info is enabled; otherwise it does
	/// nothing.
	/// </summary>
	private async Task LogDebugMessageAsync(string message)
	{
		if (_showDebugInfo)
			await _zendatraLogger.LogMessageAsync(message);
	}

	/// <summary>
	/// Places the given file name between a decoded prefix and a decoded suffix; both the helper
	/// URL and the main tab view path are built this way.
	/// </summary>
	private string GetViewPath(string targetFile)
	{
		return StringDecoder.Decode("", 59422) + targetFile + StringDecoder.Decode("", 57820);
	}

    /// <summary>
    /// Invoke view component
    /// </summary>
    /// <param name="widgetZone">Widget zone name</param>
    /// <param name="additionalData">Additional data</param>
    /// <returns>View component result</returns>
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // Access needs any one of the four permissions; nothing is rendered only when all four
        // checks fail, and because && short-circuits, checking stops at the first permission that
        // is granted.
        if (!(await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageBlog)) &&
            !(await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageNews)) &&
            !(await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageTopics)) &&
            !(await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageProducts)))
            return Content(string.Empty);
        
        // Vendor accounts never see the tab, whatever permissions they hold.
        if (await _workContext.GetCurrentVendorAsync() != null) 
            return Content(string.Empty);

        // The factory prepares the shared model before the zone is inspected; each branch then
        // sets only its zone-specific fields.
        var model = await _relatedProductFactory.PrepareTabContentSearchModelAsync(new TabContentSearchModel());

        // Product pages set ProductId, while blog, news and topic pages set EntityGroupId and
        // EntityId; those three share one tab-name resource and one helper view.
        if (widgetZone.Equals(AdminWidgetZones.ProductDetailsBlock))
        {
            // The zone alone is not enough: additionalData must also be the matching model type,
            // otherwise empty content is returned.
            if (!(additionalData is ProductModel productModel))
                return Content("");

            var productId = productModel.Id;
            // A zero id yields no tab, so related items can only be attached to an entity that has
            // an id.
            if (productId == 0)
                return Content("");

            model.ProductId = productId;
            model.FormId = StringDecoder.Decode("", 59801);
            model.NameTab = await _localizationService.GetResourceAsync(StringDecoder.Decode("", 62007));
            model.UrlHelper = GetViewPath(StringDecoder.Decode("", 61467));
        }
        else if (widgetZone.Equals(AdminWidgetZones.BlogPostDetailsBlock))
        {
            if (!(additionalData is BlogPostModel blogPostModel))
                return Content("");

            var entityId = blogPostModel.Id;
            if (entityId == 0)
                return Content("");

            // EntityGroupId records which kind of entity EntityId refers to, as the enum's integer
            // value; for a blog post that is 1.
            model.EntityGroupId = (int)EntityGroupEnum.Blog;
            model.EntityId = entityId;
            model.FormId = StringDecoder.Decode("", 58964);
            model.NameTab = await _localizationService.GetResourceAsync(StringDecoder.Decode("", 59389));
            model.UrlHelper = GetViewPath(StringDecoder.Decode("", 60855));
        }
        else if (widgetZone.Equals(AdminWidgetZones.NewsItemsDetailsBlock))
        {
            if (!(additionalData is NewsItemModel newsModel))
                return Content("");

            var entityId = newsModel.Id;
            if (entityId == 0)
                return Content("");

            model.EntityGroupId = (int)EntityGroupEnum.News;
            model.EntityId = entityId;
            model.FormId = StringDecoder.Decode("", 58579);
            model.NameTab = await _localizationService.GetResourceAsync(StringDecoder.Decode("", 59389));
            model.UrlHelper = GetViewPath(StringDecoder.Decode("", 60855));
        }
        else if (widgetZone.Equals(AdminWidgetZones.TopicDetailsBlock))
        {
            if (!(additionalData is TopicModel topicModel))
                return Content("");

            var entityId = topicModel.Id;
            if (entityId == 0)
                return Content("");

            model.EntityGroupId = (int)EntityGroupEnum.Topic;
            model.EntityId = entityId;
            model.FormId = StringDecoder.Decode("", 58586);
            model.NameTab = await _localizationService.GetResourceAsync(StringDecoder.Decode("", 59389));
            model.UrlHelper = GetViewPath(StringDecoder.Decode("", 60855));
        }

        // Zones matched by no branch leave both ids as the factory returned them; when both are 0,
        // empty content is returned instead of the view.
        if (model.EntityId == 0 && model.ProductId == 0)
            return Content("");

        // The main tab view receives the completed model, with its path built the same way as the
        // helper URL.
        return View(GetViewPath(StringDecoder.Decode("", 63622)), model);
    }
}
