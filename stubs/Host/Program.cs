// Stand-in of the host platform's web application: seeds the shop data, loads the plug-ins from the Plugins folder,
// runs their startups, installs (or updates) them and serves the admin and public pages that show them.
using Microsoft.AspNetCore.Mvc.Razor;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Localization;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Data;
using Nop.Services;
using Nop.Services.Plugins;
using Nop.Web.Infrastructure;

var builder = WebApplication.CreateBuilder(args);
var root = builder.Environment.ContentRootPath;
var fileProvider = new NopFileProvider(root);
var pluginService = new PluginService(fileProvider);
var database = Path.Combine(root, builder.Configuration["Host:Database"] ?? "App_Data/host.db");
Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(database)));
pluginService.DataProvider = new NopDataProvider($"Data Source={database}", pluginService.EntityTypes, pluginService.NameCompatibilities);
var data = StoreData.Load(Path.Combine(root, builder.Configuration["Host:SeedFile"] ?? "App_Data/seed.json"));
if (builder.Configuration["urls"] == null && builder.Configuration["ASPNETCORE_URLS"] == null)
    builder.WebHost.UseUrls("http://127.0.0.1:5000");

builder.Services.AddNopServices(builder.Configuration, data, pluginService.DataProvider, fileProvider, pluginService);
var mvc = builder.Services.AddControllersWithViews().AddRazorRuntimeCompilation(options =>
{
    foreach (var assembly in pluginService.Assemblies)
        options.AdditionalReferencePaths.Add(assembly.Location);
});
foreach (var assembly in pluginService.Assemblies)
    mvc.AddApplicationPart(assembly);
builder.Services.Configure<RazorViewEngineOptions>(options =>
{
    foreach (var descriptor in pluginService.Descriptors)
    {
        options.ViewLocationFormats.Add($"/Plugins/{descriptor.SystemName}/Views/Shared/{{0}}.cshtml");
        options.AreaViewLocationFormats.Add($"/Plugins/{descriptor.SystemName}/Views/Shared/{{0}}.cshtml");
    }
});

var app = builder.Build();
EngineContext.Create(app.Services);
AutoMapperConfiguration.Init(pluginService.Assemblies);
pluginService.DataProvider.CreateTableIfNotExists<Setting>();
pluginService.DataProvider.CreateTableIfNotExists<LocaleStringResource>();
using (var scope = app.Services.CreateScope())
{
    // AmbientScope exists only in this stub. Plug-in install code that calls
    // EngineContext.Current.Resolve outside a request gets its scoped services from this scope,
    // and the value is cleared once the installs finish.
    NopEngine.AmbientScope = scope.ServiceProvider;
    await pluginService.InstallOrUpdateAllAsync();
    NopEngine.AmbientScope = null;
}

app.UseRouting();
foreach (var startup in pluginService.Startups)
    startup.Configure(app);
RouteProvider.RegisterRoutes(app);
app.Run();

public partial class Program
{
}
