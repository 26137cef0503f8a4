/*
 * Request body with the device position and the show-on-map flag, sent under camel-cased keys.
 */
using Newtonsoft.Json;

namespace alvaza.Models.Requests
{
    public class LocationRequest
    {
        [JsonProperty("latitude")]
        public double Latitude { get; set; }
        [JsonProperty("longitude")]
        public double Longitude { get; set; }
        [JsonProperty("showOnMap")]
        public bool ShowOnMap { get; set; }
    }
}
