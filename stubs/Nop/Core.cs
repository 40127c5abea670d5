// Stand-in for nopCommerce's Nop.Core: the base types, cache, engine context and file provider
// that the plug-in calls, doing plain real work for the stand-in host.
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Caching;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public class NopException : Exception
    {
        public NopException(string message) : base(message) { }
    }

    public interface IPagedList<T> : IList<T>
    {
        int PageIndex { get; }
        int PageSize { get; }
        int TotalCount { get; }
        int TotalPages { get; }
        bool HasPreviousPage { get; }
        bool HasNextPage { get; }
    }

    public class PagedList<T> : List<T>, IPagedList<T>
    {
        public PagedList(IList<T> source, int pageIndex, int pageSize, int? totalCount = null)
        {
            pageSize = Math.Max(pageSize, 1);
            TotalCount = totalCount ?? source.Count;
            PageSize = pageSize;
            PageIndex = pageIndex;
            AddRange(totalCount.HasValue ? source : source.Skip(pageIndex * pageSize).Take(pageSize));
        }

        public int PageIndex { get; }
        public int PageSize { get; }
        public int TotalCount { get; }
        public int TotalPages => (TotalCount + PageSize - 1) / PageSize;
        public bool HasPreviousPage => PageIndex > 0;
        public bool HasNextPage => PageIndex + 1 < TotalPages;
    }

    public interface IWebHelper
    {
        string GetStoreLocation(bool? useSsl = null);
        string GetStoreHost(bool useSsl);
        string GetCurrentRequestProtocol();
    }

    public interface IWorkContext
    {
        Task<Customer> GetCurrentCustomerAsync();
        Task<Language> GetWorkingLanguageAsync();
    }

    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();
    }

    public class WebHelper(IHttpContextAccessor httpContextAccessor) : IWebHelper
    {
        public string GetCurrentRequestProtocol() => httpContextAccessor.HttpContext?.Request.IsHttps == true ? "https" : "http";

        public string GetStoreHost(bool useSsl)
        {
            var host = httpContextAccessor.HttpContext?.Request.Host.Value;
            return string.IsNullOrEmpty(host) ? string.Empty : $"{(useSsl ? "https" : "http")}://{host}/";
        }

        /// <summary>
        /// The useSsl argument is ignored here. Scheme, host and path base always come from the
        /// current request, whereas nopCommerce uses the argument to choose http or https.
        /// </summary>
        public string GetStoreLocation(bool? useSsl = null)
        {
            var request = httpContextAccessor.HttpContext?.Request;
            return request is null ? "/" : $"{request.Scheme}://{request.Host}{request.PathBase}/";
        }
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

        public string Key { get; set; }
        public List<string> Prefixes { get; set; }
        public int CacheTime { get; set; } = 60;
    }

    public interface IStaticCacheManager
    {
        CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);
        Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire);
        Task<T> GetAsync<T>(CacheKey key, Func<T> acquire);
        Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters);
        Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters);
    }

    /// <summary>
    /// In-memory cache shared by the whole host
    /// </summary>
    public class MemoryStaticCacheManager : IStaticCacheManager
    {
        private readonly ConcurrentDictionary<string, object> _items = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Only a BaseEntity argument is replaced by its Id. nopCommerce also rewrites null values
        /// and lists before formatting, so here a list is formatted by its ToString.
        /// </summary>
        private static string Format(string key, object[] parameters) =>
            parameters.Length == 0 ? key : string.Format(key, parameters.Select(p => p is BaseEntity e ? e.Id : p).ToArray());

        public CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters) =>
            new(Format(cacheKey.Key, cacheKeyParameters), cacheKey.Prefixes.Select(p => Format(p, cacheKeyParameters)).ToArray());

        public async Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire)
        {
            if (_items.TryGetValue(key.Key, out var value))
                return (T)value;
            var result = await acquire();
            // CacheTime is only checked for being above zero. Stored items never expire and stay
            // until they are removed, whereas nopCommerce drops an entry after CacheTime minutes.
            if (result is not null && key.CacheTime > 0)
                _items[key.Key] = result;
            return result;
        }

        public Task<T> GetAsync<T>(CacheKey key, Func<T> acquire) => GetAsync(key, () => Task.FromResult(acquire()));

        public Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters)
        {
            _items.TryRemove(Format(cacheKey.Key, cacheKeyParameters), out _);
            return Task.CompletedTask;
        }

        public Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters)
        {
            prefix = Format(prefix, prefixParameters);
            foreach (var key in _items.Keys.Where(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
                _items.TryRemove(key, out _);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Core.Configuration
{
    /// <summary>
    /// Marks a settings class stored as typename.property keys
    /// </summary>
    public interface ISettings
    {
    }
}

namespace Nop.Core.Events
{
    public interface IEventPublisher
    {
        Task PublishAsync<TEvent>(TEvent @event);
    }

    public class EntityInsertedEvent<T>(T entity) { public T Entity { get; } = entity; }
    public class EntityUpdatedEvent<T>(T entity) { public T Entity { get; } = entity; }
    public class EntityDeletedEvent<T>(T entity) { public T Entity { get; } = entity; }
}

namespace Nop.Core.Infrastructure
{
    /// <summary>
    /// Gives access to the host's services, from the current request's scope when there is one
    /// </summary>
    public class EngineContext
    {
        private static readonly AsyncLocal<IServiceProvider> _scope = new();

        public static EngineContext Current { get; } = new();

        public IServiceProvider ServiceProvider { get; set; }

        /// <summary>Services used outside a request (start-up work) until the returned scope is disposed</summary>
        public IServiceScope BeginScope()
        {
            var scope = ServiceProvider.CreateScope();
            _scope.Value = scope.ServiceProvider;
            return scope;
        }

        private IServiceProvider Provider =>
            ServiceProvider?.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? _scope.Value ?? ServiceProvider;

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type) => Provider.GetService(type);

        public IEnumerable<T> ResolveAll<T>() => Provider.GetServices<T>();
    }

    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }

    public interface INopFileProvider
    {
        string MapPath(string path);
        bool FileExists(string filePath);
        long FileLength(string path);
        void DeleteFile(string filePath);
        Task<byte[]> ReadAllBytesAsync(string filePath);
    }

    /// <summary>
    /// File provider over the host's root folder
    /// </summary>
    public class NopFileProvider(string root) : INopFileProvider
    {
        public string MapPath(string path) =>
            Path.Combine(root, path.TrimStart('~').TrimStart('/', '\\').Replace('\\', '/'));

        public bool FileExists(string filePath) => File.Exists(filePath);

        public long FileLength(string path) => File.Exists(path) ? new FileInfo(path).Length : -1;

        public void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        public Task<byte[]> ReadAllBytesAsync(string filePath) => File.ReadAllBytesAsync(filePath);
    }
}
