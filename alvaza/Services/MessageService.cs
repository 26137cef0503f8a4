/*
 * Handles chat for the signed-in user. Sending, blocking and unblocking go through callable cloud
 * functions and come back as ServiceResponse values. Reads go straight to Firestore, where each
 * user's room index sits under chatList/{userId}/chatrooms and each room's messages sit under
 * chatrooms/{roomId}/messages. Room lists are paged 25 at a time, with one cursor field for
 * unblocked rooms and one for blocked rooms, so each "start" call has to run before its "more"
 * call. Message history is paged 20 at a time, going back from the newest, through a third cursor.
 * Every room list is filled in with the other user's profile from UserService, and rooms whose
 * profile can't be loaded are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using alvaza.Helpers;
using alvaza.Interfaces;
using alvaza.Models;
using alvaza.Models.Requests;
using alvaza.Models.Responses;
using Plugin.CloudFirestore;
using Xamarin.Forms;

namespace alvaza.Services
{
    public class MessageService
    {
        IFirebaseFunctions _functions;
        IFirestore _firestore;
        /// <summary>
        /// The per-user room index. Its subcollection documents hold the blocked flag, the
        /// other-user id and the sent time that the queries below filter and order on.
        /// </summary>
        ICollectionReference _userChatList;
        /// <summary>
        /// Keyed by room id. Only the "messages" subcollection of each room is read here.
        /// </summary>
        ICollectionReference _chatrooms;
        UserService UserService;

        /// <summary>
        /// Paging cursor for GetMoreChatrooms: the last room document of the previous page.
        /// GetStartOfChatRoomList resets it, and an empty page sets it to null. While it is null,
        /// further calls return an empty list without querying.
        /// </summary>
        IDocumentSnapshot LastChatroomDocumentRetrieved;
        /// <summary>
        /// Paging cursor for GetMoreBlockedMessages. It follows the same rules as the unblocked
        /// cursor but is kept apart, so the two lists page independently.
        /// </summary>
        IDocumentSnapshot LastBlockedChatroomDocumentRetrieved;
        /// <summary>
        /// Cursor for older messages: the oldest message document of the last page loaded. It is a
        /// single field, not one per room, so GetRecentMessagesForRoom for a room has to run before
        /// GetOlderMessagesForRoom for that same room.
        /// </summary>
        IDocumentSnapshot LastChatMessageSnapshotReceived;

        /// <summary>
        /// UserService.UserId is read when each query runs, not here, so this service can be built
        /// before anyone signs in.
        /// </summary>
        public MessageService(UserService userService)
        {
            UserService = userService;
            // The functions client comes from the Xamarin.Forms DependencyService, so a platform
            // implementation of IFirebaseFunctions has to be registered by the time this runs.
            _functions = DependencyService.Get<IFirebaseFunctions>();
            _firestore = CrossCloudFirestore.Current.Instance;
            _userChatList = _firestore.Collection("chatList");
            _chatrooms = _firestore.Collection("chatrooms");
        }


        /// <summary>
        /// Success is judged only by whether the returned dictionary contains the Success key, not
        /// by the value under it. Any exception, network or function, becomes an error response
        /// carrying the exception's message, so this method returns a result instead of throwing.
        /// </summary>
        public async Task<ServiceResponse<string>> SendMessage(SendChatRequest request)
        {
            try
            {
                var response = await _functions.CallFunction<SendChatRequest>(FirebaseConstants.Functions.SendNewMessage, request);
                if (response.ContainsKey(FirebaseConstants.Success))
                {
                    return ServiceResponse<string>.FromSuccess(FirebaseConstants.Success);
                }
                else
                {
                    return ServiceResponse<string>.FromError(FirebaseConstants.DefaultErrorMessage);
                }
            }
            catch (Exception e)
            {
                return ServiceResponse<string>.FromError(e.Message);
            }
        }

        /// <summary>
        /// Works like SendMessage, calling the block function instead.
        /// </summary>
        public async Task<ServiceResponse<string>> BlockUser(BlockUserRequest blockRequest)
        {
            try
            {
                var response = await _functions.CallFunction<BlockUserRequest>(FirebaseConstants.Functions.BlockUser, blockRequest);
                if (response.ContainsKey(FirebaseConstants.Success))
                {
                    return ServiceResponse<string>.FromSuccess(FirebaseConstants.Success);
                }
                else
                {
                    return ServiceResponse<string>.FromError(FirebaseConstants.DefaultErrorMessage);
                }
            }
            catch (Exception e)
            {
                return ServiceResponse<string>.FromError(e.Message);
            }
        }
        
        /// <summary>
        /// Takes the same request type as BlockUser; only the function name differs.
        /// </summary>
        public async Task<ServiceResponse<string>> UnblockUser(BlockUserRequest unblockRequest)
        {
            try
            {
                var response = await _functions.CallFunction<BlockUserRequest>(FirebaseConstants.Functions.UnblockUser, unblockRequest);
                if (response.ContainsKey(FirebaseConstants.Success))
                {
                    return ServiceResponse<string>.FromSuccess(FirebaseConstants.Success);
                }
                else
                {
                    return ServiceResponse<string>.FromError(FirebaseConstants.DefaultErrorMessage);
                }
            }
            catch (Exception e)
            {
                return ServiceResponse<string>.FromError(e.Message);
            }
        }
        
        /// <summary>
        /// Finds the index entry whose other-user field matches. With no match it returns false, so
        /// a user who shares no room counts as not blocked. If several rooms match, only the first
        /// document returned decides, and the query sets no order.
        /// </summary>
        public async Task<bool> IsUserBlocked(string otherUserId)
        {
            var roomsQueryResult =  await _userChatList
                .Document(UserService.UserId)
                .Collection(FirebaseConstants.Chatrooms)
                .WhereEqualsTo(FirebaseConstants.OtherUser, otherUserId)
                .GetAsync();
            
            if(roomsQueryResult.IsEmpty)
            {
                return false;
            }
            
            var chatroom = Chatroom.FromFirebaseData(roomsQueryResult.Documents.First());
            return chatroom.IsBlocked;
        }
        
        /// <summary>
        /// Reads the index document directly by room id instead of querying. A missing document
        /// also counts as not blocked.
        /// </summary>
        public async Task<bool> IsRoomBlocked(string roomId)
        {
            var roomsQueryResult =  await _userChatList
                .Document(UserService.UserId)
                .Collection(FirebaseConstants.Chatrooms)
                .Document(roomId)
                .GetAsync();
            
            if(!roomsQueryResult.Exists)
            {
                return false;
            }
            
            var chatroom = Chatroom.FromFirebaseData(roomsQueryResult);
            return chatroom.IsBlocked;
        }
        
        public async Task<IEnumerable<Chatroom>> GetStartOfChatRoomList()
        {
            // Clearing the cursor first means a fresh load never continues from an earlier page.
            LastChatroomDocumentRetrieved = null;
            
            var messages = new List<Chatroom>();
            // Up to 25 unblocked rooms, newest first (the true argument to OrderBy sorts
            // descending).
            IQuerySnapshot roomsQueryResult =  await _userChatList
                .Document(UserService.UserId)
                .Collection(FirebaseConstants.Chatrooms)
                .WhereEqualsTo(FirebaseConstants.Blocked, false)
                .OrderBy(FirebaseConstants.Sent, true)
                .LimitTo(25)
                .GetAsync();

            // On an empty page the cursor stays null, so GetMoreChatrooms returns nothing until
            // this method runs again.
            if(roomsQueryResult.Documents.Any())
            {
                LastChatroomDocumentRetrieved = roomsQueryResult.Documents.Last();
            }

            foreach (var room in roomsQueryResult.Documents)
            {
                messages.Add(Chatroom.FromFirebaseData(room));
            }

            // Profiles are fetched one at a time, each awaited in turn, so a full page means 25
            // sequential lookups. Rooms whose profile comes back null are left out, so the result
            // can hold fewer than 25 rooms even when more pages exist.
            var messagesWithUsers = new List<Chatroom>();
            foreach (var message in messages)
            {
                var user = await UserService.GetUserSmall(message.OtherUser.UserId);

                if (user != null)
                {
                    message.OtherUser = user;
                    messagesWithUsers.Add(message);
                }
            }

            return messagesWithUsers;
        }

        /// <summary>
        /// Continues after the stored cursor. The filter, order and page size must match
        /// GetStartOfChatRoomList exactly, or StartAfter would position against a different result
        /// set. Example: after a first page of 25, this returns rooms 26 to 50.
        /// </summary>
        public async Task<IEnumerable<Chatroom>> GetMoreChatrooms()
        {
            var messages = new List<Chatroom>();
            
            if(LastChatroomDocumentRetrieved == null)
            {
                return messages;
            }
            
            IQuerySnapshot roomsQueryResult =  await _userChatList
                .Document(UserService.UserId)
                .Collection(FirebaseConstants.Chatrooms)
                .WhereEqualsTo(FirebaseConstants.Blocked, false)
                .OrderBy(FirebaseConstants.Sent, true)
                .LimitTo(25)
                .StartAfter(LastChatroomDocumentRetrieved)
                .GetAsync();
            
            if(roomsQueryResult.Documents.Any())
            {
                // A short page that isn't empty still moves the cursor, so it takes one more call,
                // returning an empty page, before paging stops.
                LastChatroomDocumentRetrieved = roomsQueryResult.Documents.Last();
            }
            else
            {
                // Ending here makes every later call return an empty list straight away, without
                // querying.
                LastChatroomDocumentRetrieved = null;
            }

            foreach (var room in roomsQueryResult.Documents)
            {
                messages.Add(Chatroom.FromFirebaseData(room));
            }
            
            var messagesWithUsers = new List<Chatroom>();
            foreach (var message in messages)
            {
                var user = await UserService.GetUserSmall(message.OtherUser.UserId);

                if (user != null)
                {
                    message.OtherUser = user;
                    messagesWithUsers.Add(message);
                }
            }
            
            return messagesWithUsers;
        }

        /// <summary>
        /// The same flow as GetStartOfChatRoomList, but with the blocked flag set to true and its
        /// own cursor.
        /// </summary>
        public async Task<IEnumerable<Chatroom>> GetStartOfBlockedList()
        {
            LastBlockedChatroomDocumentRetrieved = null;
            
            var messages = new List<Chatroom>();
            IQuerySnapshot roomsQueryResult =  await _userChatList
                .Document(UserService.UserId)
                .Collection(FirebaseConstants.Chatrooms)
                .WhereEqualsTo(FirebaseConstants.Blocked, true)
                .OrderBy(FirebaseConstants.Sent, true)
                .LimitTo(25)
                .GetAsync();

            if(roomsQueryResult.Documents.Any())
            {
                LastBlockedChatroomDocumentRetrieved = roomsQueryResult.Documents.Last();
            }

            foreach (var room in roomsQueryResult.Documents)
            {
                messages.Add(Chatroom.FromFirebaseData(room));
            }
            
            var messagesWithUsers = new List<Chatroom>();
            foreach (var message in messages)
            {
                var user = await UserService.GetUserSmall(message.OtherUser.UserId);

                if (user != null)
                {
                    message.OtherUser = user;
                    messagesWithUsers.Add(message);
                }
            }

            return messagesWithUsers;
        }

        /// <summary>
        /// The continuation for the blocked list; it must use the same query shape as
        /// GetStartOfBlockedList.
        /// </summary>
        public async Task<IEnumerable<Chatroom>> GetMoreBlockedMessages()
        {
            var messages = new List<Chatroom>();
            
            if(LastBlockedChatroomDocumentRetrieved == null)
            {
                return messages;
            }
            
            IQuerySnapshot roomsQueryResult =  await _userChatList
                .Document(UserService.UserId)
                .Collection(FirebaseConstants.Chatrooms)
                .WhereEqualsTo(FirebaseConstants.Blocked, true)
                .OrderBy(FirebaseConstants.Sent, true)
                .LimitTo(25)
                .StartAfter(LastBlockedChatroomDocumentRetrieved)
                .GetAsync();
            
            if(roomsQueryResult.Documents.Any())
            {
                LastBlockedChatroomDocumentRetrieved = roomsQueryResult.Documents.Last();
            }
            else
            {
                LastBlockedChatroomDocumentRetrieved = null;
            }

            foreach (var room in roomsQueryResult.Documents)
            {
                messages.Add(Chatroom.FromFirebaseData(room));
            }
            
            var messagesWithUsers = new List<Chatroom>();
            foreach (var message in messages)
            {
                var user = await UserService.GetUserSmall(message.OtherUser.UserId);

                if (user != null)
                {
                    message.OtherUser = user;
                    messagesWithUsers.Add(message);
                }
            }
            
            return messagesWithUsers;
        }

        /// <summary>
        /// No blocked filter and no limit: every room in the index, newest first, filled in and
        /// filtered the same way. Neither cursor is touched.
        /// </summary>
        public async Task<IEnumerable<Chatroom>> GetAllChatroomList()
        {
            var messages = new List<Chatroom>();

            var roomsQueryResult =  await _userChatList
                .Document(UserService.UserId)
                .Collection(FirebaseConstants.Chatrooms)
                .OrderBy(FirebaseConstants.Sent, true)
                .GetAsync();

            foreach (var room in roomsQueryResult.Documents)
            {
                messages.Add(Chatroom.FromFirebaseData(room));
            }

            var messagesWithUsers = new List<Chatroom>();
            foreach (var message in messages)
            {
                var user = await UserService.GetUserSmall(message.OtherUser.UserId);

                if (user != null)
                {
                    message.OtherUser = user;
                    messagesWithUsers.Add(message);
                }
            }

            return messagesWithUsers;
        }

        
        /// <summary>
        /// The whole message subcollection, oldest first, since OrderBy without a flag sorts
        /// ascending.
        /// </summary>
        public async Task<IEnumerable<ChatMessage>> GetAllMessagesByRoomId(string roomId)
        {
            var roomQueryResult = await _chatrooms
                .Document(roomId)
                .Collection("messages")
                .OrderBy(FirebaseConstants.Sent)
                .GetAsync();

            // Select is lazy, so each message is converted, and UserService.UserId read, only when
            // the caller enumerates the result.
            return roomQueryResult.Documents.Select(m => ChatMessage.FromFirebaseData(m,UserService.UserId));
        }
        
        /// <summary>
        /// Finds the room through an other-user query and returns an empty list when there is none.
        /// The single-match and multi-match branches both take the first document, so when several
        /// rooms match, Firestore's return order decides which one is used.
        /// </summary>
        public async Task<IEnumerable<ChatMessage>> GetAllMessagesWithUser(string otherUserId)
        {
            var roomsQueryResult =  await _userChatList
                .Document(UserService.UserId)
                .Collection(FirebaseConstants.Chatrooms)
                .WhereEqualsTo(FirebaseConstants.OtherUser, otherUserId)
                .GetAsync();

            if (roomsQueryResult.Count == 0)
            {
                return new List<ChatMessage>();
            }
            
            if(roomsQueryResult.Count == 1)
            {
                var roomId = roomsQueryResult.Documents.First().Id;
                return await GetAllMessagesByRoomId(roomId);
            }
            
            var latestRoomId = roomsQueryResult.Documents.First().Id;
            return await GetAllMessagesByRoomId(latestRoomId);
        }

        /// <summary>
        /// Keeps ascending order, but LimitToLast(20) takes the newest 20 and returns them oldest
        /// to newest. Example: in a room with 50 messages this returns messages 31 to 50.
        /// </summary>
        public async Task<IEnumerable<ChatMessage>> GetRecentMessagesForRoom(string roomId)
        {
            LastChatMessageSnapshotReceived = null;
            var roomQueryResult = await _chatrooms
                .Document(roomId)
                .Collection("messages")
                .OrderBy(FirebaseConstants.Sent)
                .LimitToLast(20)
                .GetAsync();

            // The first document is the oldest one shown, message 31 in that example, and it
            // becomes the cursor for older pages. An empty room leaves it null, so older paging
            // returns nothing.
            LastChatMessageSnapshotReceived = roomQueryResult.Documents.FirstOrDefault();

            return roomQueryResult.Documents.Select(m => ChatMessage.FromFirebaseData(m,UserService.UserId));
        }
        
        /// <summary>
        /// Same room lookup as GetAllMessagesWithUser. Through GetRecentMessagesForRoom it also
        /// resets the shared cursor.
        /// </summary>
        public async Task<IEnumerable<ChatMessage>> GetRecentMessagesWithUser(string otherUserId)
        {
            var roomsQueryResult =  await _userChatList
                .Document(UserService.UserId)
                .Collection(FirebaseConstants.Chatrooms)
                .WhereEqualsTo(FirebaseConstants.OtherUser, otherUserId)
                .GetAsync();

            if (roomsQueryResult.Count == 0)
            {
                return new List<ChatMessage>();
            }

            if (roomsQueryResult.Count == 1)
            {
                var roomId = roomsQueryResult.Documents.First().Id;
                return await GetRecentMessagesForRoom(roomId);
            }
            
            var latestRoomId = roomsQueryResult.Documents.First().Id;
            return await GetRecentMessagesForRoom(latestRoomId);
        }

        /// <summary>
        /// EndBefore with LimitToLast(20) takes the 20 messages just before the cursor. Continuing
        /// the example: with the cursor at 31 this returns 11 to 30 and moves the cursor to 11; the
        /// next call returns 1 to 10; the call after that returns nothing and clears the cursor.
        /// </summary>
        public async Task<IEnumerable<ChatMessage>> GetOlderMessagesForRoom(string roomId)
        {
            if (LastChatMessageSnapshotReceived == null)
            {
                return new List<ChatMessage>();
            }

            var roomQueryResult = await _chatrooms
                .Document(roomId)
                .Collection("messages")
                .OrderBy(FirebaseConstants.Sent)
                .LimitToLast(20)
                .EndBefore(LastChatMessageSnapshotReceived)
                .GetAsync();

            if (roomQueryResult.Documents.Any())
            {
                LastChatMessageSnapshotReceived = roomQueryResult.Documents.First();
            }
            else
            {
                // A null cursor makes later calls return an empty list without querying.
                LastChatMessageSnapshotReceived = null;
            }

            return roomQueryResult.Documents.Select(m => ChatMessage.FromFirebaseData(m,UserService.UserId));
        }
        
        /// <summary>
        /// Looks up the room again, but paging still depends on the single shared cursor, not on
        /// the room found.
        /// </summary>
        public async Task<IEnumerable<ChatMessage>> GetOlderMessagesWithUser(string otherUserId)
        {
            var roomsQueryResult =  await _userChatList
                .Document(UserService.UserId)
                .Collection(FirebaseConstants.Chatrooms)
                .WhereEqualsTo(FirebaseConstants.OtherUser, otherUserId)
                .GetAsync();

            if (roomsQueryResult.Count == 0)
            {
                return new List<ChatMessage>();
            }

            if(roomsQueryResult.Count == 1)
            {
                var roomId = roomsQueryResult.Documents.First().Id;
                return await GetOlderMessagesForRoom(roomId);
            }
            
            var latestRoomId = roomsQueryResult.Documents.First().Id;
            return await GetOlderMessagesForRoom(latestRoomId);
        }
    }
}
