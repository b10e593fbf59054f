namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts
{
    public static class PluginLog
    {
        public const int ReleaseVersion = 107;
        public static string SystemName => "MelveVo.AutomaticRelatedProducts";
        public static string SystemName2 => "Widgets.RelatedProducts";
        public static string SystemName3 => "Plugins.ZENDATRA.AutomaticRelatedProducts";
        public static string SystemName2All => "MelveVo.ImportAndExportProduct Widgets.RelatedProducts Plugins.ZENDATRA.AutomaticRelatedProducts";

        public static string Folder => "MelveVo.AutomaticRelatedProducts";

        public static System.DateTime NopCommerceReleaseDate => new System.DateTime(2021, 3, 11);
    }
}
