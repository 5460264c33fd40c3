/*
 * Holds a generic event-args wrapper and ProcessCacheData, which keeps a List<T> in IMemoryCache
 * under a key. Each change edits the held list and then stores the whole list again under
 * CacheKey. Overloads that take a cache key first switch to that key and reload the list from the
 * cache, while the others work on whatever list the instance already holds.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Generic;
using System.Text;

namespace PelvoNia.BloggerDotCore {
    public class BlogEventArgs<T> : EventArgs {
        public T Value { get; set; }
        public BlogEventArgs(T value) {

            Value = value;
        }
    }
    public class ProcessCacheData<T> where T : class {
        private List<T> items;
        private IMemoryCache MemoryCache;
        private MemoryCacheEntryOptions MemoryCacheEntryOptions;
        /// <summary>
        /// Stays null under the two-argument constructor until a keyed overload sets it, yet
        /// DeleteAndSave always uses it as the key.
        /// </summary>
        private string CacheKey;
        public ProcessCacheData(IMemoryCache memoryCache, MemoryCacheEntryOptions memoryCacheEntryOptions) {
            MemoryCache = memoryCache;
            MemoryCacheEntryOptions = memoryCacheEntryOptions;
            items = new List<T>();
        }
        public ProcessCacheData(IMemoryCache memoryCache, MemoryCacheEntryOptions memoryCacheEntryOptions, string _CacheKey) : this(memoryCache, memoryCacheEntryOptions) {
            CacheKey = _CacheKey;
        }

        private void DeleteAndSave() {
            MemoryCache.Remove(CacheKey);
            MemoryCache.Set(CacheKey, items, MemoryCacheEntryOptions);
        }
        /// <summary>
        /// The field now refers to the caller's list, so later changes by either side affect what
        /// the next save stores.
        /// </summary>
        public void Add(List<T> newItems) {
            this.items = newItems;
            DeleteAndSave();
        }
        public void Add(List<T> newItems, string cacheKey) {
            this.CacheKey = cacheKey;
            this.items = newItems;
            DeleteAndSave();
        }
        /// <summary>
        /// Uses the held list, not the cache. Suppose the cache holds [a, b] under "k" and a new
        /// instance is built for "k": Add(c) saves just [c], while Add(c, "k") saves [a, b, c].
        /// </summary>
        public void Add(T item) {
            if (item == null)
                return;
            items.Add(item);
            DeleteAndSave();
        }

        public void Add(T item, string cacheKey) {
            if (item == null)
                return;
            CacheKey = cacheKey;
            items = MemoryCache.Get<List<T>>(cacheKey) ?? new List<T>();
            items.Add(item);
            DeleteAndSave();
        }
        public void Remove(T item) {
            if (item == null) return;
            items.Remove(item);
            DeleteAndSave();
        }
        public void Remove(T item, string cacheKey) {
            if (item == null) return;
            CacheKey = cacheKey;
            items = MemoryCache.Get<List<T>>(cacheKey) ?? new List<T>();
            items.Remove(item);
            DeleteAndSave();
        }

        /// <summary>
        /// Removes the first equal item and appends the given one, which moves it to the end; an
        /// absent item is simply added.
        /// </summary>
        public void Update(T item) {
            if (item == null)
                return;
            items.Remove(item);
            items.Add(item);
            DeleteAndSave();
        }
        public void Update(T item, string cacheKey) {
            if (item == null)
                return;
            CacheKey = cacheKey;
            items = MemoryCache.Get<List<T>>(cacheKey) ?? new List<T>();
            items.Remove(item);
            items.Add(item);
            DeleteAndSave();
        }
        /// <summary>
        /// Returns null when nothing is cached under the key, and leaves the held list and key
        /// unchanged.
        /// </summary>
        public IEnumerable<T> Get(string CacheKey) {
            return MemoryCache.Get<List<T>>(CacheKey);
        }
        public IEnumerable<T> Get() {
            return MemoryCache.Get<List<T>>(CacheKey);
        }
        public IEnumerable<P> Get<P>(string CacheKey) {
            return MemoryCache.Get<List<P>>(CacheKey);
        }
        /// <summary>
        /// Lists the held items one per line, which can differ from the cache if another instance
        /// has saved since.
        /// </summary>
        public override string ToString() {
            StringBuilder str = new StringBuilder();
            foreach (var i in items) {
                str.AppendLine(i.ToString());
            }
            return str.ToString();
        }
    }

}
