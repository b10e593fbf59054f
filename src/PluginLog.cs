/*
 * Holds static constants shared by the plugin: the release version that install and update compare
 * against, several system-name strings, licence-server paths and serial-number markers.
 */
namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts
{
    public static class PluginLog
    {
        /// <summary>
        /// Install writes this into settings, and UpdateAsync compares stored versions against it.
        /// </summary>
        public const int ReleaseVersion = 107;
        public static string SystemName => "MelveVo.AutomaticRelatedProducts";
        public static string SystemName2 => "Widgets.RelatedProducts";
        /// <summary>
        /// Passed as the prefix when locale resources are removed on uninstall. It also matches the
        /// menu title resource key.
        /// </summary>
        public static string SystemName3 => "Plugins.ZENDATRA.AutomaticRelatedProducts";
        public static string SystemName2All => "MelveVo.ImportAndExportProduct Widgets.RelatedProducts Plugins.ZENDATRA.AutomaticRelatedProducts";

        public static string Folder => "MelveVo.AutomaticRelatedProducts";

        /// <summary>
        /// The licence server's address, from the environment variable MELVEVO_LICENCE_SERVER
        /// </summary>
        public static string LicenceServer => System.Environment.GetEnvironmentVariable("MELVEVO_LICENCE_SERVER") ?? "";
        /// <summary>
        /// Relative API paths, kept separate from the server address, which is read from the
        /// environment.
        /// </summary>
        public static string ServerValidatePath => "/api/licence/validate";
        public static string RenewTrialPath => "/api/licence/renewtrial";

        public static string SerialNmrSignatureStoreDate => "$S";
        public static string SerialNmrSignatureStoreAndDate => "$A";

        public static System.DateTime NopCommerceReleaseDate => new System.DateTime(2021, 3, 11);
    }
}
