/*
 * Keeps in one place the string keys for code that talks to the backend. The top-level keys name
 * document and reply fields. Firestore holds collection names, and Functions holds the callable
 * names passed to CallFunction. One user-facing text, DefaultErrorMessage, sits among the keys.
 */
namespace alvaza.Helpers
{
    /// <summary>
    /// Field, collection and function names shared with the cloud backend; the server stores and
    /// reads documents under exactly these names.
    /// </summary>
    public static class FirebaseConstants
    {
        public const string About = "about";
        public const string Avatar = "avatar";
        public const string Birthday = "birthday";
        public const string Blocked = "blocked";
        public const string BlockedBySelf = "blockedBySelf";
        public const string ChatMessage = "chatMessage";
        public const string Chatrooms = "chatrooms";
        public const string City = "city";
        public const string College = "college";
        /// <summary>
        /// This is not a field key but the fallback message text shown to the user.
        /// </summary>
        public const string DefaultErrorMessage = "Something went wrong, please try again.";
        /// <summary>
        /// The key is spelled exactly as NewUserRequest's JsonProperty writes it, so the two must
        /// change together.
        /// </summary>
        public const string Employeer = "employeer";
        public const string Facebook = "facebook";
        public const string FirstName = "firstName";
        public const string Gender = "gender";
        /// <summary>
        /// The two height keys hold the feet and inches texts separately, e.g. 5' and 10".
        /// </summary>
        public const string HeightFeet = "heightFeet";
        public const string HeightInches = "heightInches";
        public const string Instagram = "instagram";
        public const string Job = "job";
        public const string LastName = "lastName";
        public const string LinkedIn = "linkedIn";
        public const string Message = "message";
        public const string Orientation = "orientation";
        public const string OtherUser = "otherUser";
        public const string PhotoGallery = "photoGallery";
        public const string RoomId = "roomId";
        public const string Sender = "sender";
        public const string SenderId = "senderId";
        public const string Sent = "sent";
        public const string Snapchat = "snapchat";
        public const string SocialMediaAccounts = "socialMediaAccounts";
        /// <summary>
        /// This key is read from a function reply's dictionary; the empty dictionary CallFunction
        /// can return lacks it.
        /// </summary>
        public const string Success = "success";
        public const string Text = "text";
        /// <summary>
        /// Unlike the camel-cased keys, this one is all lower case, so it cannot be derived from
        /// the constant's name.
        /// </summary>
        public const string TikTok = "tiktok";
        public const string Twitter = "twitter";
        public const string Type = "type";

        /// <summary>
        /// Collection names for direct Firestore reads, as against the callable functions below.
        /// </summary>
        public static class Firestore
        {
            public const string UserLocationCollection = "userLocation";
            public const string UserProfileCollection = "userProfile";
            public const string UserSmallCollection = "userSmall";
        }

        /// <summary>
        /// Names passed as functionName to IFirebaseFunctions.CallFunction; each must match a
        /// deployed callable.
        /// </summary>
        public static class Functions
        {
            public const string ArchiveAccount = "archiveAccount";
            public const string BlockUser = "blockUser";
            public const string DeleteLocation = "deleteLocation";
            public const string EditPhotoGallery = "editPhotoGallery";
            public const string EditUserProfile = "editUserProfile";
            public const string GetNearbyUsers = "getNearbyUsers";
            public const string NewUser = "newUser";
            public const string SendNewMessage = "sendNewMessage";
            public const string UnblockUser = "unblockUser";
            public const string UpdateLocation = "updateLocation";
            public const string UpdatePushNotificationToken = "updatePushNotificationToken";
        }
    }
}
