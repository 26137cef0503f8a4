/*
 * Builds a bindable chat message from a Firestore document snapshot, marking it as the current
 * user's own when its sender field matches the given user id, and converting the stored timestamp
 * to local time.
 */
using System;
using alvaza.Helpers;
using Plugin.CloudFirestore;
using PropertyChanged;

namespace alvaza.Models
{
    [AddINotifyPropertyChangedInterface]
    public class ChatMessage
    {
        public string Id { get; set; }
        public string Message { get; set; }
        public string Sender { get; set; }
        public DateTime Sent { get; set; }
        public bool IsSelf { get; set; }

        public static ChatMessage FromFirebaseData(IDocumentSnapshot doc, string selfUserId)
        {
            // IsSelf is true only when the sender field and selfUserId match exactly, with case
            // counted.
            return new ChatMessage()
            {
                Id = doc.Id,
                IsSelf = (string) doc.Data[FirebaseConstants.Sender] == selfUserId,
                Message = (string) doc.Data[FirebaseConstants.Text],
                Sender = (string) doc.Data[FirebaseConstants.Sender],
                Sent = ((Timestamp) doc.Data[FirebaseConstants.Sent]).ToDateTime().ToLocalTime()
            };
        }
    }
}
