using System.Threading.Tasks;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Themes;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Helpers
{
    public static class ResolveViewPathHelper
    {
        private const string DefaultTheme = "DefaultClean";

        /// <summary>
        /// Gets the path of the plugin's view for the working theme ("/Product.cs" names Product.cshtml),
        /// or of the DefaultClean copy where that theme has none
        /// </summary>
        public static async Task<string> GetThemesPathAsync(string path)
        {
            var theme = await EngineContext.Current.Resolve<IThemeContext>().GetWorkingThemeNameAsync();
            var themePath = $"~/Plugins/{PluginLog.Folder}/Themes/{theme}/Views{path}html";
            if (EngineContext.Current.Resolve<INopFileProvider>().FileExists(EngineContext.Current.Resolve<INopFileProvider>().MapPath(themePath)))
                return themePath;

            return $"~/Plugins/{PluginLog.Folder}/Themes/{DefaultTheme}/Views{path}html";
        }
    }
}
