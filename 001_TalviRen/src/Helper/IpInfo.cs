/*
 * Plain data holder that Newtonsoft.Json fills from a JSON object, matching each lowercase key to
 * one of these string properties.
 */
namespace TalviRen.Helper
{
    using Newtonsoft.Json;

    public class IpInfo
    {
        [JsonProperty("ip")]
        public string Ip { get; set; }

        [JsonProperty("hostname")]
        public string Hostname { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("region")]
        public string Region { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        /// <summary>
        /// Kept as a single raw string; nothing here splits or parses it into numeric coordinates.
        /// </summary>
        [JsonProperty("loc")]
        public string Loc { get; set; }

        [JsonProperty("org")]
        public string Org { get; set; }

        [JsonProperty("postal")]
        public string Postal { get; set; }
    }
}
