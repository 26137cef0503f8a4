// Stand-in for the app's cloud functions (the server is not in this repository): one handler per
// callable name, doing the work on the in-process Firestore store for the calling user.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Firebase.Backend;
using Firebase.Functions;
using Plugin.CloudFirestore;
using Plugin.FirebasePushNotification;

namespace Firebase.Server
{
    internal static class CloudFunctions
    {
        // The server's own copy of the names it shares with the app.
        private const string UserSmall = "userSmall";
        private const string UserProfile = "userProfile";
        private const string UserLocation = "userLocation";
        private const string ChatList = "chatList";
        private const string Chatrooms = "chatrooms";
        private const string Messages = "messages";
        private const string PushTokens = "pushTokens";

        private const string Success = "success";
        private const string Birthday = "birthday";
        private const string FirstName = "firstName";
        private const string PhotoGallery = "photoGallery";
        private const string SocialMediaAccounts = "socialMediaAccounts";
        private const string Message = "message";
        private const string Sent = "sent";
        private const string OtherUser = "otherUser";
        private const string Blocked = "blocked";
        private const string BlockedBySelf = "blockedBySelf";
        private const string Sender = "sender";
        private const string Text = "text";
        private const string Coordinates = "coordinates";
        private const string ShowOnMap = "showOnMap";
        private const string Token = "token";
        private const string RoomId = "roomId";

        private static readonly string[] SmallStringFields =
            { FirstName, "avatar", "city", "college", "employeer", "job", "orientation", "gender" };

        private static readonly string[] ProfileOnlyStringFields =
            { "lastName", "about", "heightFeet", "heightInches" };

        private static readonly string[] SocialKeys =
            { "facebook", "instagram", "linkedIn", "snapchat", "tiktok", "twitter" };

        private const double EarthRadiusKm = 6371.0;

        private delegate object Handler(Call call);

        private static readonly Dictionary<string, Handler> Handlers = new Dictionary<string, Handler>
        {
            ["newUser"] = NewUser,
            ["editUserProfile"] = EditUserProfile,
            ["editPhotoGallery"] = EditPhotoGallery,
            ["sendNewMessage"] = SendNewMessage,
            ["blockUser"] = call => SetBlocked(call, true),
            ["unblockUser"] = call => SetBlocked(call, false),
            ["updateLocation"] = UpdateLocation,
            ["deleteLocation"] = DeleteLocation,
            ["getNearbyUsers"] = GetNearbyUsers,
            ["updatePushNotificationToken"] = UpdatePushNotificationToken,
            ["archiveAccount"] = ArchiveAccount,
        };

        /// <summary>
        /// Runs a function for the caller (null when signed out). Its store work is done under the
        /// backend lock; notifications go out after it is released.
        /// </summary>
        internal static object Invoke(string uid, string name, object data)
        {
            // An unknown function name throws KeyNotFoundException here, before the sign-in check
            // and outside the try block below, so it is not turned into a
            // FirebaseFunctionsException. Firebase callable functions differ: calling a function
            // that does not exist fails with a FirebaseFunctionsException whose code is not-found.
            var handler = Handlers[name];
            var input = Values.Normalize(data, storeTypes: false);

            if (uid == null)
                throw new FirebaseFunctionsException("unauthenticated", "The function must be called while authenticated.");

            var call = new Call(uid, (Dictionary<string, object>)input ?? new Dictionary<string, object>());
            object result;
            try
            {
                lock (Shared.Sync)
                    result = handler(call);
            }
            catch (FirebaseFunctionsException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new FirebaseFunctionsException("internal", "INTERNAL", ex);
            }

            foreach (var notification in call.Notifications)
                notification();

            return Values.Normalize(result, storeTypes: false);
        }

        private sealed class Call
        {
            public Call(string uid, Dictionary<string, object> data)
            {
                Uid = uid;
                Data = data;
            }

            public string Uid { get; }
            public Dictionary<string, object> Data { get; }
            public List<Action> Notifications { get; } = new List<Action>();

            public bool Has(string key) => Data.ContainsKey(key);

            public string OptionalString(string key)
            {
                if (!Data.TryGetValue(key, out var value) || value == null)
                    return null;
                return (string)value;
            }

            public string RequiredString(string key)
            {
                var value = OptionalString(key);
                if (string.IsNullOrWhiteSpace(value))
                    throw Invalid($"Missing required field: {key}.");
                return value;
            }

            public double RequiredDouble(string key)
            {
                if (!Data.TryGetValue(key, out var value) || value == null)
                    throw Invalid($"Missing required field: {key}.");
                if (value is long l) return l;
                return (double)value;
            }

            public bool OptionalBool(string key)
            {
                if (!Data.TryGetValue(key, out var value) || value == null)
                    return false;
                return (bool)value;
            }
        }

        private static FirebaseFunctionsException Invalid(string message) =>
            new FirebaseFunctionsException("invalid-argument", message);

        private static FirebaseFunctionsException NotFound(string message) =>
            new FirebaseFunctionsException("not-found", message);

        private static FirebaseFunctionsException Denied(string message) =>
            new FirebaseFunctionsException("permission-denied", message);

        private static Dictionary<string, object> Ok() => new Dictionary<string, object> { [Success] = true };

        private static string Doc(params string[] segments) => string.Join("/", segments);

        #region Profile

        private static object NewUser(Call call)
        {
            call.RequiredString(FirstName);
            if (!call.Has(Birthday))
                throw Invalid($"Missing required field: {Birthday}.");

            var profile = ProfileFields(call, true);
            FirestoreStore.Set(Doc(UserProfile, call.Uid), profile);
            FirestoreStore.Set(Doc(UserSmall, call.Uid), SmallFields(profile));
            return Ok();
        }

        private static object EditUserProfile(Call call)
        {
            if (FirestoreStore.Get(Doc(UserProfile, call.Uid)) == null)
                throw NotFound("Your profile was not found.");
            if (call.Has(FirstName))
                call.RequiredString(FirstName);

            var profile = ProfileFields(call, false);
            FirestoreStore.Update(Doc(UserProfile, call.Uid), profile);
            FirestoreStore.Merge(Doc(UserSmall, call.Uid), SmallFields(profile));
            return Ok();
        }

        private static object EditPhotoGallery(Call call)
        {
            if (!call.Has(PhotoGallery))
                throw Invalid($"Missing required field: {PhotoGallery}.");
            var gallery = Gallery(call);
            if (FirestoreStore.Get(Doc(UserProfile, call.Uid)) == null)
                throw NotFound("Your profile was not found.");

            FirestoreStore.Update(Doc(UserProfile, call.Uid), new Dictionary<string, object> { [PhotoGallery] = gallery });
            return Ok();
        }

        /// <summary>
        /// The profile document's fields from the request: all of them when creating (missing
        /// ones null), else only those the request names.
        /// </summary>
        private static Dictionary<string, object> ProfileFields(Call call, bool all)
        {
            var fields = new Dictionary<string, object>();
            foreach (var key in SmallStringFields.Concat(ProfileOnlyStringFields))
            {
                if (all || call.Has(key))
                    fields[key] = call.OptionalString(key);
            }

            if (all || call.Has(Birthday))
            {
                var milliseconds = call.RequiredDouble(Birthday);
                try
                {
                    fields[Birthday] = new Timestamp(DateTimeOffset.FromUnixTimeMilliseconds((long)milliseconds).UtcDateTime);
                }
                catch (ArgumentOutOfRangeException)
                {
                    throw Invalid($"Field '{Birthday}' is not a valid time.");
                }
            }

            if (all || call.Has(PhotoGallery))
                fields[PhotoGallery] = Gallery(call);

            if (all || call.Has(SocialMediaAccounts))
            {
                call.Data.TryGetValue(SocialMediaAccounts, out var value);
                var social = (Dictionary<string, object>)value ?? new Dictionary<string, object>();
                var accounts = new Dictionary<string, object>();
                foreach (var key in SocialKeys)
                {
                    social.TryGetValue(key, out var handle);
                    accounts[key] = handle;
                }
                fields[SocialMediaAccounts] = accounts;
            }

            return fields;
        }

        private static Dictionary<string, object> SmallFields(Dictionary<string, object> profile) =>
            profile.Where(f => f.Key == Birthday || SmallStringFields.Contains(f.Key))
                .ToDictionary(f => f.Key, f => f.Value);

        private static List<object> Gallery(Call call)
        {
            call.Data.TryGetValue(PhotoGallery, out var value);
            if (value == null)
                return new List<object>();
            return ((List<object>)value).ToList();
        }

        #endregion

        #region Chat

        private static string EntryPath(string owner, string roomId) => Doc(ChatList, owner, Chatrooms, roomId);

        /// <summary>
        /// The room between the caller and the other user: the given one, else an existing one
        /// from either chat list, else null.
        /// </summary>
        private static string FindRoom(string uid, string otherUid, string roomId)
        {
            if (!string.IsNullOrEmpty(roomId))
            {
                var mine = FirestoreStore.Get(EntryPath(uid, roomId));
                if (mine != null)
                {
                    return roomId;
                }
                var theirs = FirestoreStore.Get(EntryPath(otherUid, roomId));
                if (theirs != null && Equals(theirs.TryGetValue(OtherUser, out var me) ? me : null, uid))
                    return roomId;
                throw NotFound("This chat room was not found.");
            }

            var found = FirestoreStore.List(Doc(ChatList, uid, Chatrooms))
                .FirstOrDefault(d => Equals(d.Value.TryGetValue(OtherUser, out var other) ? other : null, otherUid));
            if (found.Key != null)
                return found.Key;
            found = FirestoreStore.List(Doc(ChatList, otherUid, Chatrooms))
                .FirstOrDefault(d => Equals(d.Value.TryGetValue(OtherUser, out var me) ? me : null, uid));
            return found.Key;
        }

        private static bool IsTrue(Dictionary<string, object> entry, string field) =>
            entry != null && entry.TryGetValue(field, out var value) && value is bool b && b;

        private static bool IsFalse(Dictionary<string, object> entry, string field) =>
            entry != null && entry.TryGetValue(field, out var value) && value is bool b && !b;

        /// <summary>
        /// Who blocked the room, from the caller's side: "self", "other" or null.
        /// </summary>
        private static string BlockedBy(Dictionary<string, object> mine, Dictionary<string, object> theirs)
        {
            if (!IsTrue(mine, Blocked) && !IsTrue(theirs, Blocked))
                return null;
            // Only an entry that says so marks the other user as the blocker.
            if (IsTrue(mine, Blocked) && IsFalse(mine, BlockedBySelf) || IsTrue(theirs, Blocked) && IsTrue(theirs, BlockedBySelf))
                return "other";
            return "self";
        }

        private static object SendNewMessage(Call call)
        {
            var receiverId = call.RequiredString("receiverId");
            var text = call.RequiredString(Message);
            var senderName = call.OptionalString("senderUsername");
            var receiver = FirestoreStore.Get(Doc(UserSmall, receiverId));
            if (receiver == null)
                throw NotFound("This user no longer exists.");

            var roomId = FindRoom(call.Uid, receiverId, call.OptionalString(RoomId)) ?? Shared.NewId(20);
            var mine = FirestoreStore.Get(EntryPath(call.Uid, roomId));
            var theirs = FirestoreStore.Get(EntryPath(receiverId, roomId));
            switch (BlockedBy(mine, theirs))
            {
                case "self": throw Denied("You have blocked this user.");
                case "other": throw Denied("This user has blocked you.");
            }

            var sent = new Timestamp(Shared.Now());
            FirestoreStore.Set(Doc(Chatrooms, roomId, Messages, Shared.NewId(20)), new Dictionary<string, object>
            {
                [Sender] = call.Uid,
                [Text] = text,
                [Sent] = sent,
            });
            FirestoreStore.Merge(EntryPath(call.Uid, roomId), new Dictionary<string, object>
            {
                [Message] = text, [Sent] = sent, [OtherUser] = receiverId, [Blocked] = false,
            });
            FirestoreStore.Merge(EntryPath(receiverId, roomId), new Dictionary<string, object>
            {
                [Message] = text, [Sent] = sent, [OtherUser] = call.Uid, [Blocked] = false,
            });

            if (FirestoreStore.Get(Doc(PushTokens, receiverId))?.TryGetValue(Token, out var tokenValue) == true
                && tokenValue is string token)
            {
                if (string.IsNullOrEmpty(senderName))
                    senderName = FirestoreStore.Get(Doc(UserSmall, call.Uid))?.TryGetValue(FirstName, out var name) == true && name is string first
                        ? first
                        : "New message";
                var data = new Dictionary<string, object>
                {
                    ["type"] = "chatMessage",
                    [RoomId] = roomId,
                    ["senderId"] = call.Uid,
                };
                call.Notifications.Add(() => PushService.Send(token, senderName, text, data));
            }

            var result = Ok();
            result[RoomId] = roomId;
            return result;
        }

        private static object SetBlocked(Call call, bool block)
        {
            var otherId = call.RequiredString("otherUserId");

            var roomId = FindRoom(call.Uid, otherId, call.OptionalString(RoomId));
            if (roomId == null)
            {
                // Nothing to unblock without a room; a block needs the entries to record it.
                if (!block)
                    return Ok();
                roomId = Shared.NewId(20);
            }

            var mine = FirestoreStore.Get(EntryPath(call.Uid, roomId));
            var theirs = FirestoreStore.Get(EntryPath(otherId, roomId));
            if (BlockedBy(mine, theirs) == "other")
                throw Denied("This user has blocked you.");

            var now = new Timestamp(Shared.Now());
            WriteBlockEntry(EntryPath(call.Uid, roomId), mine, otherId, block, block, now);
            WriteBlockEntry(EntryPath(otherId, roomId), theirs, call.Uid, block, false, now);
            return Ok();
        }

        private static void WriteBlockEntry(string path, Dictionary<string, object> entry, string otherUid, bool blocked, bool blockedBySelf, Timestamp now)
        {
            entry = entry ?? new Dictionary<string, object> { [Message] = "", [Sent] = now };
            entry[OtherUser] = otherUid;
            entry[Blocked] = blocked;
            entry[BlockedBySelf] = blockedBySelf;
            FirestoreStore.Set(path, entry);
        }

        #endregion

        #region Location

        private static object UpdateLocation(Call call)
        {
            var latitude = call.RequiredDouble("latitude");
            var longitude = call.RequiredDouble("longitude");
            GeoPoint coordinates;
            try
            {
                coordinates = new GeoPoint(latitude, longitude);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw Invalid(ex.Message);
            }

            FirestoreStore.Set(Doc(UserLocation, call.Uid), new Dictionary<string, object>
            {
                [Coordinates] = coordinates,
                [ShowOnMap] = call.OptionalBool(ShowOnMap),
            });
            return Ok();
        }

        private static object DeleteLocation(Call call)
        {
            FirestoreStore.Delete(Doc(UserLocation, call.Uid));
            return Ok();
        }

        private static object GetNearbyUsers(Call call)
        {
            var latitude = call.RequiredDouble("latitude");
            var longitude = call.RequiredDouble("longitude");
            var radius = call.RequiredDouble("radius");
            var forMap = call.OptionalBool("isForMapPage");

            var nearby = new List<KeyValuePair<double, Dictionary<string, object>>>();
            foreach (var location in FirestoreStore.List(UserLocation))
            {
                if (location.Key == call.Uid)
                    continue;
                if (!location.Value.TryGetValue(Coordinates, out var value) || !(value is GeoPoint point))
                    continue;
                if (forMap && !IsTrue(location.Value, ShowOnMap))
                    continue;

                var distance = DistanceKm(latitude, longitude, point.Latitude, point.Longitude);
                if (distance > radius)
                    continue;
                nearby.Add(new KeyValuePair<double, Dictionary<string, object>>(distance, new Dictionary<string, object>
                {
                    ["lat"] = point.Latitude,
                    ["long"] = point.Longitude,
                    ["uid"] = location.Key,
                }));
            }

            var result = Ok();
            result["objects"] = nearby.OrderBy(n => n.Key).Select(n => (object)n.Value).ToList();
            return result;
        }

        /// <summary>
        /// Great-circle distance (haversine).
        /// </summary>
        private static double DistanceKm(double lat1, double lon1, double lat2, double lon2)
        {
            double Radians(double degrees) => degrees * Math.PI / 180;
            var dLat = Radians(lat2 - lat1);
            var dLon = Radians(lon2 - lon1);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                    + Math.Cos(Radians(lat1)) * Math.Cos(Radians(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthRadiusKm * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        #endregion

        #region Account

        private static object UpdatePushNotificationToken(Call call)
        {
            var token = call.OptionalString("registrationToken");
            if (string.IsNullOrEmpty(token))
            {
                FirestoreStore.Delete(Doc(PushTokens, call.Uid));
                return Ok();
            }

            // A token belongs to one app install, so it leaves whoever registered it before.
            foreach (var holder in FirestoreStore.List(PushTokens))
            {
                if (holder.Key != call.Uid && Equals(holder.Value.TryGetValue(Token, out var held) ? held : null, token))
                    FirestoreStore.Delete(Doc(PushTokens, holder.Key));
            }
            FirestoreStore.Set(Doc(PushTokens, call.Uid), new Dictionary<string, object> { [Token] = token });
            return Ok();
        }

        private static object ArchiveAccount(Call call)
        {
            FirestoreStore.Delete(Doc(UserSmall, call.Uid));
            FirestoreStore.Delete(Doc(UserProfile, call.Uid));
            FirestoreStore.Delete(Doc(UserLocation, call.Uid));
            FirestoreStore.Delete(Doc(PushTokens, call.Uid));
            foreach (var room in FirestoreStore.List(Doc(ChatList, call.Uid, Chatrooms)))
                FirestoreStore.Delete(EntryPath(call.Uid, room.Key));
            return Ok();
        }

        #endregion
    }
}
