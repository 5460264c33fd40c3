/*
 * A visitor location record read from JSON; the JsonProperty attributes map its lower-case keys
 * ip, city, region and country_name onto these properties.
 */
using Newtonsoft.Json;

namespace PelvoNia.BloggerDotCore {
    public class Statistics {
        [JsonProperty("ip")]
        public string IpAddress { get; set; }
        [JsonProperty("city")]
        public string City { get; set; }
        [JsonProperty("region")]
        public string Region { get; set; }
        [JsonProperty("country_name")]
        public string CountryName { get; set; }
    }
}
