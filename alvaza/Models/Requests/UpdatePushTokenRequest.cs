/*
 * Holds a push registration token, serialized under the key registrationToken.
 */
using Newtonsoft.Json;

namespace alvaza.Models.Requests
{
    public class UpdatePushTokenRequest
    {
        [JsonProperty("registrationToken")]
        public string RegistrationToken { get; set; }
    }
}
