/*
 * Carries what the services read when they are built: the Database, the mail Settings and free
 * key/value entries. EmailService copies Settings and the stats services copy Database in their
 * constructors, so both must be set before those services are created.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Hosting;
using PelvoNia.BloggerDotCore.Data;

namespace PelvoNia.BloggerDotCore {
    /// <summary>
    /// The plain IConfiguration: key/value settings, the shared Database and the host environment.
    /// </summary>
    public class Configuration : IConfiguration {
        /// <summary>
        /// Keys compare case-sensitively, and a second Add with the same key replaces the first
        /// value.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> Values = new ConcurrentDictionary<string, object>();

        public Configuration(IHostEnvironment hostEnvironment) {
            HostEnvironment = hostEnvironment;
        }

        public MemoryCacheEntryOptions MemoryCacheEntryOptions { get; set; }
        public bool IsMemoryCacheEnable { get; set; }
        public string ConnectionString { get; set; }
        public Database Database { get; set; }
        public Settings Settings { get; private set; }
        public IHostEnvironment HostEnvironment { get; }

        public Task Add(string key, object value) {
            Values[key] = value;
            return Task.CompletedTask;
        }

        public Task Add(Settings settings) {
            Settings = settings;
            return Task.CompletedTask;
        }

        /// <summary>
        /// A missing key gives a completed task holding null.
        /// </summary>
        public Task<object> Get(string key) {
            Values.TryGetValue(key, out object value);
            return Task.FromResult(value);
        }

        public object this[string key] => Get(key).Result;

        /// <summary>
        /// Reading this stores the value under the key and returns its text, so this["n", 5] saves
        /// 5 and yields "5"; a null value is stored and yields null.
        /// </summary>
        public string this[string key, object value] {
            get {
                Add(key, value).Wait();
                return value?.ToString();
            }
        }
    }
}
