/*
 * Holds the fixed strings the plugin shares: its system name, the table name for related product
 * items, the admin view paths, an admin error message, the activity log type names and the locale
 * resource keys. Each member is an expression-bodied property, so every read returns its literal,
 * or PluginLog's SystemName, and nothing is stored.
 */
namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts
{
    /// <summary>
    /// Represents the plugin defaults
    /// </summary>
    public static class AutomaticRelatedProductsDefaults
    {
        public static string SystemName => PluginLog.SystemName;

        public static string RelatedProductItemTable => "MelveVo_RelatedProductItem";

        public static class ViewsPath
        {
            public static string List => "Admin/RelatedProducts/List";
            public static string ProductAddPopup => "Admin/RelatedProducts/ProductAddPopup";
        }

        public static class AdminMessages
        {
            public static string NoItemFound => "No related product item found with the specified id";
        }

        public static class ActivityLog
        {
            public static string EditRelatedProductItem => "EditRelatedProductItem";
            public static string DeleteRelatedProductItem => "DeleteRelatedProductItem";
        }

        public static class Resource
        {
            /// <summary>
            /// InstallLocaleResources uses these keys when it adds the English texts, so changing a
            /// key here also changes which key gets installed.
            /// </summary>
            public static string ActivityLogEdited => "Plugins.ZENDATRA.AutomaticRelatedProducts.ActivityLog.Edited";
            public static string ActivityLogDeleted => "Plugins.ZENDATRA.AutomaticRelatedProducts.ActivityLog.Deleted";
            public static string RelatedProductItemUpdated => "Plugins.ZENDATRA.AutomaticRelatedProducts.RelatedProductItemUpdated";
            public static string RelatedProductItemDeleted => "Plugins.ZENDATRA.AutomaticRelatedProducts.RelatedProductItemDeleted";
        }
    }
}
