/*
 * Checks, against a shared host fixture, that the plug-in's services, event consumers and admin
 * settings mapping resolve from dependency injection, and that installation left its item table,
 * saved default settings and active widget in place. Each test runs its assertions inside the
 * fixture's scoped callback, and the install test also checks the table before entering a scope.
 */
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Factories.Admin;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Logger;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Models.Admin;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Cms;
using Nop.Core.Events;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Areas.Admin.Models.Common;
using Xunit;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Tests;

/// <summary>The host loads the plug-in and installs it.</summary>
[Collection("host")]
public class StartupTests
{
    /// <summary>
    /// Supplied by xUnit through the "host" collection, so these tests share one host instance.
    /// </summary>
    private readonly HostFixture _host;

    public StartupTests(HostFixture host) => _host = host;

    [Fact]
    public async Task PluginServicesConsumersAndMapperAreRegistered()
    {
        await _host.InScopeAsync(async services =>
        {
            Assert.IsType<RelatedProductsService>(services.GetRequiredService<IRelatedProductsService>());
            Assert.IsType<RelatedProductFactory>(services.GetRequiredService<IRelatedProductFactory>());
            Assert.NotNull(services.GetRequiredService<TestDataPlugin>());
            Assert.NotNull(services.GetRequiredService<ZENDATRALogger>());
            // The plug-in's consumer must be among possibly several registered for this event, so
            // membership is checked rather than a single resolution.
            Assert.Contains(services.GetServices<IConsumer<EntityDeletedEvent<RelatedProductItem>>>(),
                c => c is Services.Caching.RelatedProductItemEventConsumer);
            Assert.Contains(services.GetServices<IConsumer<SystemWarningCreatedEvent>>(), c => c is SystemWarningCreatedEventConsumer);
            var settings = services.GetRequiredService<RelatedProductsSettings>();
            // Equal values after mapping show the admin mapper configuration can map these
            // settings to the admin model.
            Assert.Equal(settings.BlogPageProductsPerPage, settings.ToSettingsModel<RelatedProductsSettingsModel>().BlogPageProductsPerPage);
            // The scoped callback expects a result, but the value is not checked.
            return await Task.FromResult(true);
        });
    }

    [Fact]
    public async Task InstallCreatesTableSavesDefaultsAndActivatesWidget()
    {
        Assert.True(_host.ItemTableExists());

        await _host.InScopeAsync(async services =>
        {
            // Read from the setting store rather than the injected instance, so the asserted
            // values are the ones saved at install.
            var settings = await services.GetRequiredService<ISettingService>().LoadSettingAsync<RelatedProductsSettings>();
            Assert.True(settings.Enabled);
            Assert.True(settings.DisplayProducts);
            Assert.Equal(4, settings.BlogPageProductsPerPage);
            Assert.Equal(107, settings.Version);
            // Installation must have added the plug-in's system name to the active widgets.
            Assert.Contains(PluginLog.SystemName, services.GetRequiredService<WidgetSettings>().ActiveWidgetSystemNames);
            return true;
        });
    }
}
