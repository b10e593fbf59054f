/*
 * Startup task that, when the plugin is installed, raises the stored settings version to 104. It
 * runs RelatedProductsObjectContext.UpdateInstallationScript with that version and then saves the
 * settings.
 */
using System;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Data;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Logger;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Core.Plugins;
using Nop.Services.Configuration;
using Nop.Services.Plugins;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts
{
    public class UpdateStartUpTask : Nop.Core.Infrastructure.IStartupTask
    {
        public void Execute()
        {
            var pluginFinder = EngineContext.Current.Resolve<IPluginFinder>();
            var plugin = pluginFinder.GetPluginDescriptorBySystemName(PluginLog.SystemName);

            if (plugin == null || !plugin.Installed)
            {
                return;
            }

            var settings = EngineContext.Current.Resolve<RelatedProductsSettings>();
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var relatedProductsObjectContext = EngineContext.Current.Resolve<RelatedProductsObjectContext>();

            // The version check keeps the upgrade from repeating once 104 is saved. The version is
            // set before the call so the script receives 104. If the call throws, SaveSetting is
            // not reached.
            if (settings.Version < 104)
            {
                settings.Version = 104;
                relatedProductsObjectContext.UpdateInstallationScript(settings.Version);

                settingService.SaveSetting(settings);
            }
        }

        /// <summary>
        /// nopCommerce orders startup tasks by this value in ascending order.
        /// </summary>
        public int Order
        {
            get
            {

                return 100;
            }
        }
    }
}
