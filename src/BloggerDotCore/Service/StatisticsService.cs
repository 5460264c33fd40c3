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
        private static HttpClient Client;

        /// <summary>
        /// Gets this instance.
        /// </summary>
        /// <returns>The get.</returns>
        public static Statistics GetStatistics()
        {
            // Disposing the client each call leaves the static field pointing to a disposed
            // instance, and concurrent calls overwrite each other.
            using (Client = new HttpClient())
            {
                var response = Client.GetAsync(Url).Result;

                // .Result blocks the calling thread; the status code is not checked, so an error
                // body is still deserialized.
                return JsonConvert.DeserializeObject<Statistics>(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// The URL.
        /// </summary>
        public static string Url = "https://ipapi.co/json";
    }
}
