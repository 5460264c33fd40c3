using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using PelvoNia.BloggerDotCore.Service;
using System.Linq.Expressions;

namespace PelvoNia.BloggerDotCore.Interface
{
    /// <summary>
    /// A key/value cache. Get&lt;T&gt; returns the value typed as T.
    /// </summary>
    public interface IMemoryCacheData
    {
        
        Task Add(string key, object value);
     Task<T> Get<T>(string key);
         /// <summary>
         /// Get All posts data into the memory
         /// </summary>
         /// <returns></returns> 
        Task LoadDataToCache();
    }
}
