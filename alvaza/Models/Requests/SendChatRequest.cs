/*
 * Carries a chat message with its sender's username, receiver and room, serialized by
 * Newtonsoft.Json under the camel-case key named in each attribute.
 */
using Newtonsoft.Json;

namespace alvaza.Models.Requests
{
    public class SendChatRequest
    {
        [JsonProperty("senderUsername")]
        public string SenderUsername { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("receiverId")]
        public string ReceiverId { get; set; }
        [JsonProperty("roomId")]
        public string RoomId { get; set; }
    }
}
