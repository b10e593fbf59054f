/*
 * Drives the plug-in's life cycle through the host's plugin admin actions and checks the database,
 * localization, settings and widget list after each step. It also checks the version update run at
 * start and the admin menu entries. Uninstall and install are posted by system name, and their
 * effects are read afterwards inside a service scope. The install test ends with the plug-in
 * installed again, so the shared host stays usable for the other classes.
 */
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Cms;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Framework.Menu;
using Xunit;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Tests;

/// <summary>Uninstall, install again, update, and the admin menu.</summary>
[Collection("host")]
public class PluginListTests
{
    private readonly HostFixture _host;

    public PluginListTests(HostFixture host) => _host = host;

    /// <summary>
    /// Posts only the systemName field, which tells the plugin admin action which plug-in to act
    /// on.
    /// </summary>
    private Task PostAsync(string action) => _host.Client().PostAsync("/Admin/Plugin/" + action,
        new FormUrlEncodedContent(new Dictionary<string, string> { ["systemName"] = PluginLog.SystemName }));

    [Fact]
    public async Task UninstallRemovesEverythingAndInstallStartsAfresh()
    {
        // An item is inserted first so the uninstall is seen to remove a table that holds rows.
        await _host.InScopeAsync(async s =>
        {
            await s.GetRequiredService<IRelatedProductsService>().InsertRelatedProductItemAsync(new RelatedProductItem { EntityGroup = EntityGroupEnum.Blog, EntityId = 1, ProductId = 1 });
            return true;
        });

        await PostAsync("Uninstall");
        Assert.False(_host.ItemTableExists());
        Assert.DoesNotContain(">Configure</a>", await _host.Client().GetStringAsync("/Admin/Plugin/List"));
        await _host.InScopeAsync(async s =>
        {
            // After uninstall, the lookup of the plug-in's name resource must return the key
            // itself rather than a text.
            Assert.Equal(PluginLog.SystemName3, await s.GetRequiredService<ILocalizationService>().GetResourceAsync(PluginLog.SystemName3));
            Assert.Null(await s.GetRequiredService<ISettingService>().GetSettingByKeyAsync<string>("RelatedProductsSettings.Version"));
            Assert.DoesNotContain(PluginLog.SystemName, s.GetRequiredService<WidgetSettings>().ActiveWidgetSystemNames);
            return true;
        });

        await PostAsync("Install");
        Assert.True(_host.ItemTableExists());
        await _host.InScopeAsync(async s =>
        {
            // The reinstalled table starts empty even though it held an item before the uninstall.
            Assert.Empty(await s.GetRequiredService<IRelatedProductsService>().GetRelatedProductItemsAsync());
            Assert.Equal("Automatic related products", await s.GetRequiredService<ILocalizationService>().GetResourceAsync(PluginLog.SystemName3));
            Assert.Contains(PluginLog.SystemName, s.GetRequiredService<WidgetSettings>().ActiveWidgetSystemNames);
            return true;
        });
    }

    [Fact]
    public async Task StartUpdatesAnOlderInstallToVersion107()
    {
        await _host.InScopeAsync(async s =>
        {
            var settingService = s.GetRequiredService<ISettingService>();
            // Sets the settings version to 104 and the installed marker to 1.04. The
            // install-or-update pass run at start must then raise them to 107 and 1.07.
            await settingService.SetSettingAsync("RelatedProductsSettings.Version", 104);
            await settingService.SetSettingAsync("InstalledPlugin." + PluginLog.SystemName, "1.04");
            await s.GetRequiredService<PluginService>().InstallOrUpdateAllAsync();
            Assert.Equal(107, (await settingService.LoadSettingAsync<RelatedProductsSettings>()).Version);
            Assert.Equal("1.07", await settingService.GetSettingByKeyAsync<string>("InstalledPlugin." + PluginLog.SystemName));
            return true;
        });
    }

    [Fact]
    public async Task MenuShowsBothEntriesUnderOneCompanyNodeAndTheirLinksOpenThePages()
    {
        var client = _host.Client();
        var menu = await client.GetStringAsync("/Admin/Home/Menu");
        foreach (var (link, heading) in new[] { ("/Admin/RelatedProductsSettings/Configure", "settings"), ("/Admin/RelatedProductsAdmin/List", "Related products") })
        {
            Assert.Matches($"<a href=\"{link}\">", menu);
            Assert.Contains(heading, await client.GetStringAsync(link));
        }

        await _host.InScopeAsync(async s =>
        {
            var pluginService = s.GetRequiredService<PluginService>();
            // Single() requires the host to have exactly one plug-in descriptor, whose instance is
            // cast to the admin menu interface.
            var plugin = (IAdminMenuPlugin)pluginService.GetInstance(pluginService.Descriptors.Single());
            var root = new SiteMapNode();
            // Calling the menu hook twice on the same root must still leave one child node, so the
            // company node is not added a second time.
            await plugin.ManageSiteMapAsync(root);
            await plugin.ManageSiteMapAsync(root);
            Assert.Single(root.ChildNodes);
            return true;
        });

        // Takes the href of the Configure link from the plugin list and follows it, so the link
        // itself is tested and not just the known path.
        var configure = System.Text.RegularExpressions.Regex.Match(await client.GetStringAsync("/Admin/Plugin/List"), "<a href=\"([^\"]*)\">Configure</a>").Groups[1].Value;
        Assert.EndsWith("/Admin/RelatedProductsSettings/Configure", configure);
        Assert.Contains("settings", await client.GetStringAsync(configure));
    }
}
