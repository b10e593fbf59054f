// Stand-in of the host platform (Nop.Web.Framework and Nop.Web): only the types and members that the plug-in calls,
// written from its callers.
using System.ComponentModel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Data;
using Nop.Services.Localization;
using Nop.Web.Framework.Models;

namespace Nop.Web.Framework.Infrastructure
{
    public static class AdminWidgetZones
    {
        public static string ProductDetailsBlock => "admin_product_details_block";
        public static string BlogPostDetailsBlock => "admin_blogpost_details_block";
        public static string NewsItemsDetailsBlock => "admin_news_item_details_block";
        public static string TopicDetailsBlock => "admin_topic_details_block";
    }

    public static class PublicWidgetZones
    {
        public static string ProductDetailsBlock => "productdetails_block";
        public static string ProductDetailsTop => "productdetails_top";
        public static string ProductDetailsBottom => "productdetails_bottom";
        public static string BlogPostPageBottom => "blogpost_page_bottom";
        public static string CategoryDetailsBottom => "categorydetails_bottom";
        public static string ManufacturerDetailsBottom => "manufacturerdetails_bottom";
        public static string VendorDetailsBottom => "vendordetails_bottom";
    }
}

namespace Nop.Web.Framework.Themes
{
    public interface IThemeContext
    {
        Task<string> GetWorkingThemeNameAsync();
    }

    /// <summary>The theme of the current store.</summary>
    public class ThemeContext : IThemeContext
    {
        private readonly IStoreContext _storeContext;

        public ThemeContext(IStoreContext storeContext) => _storeContext = storeContext;

        public async Task<string> GetWorkingThemeNameAsync() => (await _storeContext.GetCurrentStoreAsync()).Theme ?? "DefaultClean";
    }
}

namespace Nop.Web.Framework.Menu
{
    public class SiteMapNode
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public RouteValueDictionary RouteValues { get; set; }
        public string Url { get; set; }
        public IList<SiteMapNode> ChildNodes { get; set; } = new List<SiteMapNode>();
        public string IconClass { get; set; }
        public bool Visible { get; set; }
    }

    public interface IAdminMenuPlugin : Nop.Services.Plugins.IPlugin
    {
        Task ManageSiteMapAsync(SiteMapNode rootNode);
    }
}

namespace Nop.Web.Framework.Components
{
    public abstract class NopViewComponent : ViewComponent
    {
    }
}

namespace Nop.Web.Framework.Mvc
{
    public class NullJsonResult : JsonResult
    {
        public NullJsonResult() : base(null)
        {
        }
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>A display name read from the string resources.</summary>
    public class NopResourceDisplayNameAttribute : DisplayNameAttribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey) => ResourceKey = resourceKey;

        public string ResourceKey { get; }

        public override string DisplayName => EngineContext.Current.Resolve<ILocalizationService>().GetResourceAsync(ResourceKey).GetAwaiter().GetResult();
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BaseController : Controller
    {
    }

    /// <summary>Selects the action when the posted form holds one of the named buttons.</summary>
    public class FormValueRequiredAttribute : ActionMethodSelectorAttribute
    {
        private readonly string[] _submitButtonNames;

        public FormValueRequiredAttribute(params string[] submitButtonNames) => _submitButtonNames = submitButtonNames;

        public override bool IsValidForRequest(RouteContext routeContext, ActionDescriptor action)
        {
            var request = routeContext.HttpContext.Request;
            // This stub matches any posted form key that begins with one of the names, ignoring
            // case, even when its value is empty, and it does not check the request method. The
            // platform attribute, by default, wants a POST whose form holds the exact key with a
            // non-empty value.
            return request.HasFormContentType && _submitButtonNames.Any(name => request.Form.Keys.Any(k => k.StartsWith(name, StringComparison.OrdinalIgnoreCase)));
        }
    }
}

namespace Nop.Web.Framework.Models
{
    public partial record BaseNopModel
    {
        public Dictionary<string, string> CustomProperties { get; set; } = new();
    }

    public partial record BaseNopEntityModel : BaseNopModel
    {
        public virtual int Id { get; set; }
    }

    public interface ISettingsModel
    {
        int ActiveStoreScopeConfiguration { get; set; }
    }

    /// <summary>A grid request: DataTables posts draw, start and length.</summary>
    public abstract partial record BaseSearchModel : BaseNopModel
    {
        public string Draw { get; set; }
        public int Start { get; set; }
        public int Length { get; set; } = 10;
        public int Page => Length > 0 ? Start / Length + 1 : 1;
        public int PageSize => Length > 0 ? Length : 10;
        public string AvailablePageSizes { get; set; }
    }

    public abstract partial record BasePagedListModel<T> : BaseNopModel where T : BaseNopModel
    {
        public IEnumerable<T> Data { get; set; }
        public string Draw { get; set; }
        public int RecordsFiltered { get; set; }
        public int RecordsTotal { get; set; }
    }
}

namespace Nop.Web.Framework.Models.Extensions
{
    public static class ModelExtensions
    {
        /// <summary>
        /// Page size 15 and the list of choices are fixed in this stub, and Start is left as it
        /// was. The platform takes both from the admin area settings when they are not passed.
        /// </summary>
        public static void SetGridPageSize(this BaseSearchModel searchModel, int pageSize = 15)
        {
            searchModel.Length = pageSize;
            searchModel.AvailablePageSizes = "15, 30, 50, 100";
        }

        public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel,
            BaseSearchModel searchModel, IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction)
            where TListModel : BasePagedListModel<TModel> where TModel : BaseNopModel
        {
            listModel.Data = await dataFillFunction().ToListAsync();
            listModel.Draw = searchModel?.Draw;
            listModel.RecordsTotal = objectList?.TotalCount ?? 0;
            listModel.RecordsFiltered = objectList?.TotalCount ?? 0;
            return listModel;
        }
    }
}

namespace Nop.Web.Infrastructure
{
}

namespace Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions
{
    public static class MappingExtensions
    {
        public static TModel ToSettingsModel<TModel>(this ISettings settings) where TModel : BaseNopModel, ISettingsModel
            => AutoMapperConfiguration.Mapper.Map<TModel>(settings);

        public static TSettings ToSettings<TSettings, TModel>(this TModel model, TSettings settings)
            where TSettings : class, ISettings, new() where TModel : BaseNopModel, ISettingsModel
            => AutoMapperConfiguration.Mapper.Map(model, settings);
    }
}

namespace Nop.Web.Areas.Admin.Controllers
{
    [Area("Admin")]
    public abstract class BaseAdminController : Nop.Web.Framework.Controllers.BaseController
    {
        /// <summary>
        /// This stub answers with a plain 403 text. The platform controller redirects to its
        /// access-denied page instead.
        /// </summary>
        protected virtual IActionResult AccessDeniedView() => new ContentResult { StatusCode = 403, Content = "Access denied" };

        /// <summary>
        /// The error text here is fixed English. The platform reads it from the localized string
        /// resources.
        /// </summary>
        protected Task<IActionResult> AccessDeniedDataTablesJson()
            => Task.FromResult<IActionResult>(Json(new { error = "You do not have permission to perform the selected operation." }));
    }
}

namespace Nop.Web.Areas.Admin.Models.Catalog
{
    public partial record ProductModel : BaseNopEntityModel
    {
        public string Name { get; set; }
        public bool Published { get; set; }
    }

    public partial record AddProductToCategorySearchModel : BaseSearchModel
    {
        public string SearchProductName { get; set; }
        public int SearchCategoryId { get; set; }
        public int SearchManufacturerId { get; set; }
        public int SearchStoreId { get; set; }
        public int SearchVendorId { get; set; }
        public int SearchProductTypeId { get; set; }
        public IList<SelectListItem> AvailableCategories { get; set; } = new List<SelectListItem>();
        public IList<SelectListItem> AvailableManufacturers { get; set; } = new List<SelectListItem>();
        public IList<SelectListItem> AvailableStores { get; set; } = new List<SelectListItem>();
        public IList<SelectListItem> AvailableVendors { get; set; } = new List<SelectListItem>();
        public IList<SelectListItem> AvailableProductTypes { get; set; } = new List<SelectListItem>();
    }

    public partial record AddProductToCategoryListModel : BasePagedListModel<ProductModel>
    {
    }
}

namespace Nop.Web.Areas.Admin.Models.Blogs
{
    public partial record BlogPostModel : BaseNopEntityModel
    {
        public string Title { get; set; }
    }
}

namespace Nop.Web.Areas.Admin.Models.News
{
    public partial record NewsItemModel : BaseNopEntityModel
    {
        public string Title { get; set; }
    }
}

namespace Nop.Web.Areas.Admin.Models.Topics
{
    public partial record TopicModel : BaseNopEntityModel
    {
        public string Title { get; set; }
    }
}

namespace Nop.Web.Areas.Admin.Models.Common
{
    public enum SystemWarningLevel
    {
        Pass,
        Recommendation,
        Warning,
        Fail
    }

    public partial record SystemWarningModel : BaseNopModel
    {
        public SystemWarningLevel Level { get; set; }
        public string Text { get; set; }
        public bool DontEncode { get; set; }
    }

    public class SystemWarningCreatedEvent
    {
        public IList<SystemWarningModel> SystemWarnings { get; } = new List<SystemWarningModel>();
    }
}

namespace Nop.Web.Areas.Admin.Factories
{
    using Nop.Core.Domain.Catalog;
    using Nop.Web.Areas.Admin.Models.Catalog;
    using Nop.Web.Framework.Models.Extensions;

    public interface ICategoryModelFactory
    {
        Task<AddProductToCategorySearchModel> PrepareAddProductToCategorySearchModelAsync(AddProductToCategorySearchModel searchModel);
        Task<AddProductToCategoryListModel> PrepareAddProductToCategoryListModelAsync(AddProductToCategorySearchModel searchModel);
    }

    /// <summary>The product search of the add-products popup: by name, category, manufacturer, store, vendor and type, paged.</summary>
    public class CategoryModelFactory : ICategoryModelFactory
    {
        private readonly StoreData _data;

        public CategoryModelFactory(StoreData data) => _data = data;

        /// <summary>
        /// The platform localizes this "All" entry. The value "0" is what the search below treats
        /// as no filter.
        /// </summary>
        private static SelectListItem All => new() { Text = "All", Value = "0" };

        public Task<AddProductToCategorySearchModel> PrepareAddProductToCategorySearchModelAsync(AddProductToCategorySearchModel searchModel)
        {
            searchModel.AvailableCategories = _data.Categories.Select(c => new SelectListItem(c.Name, c.Id.ToString())).Prepend(All).ToList();
            searchModel.AvailableManufacturers = _data.Manufacturers.Select(m => new SelectListItem(m.Name, m.Id.ToString())).Prepend(All).ToList();
            searchModel.AvailableStores = _data.Stores.Select(s => new SelectListItem(s.Name, s.Id.ToString())).Prepend(All).ToList();
            searchModel.AvailableVendors = _data.Vendors.Select(v => new SelectListItem(v.Name, v.Id.ToString())).Prepend(All).ToList();
            searchModel.AvailableProductTypes = Enum.GetValues<ProductType>().Select(t => new SelectListItem(t.ToString(), ((int)t).ToString())).Prepend(All).ToList();
            searchModel.SetGridPageSize();
            return Task.FromResult(searchModel);
        }

        /// <summary>
        /// This stub filters the in-memory StoreData rather than querying the product service. A
        /// product with no store ids counts as being in every store, and deleted products are
        /// dropped. For example, Start 30 and Length 15 give Page 3, so the stub skips 30 matches
        /// and takes 15.
        /// </summary>
        public async Task<AddProductToCategoryListModel> PrepareAddProductToCategoryListModelAsync(AddProductToCategorySearchModel searchModel)
        {
            var found = _data.Products.Where(p => !p.Deleted
                && (string.IsNullOrWhiteSpace(searchModel.SearchProductName) || p.Name.Contains(searchModel.SearchProductName.Trim(), StringComparison.OrdinalIgnoreCase))
                && (searchModel.SearchCategoryId == 0 || p.CategoryIds.Contains(searchModel.SearchCategoryId))
                && (searchModel.SearchManufacturerId == 0 || p.ManufacturerIds.Contains(searchModel.SearchManufacturerId))
                && (searchModel.SearchStoreId == 0 || !p.StoreIds.Any() || p.StoreIds.Contains(searchModel.SearchStoreId))
                && (searchModel.SearchVendorId == 0 || p.VendorId == searchModel.SearchVendorId)
                && (searchModel.SearchProductTypeId == 0 || (int)p.ProductType == searchModel.SearchProductTypeId)).ToList();
            var page = new PagedList<Product>(found.Skip((searchModel.Page - 1) * searchModel.PageSize).Take(searchModel.PageSize).ToList(),
                searchModel.Page - 1, searchModel.PageSize, found.Count);
            return await new AddProductToCategoryListModel().PrepareToGridAsync(searchModel, page,
                () => page.SelectAwait(p => ValueTask.FromResult(new ProductModel { Id = p.Id, Name = p.Name, Published = p.Published })));
        }
    }
}

namespace Nop.Web.Models.Catalog
{
    public partial record ProductOverviewModel : BaseNopEntityModel
    {
        public string Name { get; set; }
        public string SeName { get; set; }
    }
}

namespace Nop.Web.Models.News
{
    public partial record NewsItemModel : BaseNopEntityModel
    {
        public string Title { get; set; }
        public string Short { get; set; }
        public string SeName { get; set; }
    }
}

namespace Nop.Web.Models.Blogs
{
    public partial record BlogPostModel : BaseNopEntityModel
    {
        public string Title { get; set; }
        public string SeName { get; set; }
    }
}

namespace Nop.Web.Factories
{
    using Nop.Core.Domain.Blogs;
    using Nop.Core.Domain.Catalog;
    using Nop.Core.Domain.News;
    using Nop.Web.Models.Blogs;
    using Nop.Web.Models.Catalog;
    using Nop.Web.Models.News;

    public interface IProductModelFactory
    {
        Task<IEnumerable<ProductOverviewModel>> PrepareProductOverviewModelsAsync(IEnumerable<Product> products, bool preparePriceModel = true, bool preparePictureModel = true);
    }

    public interface INewsModelFactory
    {
        Task<NewsItemModel> PrepareNewsItemModelAsync(NewsItemModel model, NewsItem newsItem, bool prepareComments);
    }

    public interface IBlogModelFactory
    {
        Task PrepareBlogPostModelAsync(BlogPostModel model, BlogPost blogPost, bool prepareComments);
    }

    /// <summary>The public models of products, news items and blog posts, each with the path of its page.</summary>
    public class PublicModelFactory : IProductModelFactory, INewsModelFactory, IBlogModelFactory
    {
        /// <summary>
        /// SeName here is a path built from the id, such as "/product/7", and the price and picture
        /// flags are ignored. The platform gives the URL slug as SeName and fills in price and
        /// picture models.
        /// </summary>
        public Task<IEnumerable<ProductOverviewModel>> PrepareProductOverviewModelsAsync(IEnumerable<Product> products, bool preparePriceModel = true, bool preparePictureModel = true)
            => Task.FromResult(products.Select(p => new ProductOverviewModel { Id = p.Id, Name = p.Name, SeName = $"/product/{p.Id}" }).ToList().AsEnumerable());

        public Task<NewsItemModel> PrepareNewsItemModelAsync(NewsItemModel model, NewsItem newsItem, bool prepareComments)
        {
            model.Id = newsItem.Id;
            model.Title = newsItem.Title;
            model.Short = newsItem.Short;
            // The platform fills comments when prepareComments is set, but this stub ignores it.
            // The same holds for blog posts below.
            model.SeName = $"/newsitem/{newsItem.Id}";
            return Task.FromResult(model);
        }

        public Task PrepareBlogPostModelAsync(BlogPostModel model, BlogPost blogPost, bool prepareComments)
        {
            model.Id = blogPost.Id;
            model.Title = blogPost.Title;
            model.SeName = $"/blogpost/{blogPost.Id}";
            return Task.CompletedTask;
        }
    }
}
