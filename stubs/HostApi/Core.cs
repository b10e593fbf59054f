// Stand-in of the host platform (Nop.Core): only the types and members that the plug-in calls, written from its callers.
using System.Collections;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Core
{
    public abstract partial class BaseEntity
    {
        public int Id { get; set; }
    }

    public interface IPagedList<T> : IList<T>
    {
        int PageIndex { get; }
        int PageSize { get; }
        int TotalCount { get; }
        int TotalPages { get; }
    }

    public class PagedList<T> : List<T>, IPagedList<T>
    {
        /// <summary>
        /// This stub always keeps all of source as the page and requires totalCount. nopCommerce's
        /// PagedList also accepts a null total, in which case it counts source and takes the page
        /// out of it.
        /// </summary>
        public PagedList(IList<T> source, int pageIndex, int pageSize, int totalCount)
        {
            PageIndex = pageIndex;
            PageSize = Math.Max(pageSize, 1);
            TotalCount = totalCount;
            TotalPages = (int)Math.Ceiling(TotalCount / (double)PageSize);
            AddRange(source);
        }

        public int PageIndex { get; }
        public int PageSize { get; }
        public int TotalCount { get; }
        public int TotalPages { get; }
    }

    public interface IWebHelper
    {
        string GetStoreLocation(bool? useSsl = null);
        string GetStoreHost(bool useSsl);
    }

    public class WebHelper : IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly Nop.Data.StoreData _data;

        public WebHelper(IHttpContextAccessor httpContextAccessor, Nop.Data.StoreData data)
        {
            _httpContextAccessor = httpContextAccessor;
            _data = data;
        }

        public string GetStoreHost(bool useSsl)
        {
            var request = _httpContextAccessor.HttpContext?.Request;
            if (request == null || !request.Host.HasValue)
                return _data.Stores.First().Url;
            return $"{(useSsl ? "https" : request.Scheme)}://{request.Host}/";
        }

        public string GetStoreLocation(bool? useSsl = null)
        {
            return GetStoreHost(useSsl ?? false) + (_httpContextAccessor.HttpContext?.Request.PathBase.Value ?? "").TrimStart('/');
        }
    }

    public interface IStoreContext
    {
        Task<Domain.Stores.Store> GetCurrentStoreAsync();
        Task<int> GetActiveStoreScopeConfigurationAsync();
    }

    public class StoreContext : IStoreContext
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly Nop.Data.StoreData _data;

        public StoreContext(IHttpContextAccessor httpContextAccessor, Nop.Data.StoreData data)
        {
            _httpContextAccessor = httpContextAccessor;
            _data = data;
        }

        public Task<Domain.Stores.Store> GetCurrentStoreAsync()
        {
            var host = _httpContextAccessor.HttpContext?.Request.Host.Value ?? "";
            var store = _data.Stores.FirstOrDefault(s => s.Url.Contains("//" + host + "/", StringComparison.OrdinalIgnoreCase)) ?? _data.Stores.First();
            return Task.FromResult(store);
        }

        /// <summary>The admin's store scope: the query value storeId, else 0 (all stores).</summary>
        public Task<int> GetActiveStoreScopeConfigurationAsync()
        {
            // nopCommerce keeps the admin's choice as a customer attribute and returns 0 whenever
            // there are fewer than two stores. Here, any existing store id given in the query is
            // used, even when there is only one store.
            int.TryParse(_httpContextAccessor.HttpContext?.Request.Query["storeId"], out var storeId);
            return Task.FromResult(_data.Stores.Any(s => s.Id == storeId) ? storeId : 0);
        }
    }

    public interface IWorkContext
    {
        Task<Domain.Customers.Customer> GetCurrentCustomerAsync();
        Task<Domain.Vendors.Vendor> GetCurrentVendorAsync();
        Task<Domain.Localization.Language> GetWorkingLanguageAsync();
    }

    /// <summary>The current customer is the store administrator unless the request names another in the header X-Customer (its email).</summary>
    public class WorkContext : IWorkContext
    {
        public const string CustomerHeader = "X-Customer";
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly Nop.Data.StoreData _data;

        public WorkContext(IHttpContextAccessor httpContextAccessor, Nop.Data.StoreData data)
        {
            _httpContextAccessor = httpContextAccessor;
            _data = data;
        }

        public Task<Domain.Customers.Customer> GetCurrentCustomerAsync()
        {
            string email = _httpContextAccessor.HttpContext?.Request.Headers[CustomerHeader];
            var customer = string.IsNullOrEmpty(email)
                ? _data.Customers.First()
                : _data.Customers.FirstOrDefault(c => c.Email.Equals(email, StringComparison.OrdinalIgnoreCase)) ?? new Domain.Customers.Customer { Email = email };
            return Task.FromResult(customer);
        }

        public async Task<Domain.Vendors.Vendor> GetCurrentVendorAsync()
        {
            var customer = await GetCurrentCustomerAsync();
            return _data.Vendors.FirstOrDefault(v => v.Id == customer.VendorId && customer.VendorId != 0);
        }

        /// <summary>
        /// This stub always returns the first seeded language. nopCommerce picks the working
        /// language from the customer's setting, the URL or the browser, so language-keyed caches
        /// and texts here only ever see one language.
        /// </summary>
        public Task<Domain.Localization.Language> GetWorkingLanguageAsync()
        {
            return Task.FromResult(_data.Languages.First());
        }
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings
    {
    }
}

namespace Nop.Core.Http
{
    public static class NopHttpDefaults
    {
        public static string DefaultHttpClient => "default";
    }
}

namespace Nop.Core.Caching
{
    public class CacheKey
    {
        public CacheKey(string key, params string[] prefixes)
        {
            Key = key;
            Prefixes = prefixes.ToList();
        }

        public string Key { get; protected set; }
        public List<string> Prefixes { get; protected set; }
    }

    public interface IStaticCacheManager
    {
        CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);
        Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire);
        Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters);
        Task ClearAsync();
    }

    /// <summary>A dictionary of cached values with prefix removal.</summary>
    public class MemoryCacheManager : IStaticCacheManager
    {
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, object> _items = new();

        public CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters)
        {
            // The returned key keeps only the formatted text. Its prefixes are dropped and no
            // cache time is set, whereas nopCommerce also formats the prefixes and applies its
            // default cache time.
            return new CacheKey(string.Format(cacheKey.Key, cacheKeyParameters.Select(p => p?.ToString() ?? "").ToArray()));
        }

        /// <summary>
        /// Entries never expire here; they stay until RemoveByPrefixAsync or ClearAsync removes
        /// them. nopCommerce's memory cache drops them after the key's cache time.
        /// </summary>
        public async Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire)
        {
            if (_items.TryGetValue(key.Key, out var value))
                return (T)value;
            var result = await acquire();
            _items[key.Key] = result;
            return result;
        }

        public Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters)
        {
            prefix = string.Format(prefix, prefixParameters);
            foreach (var key in _items.Keys.Where(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList())
                _items.TryRemove(key, out _);
            return Task.CompletedTask;
        }

        public Task ClearAsync()
        {
            _items.Clear();
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Core.Events
{
    public interface IEventPublisher
    {
        Task PublishAsync<TEvent>(TEvent @event);
    }

    public class EntityInsertedEvent<T> where T : BaseEntity
    {
        public EntityInsertedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }

    public class EntityUpdatedEvent<T> where T : BaseEntity
    {
        public EntityUpdatedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }

    public class EntityDeletedEvent<T> where T : BaseEntity
    {
        public EntityDeletedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }

    public static class EventPublisherExtensions
    {
        public static Task EntityInsertedAsync<T>(this IEventPublisher eventPublisher, T entity) where T : BaseEntity
            => eventPublisher.PublishAsync(new EntityInsertedEvent<T>(entity));

        public static Task EntityUpdatedAsync<T>(this IEventPublisher eventPublisher, T entity) where T : BaseEntity
            => eventPublisher.PublishAsync(new EntityUpdatedEvent<T>(entity));

        public static Task EntityDeletedAsync<T>(this IEventPublisher eventPublisher, T entity) where T : BaseEntity
            => eventPublisher.PublishAsync(new EntityDeletedEvent<T>(entity));
    }
}

namespace Nop.Core.Infrastructure
{
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, Microsoft.Extensions.Configuration.IConfiguration configuration);
        void Configure(Microsoft.AspNetCore.Builder.IApplicationBuilder application);
        int Order { get; }
    }

    public class NopEngine
    {
        private static readonly AsyncLocal<IServiceProvider> _scope = new();

        public NopEngine(IServiceProvider serviceProvider) => ServiceProvider = serviceProvider;

        public IServiceProvider ServiceProvider { get; }

        /// <summary>Services resolved outside a request (install at start) come from this scope.</summary>
        public static IServiceProvider AmbientScope { get => _scope.Value; set => _scope.Value = value; }

        private IServiceProvider CurrentProvider =>
            ServiceProvider.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? AmbientScope ?? ServiceProvider;

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type) => CurrentProvider.GetService(type);

        public object ResolveUnregistered(Type type) => ActivatorUtilities.CreateInstance(CurrentProvider, type);
    }

    public static class EngineContext
    {
        public static NopEngine Current { get; private set; }

        public static NopEngine Create(IServiceProvider serviceProvider) => Current = new NopEngine(serviceProvider);
    }

    public interface INopFileProvider
    {
        string MapPath(string path);
        bool FileExists(string filePath);
        void DeleteFile(string filePath);
        Task<string> ReadAllTextAsync(string path, Encoding encoding);
        Task WriteAllTextAsync(string path, string contents, Encoding encoding);
    }

    /// <summary>Files under the host's content root.</summary>
    public class NopFileProvider : INopFileProvider
    {
        public NopFileProvider(string root) => Root = root;

        public string Root { get; }

        public string MapPath(string path)
        {
            path = path.Replace("~/", "").TrimStart('/').Replace('\\', '/');
            return Path.Combine(Root, path);
        }

        public bool FileExists(string filePath) => File.Exists(filePath);

        public void DeleteFile(string filePath) => File.Delete(filePath);

        public Task<string> ReadAllTextAsync(string path, Encoding encoding) => File.ReadAllTextAsync(path, encoding);

        public Task WriteAllTextAsync(string path, string contents, Encoding encoding) => File.WriteAllTextAsync(path, contents, encoding);
    }
}

namespace Nop.Core.Infrastructure.Mapper
{
    public interface IOrderedMapperProfile
    {
        int Order { get; }
    }

    public static class AutoMapperConfiguration
    {
        public static AutoMapper.IMapper Mapper { get; private set; }

        /// <summary>Builds the mapper from the ordered profiles found in the given assemblies.</summary>
        public static void Init(IEnumerable<System.Reflection.Assembly> assemblies)
        {
            var profiles = assemblies.SelectMany(a => a.GetTypes())
                .Where(t => typeof(IOrderedMapperProfile).IsAssignableFrom(t) && typeof(AutoMapper.Profile).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (IOrderedMapperProfile)Activator.CreateInstance(t))
                .OrderBy(p => p.Order).ToList();
            var config = new AutoMapper.MapperConfiguration(cfg =>
            {
                foreach (var profile in profiles)
                    cfg.AddProfile((AutoMapper.Profile)profile);
            });
            Mapper = config.CreateMapper();
        }
    }
}

namespace Nop.Core
{
    public static class AsyncIEnumerableExtensions
    {
        public static async IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, ValueTask<TResult>> predicate)
        {
            foreach (var item in source)
                yield return await predicate(item);
        }

        public static async IAsyncEnumerable<TSource> WhereAwait<TSource>(this IEnumerable<TSource> source, Func<TSource, ValueTask<bool>> predicate)
        {
            foreach (var item in source)
                if (await predicate(item))
                    yield return item;
        }
    }

}

namespace System.Linq
{
    public static class AsyncIQueryableExtensions
    {
        public static Task<List<TSource>> ToListAsync<TSource>(this IQueryable<TSource> source)
            => LinqToDB.Async.AsyncExtensions.ToListAsync(source);
    }
}
