/*
 * Tests the configuration page and the licence logic through admin HTTP requests, writing and
 * reading settings directly through the setting service in a scope. The save helper always adds
 * the save field, as the page's form does. Tests that move the trial start or turn on debug output
 * put them back at the end, because the host and its database are shared with the other test
 * classes.
 */
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Configuration;
using Xunit;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Tests;

/// <summary>The configuration page, the debug log, the licence and trial, the system warning.</summary>
[Collection("host")]
public class SettingsTests
{
    private const string Configure = "/Admin/RelatedProductsSettings/Configure";
    private readonly HostFixture _host;

    public SettingsTests(HostFixture host) => _host = host;

    private async Task<string> SaveAsync(HttpClient client, params (string, string)[] fields) =>
        await (await client.PostAsync(Configure, HostFixture.Form(fields.Append(("save", "")).ToArray()))).Content.ReadAsStringAsync();

    private Task<RelatedProductsSettings> LoadAsync() =>
        _host.InScopeAsync(s => s.GetRequiredService<ISettingService>().LoadSettingAsync<RelatedProductsSettings>());

    [Fact]
    public async Task ConfigureShowsAndSavesSettingsWithNegativeCountsAsZeroAndKeepsThemOnInvalidInput()
    {
        var client = _host.Client();
        // A negative count stored directly in the settings must be shown on the page as 0.
        await _host.SetSettingAsync(nameof(RelatedProductsSettings.ProductPageNewsPerPage), -5);
        var page = await client.GetStringAsync(Configure);
        Assert.Contains("id=\"ProductPageNewsPerPage\" name=\"ProductPageNewsPerPage\" type=\"number\" value=\"0\"", page);
        Assert.Contains("value=\"vendordetails_bottom\"", page);

        // The -3 must be saved as 0. The two checked zones must be stored as one comma-joined
        // string with a trailing comma.
        page = await SaveAsync(client, ("Enabled", "true"), ("DisplayProducts", "true"), ("BlogPageProductsPerPage", "-3"), ("ProductPageNewsPerPage", "2"),
            ("CheckedWidgetZones", "blogpost_page_bottom"), ("CheckedWidgetZones", "categorydetails_bottom"));
        var settings = await LoadAsync();
        Assert.Equal(0, settings.BlogPageProductsPerPage);
        Assert.Equal(2, settings.ProductPageNewsPerPage);
        Assert.Equal("blogpost_page_bottom,categorydetails_bottom,", settings.WidgetZones);
        Assert.Contains("The settings have been saved.", page);
        Assert.Contains("value=\"categorydetails_bottom\" checked=\"checked\"", page);

        // A non-numeric count fails binding, so nothing is saved and ProductPageNewsPerPage stays
        // at 2 rather than 3.
        page = await SaveAsync(client, ("BlogPageProductsPerPage", "four"), ("ProductPageNewsPerPage", "3"));
        Assert.Contains("The value &#x27;four&#x27; is not valid for Products per page.", page);
        Assert.DoesNotContain("The settings have been saved.", page);
        Assert.Equal(2, (await LoadAsync()).ProductPageNewsPerPage);
    }

    [Fact]
    public async Task DebugLogIsWrittenDownloadedAndCleared()
    {
        var client = _host.Client();
        // With debug info on, the extend-trial call must write a RenewTrial entry into the log
        // cleared just before.
        await _host.SetSettingAsync(nameof(RelatedProductsSettings.showDebugInfo), true);
        await client.GetAsync("/Admin/RelatedProductsSettings/ClearLogFile");
        await client.GetAsync("/Admin/RelatedProductsSettings/ExtendTrial");
        var log = await client.GetAsync("/Admin/RelatedProductsSettings/GetLogFile");
        Assert.Equal("text/html; charset=utf-8", log.Content.Headers.ContentType.ToString());
        Assert.Contains("RenewTrial: POST", await log.Content.ReadAsStringAsync());

        await client.GetAsync("/Admin/RelatedProductsSettings/ClearLogFile");
        log = await client.GetAsync("/Admin/RelatedProductsSettings/GetLogFile");
        // Once the log is cleared, asking for it must end on the configuration page, as the final
        // request URI after redirects shows.
        Assert.Equal(Configure, log.RequestMessage.RequestUri.AbsolutePath);
        await _host.SetSettingAsync(nameof(RelatedProductsSettings.showDebugInfo), false);
    }

    [Fact]
    public async Task TrialRunsThirtyDaysThenExpires()
    {
        // At 29 days the trial is still running, and its end shows as 30 days after the start. At
        // 31 days it must show as expired.
        var start = DateTime.UtcNow.AddDays(-29);
        await _host.SetTrialStartAsync(start);
        var page = await _host.Client().GetStringAsync(Configure);
        Assert.Contains($"<span id=\"license-status\">{LicenseStatus.Unregistered}</span>", page);
        Assert.Contains($"<span id=\"trial-end\">{start.AddDays(30):d}</span>", page);

        await _host.SetTrialStartAsync(DateTime.UtcNow.AddDays(-31));
        page = await _host.Client().GetStringAsync(Configure);
        Assert.Contains($"<span id=\"license-status\">{LicenseStatus.TrialExpired}</span>", page);
        Assert.Contains("Trial period expired.", page);
        await _host.SetTrialStartAsync(DateTime.UtcNow);
    }

    [Fact]
    public async Task SavedSerialNumberReachesTheCheckAndKeepsTheTrialStart()
    {
        var start = DateTime.UtcNow.AddDays(-10);
        await _host.SetTrialStartAsync(start);
        // The saved serial must reach the licence check and give a bad-serial status, while the
        // trial end stays 30 days after the start set here. Saving again without a serial must
        // return the status to unregistered.
        var page = await SaveAsync(_host.Client(), ("SerialNumber", "$S00000000$S"));
        Assert.Contains($"<span id=\"license-status\">{LicenseStatus.BadSerialNumber}</span>", page);
        Assert.Contains("The serial number is incorrect.", page);
        Assert.Contains($"<span id=\"trial-end\">{start.AddDays(30):d}</span>", page);

        page = await SaveAsync(_host.Client());
        Assert.Contains($"<span id=\"license-status\">{LicenseStatus.Unregistered}</span>", page);
        await _host.SetTrialStartAsync(DateTime.UtcNow);
    }

    [Fact]
    public async Task RenewTrialIsRefusedByTheLicenceServer()
    {
        // The licence server started by the fixture answers with 403 and its error text. Both must
        // appear in the message, and the status must stay unregistered.
        var page = await (await _host.Client().GetAsync("/Admin/RelatedProductsSettings/ExtendTrial")).Content.ReadAsStringAsync();
        Assert.Contains("Renew trial request failed: HTTP Forbidden. The licence server refuses this request.", page);
        Assert.Contains($"<span id=\"license-status\">{LicenseStatus.Unregistered}</span>", page);
    }

    [Fact]
    public async Task WarningsListThePluginWhileItsLicenceIsNotRegistered()
    {
        var page = await _host.Client().GetStringAsync("/Admin/Common/Warnings");
        // The warnings page must list the plug-in by its system name, followed by the licence OK
        // text.
        Assert.Contains(PluginLog.SystemName + " - Software licence is OK.", page);
    }
}
