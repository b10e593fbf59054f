using LicenceServerStandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Tests;

/// <summary>The host stand-in with the plug-in, on a database of its own, and the licence stand-in on this machine.</summary>
public sealed class HostFixture : IDisposable
{
    private readonly WebApplication _licenceServer;
    private readonly string _folder = Directory.CreateTempSubdirectory("arp-tests").FullName;

    public HostFixture()
    {
        _licenceServer = LicenceServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
        _licenceServer.StartAsync().GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("MELVEVO_LICENCE_SERVER", _licenceServer.Urls.First().TrimEnd('/'));
        Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
            builder.UseSetting("Host:Database", Path.Combine(_folder, "host.db")));
        Factory.CreateClient().Dispose();
    }

    public WebApplicationFactory<Program> Factory { get; }

    public string DatabasePath => Path.Combine(_folder, "host.db");

    /// <summary>Whether the plug-in's table exists in the host's SQLite database.</summary>
    public bool ItemTableExists()
    {
        using var connection = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={DatabasePath}");
        connection.Open();
        var command = connection.CreateCommand();
        command.CommandText = "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = $name";
        command.Parameters.AddWithValue("$name", AutomaticRelatedProductsDefaults.RelatedProductItemTable);
        return (long)command.ExecuteScalar() == 1;
    }

    /// <summary>A browser session; as the store administrator unless a customer's email is given.</summary>
    public HttpClient Client(string customer = null)
    {
        var client = Factory.CreateClient();
        if (customer != null)
            client.DefaultRequestHeaders.Add("X-Customer", customer);
        return client;
    }

    public static FormUrlEncodedContent Form(params (string, string)[] fields) => new(fields.Select(f => KeyValuePair.Create(f.Item1, f.Item2)));

    /// <summary>Runs code with the host's services, as the host does outside a request.</summary>
    public async Task<T> InScopeAsync<T>(Func<IServiceProvider, Task<T>> action)
    {
        using var scope = Factory.Services.CreateScope();
        NopEngine.AmbientScope = scope.ServiceProvider;
        try { return await action(scope.ServiceProvider); }
        finally { NopEngine.AmbientScope = null; }
    }

    /// <summary>Sets when the trial started, as the plug-in stores it, and has the plug-in check its licence again.</summary>
    public Task SetTrialStartAsync(DateTime utc) => InScopeAsync(async services =>
    {
        var licence = services.GetRequiredService<TestDataPlugin>();
        object Call(string method, params object[] args) => typeof(TestDataPlugin)
            .GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(licence, args);
        await services.GetRequiredService<Nop.Services.Configuration.ISettingService>()
            .SetSettingAsync((string)Call("GetTrialSettingKey"), (string)Call("ObfuscateTrialDate", utc));
        await licence.RefreshRegisterAsync();
        return true;
    });

    /// <summary>Saves one of the plug-in's settings for all stores.</summary>
    public Task SetSettingAsync<T>(string property, T value) => InScopeAsync(async services =>
    {
        await services.GetRequiredService<Nop.Services.Configuration.ISettingService>().SetSettingAsync(nameof(RelatedProductsSettings) + "." + property, value);
        return true;
    });

    /// <summary>Replaces every related product item with the given ones (entity group, entity id, product id, display order).</summary>
    public Task<List<Domain.RelatedProductItem>> ResetItemsAsync(params (Domain.EntityGroupEnum, int, int, int)[] items) => InScopeAsync(async services =>
    {
        var service = services.GetRequiredService<Services.IRelatedProductsService>();
        foreach (var item in await service.GetRelatedProductItemsAsync())
            await service.DeleteRelatedProductItemAsync(item);
        var result = items.Select(i => new Domain.RelatedProductItem { EntityGroup = i.Item1, EntityId = i.Item2, ProductId = i.Item3, DisplayOrder = i.Item4 }).ToList();
        foreach (var item in result)
            await service.InsertRelatedProductItemAsync(item);
        return result;
    });

    public void Dispose()
    {
        Factory.Dispose();
        _licenceServer.StopAsync().GetAwaiter().GetResult();
    }
}

[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<HostFixture>
{
}
