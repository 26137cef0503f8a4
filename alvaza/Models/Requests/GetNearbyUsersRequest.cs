/*
 * Request body with a position, a search radius, and a flag telling the backend whether the
 * results are for the map page.
 */
using Newtonsoft.Json;

namespace alvaza.Models.Requests
{
    public class GetNearbyUsersRequest
    {
        [JsonProperty("latitude")]
        public double Latitude { get; set; }
        [JsonProperty("longitude")]
        public double Longitude { get; set; }
        /// <summary>
        /// In kilometres.
        /// </summary>
        [JsonProperty("radius")]
        public double Radius { get; set; }
        [JsonProperty("isForMapPage")]
        public bool IsForMapPage { get; set; }
    }
}
