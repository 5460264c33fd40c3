using PelvoNia.BloggerDotCore.Data;
using PelvoNia.BloggerDotCore.Interface;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PelvoNia.BloggerDotCore.Service
{
    /// <summary>
    /// Represent memory cache.
    /// </summary>
    public class MemoryCacheData : IMemoryCacheData
    {
        /// <summary>
        /// Represent memory cache.
        /// </summary>
        private IMemoryCache MemoryCache;

        /// <summary>
        /// Represent memory cache options.
        /// </summary>
        private MemoryCacheEntryOptions MemoryCacheEntryOptions;

        /// <summary>
        /// Represent cache key.
        /// </summary>
        private const string PageKey = "_PageKey";

        /// <summary>
        /// Represent cache key.
        /// </summary>
        private const string PostKey = "_PostKey";

        private IPostService _PostService;
        private IPageService _PageService;

        /// <summary>
        /// Initialize memory cache.
        /// </summary>
        public MemoryCacheData(IConfiguration configuration)
        {
            MemoryCacheOptions memoryCacheOptions = new MemoryCacheOptions();
            // Expired entries are scanned for only every 200 days, matching the sliding expiration
            // below.
            memoryCacheOptions.ExpirationScanFrequency = TimeSpan.FromDays(200);
            MemoryCache = new MemoryCache(memoryCacheOptions);

            MemoryCacheEntryOptions = new MemoryCacheEntryOptions();
            // NeverRemove keeps posts and pages cached under memory pressure; they leave only on
            // expiry or explicit Remove.
            MemoryCacheEntryOptions.Priority = CacheItemPriority.NeverRemove;

            // The size is only enforced if MemoryCacheOptions.SizeLimit is set, which this cache
            // never does.
            MemoryCacheEntryOptions.SetSize(long.MaxValue);
            MemoryCacheEntryOptions.SetSlidingExpiration(TimeSpan.FromDays(200));

            _PostService = new PostService(configuration);
            _PageService = new PageService(configuration);

            if (configuration.IsMemoryCacheEnable)
            {
                // Loading runs synchronously in the constructor, so building this object queries
                // the database when caching is enabled.
                LoadDataToCache().Wait();
            }
        }

        /// <summary>
        /// Cache posts and pages.
        /// </summary>
        /// <returns>Awaitable task</returns>
        public Task LoadDataToCache()
        {
            // At most 300 items of each kind are cached, read from the database here.
            var posts = _PostService.Get().Result.Take(300).ToList();
            var pages = _PageService.Get().Result.Take(300).ToList();
            Add(PostKey, posts).Wait();
            Add(PageKey, pages).Wait();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Add a item in cache.
        /// </summary>
        /// <param name="key">Item key</param>
        /// <param name="value">Value</param>
        /// <returns>Awaitable task</returns>
        public Task Add(string key, object value)
        {
            // Any existing entry is removed first so the new value replaces it with fresh options.
            if (MemoryCache.TryGetValue(key, out object item))
            {
                MemoryCache.Remove(key);
            }
            MemoryCache.Set(key, value, MemoryCacheEntryOptions);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Retrieve a cached item.
        /// </summary>
        /// <param name="key">Item key</param>
        /// <returns>Cached item</returns>
        public Task<T> Get<T>(string key)
        {
            // Returns default(T) when the key is missing; a stored value of another type throws
            // InvalidCastException.
            var value = MemoryCache.Get<T>(key);
            return Task.FromResult(value);
        }
    }
}
