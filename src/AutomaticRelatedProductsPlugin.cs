/*
 * Connects the plugin to nopCommerce as a misc, admin-menu and widget plugin. Install saves
 * default RelatedProductsSettings and adds the plugin to the active widgets, and uninstall
 * reverses both. GetWidgetZonesAsync builds the zone list from the injected settings on every
 * call. GetWidgetViewComponentName then sends the fixed admin zones to the admin view component
 * and every other zone to the public one. ManageSiteMapAsync adds admin menu entries under a
 * shared parent node, and UpdateAsync raises the stored settings version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Infrastructure;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Menu;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts
{
    /// <summary>
    /// Represents the misc plugin implementation
    /// </summary>
    public class AutomaticRelatedProductsPlugin : BasePlugin, IMiscPlugin, IAdminMenuPlugin, IWidgetPlugin
    {
        #region Constructors
        private readonly IWebHelper _webHelper;
        /// <summary>
        /// Settings object injected once; GetWidgetZonesAsync reads its flags and zone strings each
        /// time it runs.
        /// </summary>
        private readonly RelatedProductsSettings _relatedProductsSettings;

        public AutomaticRelatedProductsPlugin(IWebHelper webHelper, 
            RelatedProductsSettings relatedProductsSettings)
        {
            _webHelper = webHelper;
            _relatedProductsSettings = relatedProductsSettings;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Gets a configuration page URL
        /// </summary>
        public override string GetConfigurationPageUrl()
        {
            // No separator is added here, so the path is appended directly after whatever the
            // store location ends with.
            return $"{_webHelper.GetStoreLocation()}Admin/RelatedProductsSettings/Configure";
        }

        /// <summary>
        /// These admin zones are registered even when the plugin is disabled.
        /// GetWidgetViewComponentName also uses this list to route them to the admin component.
        /// Each call builds a new array.
        /// </summary>
        private string[] GetHiddenWidgetZones()
        {
            return new string[]
            {
                AdminWidgetZones.ProductDetailsBlock,
                AdminWidgetZones.BlogPostDetailsBlock,
                AdminWidgetZones.NewsItemsDetailsBlock,
                AdminWidgetZones.TopicDetailsBlock
            };
        }

        /// <summary>
        /// Starts with the comma-separated product zones, then adds the news zone and the blog
        /// zone, and finally the admin zones. For example, WidgetZones "a,,b" with DisplayNews on
        /// and news zone "b" yields a and b, followed by the four admin zones.
        /// </summary>
        public Task<IList<string>> GetWidgetZonesAsync()
        {
            var widgetZones = new List<string>();
            // When Enabled is false, none of the configured zones are added and only the admin
            // zones are returned.
            if (_relatedProductsSettings.Enabled)
            {
                if (_relatedProductsSettings.DisplayProducts && !string.IsNullOrWhiteSpace(_relatedProductsSettings.WidgetZones))
                {
                    // RemoveEmptyEntries drops pieces left by doubled or trailing commas. Entries
                    // are not trimmed, so "a, b" gives "a" and " b".
                    widgetZones = _relatedProductsSettings.WidgetZones.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                // The Contains check keeps a zone from appearing twice. If the news and blog zones
                // are the same, the zone is added once.
                if (_relatedProductsSettings.DisplayNews && !string.IsNullOrWhiteSpace(_relatedProductsSettings.WidgetZoneProductDetailsPageForNews)
                    && !widgetZones.Contains(_relatedProductsSettings.WidgetZoneProductDetailsPageForNews))
                {
                    widgetZones.Add(_relatedProductsSettings.WidgetZoneProductDetailsPageForNews);
                }
                if (_relatedProductsSettings.DisplayBlogPosts && !string.IsNullOrWhiteSpace(_relatedProductsSettings.WidgetZoneForProductDetailsPageBlogPosts)
                    && !widgetZones.Contains(_relatedProductsSettings.WidgetZoneForProductDetailsPageBlogPosts))
                {
                    widgetZones.Add(_relatedProductsSettings.WidgetZoneForProductDetailsPageBlogPosts);
                }
            }
            //these widgets are always visible
            widgetZones.AddRange(GetHiddenWidgetZones());
            // All work above is synchronous, so the list is wrapped in a completed task.
            return Task.FromResult<IList<string>>(widgetZones);
        }

        public string GetWidgetViewComponentName(string widgetZone)
        {
            // This is an exact, case-sensitive string match. Any zone not in the admin list,
            // including unknown ones, gets the public component.
            if (GetHiddenWidgetZones().Contains(widgetZone))
                return "AutomaticRelatedProductsAdmin";
            else
                return "AutomaticRelatedProducts";
        }

        /// <summary>
        /// Keeps the plugin listed among widgets in the admin.
        /// </summary>
        public bool HideInWidgetList => false;

        /// <summary>
        /// Manage site map
        /// </summary>
        /// <param name="rootNode">Root node of the site map</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public async Task ManageSiteMapAsync(SiteMapNode rootNode)
        {

            var permissionService = EngineContext.Current.Resolve<IPermissionService>();
            // Users without the ManageSettings permission get no menu entries from this plugin.
            if (!await permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return;


            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();


            // Reuses an existing child with this system name, so the parent node is created only
            // when none is present yet.
            var companyNode = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == "ZENDATRA");
            if (companyNode == null)
            {

                // Empty controller and action with a null area make this a grouping header with no
                // link of its own.
                companyNode = new SiteMapNode()
                {
                    Title = "ZENDATRA",
                    ControllerName = "",
                    ActionName = "",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = "ZENDATRA",
                    IconClass = "far fa-dot-circle"
                };

                rootNode.ChildNodes.Add(companyNode);
            }


            var pluginNode = new SiteMapNode()
            {
                Title = await localizationService.GetResourceAsync("Plugins.ZENDATRA.AutomaticRelatedProducts"),
                ControllerName = "",
                ActionName = "",
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = "Automatic related products",
                IconClass = "fa fa-folder-open-o"
            };




            // After adding, the parent's children are replaced by a new list sorted by Title, so
            // its entries appear in alphabetical order.
            companyNode.ChildNodes.Add(pluginNode);
            companyNode.ChildNodes = companyNode.ChildNodes.OrderBy(p => p.Title).ToList();

            // Links to the same configuration page as GetConfigurationPageUrl, but as an
            // application-relative "~" path.
            var configureNode = new SiteMapNode()
            {
                Title = await localizationService.GetResourceAsync("Admin.Plugins.Fields"),
                ControllerName = "",
                ActionName = "",
                Url = "~/Admin/RelatedProductsSettings/Configure",
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = "Configuration",
                IconClass = "far fa-circle"
            };

            pluginNode.ChildNodes.Add(configureNode);

            // Second child entry, linking to the admin list page; its title comes from a localized
            // resource key.
            var viewNode = new SiteMapNode()
            {
                Title = await localizationService.GetResourceAsync("Admin.Replicator.Statistics"),
                ControllerName = "",
                ActionName = "",
                Url = "~/Admin/RelatedProductsAdmin/List",
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = "Statistics",
                IconClass = "far fa-circle"
            };

            pluginNode.ChildNodes.Add(viewNode);

        }
        /// <summary>
        /// Install the plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task InstallAsync()
        {
            //locales
            await Logger.InstallLocaleResources.InstallAsync();

            var settingService = EngineContext.Current.Resolve<ISettingService>();

            // Stores defaults: enabled, four items per page for blog, product-blog and
            // product-news lists, and product-detail zones. Version is set to ReleaseVersion, so
            // UpdateAsync finds nothing to raise right after install.
            await settingService.SaveSettingAsync(new RelatedProductsSettings()
            {
                Enabled = true,
                SerialNumber = "",
                showDebugInfo = false,
                DisplayProducts = true,
                BlogPageProductsPerPage = 4,
                ProductPageBlogsPerPage = 4,
                ProductPageNewsPerPage = 4,
                WidgetZones = PublicWidgetZones.ProductDetailsBlock,
                WidgetZoneProductDetailsPageForNews = PublicWidgetZones.ProductDetailsBottom,
                WidgetZoneForProductDetailsPageBlogPosts = PublicWidgetZones.ProductDetailsBottom,
                Version = PluginLog.ReleaseVersion
            });

            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // Adds the system name only if it is absent, and saves only when the list changed.
            // This activates the widget without a manual step.
            if (!widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
                await settingService.SaveSettingAsync(widgetSettings);
            }

            // Base installation runs after settings and widget activation are stored.
            await base.InstallAsync();
        }

        /// <summary>
        /// Uninstall the plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task UninstallAsync()
        {
            //locales
            await Logger.InstallLocaleResources.UnInstallAsync(PluginLog.SystemName3);

            //settings
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            // Removes every stored setting of the RelatedProductsSettings class.
            await settingService.DeleteSettingAsync<RelatedProductsSettings>();

            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // Mirrors install: removes and saves only when the name is present.
            if (widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
                await settingService.SaveSettingAsync(widgetSettings);
            }

            await base.UninstallAsync();
        }

        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var settings = EngineContext.Current.Resolve<RelatedProductsSettings>();

            // Only raises the version, never lowers it. For example, stored 105 becomes 107 and is
            // saved, while stored 107 or higher leaves nothing to save.
            if (settings.Version < PluginLog.ReleaseVersion)
            {
                settings.Version = PluginLog.ReleaseVersion;
                await settingService.SaveSettingAsync(settings);
            }
        }

        #endregion
    }
}
