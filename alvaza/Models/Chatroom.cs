/*
 * Turns a Firestore chatroom document into a bindable Chatroom, reading the last message, send
 * time, other user's id and block flag. When the room is blocked and the document records who
 * blocked whom, the shown last message is replaced by a block notice.
 */
using System;
using alvaza.Helpers;
using Plugin.CloudFirestore;
using PropertyChanged;

namespace alvaza.Models
{
    [AddINotifyPropertyChangedInterface]
    public class Chatroom
    {
        public string Id { get; set; }
        public UserSmall OtherUser { get; set; }
        public string LastMessage { get; set; }
        public DateTime Sent { get; set; }
        public bool IsRead { get; set; }
        public bool IsBlocked { get; set; }
        public bool? IsBlockedBySelf { get; set; }

        public static Chatroom FromFirebaseData(IDocumentSnapshot doc)
        {
            var id = doc.Id;
            var lastMessage = (string) doc.Data[FirebaseConstants.Message];
            var sent = ((Timestamp) doc.Data[FirebaseConstants.Sent]).ToDateTime().ToLocalTime();
            var user = (string) doc.Data[FirebaseConstants.OtherUser];
            var isBlocked = (bool) doc.Data[FirebaseConstants.Blocked];
            
            // Stays null when the document lacks the blocked-by-self field, so an unknown blocker
            // stays distinct from false.
            bool? isBlockedSelf = null;

            if (doc.Data.ContainsKey(FirebaseConstants.BlockedBySelf))
            {
                isBlockedSelf = (bool?) doc.Data[FirebaseConstants.BlockedBySelf];
            }
            
            // Example: Blocked true and BlockedBySelf false gives "This user has blocked you",
            // while Blocked true with the field absent keeps the stored message.
            if (isBlocked && isBlockedSelf != null)
            {
                lastMessage = (bool) isBlockedSelf ? "You blocked this user" : "This user has blocked you";
            }

            // OtherUser carries only the user id, and IsRead is not set here, so it keeps its
            // default of false.
            return new Chatroom()
            {
                Id = id,
                LastMessage = lastMessage,
                Sent = sent,
                OtherUser = new UserSmall {UserId = user},
                IsBlocked = isBlocked,
                IsBlockedBySelf = isBlockedSelf
            };
        }
    }
}
