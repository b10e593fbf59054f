// Stand-in of the host platform's pages: one page each for the admin menu, the plug-in list, the admin edit pages of
// product / blog post / news item / topic, the admin warnings list, and the public product, blog post, category,
// manufacturer and vendor pages. Each page renders its widget zones through the active widget plug-ins.
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Plugins;
using Nop.Web.Areas.Admin.Models.Blogs;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Areas.Admin.Models.News;
using Nop.Web.Areas.Admin.Models.Topics;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Menu;

namespace Host.Controllers
{
    /// <summary>A page: its title, the widget zones it renders and the data it passes them.</summary>
    public record PageModel(string Title, string[] WidgetZones, object AdditionalData, object Content = null);

    public abstract class PageController : Controller
    {
        protected IActionResult Page(string title, object additionalData, params string[] widgetZones)
            => View("~/Views/Shared/Page.cshtml", new PageModel(title, widgetZones, additionalData));

        protected StoreData Data => HttpContext.RequestServices.GetRequiredService<StoreData>();
    }

    public class ProductController : PageController
    {
        /// <summary>
        /// This stub serves any product whose id exists. nopCommerce's product page returns not
        /// found for deleted products, and also for unpublished products and products hidden by ACL
        /// or store mapping unless the viewer has admin access, so the widgets here can see
        /// products a real shop would hide.
        /// </summary>
        public IActionResult ProductDetails(int productId) => Data.Products.FirstOrDefault(p => p.Id == productId) is { } product
            ? Page(product.Name, product.Id, PublicWidgetZones.ProductDetailsTop, PublicWidgetZones.ProductDetailsBottom) : NotFound();
    }

    public class BlogController : PageController
    {
        public IActionResult BlogPost(int blogPostId) => Data.BlogPosts.FirstOrDefault(b => b.Id == blogPostId) is { } post
            ? Page(post.Title, post.Id, PublicWidgetZones.BlogPostPageBottom) : NotFound();
    }

    public class CatalogController : PageController
    {
        public IActionResult Category(int categoryId) => Data.Categories.FirstOrDefault(c => c.Id == categoryId) is { } category
            ? Page(category.Name, category.Id, PublicWidgetZones.CategoryDetailsBottom) : NotFound();

        public IActionResult Manufacturer(int manufacturerId) => Data.Manufacturers.FirstOrDefault(m => m.Id == manufacturerId) is { } manufacturer
            ? Page(manufacturer.Name, manufacturer.Id, PublicWidgetZones.ManufacturerDetailsBottom) : NotFound();

        public IActionResult Vendor(int vendorId) => Data.Vendors.FirstOrDefault(v => v.Id == vendorId) is { } vendor
            ? Page(vendor.Name, vendor.Id, PublicWidgetZones.VendorDetailsBottom) : NotFound();
    }
}

namespace Host.Controllers.Admin
{
    [Area("Admin")]
    public class HomeController : PageController
    {
        /// <summary>The admin menu: the site map after each admin menu plug-in has added its nodes.</summary>
        public async Task<IActionResult> Menu([FromServices] PluginService pluginService)
        {
            // The root starts with no children, so a plug-in looking for a built-in menu node to
            // add under finds none here. In nopCommerce, plug-ins receive the full site map read
            // from its XML file.
            var rootNode = new SiteMapNode { SystemName = "Home", Title = "Home", Visible = true };
            foreach (var plugin in await pluginService.GetPluginsAsync<IAdminMenuPlugin>())
                await plugin.ManageSiteMapAsync(rootNode);
            return View("~/Views/Admin/Menu.cshtml", rootNode);
        }
    }

    [Area("Admin")]
    public class PluginController : PageController
    {
        private readonly PluginService _pluginService;

        public PluginController(PluginService pluginService) => _pluginService = pluginService;

        public async Task<IActionResult> List()
        {
            var rows = new List<(PluginDescriptor, string, string)>();
            foreach (var descriptor in _pluginService.Descriptors)
            {
                var installed = await _pluginService.GetInstalledVersionAsync(descriptor);
                rows.Add((descriptor, installed, installed == null ? null : _pluginService.GetInstance(descriptor).GetConfigurationPageUrl()));
            }
            return View("~/Views/Admin/PluginList.cshtml", rows);
        }

        [HttpPost]
        public async Task<IActionResult> Install(string systemName)
        {
            var descriptor = _pluginService.Descriptors.FirstOrDefault(d => d.SystemName == systemName);
            if (descriptor != null && await _pluginService.GetInstalledVersionAsync(descriptor) == null)
                await _pluginService.InstallAsync(descriptor);
            return RedirectToAction(nameof(List));
        }

        [HttpPost]
        public async Task<IActionResult> Uninstall(string systemName)
        {
            var descriptor = _pluginService.Descriptors.FirstOrDefault(d => d.SystemName == systemName);
            if (descriptor != null && await _pluginService.GetInstalledVersionAsync(descriptor) != null)
                await _pluginService.UninstallAsync(descriptor);
            return RedirectToAction(nameof(List));
        }
    }

    [Area("Admin")]
    public class ProductController : PageController
    {
        public IActionResult Edit(int id) => Data.Products.FirstOrDefault(p => p.Id == id) is { } product
            ? Page("Edit product: " + product.Name, new ProductModel { Id = product.Id, Name = product.Name, Published = product.Published }, AdminWidgetZones.ProductDetailsBlock)
            : NotFound();
    }

    [Area("Admin")]
    public class BlogController : PageController
    {
        public IActionResult BlogPostEdit(int id) => Data.BlogPosts.FirstOrDefault(b => b.Id == id) is { } post
            ? Page("Edit blog post: " + post.Title, new BlogPostModel { Id = post.Id, Title = post.Title }, AdminWidgetZones.BlogPostDetailsBlock)
            : NotFound();
    }

    [Area("Admin")]
    public class NewsController : PageController
    {
        public IActionResult NewsItemEdit(int id) => Data.NewsItems.FirstOrDefault(n => n.Id == id) is { } item
            ? Page("Edit news item: " + item.Title, new NewsItemModel { Id = item.Id, Title = item.Title }, AdminWidgetZones.NewsItemsDetailsBlock)
            : NotFound();
    }

    [Area("Admin")]
    public class TopicController : PageController
    {
        public IActionResult Edit(int id) => Data.Topics.FirstOrDefault(t => t.Id == id) is { } topic
            ? Page("Edit topic: " + topic.Title, new TopicModel { Id = topic.Id, Title = topic.Title }, AdminWidgetZones.TopicDetailsBlock)
            : NotFound();
    }

    [Area("Admin")]
    public class CommonController : PageController
    {
        /// <summary>The system warnings, as the consumers of SystemWarningCreatedEvent add them.</summary>
        public async Task<IActionResult> Warnings([FromServices] IEventPublisher eventPublisher)
        {
            // Only event consumers fill the list here. nopCommerce's warnings page runs its own
            // built-in checks as well before publishing this event, so this stub shows only
            // plug-in warnings.
            var warningEvent = new SystemWarningCreatedEvent();
            await eventPublisher.PublishAsync(warningEvent);
            return View("~/Views/Admin/Warnings.cshtml", warningEvent.SystemWarnings);
        }
    }
}

namespace Host.Components
{
    public record WidgetModel(string WidgetZone, object AdditionalData, IList<string> Components);

    /// <summary>Renders a widget zone: the view component of each active widget plug-in that shows in it.</summary>
    public class WidgetViewComponent : ViewComponent
    {
        private readonly PluginService _pluginService;

        public WidgetViewComponent(PluginService pluginService) => _pluginService = pluginService;

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
            => View(new WidgetModel(widgetZone, additionalData, await _pluginService.GetWidgetComponentsAsync(widgetZone)));
    }
}
