// Stand-in of the host platform: how it finds, registers, installs and runs its plug-ins, and its routes.
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Localization;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.Mapping;
using Nop.Data.Migrations;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Plugins;

namespace Nop.Services
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>Registers the host's services, then each plug-in's settings, consumers and startups.</summary>
        public static void AddNopServices(this IServiceCollection services, Microsoft.Extensions.Configuration.IConfiguration configuration,
            StoreData data, NopDataProvider dataProvider, INopFileProvider fileProvider, PluginService pluginService)
        {
            services.AddHttpContextAccessor();
            services.AddHttpClient(Nop.Core.Http.NopHttpDefaults.DefaultHttpClient);
            services.AddSingleton<IActionContextAccessor, ActionContextAccessor>();
            services.AddSingleton(data);
            services.AddSingleton(dataProvider);
            services.AddSingleton(fileProvider);
            services.AddSingleton(pluginService);
            services.AddSingleton<IStaticCacheManager, MemoryCacheManager>();
            services.AddSingleton<IEventPublisher, EventPublisher>();
            services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));
            services.AddScoped<IWebHelper, WebHelper>();
            services.AddScoped<IStoreContext, StoreContext>();
            services.AddScoped<IWorkContext, WorkContext>();
            services.AddScoped<ISettingService, SettingService>();
            services.AddScoped<Localization.ILocalizationService, Localization.LocalizationService>();
            services.AddScoped<Security.IPermissionService, Security.PermissionService>();
            services.AddScoped<Security.IAclService, Security.AclService>();
            services.AddScoped<Stores.IStoreService, Stores.StoreService>();
            services.AddScoped<Stores.IStoreMappingService, Stores.StoreMappingService>();
            services.AddScoped<Logging.ILogger, Logging.DefaultLogger>();
            services.AddScoped<Logging.ICustomerActivityService, Logging.CustomerActivityService>();
            services.AddScoped<Messages.INotificationService, Messages.NotificationService>();
            services.AddScoped<Catalog.IProductService, Catalog.ProductService>();
            services.AddScoped<Blogs.IBlogService, Blogs.BlogService>();
            services.AddScoped<News.INewsService, News.NewsService>();
            services.AddScoped<Topics.ITopicService, Topics.TopicService>();
            services.AddScoped<Customers.ICustomerService, Customers.CustomerService>();
            services.AddScoped<Nop.Web.Framework.Themes.IThemeContext, Nop.Web.Framework.Themes.ThemeContext>();
            services.AddScoped<Nop.Web.Areas.Admin.Factories.ICategoryModelFactory, Nop.Web.Areas.Admin.Factories.CategoryModelFactory>();
            services.AddScoped<Nop.Web.Factories.PublicModelFactory>();
            services.AddScoped<Nop.Web.Factories.IProductModelFactory>(sp => sp.GetRequiredService<Nop.Web.Factories.PublicModelFactory>());
            services.AddScoped<Nop.Web.Factories.INewsModelFactory>(sp => sp.GetRequiredService<Nop.Web.Factories.PublicModelFactory>());
            services.AddScoped<Nop.Web.Factories.IBlogModelFactory>(sp => sp.GetRequiredService<Nop.Web.Factories.PublicModelFactory>());

            var types = pluginService.Assemblies.Append(typeof(WidgetSettings).Assembly).SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract).ToList();
            foreach (var type in types.Where(t => typeof(ISettings).IsAssignableFrom(t)))
                services.AddScoped(type, sp => sp.GetRequiredService<ISettingService>().LoadSetting(type,
                    sp.GetRequiredService<IStoreContext>().GetCurrentStoreAsync().GetAwaiter().GetResult().Id));
            foreach (var type in types.Where(t => !t.ContainsGenericParameters))
                foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
                    services.AddScoped(consumer, type);
            foreach (var startup in pluginService.Startups)
                startup.ConfigureServices(services, configuration);
        }
    }
}

namespace Nop.Services.Plugins
{
    /// <summary>
    /// Finds the plug-ins in the Plugins folder by their descriptor file (plugin.json), and installs, uninstalls and
    /// updates them. The installed version of each is kept in the settings.
    /// </summary>
    public class PluginService
    {
        public PluginService(INopFileProvider fileProvider)
        {
            var folder = fileProvider.MapPath("~/Plugins");
            var files = Directory.Exists(folder) ? Directory.GetFiles(folder, "plugin.json", SearchOption.AllDirectories) : Array.Empty<string>();
            foreach (var file in files)
            {
                var descriptor = Newtonsoft.Json.JsonConvert.DeserializeObject<PluginDescriptor>(File.ReadAllText(file));
                var assemblyName = Path.GetFileNameWithoutExtension(descriptor.FileName);
                descriptor.ReferencedAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName)
                    ?? TryLoad(assemblyName) ?? Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(file), descriptor.FileName));
                descriptor.PluginType = descriptor.ReferencedAssembly.GetTypes().First(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract);
                Descriptors.Add(descriptor);
            }
        }

        private static Assembly TryLoad(string name)
        {
            try { return Assembly.Load(new AssemblyName(name)); }
            catch (FileNotFoundException) { return null; }
        }

        public List<PluginDescriptor> Descriptors { get; } = new();

        /// <summary>The database that the plug-ins' migrations run on.</summary>
        public NopDataProvider DataProvider { get; set; }

        public IEnumerable<Assembly> Assemblies => Descriptors.Select(d => d.ReferencedAssembly);

        public IEnumerable<Nop.Core.Infrastructure.INopStartup> Startups => Assemblies.SelectMany(a => a.GetTypes())
            .Where(t => typeof(Nop.Core.Infrastructure.INopStartup).IsAssignableFrom(t) && !t.IsAbstract)
            .Select(t => (Nop.Core.Infrastructure.INopStartup)Activator.CreateInstance(t)).OrderBy(s => s.Order).ToList();

        public IEnumerable<Type> EntityTypes => Assemblies.SelectMany(a => a.GetTypes()).Where(t => typeof(BaseEntity).IsAssignableFrom(t) && !t.IsAbstract)
            .Append(typeof(Setting)).Append(typeof(LocaleStringResource));

        public IEnumerable<INameCompatibility> NameCompatibilities => Assemblies.SelectMany(a => a.GetTypes())
            .Where(t => typeof(INameCompatibility).IsAssignableFrom(t) && !t.IsAbstract).Select(t => (INameCompatibility)Activator.CreateInstance(t));

        private static string VersionKey(PluginDescriptor descriptor) => "InstalledPlugin." + descriptor.SystemName;

        private static ISettingService Settings => EngineContext.Current.Resolve<ISettingService>();

        public Task<string> GetInstalledVersionAsync(PluginDescriptor descriptor) => Settings.GetSettingByKeyAsync<string>(VersionKey(descriptor));

        public IPlugin GetInstance(PluginDescriptor descriptor)
        {
            var plugin = (IPlugin)EngineContext.Current.ResolveUnregistered(descriptor.PluginType);
            plugin.PluginDescriptor = descriptor;
            return plugin;
        }

        /// <summary>The installed plug-ins of a kind.</summary>
        public async Task<IList<T>> GetPluginsAsync<T>() where T : class, IPlugin
        {
            var result = new List<T>();
            // Only the installed version is checked here. nopCommerce also filters plug-ins by the
            // stores and customer roles that their descriptors are limited to.
            foreach (var descriptor in Descriptors.Where(d => typeof(T).IsAssignableFrom(d.PluginType)))
                if (await GetInstalledVersionAsync(descriptor) != null)
                    result.Add((T)GetInstance(descriptor));
            return result;
        }

        public async Task InstallAsync(PluginDescriptor descriptor)
        {
            PluginMigrator.Up(descriptor.ReferencedAssembly, DataProvider);
            await GetInstance(descriptor).InstallAsync();
            await Settings.SetSettingAsync(VersionKey(descriptor), descriptor.Version);
        }

        public async Task UninstallAsync(PluginDescriptor descriptor)
        {
            await GetInstance(descriptor).UninstallAsync();
            PluginMigrator.Down(descriptor.ReferencedAssembly, DataProvider);
            var setting = EngineContext.Current.Resolve<IRepository<Setting>>();
            foreach (var key in setting.Table.Where(s => s.Name == VersionKey(descriptor).ToLower()).ToList())
                await setting.DeleteAsync(key);
        }

        /// <summary>At start: installs the plug-ins that aren't installed and updates those installed at an older version.</summary>
        public async Task InstallOrUpdateAllAsync()
        {
            // nopCommerce installs a plug-in only when an administrator asks for it. Here no
            // request is needed: every descriptor found is installed on the first start.
            foreach (var descriptor in Descriptors)
            {
                var installed = await GetInstalledVersionAsync(descriptor);
                if (installed == null)
                    await InstallAsync(descriptor);
                else if (Version.Parse(installed) < Version.Parse(descriptor.Version))
                {
                    await GetInstance(descriptor).UpdateAsync(installed, descriptor.Version);
                    await Settings.SetSettingAsync(VersionKey(descriptor), descriptor.Version);
                }
            }
        }

        /// <summary>The view components that the active widget plug-ins show in a zone.</summary>
        public async Task<IList<string>> GetWidgetComponentsAsync(string widgetZone)
        {
            var active = EngineContext.Current.Resolve<WidgetSettings>().ActiveWidgetSystemNames;
            var result = new List<string>();
            foreach (var widget in await GetPluginsAsync<Nop.Services.Cms.IWidgetPlugin>())
                if (active.Contains(widget.PluginDescriptor.SystemName) && (await widget.GetWidgetZonesAsync()).Contains(widgetZone))
                    result.Add(widget.GetWidgetViewComponentName(widgetZone));
            return result;
        }
    }
}

namespace Nop.Web.Infrastructure
{
    public static class RouteProvider
    {
        /// <summary>Admin pages as {area}/{controller}/{action}; public pages by entity (category, manufacturer and vendor through the catalog).</summary>
        public static void RegisterRoutes(IEndpointRouteBuilder endpoints)
        {
            // Public pages take numeric ids here, whereas nopCommerce routes products, blog posts,
            // categories, manufacturers and vendors by their search-engine names.
            endpoints.MapControllerRoute("areaRoute", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
            endpoints.MapControllerRoute("Product", "product/{productId:int}", new { controller = "Product", action = "ProductDetails" });
            endpoints.MapControllerRoute("BlogPost", "blogpost/{blogPostId:int}", new { controller = "Blog", action = "BlogPost" });
            endpoints.MapControllerRoute("Category", "category/{categoryId:int}", new { controller = "Catalog", action = "Category" });
            endpoints.MapControllerRoute("Manufacturer", "manufacturer/{manufacturerId:int}", new { controller = "Catalog", action = "Manufacturer" });
            endpoints.MapControllerRoute("Vendor", "vendor/{vendorId:int}", new { controller = "Catalog", action = "Vendor" });
            endpoints.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
        }
    }
}
