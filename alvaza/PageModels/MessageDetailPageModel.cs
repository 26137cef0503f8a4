/*
 * Drives a one-to-one chat screen. It opens a conversation either from a chat room or from a
 * user's profile, loads recent messages, and pages in older ones as the list scrolls toward the
 * top. Sent text appears locally before the server replies. The room id set in Init decides every
 * later lookup: when it is set, loading, paging and block checks go by room, otherwise by the
 * other user's id. Init must run before the commands are used, since it fills OtherUser and
 * roomId. Each bindable property raises a change notification only when its value actually
 * changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using DynamicData;
using FreshMvvm;
using alvaza.Models;
using alvaza.Models.Requests;
using alvaza.Services;
using ReactiveUI;
using Rg.Plugins.Popup.Services;
using alvaza.ViewModels.Popups;
using alvaza.Views.Popups;
using Xamarin.Forms;
using System.Threading.Tasks;
using alvaza.Helpers;

namespace alvaza.PageModels
{
    public class MessageDetailPageModel : BasePageModel
    {
        /// <summary>
        /// Starts empty so the view can bind before loading; HandleScrolled later swaps in a new
        /// sorted collection through the Messages setter.
        /// </summary>
        ObservableCollection<ChatMessage> _messages = new ObservableCollection<ChatMessage>();

        ReactiveCommand<Unit, Unit> _chatroomInfoCommand;
        public ReactiveCommand<Unit, Unit> ChatroomInfoCommand
        {
            get => _chatroomInfoCommand;
            private set
            {
                if (Equals(ChatroomInfoCommand, value))
                    return;
                _chatroomInfoCommand = value;
                this.RaisePropertyChanged();
            }
        }

        ReactiveCommand<ItemsViewScrolledEventArgs,Unit> _scrolledCommand;
        public ReactiveCommand<ItemsViewScrolledEventArgs,Unit> ScrolledCommand
        {
            get => _scrolledCommand;
            private set
            {
                if (Equals(ScrolledCommand, value))
                    return;
                _scrolledCommand = value;
                this.RaisePropertyChanged();
            }
        }

        ReactiveCommand<string, Unit> _sendEmojiCommand;
        public ReactiveCommand<string, Unit> SendEmojiCommand
        {
            get => _sendEmojiCommand;
            private set
            {
                if (Equals(SendEmojiCommand, value))
                    return;
                _sendEmojiCommand = value;
                this.RaisePropertyChanged();
            }
        }

        ReactiveCommand<Unit, Unit> _sendMessageCommand;
        public ReactiveCommand<Unit, Unit> SendMessageCommand
        {
            get => _sendMessageCommand;
            private set
            {
                if (Equals(SendMessageCommand, value))
                    return;
                _sendMessageCommand = value;
                this.RaisePropertyChanged();
            }
        }

        public ObservableCollection<ChatMessage> Messages
        {
            get => _messages;
            set
            {
                if (Equals(Messages, value))
                    return;
                _messages = value;
                this.RaisePropertyChanged();
            }
        }

        UserSmall _otherUser;
        public UserSmall OtherUser
        {
            get => _otherUser;
            set
            {
                if (Equals(_otherUser, value))
                    return;
                _otherUser = value;
                this.RaisePropertyChanged();
            }
        }

        UserSmall _selfProfile;
        public UserSmall SelfProfile
        {
            get => _selfProfile;
            set
            {
                if (Equals(_selfProfile, value))
                    return;
                _selfProfile = value;
                this.RaisePropertyChanged();
            }
        }

        string _newMessageText;
        public string NewMessageText
        {
            get => _newMessageText;
            set
            {
                if (string.Equals(_newMessageText, value, StringComparison.Ordinal))
                    return;
                _newMessageText = value;
                this.RaisePropertyChanged();
            }
        }

        bool _isLoading = true;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value)
                    return;
                _isLoading = value;
                this.RaisePropertyChanged();
            }
        }

        bool _isLoadingMoreItems;
        public bool IsLoadingMoreItems
        {
            get => _isLoadingMoreItems;
            set
            {
                if (_isLoadingMoreItems == value)
                    return;
                _isLoadingMoreItems = value;
                this.RaisePropertyChanged();
            }
        }

        string roomId;
        MessageService MessageService;
        UserService UserService;

        /// <summary>
        /// The services are kept for all later calls, and each command wraps one of the methods
        /// below.
        /// </summary>
        public MessageDetailPageModel(MessageService messageService, UserService userService)
        {
            MessageService = messageService;
            UserService = userService;

            ChatroomInfoCommand = ReactiveCommand.CreateFromTask(ShowInfoPopup);
            // The scroll command receives the list's scroll event arguments so HandleScrolled can
            // read the first visible index.
            ScrolledCommand = ReactiveCommand.CreateFromTask<ItemsViewScrolledEventArgs>(HandleScrolled);
            // The emoji command runs synchronously; it only fills the text box and sends nothing.
            SendEmojiCommand = ReactiveCommand.Create<string>((type) => SendEmoji(type));
            SendMessageCommand = ReactiveCommand.CreateFromTask(SendMessage);
        }

        public override async void Init(object initData)
        {
            base.Init(initData);

            // A Chatroom gives both the room id and the other user, who may arrive with only an id
            // and no name loaded.
            if (initData is Chatroom room)
            {
                OtherUser = room.OtherUser;

                if (string.IsNullOrEmpty(OtherUser.FirstName))
                {
                    OtherUser = await UserService.GetUserSmall(OtherUser.UserId);
                    // A null result means the user is gone: an error is shown and the page is
                    // popped without running the rest of Init.
                    if (OtherUser == null)
                    {
                        await DisplayErrorAlert("User no longer exists.");
                        await CoreMethods.PopPageModel(false, true);
                        return;
                    }
                }

                roomId = room.Id;
                // Subscribe starts the command without awaiting it, so Init goes on to the tip alert
                // while messages are still loading.
                ReactiveCommand.CreateFromTask<string>(LoadMessages).Execute(roomId).Subscribe();
            }

            else if (initData is UserProfile profile)
            {
                // A profile opens a chat with no known room, so roomId stays empty and every later
                // call goes by user id.
                OtherUser = new UserSmall()
                {
                    Avatar = profile.Avatar,
                    Birthday = profile.Birthday,
                    College = profile.College,
                    Employeer = profile.Employeer,
                    FirstName = profile.FirstName,
                    Job = profile.Job,
                    UserId = profile.UserId
                };

                // Execute with no argument passes null as the room id, which makes LoadMessages
                // fetch messages by user.
                ReactiveCommand.CreateFromTask<string>(LoadMessages).Execute().Subscribe();
            }

            // The block tip is shown only once; the flag is stored after the alert is dismissed.
            if(!Utils.HasShownHowToBlockUserOnMessageDetailPage())
            {
                await CoreMethods.DisplayAlert("", "You can block users by hitting the info button in the top right.","Ok");
                Utils.SetHasShowHowToBlockUserOnMessageDetailPage();
            }
        }

        /// <summary>
        /// The roomId parameter hides the field; for a room it holds the same value, for a profile
        /// it is null.
        /// </summary>
        async Task LoadMessages(string roomId)
        {
            IsLoading = true;
            SelfProfile = await UserService.GetUserSmall();

            // If blocked, IsBlocked has already shown the alert and popped the page; IsLoading is
            // left true, which keeps HandleScrolled from paging.
            if (await IsBlocked())
            {
                return;
            }

            // Make sure our user is set to get avatar and name info
            if (string.IsNullOrEmpty(OtherUser.ProfileNameAge))
            {
                OtherUser = await UserService.GetUserSmall(OtherUser.UserId);
            }

            if (string.IsNullOrEmpty(roomId))
            {
                // The fetched messages are appended to the existing collection rather than
                // replacing it.
                Messages.AddRange(await MessageService.GetRecentMessagesWithUser(OtherUser.UserId));
            }
            else
            {
                Messages.AddRange(await MessageService.GetRecentMessagesForRoom(roomId));
            }

            // Reached only when the conversation is not blocked, so paging is enabled only after a
            // full load.
            IsLoading = false;
        }

        async Task ShowInfoPopup()
        {
            var popup = new MessageDetailPopup(new MessageDetailPopupViewModel(CoreMethods, OtherUser,roomId));
            await PopupNavigation.Instance.PushAsync(popup);
        }

        /// <summary>
        /// Both flags guard against overlapping loads: scroll events keep firing while a fetch is
        /// awaited, and without IsLoadingMoreItems each one would start another request.
        /// </summary>
        async Task HandleScrolled(ItemsViewScrolledEventArgs args)
        {
            if (IsLoading)
                return;

            if (IsLoadingMoreItems)
            {
                return;
            }

            // We want to retrieve more items if we've scrolled within 20 items of the top.
            if (args.FirstVisibleItemIndex <= 20)
            {
                // With the first visible item at index 15 the check passes and a fetch starts; at
                // index 21 nothing happens. The flag is set before the await so later scroll
                // events return early.
                IsLoadingMoreItems = true;

                if (!string.IsNullOrEmpty(roomId))
                {
                    // AddRange with index 0 inserts the older batch at the front of the list.
                    Messages.AddRange(await MessageService.GetOlderMessagesForRoom(roomId), 0);
                }
                else
                {
                    Messages.AddRange(await MessageService.GetOlderMessagesWithUser(OtherUser.UserId), 0);
                }

                // Sorting by Sent restores time order whatever order the service returned, and
                // assigning a new collection raises a Messages change so the view rebinds to it.
                Messages = new ObservableCollection<ChatMessage>(Messages.OrderBy(m => m.Sent));
                IsLoadingMoreItems = false;
            }
        }

        void SendEmoji(string type)
        {
            // Any other type leaves NewMessageText unchanged.
            switch (type)
            {
                case "beer":
                    NewMessageText = "First drink on me? 🍻";
                    break;
                case "pizza":
                    NewMessageText = "Down to grab a bite? 🍕";
                    break;
                case "smoke":
                    NewMessageText = "Smoke Up? 🚬";
                    break;
            }
        }

        async Task SendMessage()
        {
            // Empty or blank text sends nothing and leaves the box as it is.
            if (string.IsNullOrWhiteSpace(NewMessageText))
                return;

            if (await IsBlocked())
            {
                return;
            }

            // The request carries the text as typed, while the local copy below is trimmed; RoomId
            // is null when the chat was opened from a profile.
            var request = new SendChatRequest()
            {
                SenderUsername = SelfProfile.FirstName,
                Message = NewMessageText,
                ReceiverId = OtherUser.UserId,
                RoomId = roomId
            };

            // The local message has an empty Id and the device's local time, since it is built
            // before the server answers.
            var message = new ChatMessage()
            {
                IsSelf = true,
                Id = "",
                Message = NewMessageText.Trim(),
                Sender = SelfProfile.UserId,
                Sent = DateTime.Now
            };

            // The message is added and the box cleared before the network call so it appears at
            // once; on failure the same instance is removed below.
            Messages.Add(message);
            NewMessageText = "";

            var response = await MessageService.SendMessage(request);
            if (!response.IsSuccessful)
            {
                Messages.Remove(message);
                // The typed text is not restored, so a failed message must be retyped.
                await DisplayErrorAlert(response.ErrorMessage);
            }
        }

        /// <summary>
        /// Picks the room or user check by whether roomId is set. When blocked, it shows the alert
        /// and pops the page itself, so callers only need to stop.
        /// </summary>
        async Task<bool> IsBlocked()
        {
            bool isBlocked = false;
            if(string.IsNullOrEmpty(roomId))
            {
                isBlocked = await MessageService.IsUserBlocked(OtherUser.UserId);
            }
            else
            {
                isBlocked = await MessageService.IsRoomBlocked(roomId);
            }
            
            if (isBlocked)
            {
                await DisplayErrorAlert("This conversation has been blocked");
                await CoreMethods.PopPageModel(false, true);
            }

            return isBlocked;
        }
    }
}
