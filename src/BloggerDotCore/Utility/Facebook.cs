/*
 * Maps the id and access_token fields of a JSON reply onto Id and AccessToken.
 */
using Newtonsoft.Json;

namespace PelvoNia.Utility {
    public class Facebook {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
    }
}
