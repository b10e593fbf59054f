// Stand-in of the host platform (Nop.Services): only the services and members that the plug-in calls, written from
// its callers, working on the in-memory shop data and the SQLite database.
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain;
using Nop.Core.Domain.Blogs;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.News;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Topics;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Data;

namespace Nop.Services
{
}

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false);
        Task SetSettingAsync<T>(string key, T value, int storeId = 0, bool clearCache = true);
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
        ISettings LoadSetting(Type type, int storeId = 0);
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        Task DeleteSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new();
        Task ClearCacheAsync();
    }

    /// <summary>Settings as key/value pairs named classname.property, per store with fallback to store 0.</summary>
    public class SettingService : ISettingService
    {
        private readonly IRepository<Setting> _settingRepository;

        public SettingService(IRepository<Setting> settingRepository) => _settingRepository = settingRepository;

        private static string GetKey<T, TPropType>(Expression<Func<T, TPropType>> keySelector)
            => typeof(T).Name + "." + ((MemberExpression)keySelector.Body).Member.Name;

        private Setting Find(string key, int storeId) =>
            _settingRepository.Table.Where(s => s.StoreId == storeId).ToList().FirstOrDefault(s => s.Name.Equals(key, StringComparison.OrdinalIgnoreCase));

        private static string ToText(object value) => value switch
        {
            null => "",
            IEnumerable<string> list => string.Join(",", list),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()
        };

        private static object FromText(string text, Type type)
        {
            if (type == typeof(List<string>))
                return text.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }

        public Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false)
        {
            var setting = Find(key, storeId) ?? (loadSharedValueIfNotFound && storeId > 0 ? Find(key, 0) : null);
            return Task.FromResult(setting == null ? defaultValue : (T)FromText(setting.Value, typeof(T)));
        }

        public async Task SetSettingAsync<T>(string key, T value, int storeId = 0, bool clearCache = true)
        {
            var setting = Find(key, storeId);
            if (setting == null)
                await _settingRepository.InsertAsync(new Setting { Name = key.ToLowerInvariant(), Value = ToText(value), StoreId = storeId });
            else
            {
                setting.Value = ToText(value);
                await _settingRepository.UpdateAsync(setting);
            }
        }

        public ISettings LoadSetting(Type type, int storeId = 0)
        {
            var settings = (ISettings)Activator.CreateInstance(type);
            var stored = _settingRepository.Table.Where(s => s.StoreId == 0 || s.StoreId == storeId).ToList();
            foreach (var property in type.GetProperties().Where(p => p.CanWrite))
            {
                var key = type.Name + "." + property.Name;
                var setting = stored.FirstOrDefault(s => s.StoreId == storeId && s.Name.Equals(key, StringComparison.OrdinalIgnoreCase))
                    ?? stored.FirstOrDefault(s => s.StoreId == 0 && s.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
                if (setting != null)
                    property.SetValue(settings, FromText(setting.Value, property.PropertyType));
            }
            return settings;
        }

        public Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new() => Task.FromResult((T)LoadSetting(typeof(T), storeId));

        public async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite))
                await SetSettingAsync(typeof(T).Name + "." + property.Name, property.GetValue(settings), storeId, false);
        }

        public Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new()
            => SetSettingAsync(GetKey(keySelector), keySelector.Compile()(settings), storeId, clearCache);

        public Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new()
            => Task.FromResult(Find(GetKey(keySelector), storeId) != null);

        public async Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            // This deletes every setting, in all stores, whose name starts with the class name and
            // a dot, so keys that match no property are deleted too. nopCommerce deletes only the
            // keys built from the properties of T.
            var prefix = typeof(T).Name + ".";
            foreach (var setting in _settingRepository.Table.ToList().Where(s => s.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
                await _settingRepository.DeleteAsync(setting);
        }

        public async Task DeleteSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new()
        {
            var setting = Find(GetKey(keySelector), storeId);
            if (setting != null)
                await _settingRepository.DeleteAsync(setting);
        }

        /// <summary>
        /// This does nothing because the service reads the database on each call and keeps no
        /// cache, so the clearCache arguments elsewhere are ignored too. nopCommerce's version
        /// clears its cached settings.
        /// </summary>
        public Task ClearCacheAsync() => Task.CompletedTask;
    }

    public static class SettingExtensions
    {
        /// <summary>Saves the value for the store when it overrides it there (or for all stores), else deletes the store's value.</summary>
        public static async Task SaveSettingOverridablePerStoreAsync<T, TPropType>(this ISettingService settingService, T settings,
            Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            if (overrideForStore || storeId == 0)
                await settingService.SaveSettingAsync(settings, keySelector, storeId, clearCache);
            else if (storeId > 0)
                await settingService.DeleteSettingAsync(settings, keySelector, storeId);
        }
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue) where TEnum : struct;
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);
        Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null);
    }

    /// <summary>String resources by name for the working language; a missing name answers the name itself.</summary>
    public class LocalizationService : ILocalizationService
    {
        private readonly IRepository<LocaleStringResource> _repository;
        private readonly IWorkContext _workContext;

        public LocalizationService(IRepository<LocaleStringResource> repository, IWorkContext workContext)
        {
            _repository = repository;
            _workContext = workContext;
        }

        private async Task<LocaleStringResource> FindAsync(string name, int? languageId = null)
        {
            var language = languageId ?? (await _workContext.GetWorkingLanguageAsync()).Id;
            var lower = name.ToLowerInvariant();
            return _repository.Table.FirstOrDefault(r => r.LanguageId == language && r.ResourceName == lower);
        }

        public async Task<string> GetResourceAsync(string resourceKey)
            => (await FindAsync(resourceKey ?? ""))?.ResourceValue ?? resourceKey;

        /// <summary>
        /// A missing resource gives the raw enum name here, e.g. SimpleProduct. nopCommerce splits
        /// the name into words, giving Simple Product.
        /// </summary>
        public async Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue) where TEnum : struct
            => (await FindAsync($"Enums.{typeof(TEnum).FullName}.{enumValue}"))?.ResourceValue ?? enumValue.ToString();

        public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
        {
            var language = languageId ?? (await _workContext.GetWorkingLanguageAsync()).Id;
            foreach (var (name, value) in resources)
            {
                var resource = await FindAsync(name, language);
                if (resource == null)
                    await _repository.InsertAsync(new LocaleStringResource { LanguageId = language, ResourceName = name.ToLowerInvariant(), ResourceValue = value });
                else
                {
                    resource.ResourceValue = value;
                    await _repository.UpdateAsync(resource);
                }
            }
        }

        public async Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null)
        {
            var prefix = resourceNamePrefix.ToLowerInvariant();
            foreach (var resource in _repository.Table.Where(r => r.ResourceName.StartsWith(prefix) && (languageId == null || r.LanguageId == languageId)).ToList())
                await _repository.DeleteAsync(resource);
        }
    }
}

namespace Nop.Services.Plugins
{
    public class PluginDescriptor
    {
        public string Group { get; set; }
        public string FriendlyName { get; set; }
        public string SystemName { get; set; }
        public string Version { get; set; }
        public string Author { get; set; }
        public int DisplayOrder { get; set; }
        public string FileName { get; set; }
        public string Description { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public Type PluginType { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public Assembly ReferencedAssembly { get; set; }
    }

    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }
        string GetConfigurationPageUrl();
        Task InstallAsync();
        Task UninstallAsync();
        Task UpdateAsync(string currentVersion, string targetVersion);
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual PluginDescriptor PluginDescriptor { get; set; }
        public virtual string GetConfigurationPageUrl() => null;
        public virtual Task InstallAsync() => Task.CompletedTask;
        public virtual Task UninstallAsync() => Task.CompletedTask;
        public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
    }
}

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin : Plugins.IPlugin
    {
        Task<IList<string>> GetWidgetZonesAsync();
        string GetWidgetViewComponentName(string widgetZone);
        bool HideInWidgetList { get; }
    }
}

namespace Nop.Services.Common
{
    public interface IMiscPlugin : Plugins.IPlugin
    {
    }
}

namespace Nop.Services.Security
{
    public class PermissionRecord
    {
        public string Name { get; set; }
        public string SystemName { get; set; }
    }

    public static class StandardPermissionProvider
    {
        public static readonly PermissionRecord ManageProducts = new() { Name = "Admin area. Manage Products", SystemName = "ManageProducts" };
        public static readonly PermissionRecord ManageBlog = new() { Name = "Admin area. Manage Blog", SystemName = "ManageBlog" };
        public static readonly PermissionRecord ManageNews = new() { Name = "Admin area. Manage News", SystemName = "ManageNews" };
        public static readonly PermissionRecord ManageTopics = new() { Name = "Admin area. Manage Topics", SystemName = "ManageTopics" };
        public static readonly PermissionRecord ManageSettings = new() { Name = "Admin area. Manage Settings", SystemName = "ManageSettings" };
    }

    public interface IPermissionService
    {
        Task<bool> AuthorizeAsync(PermissionRecord permission);
    }

    /// <summary>Grants what the current customer's roles name.</summary>
    public class PermissionService : IPermissionService
    {
        private readonly IWorkContext _workContext;
        private readonly StoreData _data;

        public PermissionService(IWorkContext workContext, StoreData data)
        {
            _workContext = workContext;
            _data = data;
        }

        public async Task<bool> AuthorizeAsync(PermissionRecord permission)
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            return _data.CustomerRoles.Any(r => customer.RoleIds.Contains(r.Id) && r.Permissions.Contains(permission.SystemName));
        }
    }

    public interface IAclService
    {
        Task<bool> AuthorizeAsync<TEntity>(TEntity entity) where TEntity : BaseEntity;
    }

    /// <summary>A product that names customer roles is seen only by customers in one of them.</summary>
    public class AclService : IAclService
    {
        private readonly IWorkContext _workContext;

        public AclService(IWorkContext workContext) => _workContext = workContext;

        public async Task<bool> AuthorizeAsync<TEntity>(TEntity entity) where TEntity : BaseEntity
        {
            if (entity is not Product product || !product.RoleIds.Any())
                return entity != null;
            var customer = await _workContext.GetCurrentCustomerAsync();
            return product.RoleIds.Intersect(customer.RoleIds).Any();
        }
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        Task<IList<Store>> GetAllStoresAsync();
    }

    public class StoreService : IStoreService
    {
        private readonly StoreData _data;

        public StoreService(StoreData data) => _data = data;

        public Task<IList<Store>> GetAllStoresAsync() => Task.FromResult<IList<Store>>(_data.Stores.ToList());
    }

    public interface IStoreMappingService
    {
        Task<bool> AuthorizeAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IStoreMappingSupported;
    }

    public class StoreMappingService : IStoreMappingService
    {
        private readonly IStoreContext _storeContext;

        public StoreMappingService(IStoreContext storeContext) => _storeContext = storeContext;

        public async Task<bool> AuthorizeAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IStoreMappingSupported
            => entity != null && (!entity.StoreIds.Any() || entity.StoreIds.Contains((await _storeContext.GetCurrentStoreAsync()).Id));
    }
}

namespace Nop.Services.Logging
{
    public class Log
    {
        public string Level { get; set; }
        public string Message { get; set; }
    }

    public interface ILogger
    {
        Task WarningAsync(string message, Exception exception = null, Customer customer = null);
        Task ErrorAsync(string message, Exception exception = null, Customer customer = null);
    }

    /// <summary>The system log, kept in memory.</summary>
    public class DefaultLogger : ILogger
    {
        public static List<Log> Logs { get; } = new();

        private static Task AddAsync(string level, string message, Exception exception)
        {
            lock (Logs)
                Logs.Add(new Log { Level = level, Message = message + (exception == null ? "" : " " + exception) });
            return Task.CompletedTask;
        }

        /// <summary>
        /// The customer argument is ignored, and entries are kept in memory only for the life of
        /// the process. nopCommerce's logger writes entries to the database along with the
        /// customer.
        /// </summary>
        public Task WarningAsync(string message, Exception exception = null, Customer customer = null) => AddAsync("Warning", message, exception);

        public Task ErrorAsync(string message, Exception exception = null, Customer customer = null) => AddAsync("Error", message, exception);
    }

    public class ActivityLog
    {
        public string SystemKeyword { get; set; }
        public string Comment { get; set; }
        public int EntityId { get; set; }
        public string EntityName { get; set; }
    }

    public interface ICustomerActivityService
    {
        Task InsertActivityAsync(string systemKeyword, string comment, BaseEntity entity = null);
    }

    /// <summary>The activity log, kept in memory.</summary>
    public class CustomerActivityService : ICustomerActivityService
    {
        public static List<ActivityLog> Activities { get; } = new();

        /// <summary>
        /// Every keyword is recorded here. nopCommerce records an activity only when an enabled
        /// activity type with that system keyword exists, and links the activity to the current
        /// customer.
        /// </summary>
        public Task InsertActivityAsync(string systemKeyword, string comment, BaseEntity entity = null)
        {
            lock (Activities)
                Activities.Add(new ActivityLog { SystemKeyword = systemKeyword, Comment = comment, EntityId = entity?.Id ?? 0, EntityName = entity?.GetType().Name });
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Messages
{
    public class NotifyData
    {
        public string Type { get; set; }
        public string Message { get; set; }
    }

    public interface INotificationService
    {
        void SuccessNotification(string message, bool persistForTheNextRequest = true);
        void ErrorNotification(string message, bool persistForTheNextRequest = true);
    }

    /// <summary>Notifications kept in TempData until a page shows them.</summary>
    public class NotificationService : INotificationService
    {
        public const string TempDataKey = "nop.notifications";
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ITempDataDictionaryFactory _tempDataDictionaryFactory;

        public NotificationService(IHttpContextAccessor httpContextAccessor, ITempDataDictionaryFactory tempDataDictionaryFactory)
        {
            _httpContextAccessor = httpContextAccessor;
            _tempDataDictionaryFactory = tempDataDictionaryFactory;
        }

        private void Add(string type, string message)
        {
            var tempData = _tempDataDictionaryFactory.GetTempData(_httpContextAccessor.HttpContext);
            var list = Take(tempData);
            list.Add(new NotifyData { Type = type, Message = message });
            tempData[TempDataKey] = Newtonsoft.Json.JsonConvert.SerializeObject(list);
        }

        public void SuccessNotification(string message, bool persistForTheNextRequest = true) => Add("success", message);

        public void ErrorNotification(string message, bool persistForTheNextRequest = true) => Add("error", message);

        /// <summary>Takes the notifications waiting to be shown.</summary>
        public static List<NotifyData> Take(ITempDataDictionary tempData)
            => tempData[TempDataKey] is string json ? Newtonsoft.Json.JsonConvert.DeserializeObject<List<NotifyData>>(json) : new List<NotifyData>();
    }
}

namespace Nop.Services.Catalog
{
    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
        Task<IList<Product>> GetProductsByIdsAsync(int[] productIds);
        bool ProductIsAvailable(Product product, DateTime? dateTime = null);
    }

    public class ProductService : IProductService
    {
        private readonly StoreData _data;

        public ProductService(StoreData data) => _data = data;

        public Task<Product> GetProductByIdAsync(int productId) => Task.FromResult(_data.Products.FirstOrDefault(p => p.Id == productId));

        public Task<IList<Product>> GetProductsByIdsAsync(int[] productIds)
            => Task.FromResult<IList<Product>>(productIds.Select(id => _data.Products.FirstOrDefault(p => p.Id == id)).Where(p => p != null).ToList());

        /// <summary>
        /// This checks only publishing and deletion and ignores the date. nopCommerce's version
        /// compares the date, now by default, with the product's available start and end dates.
        /// </summary>
        public bool ProductIsAvailable(Product product, DateTime? dateTime = null) => product.Published && !product.Deleted;
    }
}

namespace Nop.Services.Blogs
{
    public interface IBlogService
    {
        Task<BlogPost> GetBlogPostByIdAsync(int blogPostId);
        bool BlogPostIsAvailable(BlogPost blogPost, DateTime? dateTime = null);
    }

    public class BlogService : IBlogService
    {
        private readonly StoreData _data;

        public BlogService(StoreData data) => _data = data;

        public Task<BlogPost> GetBlogPostByIdAsync(int blogPostId) => Task.FromResult(_data.BlogPosts.FirstOrDefault(b => b.Id == blogPostId));

        public bool BlogPostIsAvailable(BlogPost blogPost, DateTime? dateTime = null)
            => StoreData.IsWithinDates(blogPost.StartDateUtc, blogPost.EndDateUtc, dateTime);
    }
}

namespace Nop.Services.News
{
    public interface INewsService
    {
        Task<NewsItem> GetNewsByIdAsync(int newsId);
        bool IsNewsAvailable(NewsItem newsItem, DateTime? dateTime = null);
    }

    public class NewsService : INewsService
    {
        private readonly StoreData _data;

        public NewsService(StoreData data) => _data = data;

        public Task<NewsItem> GetNewsByIdAsync(int newsId) => Task.FromResult(_data.NewsItems.FirstOrDefault(n => n.Id == newsId));

        public bool IsNewsAvailable(NewsItem newsItem, DateTime? dateTime = null)
            => StoreData.IsWithinDates(newsItem.StartDateUtc, newsItem.EndDateUtc, dateTime);
    }
}

namespace Nop.Services.Topics
{
    public interface ITopicService
    {
        Task<Topic> GetTopicByIdAsync(int topicId);
    }

    public class TopicService : ITopicService
    {
        private readonly StoreData _data;

        public TopicService(StoreData data) => _data = data;

        public Task<Topic> GetTopicByIdAsync(int topicId) => Task.FromResult(_data.Topics.FirstOrDefault(t => t.Id == topicId));
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task<int[]> GetCustomerRoleIdsAsync(Customer customer);
    }

    public class CustomerService : ICustomerService
    {
        public Task<int[]> GetCustomerRoleIdsAsync(Customer customer) => Task.FromResult(customer.RoleIds.ToArray());
    }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }

    /// <summary>Publishes an event to every consumer of it.</summary>
    public class EventPublisher : IEventPublisher
    {
        /// <summary>
        /// Here an exception from a consumer stops the loop and reaches the caller. nopCommerce
        /// catches and logs the exception, then goes on to the next consumer.
        /// </summary>
        public async Task PublishAsync<TEvent>(TEvent @event)
        {
            var consumers = (IEnumerable<IConsumer<TEvent>>)EngineContext.Current.Resolve(typeof(IEnumerable<IConsumer<TEvent>>));
            foreach (var consumer in consumers)
                await consumer.HandleEventAsync(@event);
        }
    }
}

namespace Nop.Services.Caching
{
    public abstract class CacheEventConsumer<TEntity> : Events.IConsumer<EntityInsertedEvent<TEntity>>,
        Events.IConsumer<EntityUpdatedEvent<TEntity>>, Events.IConsumer<EntityDeletedEvent<TEntity>> where TEntity : BaseEntity
    {
        protected virtual Task ClearCacheAsync(TEntity entity) => Task.CompletedTask;

        protected Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters)
            => EngineContext.Current.Resolve<IStaticCacheManager>().RemoveByPrefixAsync(prefix, prefixParameters);

        /// <summary>
        /// Only the overridable ClearCacheAsync runs here. nopCommerce first removes the entity
        /// type's default cache entries, both by id and for all entities.
        /// </summary>
        public Task HandleEventAsync(EntityInsertedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);

        public Task HandleEventAsync(EntityUpdatedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);

        public Task HandleEventAsync(EntityDeletedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);
    }
}
