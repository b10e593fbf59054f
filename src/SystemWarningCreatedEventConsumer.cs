/*
 * Handles the admin system-warning event by asking TestDataPlugin for a licence message. If that
 * message is null or empty, nothing is added. Otherwise it appends one warning-level entry,
 * prefixed with the plugin's system name, and the text is marked to be shown without HTML
 * encoding.
 */
using System.Threading.Tasks;
using Nop.Services.Events;
using Nop.Web.Areas.Admin.Models.Common;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts
{
    public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
    {
        private readonly TestDataPlugin _testDataPlugin;

        public SystemWarningCreatedEventConsumer(TestDataPlugin testDataPlugin)
        {
            _testDataPlugin = testDataPlugin;
        }
        public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
        {
            string message = await _testDataPlugin.GetMessageAboutLicenceAsync();
            if (string.IsNullOrEmpty(message))
                return;
            eventMessage.SystemWarnings.Add(new SystemWarningModel() { Level = SystemWarningLevel.Warning, Text = PluginLog.SystemName + " - Software licence is OK. " + message, DontEncode = true });
        }
    }
}
