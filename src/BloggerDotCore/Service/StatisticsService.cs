using System.Net.Http;
using PelvoNia.BloggerDotCore.Interface;
using Newtonsoft.Json;

namespace PelvoNia.BloggerDotCore.Service
{
    /// <summary>
    /// Looks up the caller's public IP details from a public lookup service.
    /// </summary>
    public class StatisticsService
    {
        /// <summary>
        /// The client.
        /// </summary>
        [System.ThreadStatic]
        private static HttpClient Client;

        /// <summary>
        /// Gets this instance.
        /// </summary>
        /// <returns>The get.</returns>
        public static Statistics GetStatistics()
        {
            // Each thread has its own client field, so a concurrent call can't dispose another's.
            using (Client = new HttpClient())
            {
                var response = Client.GetAsync(Url).Result;

                // .Result blocks the calling thread; an error status throws HttpRequestException.
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<Statistics>(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// The URL.
        /// </summary>
        public static string Url = "https://ipapi.co/json";
    }
}
