using System;
using System.Threading.Tasks;
using PelvoNia.BloggerDotCore.Data;
using PelvoNia.BloggerDotCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;


namespace PelvoNia.BloggerDotCore
{
    /// <summary>
    /// Shared settings and services handed to the blog services. WidgetService takes its host
    /// environment from HostEnvironment.
    /// </summary>
    public interface IConfiguration
    {
        #region Property

        public MemoryCacheEntryOptions MemoryCacheEntryOptions { get; set; }
        /// <summary>
        /// Turns the memory cache on or off. MemoryCacheEntryOptions sets how long cached entries
        /// live.
        /// </summary>
        public bool IsMemoryCacheEnable { get; set; }

        /// <summary>
        /// Sql Database Connection String
        /// </summary>
        public string ConnectionString { get; set; }
        public Database Database { get; set; }
        public Settings Settings { get; }
        public IHostEnvironment HostEnvironment { get; }

        #endregion Property
        Task Add(string key, object value);
        Task Add(Settings settings);

        /// <summary>
        /// Get Key/Value
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        Task<object> Get(string key);

        /// <summary>
        /// Get Key/Value
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public object this[string key] { get; }

        /// <summary>
        /// Sets key/value
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string this[string key, object value] { get; }



    }
}
