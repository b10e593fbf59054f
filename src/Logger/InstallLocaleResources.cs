/*
 * Writes the plugin's string resources to the host's localization service and removes them again.
 * InstallAsync and UpdateAsync send the same Resources map through the add-or-update call, so
 * running either one a second time rewrites the same keys rather than adding copies.
 * UnInstallAsync works apart from the map: it deletes every resource whose name starts with the
 * prefix its caller passes. Each method resolves ILocalizationService from EngineContext.Current
 * when it runs, so the engine has to exist before any of them is called.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Logger
{
    /// <summary>
    /// Adds, updates and deletes the plugin's string resources
    /// </summary>
    public static class InstallLocaleResources
    {
        /// <summary>
        /// An enum label key is this string plus the member name, e.g. Enums + "Topic". nopCommerce
        /// looks up enum labels as "Enums.", then the enum's full type name, then a dot and the
        /// member, so these labels only show while that type name matches this text.
        /// </summary>
        private const string Enums = "Enums.MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain.EntityGroupEnum.";
        private const string Fields = "Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.";

        /// <summary>
        /// An expression-bodied property, so every read builds a new dictionary. The keys begin
        /// with several different prefixes, and this matters for which of them UnInstallAsync
        /// removes.
        /// </summary>
        private static Dictionary<string, string> Resources => new()
        {
            [PluginLog.SystemName3] = "Automatic related products",
            ["Admin.Plugins.Fields"] = "Configure",
            ["Admin.Replicator.Statistics"] = "Related products",
            ["Plugins.MelveVo.AutomaticRelatedProducts.Common.All"] = "All",
            ["MelveVo.AutomaticRelatedProducts.Message.SettingsSaved"] = "The settings have been saved.",
            ["MelveVo.AutomaticRelatedProducts.Message.TrialPeriodRenewedSuccessfully"] = "The trial period has been renewed.",
            [AutomaticRelatedProductsDefaults.Resource.ActivityLogEdited] = "Edited a related product item (ID = {0})",
            [AutomaticRelatedProductsDefaults.Resource.ActivityLogDeleted] = "Deleted a related product item (ID = {0})",
            [AutomaticRelatedProductsDefaults.Resource.RelatedProductItemUpdated] = "The related product item has been updated.",
            [AutomaticRelatedProductsDefaults.Resource.RelatedProductItemDeleted] = "The related product item has been deleted.",
            [Enums + "Blog"] = "Blog post",
            [Enums + "News"] = "News item",
            [Enums + "Topic"] = "Topic",
            [Enums + "Knowledgebase"] = "Knowledge base",
            [Enums + "Product"] = "Product",
            [Enums + "ProductCategory"] = "Category",
            [Enums + "Manufacturer"] = "Manufacturer",
            [Enums + "Vendor"] = "Vendor",
            [Fields + "RelatedProductItem.Fields.EntityGroup"] = "Entity group",
            [Fields + "RelatedProductItem.Fields.EntityName"] = "Entity name",
            [Fields + "RelatedProductItem.Fields.ProductName"] = "Product",
            [Fields + "RelatedProductItem.Fields.DisplayOrder"] = "Display order",
            [Fields + "RelatedProductItem.Fields.Published"] = "Published",
            [Fields + "List.EntityGroup"] = "Entity group",
            [Fields + "Settings.Enabled"] = "Enabled",
            [Fields + "Settings.DisplayProducts"] = "Display products",
            [Fields + "Settings.showDebugInfo"] = "Show debug info",
            [Fields + "Settings.SerialNumber"] = "Serial number",
            [Fields + "Settings.BlogPageProductsPerPage"] = "Products per page",
            [Fields + "Settings.DisplayBlogPosts"] = "Display blog posts",
            [Fields + "Settings.ProductPageBlogsPerPage"] = "Blog posts per product page",
            [Fields + "Settings.WidgetZoneForProductDetailsPageBlogPosts"] = "Widget zone for blog posts",
            [Fields + "Settings.DisplayNews"] = "Display news",
            [Fields + "Settings.ProductPageNewsPerPage"] = "News items per product page",
            [Fields + "Settings.WidgetZoneProductDetailsPageForNews"] = "Widget zone for news items",
            ["Admin.MelveVo.Plugin..Misc.AutomaticRelatedProducts.Settings.WidgetZones"] = "Widget zones",
            [Fields + "Settings.StoreUrl"] = "Store URL"
        };

        /// <summary>
        /// With no language id given, the service writes each key for every language, using the
        /// English text from Resources.
        /// </summary>
        public static async Task InstallAsync()
        {
            await EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(Resources);
        }

        /// <summary>
        /// Update reuses the install call. Changed texts overwrite the stored ones and new keys are
        /// added, but a key taken out of Resources stays stored until an uninstall prefix covers
        /// it.
        /// </summary>
        public static async Task UpdateAsync()
        {
            await EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(Resources);
        }

        /// <summary>
        /// Only names that start with prefix are deleted. For example, passing the Fields prefix
        /// would leave the Enums. keys and the other keys outside it in place.
        /// </summary>
        public static async Task UnInstallAsync(string prefix)
        {
            await EngineContext.Current.Resolve<ILocalizationService>().DeleteLocaleResourcesAsync(prefix);
        }
    }
}
