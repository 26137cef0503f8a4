/*
 * Request body with the other user's id and a room id, under camel-cased JSON keys.
 */
using Newtonsoft.Json;

namespace alvaza.Models.Requests
{
    public class BlockUserRequest
    {
        [JsonProperty("otherUserId")]
        public string OtherUserId { get; set; }
        [JsonProperty("roomId")]
        public string RoomId { get; set; }
    }
}
