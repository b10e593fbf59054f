using System.Threading.Tasks;
using Nop.Services.Events;
using Nop.Web.Areas.Admin.Models.Common;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts
{
    public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
    {
        private readonly TestDataPlugin _pluginPluginDataPlugin;

        public SystemWarningCreatedEventConsumer(TestDataPlugin pluginDataPlugin)
        {
            _pluginPluginDataPlugin = pluginDataPlugin;
        }
        public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
        {
            string message = await _pluginPluginDataPlugin.GetMessageAboutLicenceAsync();
            if (string.IsNullOrEmpty(message))
                return;
            eventMessage.SystemWarnings.Add(new SystemWarningModel() { Level = SystemWarningLevel.Warning, Text = PluginLog.SystemName + " - Software licence is OK. " + message, DontEncode = true });
        }
    }
}
