/*
 * Checks the messaging features end to end. Each test creates accounts and chats by calling server
 * functions as a chosen user through `Call` and `Send`, then starts the app signed in and drives
 * it through `Phone`. It then checks two things: what the screen shows, and the Firestore
 * documents the app and functions write. Those documents are each user's chat list entry under
 * `chatList/{owner}/chatrooms` and the messages under `chatrooms/{room}/messages`. Rows in the
 * list and chat read as labels of the form "first / second", and `FirstPart` takes the part before
 * the separator. The theories at the end pin the list's sort, search and blocked-room rules, and
 * how documents are read into `Chatroom` and `ChatMessage`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AndroidDevice;
using alvaza.Helpers;
using alvaza.Models;
using alvaza.Pages;
using Firebase.Server;
using Plugin.CloudFirestore;
using Plugin.FirebasePushNotification;
using Xunit;

namespace alvaza.Tests
{
    /// <summary>
    /// The chat list, a chat and push notifications, then the rules they rest on.
    /// </summary>
    public class MessagingTests : PhoneTest
    {
        /// <summary>
        /// The alert that opening a chat shows first, whether the chat is opened from the list in
        /// `OpenChat` or from a tapped notification; it must be answered before the chat is usable.
        /// </summary>
        private const string Tip = "You can block users by hitting the info button in the top right.";

        // ------------------------------------------------------------------ messages list

        [Fact]
        public void MessagesTab_ListsChats_ReportsBlocksAndUnblocks()
        {
            // Zed writes after Bob, so the list, newest first, puts Zed on top.
            var (me, myUid) = Me();
            var bob = CreateUser(NewEmail("bob"), "Bob", "Male");
            var zed = CreateUser(NewEmail("zed"), "Zed", "Male");
            var bobRoom = Send(bob, myUid, "hi from bob");
            var zedRoom = Send(zed, myUid, "hi from zed");
            StartSignedIn(me);
            Phone.SwitchTab("Messages");
            Assert.Equal(new[] { "Zed / hi from zed", "Bob / hi from bob" }, Items());

            // Reporting from a swipe opens one email that carries both the other user's uid and
            // the room id that `Send` returned.
            Phone.Swipe("Bob", "Report");
            var mail = Assert.Single(Phone.Emails);
            Assert.Equal("User Message Report", mail.Subject);
            Assert.Contains("Other User Id: " + bob, mail.Body);
            Assert.Contains("Chatroom Id (optional): " + bobRoom, mail.Body);

            // Blocking asks for confirmation, then takes Zed out of the normal list and leaves
            // only Bob.
            Phone.Swipe("Zed", "Block");
            Assert.Equal("Are you sure you want to block this user", Phone.WaitForDialog().Message);
            Phone.Answer("Yes");
            Assert.Equal("You have successfully blocked this user", Phone.WaitForDialog().Message);
            Phone.Answer("Ok");
            Assert.Equal(new[] { "Bob / hi from bob" }, Items());

            // The "Blocked" view shows only rooms the user blocked, with a status text in place of
            // the last message; Bob is not there.
            Phone.Pick("Sort By", "Blocked");
            Assert.Equal(new[] { "Zed / You blocked this user" }, Items());
            Phone.Tap("Zed");
            // Tapping a blocked room offers an unblock, and its success title names the user.
            Assert.Equal("Would you like to unblock this user?", Phone.WaitForDialog().Message);
            Phone.Answer("Yes");
            Assert.Equal("You have successfully unblocked Zed", Phone.WaitForDialog().Title);
            Phone.Answer("Ok");
            // Once unblocked, Zed leaves the blocked view, and the user's own entry for that room
            // has its blocked flag cleared.
            Assert.Empty(Items());
            Assert.False((bool)Entry(myUid, zedRoom).Data[FirebaseConstants.Blocked]);
        }

        [Fact]
        public void MessagesTab_LoadsMoreChatsWhenScrolledToTheEnd()
        {
            // Twenty-seven chats arrive, one from each new user, with P27 writing last.
            var (me, myUid) = Me();
            for (var i = 1; i <= 27; i++)
                Send(CreateUser(NewEmail("p"), "P" + i), myUid, "hello " + i);
            StartSignedIn(me);
            Phone.SwitchTab("Messages");
            // The first page holds 25 chats, newest first, so P27 leads and P1 and P2 wait for the
            // next page.
            Assert.Equal(25, Items().Length);
            Assert.Equal("P27 / hello 27", Items()[0]);

            // Scrolling to the end loads the remaining 2, giving 25 + 2 = 27 with P1, the oldest,
            // last.
            Phone.Scroll("CollectionView", "down");
            Assert.Equal(27, Items().Length);
            Assert.Equal("P1 / hello 1", Items().Last());

            // A further scroll with nothing left must neither add nor repeat rows.
            Phone.Scroll("CollectionView", "down");
            Assert.Equal(27, Items().Length);
        }

        // ------------------------------------------------------------------ chat

        [Fact]
        public void Chat_ShowsTheMessages_FillsQuickTexts_AndSends()
        {
            var (me, myUid) = Me();
            var bob = CreateUser(NewEmail("bob"), "Bob", "Male");
            var room = Send(bob, myUid, "hi from bob");
            StartSignedIn(me);
            OpenChat("Bob");
            Assert.Equal("Bob", Phone.Screen.Title);
            Assert.StartsWith("hi from bob / ", Assert.Single(Items()));

            // Each quick-text button replaces the message box's text rather than adding to it,
            // since the box must equal exactly that button's text.
            foreach (var (button, text) in new[] { ("pizza", "Down to grab a bite? 🍕"), ("smoking", "Smoke Up? 🚬"), ("beer", "First drink on me? 🍻") })
            {
                Phone.Tap(button);
                Assert.Equal(text, Phone.Find("Type a message").Value);
            }

            // This phone's token handed to Bob: the phone plays Bob's device for the push.
            var pushes = Phone.Notifications.Count;
            Call(bob, FirebaseConstants.Functions.UpdatePushNotificationToken,
                new Dictionary<string, object> { ["registrationToken"] = CrossFirebasePushNotification.Current.Token });
            // The typed text has spaces at both ends. The row shown starts with the trimmed text,
            // while the stored message and Bob's list entry keep the spaces.
            Phone.Type("Type a message", " See you at 8 ");
            Phone.Tap("send_arrow_blue");
            Assert.StartsWith("See you at 8 / ", Items().Last());
            // The message box is emptied once the message is sent.
            Assert.Equal("", Phone.Find("Type a message").Value);

            // `Messages` orders by the sent time, so the last document is the one just sent.
            var stored = Messages(room).Last().Data;
            Assert.Equal(myUid, stored[FirebaseConstants.Sender]);
            Assert.Equal(" See you at 8 ", stored[FirebaseConstants.Text]);
            // The receiver's chat list entry takes the new message as its last message.
            Assert.Equal(" See you at 8 ", Entry(bob, room).Data[FirebaseConstants.Message]);
            // Only the notifications that arrived after the count taken before sending are looked
            // at. Exactly one must be new, titled with the sender's first name ("Mia" from `Me`)
            // and carrying the room id.
            var push = Phone.Notifications.Skip(pushes).Single();
            Assert.Equal("Mia", push["title"]);
            Assert.Equal(room, push[FirebaseConstants.RoomId]);
        }

        [Fact]
        public void Chat_LoadsOlderMessagesWhenScrolledToTheTop()
        {
            // Twenty-five messages from Bob, m1 to m25, in that order.
            var (me, myUid) = Me();
            var bob = CreateUser(NewEmail("bob"), "Bob", "Male");
            for (var i = 1; i <= 25; i++)
                Send(bob, myUid, "m" + i);
            StartSignedIn(me);
            OpenChat("Bob");
            // The chat opens on the newest 20. With 25 sent, 25 - 20 = 5 older ones are held back,
            // so the first row is m6.
            Assert.Equal(20, Items().Length);
            Assert.StartsWith("m6 / ", Items()[0]);

            // Scrolling to the top loads m1 to m5 above the rest, giving all 25 in order with none
            // repeated.
            Phone.Scroll("CollectionView", "up");
            Assert.Equal(Enumerable.Range(1, 25).Select(i => "m" + i), Items().Select(FirstPart));
        }

        [Fact]
        public void Chat_FromAProfileAfterAnotherChat_ShowsEachMessageOnceWhenScrolledToTheTop()
        {
            var (me, myUid) = Me();
            // Carl lives 0.01 degrees of latitude (about 0.7 miles) from where the user signs in,
            // so he shows on the dashboard.
            var carl = CreateUser(NewEmail("carl"), "Carl", "Male", latitude: -60.01, longitude: 170);
            Send(myUid, carl, "Hey Carl");
            Send(myUid, carl, "Second to Carl");
            var bob = CreateUser(NewEmail("bob"), "Bob", "Male");
            // Bob's 21 messages are one more than a page, so Bob's chat has an older page left
            // when it is closed.
            for (var i = 1; i <= 21; i++)
                Send(bob, myUid, "m" + i);
            StartSignedIn(me, -60, 170);
            OpenChat("Bob");
            Phone.Back();

            // Carl's chat is opened from his profile rather than the list, after Bob's chat was
            // opened and closed.
            Phone.SwitchTab("Dashboard");
            Phone.Tap("Carl");
            Phone.WaitFor("About Carl");
            Phone.Tap("Send a Message");
            Phone.WaitFor("Second to Carl");
            // Scrolling to the top must show only Carl's two messages, each once, with nothing
            // carried over from Bob's chat.
            Phone.Scroll("CollectionView", "up");
            Assert.Equal(new[] { "Hey Carl", "Second to Carl" }, Items().Select(FirstPart));
        }

        [Fact]
        public void Chat_InfoPopup_OpensProfile_Mutes_Reports_AndBlocks()
        {
            var (me, myUid) = Me();
            var bob = CreateUser(NewEmail("bob"), "Bob", "Male");
            var room = Send(bob, myUid, "hi from bob");
            StartSignedIn(me);
            OpenChat("Bob");

            // The info popup's "See Profile" opens the other user's profile, titled with his name.
            Phone.Tap("info");
            Phone.Tap("See Profile");
            Assert.Equal("OtherProfilePage", Phone.ShownPage.GetType().Name);
            Assert.Equal("Bob", Phone.Screen.Title);
            Phone.Back();

            Phone.Tap("info");
            Phone.Tap("Mute");
            Assert.Equal("mute is yet to be implemented", Phone.WaitForDialog().Message);
            Phone.Answer("ok");
            // Reporting from the chat's info popup sends one email that names the chat's room id.
            Phone.Tap("Report");
            Assert.Contains("Chatroom Id (optional): " + room, Assert.Single(Phone.Emails).Body);

            // Blocking from the chat asks by name, then leaves the chat for the list. Two flags
            // are set: `BlockedBySelf` on the user's own entry and `Blocked` on Bob's entry.
            Phone.Tap("Block");
            Assert.Equal("Are you sure that you want to block Bob?", Phone.WaitForDialog().Title);
            Phone.Answer("Yes");
            Assert.Equal("You have blocked Bob", Phone.WaitForDialog().Message);
            Phone.Answer("Ok");
            Assert.Equal("MessagesPage", Phone.ShownPage.GetType().Name);
            Assert.True((bool)Entry(myUid, room).Data[FirebaseConstants.BlockedBySelf]);
            Assert.True((bool)Entry(bob, room).Data[FirebaseConstants.Blocked]);
        }

        [Fact]
        public void Chat_BlockedByTheOther_SaysSoAndCloses()
        {
            var (me, myUid) = Me();
            var bob = CreateUser(NewEmail("bob"), "Bob", "Male");
            var room = Send(bob, myUid, "hi from bob");
            StartSignedIn(me);
            OpenChat("Bob");
            // Bob blocks the user while the chat is already open, so the page does not know yet
            // when the user sends.
            Call(bob, FirebaseConstants.Functions.BlockUser, new Dictionary<string, object> { ["otherUserId"] = myUid, ["roomId"] = room });

            // The send is refused with an alert and the chat closes. The room still holds only
            // Bob's first message, so nothing was stored.
            Phone.Type("Type a message", "hello?");
            Phone.Tap("send_arrow_blue");
            Assert.Equal("This conversation has been blocked", Phone.WaitForDialog().Message);
            Phone.Answer("Ok");
            Assert.Equal("MessagesPage", Phone.ShownPage.GetType().Name);
            Assert.Single(Messages(room));
        }

        // ------------------------------------------------------------------ push notifications

        [Fact]
        public void PushToken_IsRegisteredAfterSignIn_AndClearedAtSignOut()
        {
            // After sign-in a `pushTokens` document keyed by the uid gets this device's token;
            // logging out deletes it.
            var (me, myUid) = Me();
            StartSignedIn(me);
            WaitForToken(myUid);

            Phone.SwitchTab("Profile");
            Phone.Tap("...");
            Phone.Tap("Log Out");
            Phone.WaitUntil(() => Phone.ShownPage.GetType().Name == "LoginPage");
            Assert.False(Doc("pushTokens", myUid).Exists);
        }

        [Fact]
        public void ChatNotification_WhenTapped_OpensThatChat()
        {
            var (me, myUid) = Me();
            var bob = CreateUser(NewEmail("bob"), "Bob", "Male");
            StartSignedIn(me);
            WaitForToken(myUid);
            // The notification count is taken before Bob writes, so that only the push caused by
            // that message is looked at.
            var pushes = Phone.Notifications.Count;

            Send(bob, myUid, "free tonight?");
            var push = Phone.Notifications.Skip(pushes).Single();
            Assert.Equal("Bob", push["title"]);
            Assert.Equal("free tonight?", push["body"]);

            // Opening the notification shows the tip, then Bob's chat with his message. The
            // navigation stack holds two pages, the messages page and the chat, and the Messages
            // tab is selected.
            Phone.OpenNotification();
            Assert.Equal(Tip, Phone.WaitForDialog().Message);
            Phone.Answer("Ok");
            Assert.Equal("Bob", Phone.Screen.Title);
            Assert.StartsWith("free tonight? / ", Assert.Single(Items()));
            Assert.Equal(2, Phone.OnMainThread(() => Phone.ShownPage.Navigation.NavigationStack.Count));
            Assert.Contains(Phone.Screen.Controls, c => c.Kind == ControlKind.Tab && c.Label == "Messages" && c.IsSelected);

            // From someone whose account is gone since: an alert, and the chat closes.
            Phone.Back();
            Phone.WaitUntil(screen => screen.Page is MessagesPage);
            var zed = CreateUser(NewEmail("zed"), "Zed", "Male");
            Send(zed, myUid, "bye");
            Call(zed, FirebaseConstants.Functions.ArchiveAccount, new Dictionary<string, object>());
            var crashes = new List<string>();
            // Output lines starting with "!!" are collected as crashes. Opening the stale
            // notification must end on the messages page after the alert, with none collected.
            Phone.Output += line => { if (line.StartsWith("!!")) crashes.Add(line); };
            Phone.OpenNotification();
            Assert.Equal("User no longer exists.", Phone.WaitForDialog().Message);
            Phone.Answer("Ok");
            Phone.WaitUntil(screen => screen.Page is MessagesPage);
            Assert.Empty(crashes);
        }

        // ------------------------------------------------------------------ rules: the list's sort, search and blocked rooms

        [Theory]
        [InlineData("Recent", "Ann,Cat,Bob")]
        [InlineData("Name A-Z", "Ann,Bob,Cat")]
        [InlineData("Name Z-A", "Cat,Bob,Ann")]
        [InlineData("Horoscope", "Cat,Ann,Bob")]
        public void MessagesList_SortsBy(string option, string names)
        {
            // Choosing "Blocked" first and then the option under test checks that leaving the
            // blocked view brings back the normal list. Dan, whom the user blocked, stays out of
            // every sort. "Recent" gives Ann, Cat, Bob because Ann wrote last and Bob first. The
            // birthdays set in `SignInWithChats` give the horoscope order.
            SignInWithChats();
            Phone.Pick("Sort By", "Blocked");
            Phone.Pick("Sort By", option);
            Assert.Equal(names.Split(','), Items().Select(FirstPart));
        }

        [Theory]
        [InlineData("Recent", "A", "Ann,Cat")]
        [InlineData("Blocked", "da", "Dan")]
        public void MessagesList_SearchesByFirstName(string option, string text, string names)
        {
            SignInWithChats();
            // The search matches the typed text anywhere in the first name, without regard to
            // case. "A" gives Ann and Cat but not Bob, and Dan is left out of "Recent" as blocked.
            // "da" in the blocked view gives Dan.
            Phone.Pick("Sort By", option);
            Phone.Type("Search Matches", text);
            Assert.Equal(names.Split(',', StringSplitOptions.RemoveEmptyEntries), Items().Select(FirstPart));
        }

        [Fact]
        public void BlockedList_RoomBlockedByTheOther_SaysSoAndOffersNoUnblock()
        {
            var (me, myUid) = Me();
            var bob = CreateUser(NewEmail("bob"), "Bob", "Male");
            var room = Send(bob, myUid, "hi from bob");
            // Bob blocks the user before the app starts, without naming a room.
            Call(bob, FirebaseConstants.Functions.BlockUser, new Dictionary<string, object> { ["otherUserId"] = myUid });
            StartSignedIn(me);
            Phone.SwitchTab("Messages");
            // A room blocked by the other side is missing from the normal list and shows in the
            // blocked view with its own status text.
            Assert.Empty(Items());

            Phone.Pick("Sort By", "Blocked");
            Assert.Equal(new[] { "Bob / This user has blocked you" }, Items());
            // Tapping it gives an alert with a single "Ok" choice and no unblock; after answering,
            // no dialog is left. The user's own entry has its blocked flag set.
            Phone.Tap("Bob");
            var alert = Phone.WaitForDialog();
            Assert.Equal("This user has blocked you.", alert.Title);
            Assert.Single(alert.Choices);
            Phone.Answer("Ok");
            Assert.Null(Phone.Screen.Dialog);
            Assert.True((bool)Entry(myUid, room).Data[FirebaseConstants.Blocked]);
        }

        // ------------------------------------------------------------------ rules: documents

        [Theory]
        [InlineData(true, null, "hello")]
        public async Task Chatroom_FromDocument_ShowsWhoBlocked(bool blocked, bool? blockedBySelf, string lastMessage)
        {
            // The time is given in UTC and expected back in local time, so the read must convert
            // it.
            var sent = new DateTime(2024, 3, 4, 5, 6, 7, DateTimeKind.Utc);
            var data = new Dictionary<string, object>
            {
                [FirebaseConstants.Message] = "hello", [FirebaseConstants.Sent] = new Timestamp(sent),
                [FirebaseConstants.OtherUser] = "other-uid", [FirebaseConstants.Blocked] = blocked
            };
            // With `blockedBySelf` null the field is left out of the document, and the model must
            // then report null rather than false.
            if (blockedBySelf != null)
                data[FirebaseConstants.BlockedBySelf] = blockedBySelf.Value;
            // A fresh random owner id in the path keeps this document apart from those of every
            // other test and run.
            var doc = CrossCloudFirestore.Current.Instance.Collection("chatList/u" + Guid.NewGuid().ToString("N") + "/chatrooms").Document("room1");
            await doc.SetAsync(data);

            var room = Chatroom.FromFirebaseData(await doc.GetAsync());
            Assert.Equal(("room1", lastMessage, "other-uid", blocked, blockedBySelf),
                (room.Id, room.LastMessage, room.OtherUser.UserId, room.IsBlocked, room.IsBlockedBySelf));
            Assert.Equal(sent.ToLocalTime(), room.Sent);
        }

        [Theory]
        [InlineData("me-uid", true)]
        [InlineData("other-uid", false)]
        public async Task ChatMessage_FromDocument_IsSelfWhenTheSenderIsTheUser(string sender, bool isSelf)
        {
            // A fresh random room id in the path keeps this message apart from others.
            var doc = CrossCloudFirestore.Current.Instance.Collection("chatrooms/r" + Guid.NewGuid().ToString("N") + "/messages").Document("m1");
            await doc.SetAsync(new Dictionary<string, object>
            {
                [FirebaseConstants.Sender] = sender, [FirebaseConstants.Text] = "hey",
                [FirebaseConstants.Sent] = new Timestamp(DateTime.UtcNow)
            });

            // `IsSelf` must be true only when the stored sender equals the uid passed in: "me-uid"
            // gives true, "other-uid" false.
            var message = ChatMessage.FromFirebaseData(await doc.GetAsync(), "me-uid");
            Assert.Equal((isSelf, sender, "hey", "m1"), (message.IsSelf, message.Sender, message.Message, message.Id));
        }

        // ------------------------------------------------------------------ helpers

        private (string email, string uid) Me()
        {
            // Each call makes a new account named Mia and returns its email for signing in and its
            // uid for server calls.
            var email = NewEmail("mia");
            return (email, CreateUser(email, "Mia"));
        }

        /// <summary>
        /// Ann, Bob and Cat wrote (Bob first, Ann last); Dan's room is blocked by the user.
        /// Signs in and opens the Messages tab.
        /// </summary>
        private void SignInWithChats()
        {
            // Dan writes first and the user then blocks him with no room named. Bob, Cat and Ann
            // write next, in that order, so Ann is the most recent.
            var (me, myUid) = Me();
            var dan = CreateUser(NewEmail("dan"), "Dan", "Male");
            Send(dan, myUid, "from Dan");
            Call(myUid, FirebaseConstants.Functions.BlockUser, new Dictionary<string, object> { ["otherUserId"] = dan });
            Send(CreateUser(NewEmail("bob"), "Bob", "Male", birthday: Noon(1990, 9, 1)), myUid, "from Bob");
            Send(CreateUser(NewEmail("cat"), "Cat", birthday: Noon(1991, 2, 1)), myUid, "from Cat");
            Send(CreateUser(NewEmail("ann"), "Ann", birthday: Noon(1992, 8, 1)), myUid, "from Ann");
            StartSignedIn(me);
            Phone.SwitchTab("Messages");
        }

        private void OpenChat(string name)
        {
            // The tip is answered here so that callers start with the chat itself shown.
            Phone.SwitchTab("Messages");
            Phone.Tap(name);
            Assert.Equal(Tip, Phone.WaitForDialog().Message);
            Phone.Answer("Ok");
        }

        private void WaitForToken(string uid)
        {
            // Waits until the document exists and its token equals this device's current token. A
            // document left with another token does not count.
            Phone.WaitUntil(_ => Doc("pushTokens", uid) is var d && d.Exists &&
                                 Equals(d.Data["token"], CrossFirebasePushNotification.Current.Token));
        }

        /// <summary>
        /// Labels of the list rows only, in screen order.
        /// </summary>
        private string[] Items() =>
            Phone.Screen.Controls.Where(c => c.Kind == ControlKind.Item).Select(c => c.Label).ToArray();

        /// <summary>
        /// The part of a row's label before " / ", the name in the chat list and the message text
        /// in a chat.
        /// </summary>
        private static string FirstPart(string label) => label.Split(" / ")[0];

        /// <summary>
        /// Midday UTC keeps the calendar day unchanged after conversion to any local offset within
        /// twelve hours.
        /// </summary>
        private static DateTime Noon(int year, int month, int day) => new DateTime(year, month, day, 12, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Sends as `from` to `to` and returns the room id from the function's result; the same
        /// room id is used for reports and document lookups.
        /// </summary>
        private static string Send(string from, string to, string text) =>
            (string)Call(from, FirebaseConstants.Functions.SendNewMessage,
                new Dictionary<string, object> { ["receiverId"] = to, ["message"] = text })[FirebaseConstants.RoomId];

        /// <summary>
        /// Blocks until the server function returns and casts its result to a dictionary, so a
        /// function with no dictionary result fails the cast.
        /// </summary>
        private static Dictionary<string, object> Call(string uid, string function, Dictionary<string, object> data) =>
            (Dictionary<string, object>)FirebaseServer.CallFunctionAs(uid, function, data).GetAwaiter().GetResult();

        private static IDocumentSnapshot Doc(string collection, string id) =>
            CrossCloudFirestore.Current.Instance.Collection(collection).Document(id).GetAsync().GetAwaiter().GetResult();

        /// <summary>
        /// The chat list entry that `owner` holds for `room`, where the blocked flags and last
        /// message live.
        /// </summary>
        private static IDocumentSnapshot Entry(string owner, string room) => Doc($"chatList/{owner}/chatrooms", room);

        /// <summary>
        /// All messages in the room, oldest first by sent time.
        /// </summary>
        private static List<IDocumentSnapshot> Messages(string room) =>
            CrossCloudFirestore.Current.Instance.Collection($"chatrooms/{room}/messages").OrderBy(FirebaseConstants.Sent)
                .GetAsync().GetAwaiter().GetResult().Documents.ToList();
    }
}
