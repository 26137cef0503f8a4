/*
 * Drives the messages list. It loads the user's chatrooms and their blocked chatrooms through
 * MessageService and keeps each as a full in-memory list. The bound ObservableCollection,
 * Chatrooms, is rebuilt from one of those lists. The sort option chooses which list is shown and
 * in what order; changing it clears the search text and rebuilds the view, and the search filter
 * rebuilds it again from the full list. Each appearance of the page reloads both lists from their
 * start, and reaching the list threshold appends the next page to the active list. Selecting a
 * room opens its conversation, or in the blocked view offers to unblock it, and context actions
 * block or report the other user.
 */
using alvaza.Helpers;
using alvaza.Models;
using alvaza.Models.Requests;
using alvaza.Models.Responses;
using alvaza.Services;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using DynamicData;
using FreshMvvm;

namespace alvaza.PageModels
{
    public class MessagesPageModel : BasePageModel
    {

        #region IndividualCommand Properties  
        /// <summary>  
        /// Command for search text changed
        /// </summary>  
        public ReactiveCommand<Xamarin.Forms.TextChangedEventArgs, Unit> SearchTextChangedCommand
        {
            get { return _searchTextChangedCommand; }
            // Each command is assigned once in the constructor; the equality check skips the
            // change notification if the same instance is assigned again.
            private set
            {
                if (object.Equals(SearchTextChangedCommand, value))
                {
                    return;
                }

                _searchTextChangedCommand = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>  
        /// Command for refreshing all data
        /// </summary>  
        public ReactiveCommand<Unit, Unit> RefreshCommand
        {
            get { return _refreshCommand; }
            private set
            {
                if (object.Equals(RefreshCommand, value))
                {
                    return;
                }

                _refreshCommand = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>  
        /// Command for user reaching threshold
        /// </summary>  
        public ReactiveCommand<Unit, Unit> ThresholdReachedCommand
        {
            get { return _thresholdReachedCommand; }
            private set
            {
                if (object.Equals(ThresholdReachedCommand, value))
                {
                    return;
                }

                _thresholdReachedCommand = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Takes the tapped Chatroom as its parameter; HandleChatroomSelected behaves differently
        /// in the blocked view and in the other views.
        /// </summary>
        public ReactiveCommand<Chatroom, Unit> ChatroomSelectedCommand
        {
            get { return _chatroomSelectedCommand; }
            private set
            {
                if (object.Equals(ChatroomSelectedCommand, value))
                {
                    return;
                }

                _chatroomSelectedCommand = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Context-menu action; the Chatroom parameter supplies both the other user's id and the
        /// room id sent with the report.
        /// </summary>
        public ReactiveCommand<Chatroom, Unit> ReportCommand
        {
            get { return _reportCommand; }
            private set
            {
                if (object.Equals(ReportCommand, value))
                {
                    return;
                }

                _reportCommand = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Context-menu action that asks for confirmation before blocking, then reloads both lists
        /// if the service reports success.
        /// </summary>
        public ReactiveCommand<Chatroom, Unit> BlockCommand
        {
            get { return _blockCommand; }
            private set
            {
                if (object.Equals(BlockCommand, value))
                {
                    return;
                }

                _blockCommand = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        #region Individual Property Set/Get 
        /// <summary>  
        /// Gets or sets the search text
        /// </summary>  
        public string SearchText
        {
            get
            {
                return _searchText;
            }
            // Setting this only stores the text and notifies; filtering happens when
            // SearchTextChangedCommand runs, and that reads this property rather than the event
            // arguments.
            set
            {
                // If the value has not changed, we just return  
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _searchText = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>  
        /// Gets or sets the message sort options
        /// </summary>  
        public List<string> MessageSortOptions
        {
            get
            {
                return _messageSortOptions;
            }
            // Starts as Constants.MessageSortOptions, and the constructor takes its first entry as
            // the default, so the list must not be empty.
            set
            {
                // If the value has not changed, we just return  
                if (object.Equals(MessageSortOptions, value))
                {
                    return;
                }
                _messageSortOptions = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>  
        /// Gets or sets the selected sort option
        /// </summary>  
        public string SelectedSortOption
        {
            get
            {
                return selectedSortOption;
            }
            // The WhenAnyValue subscription in the constructor observes each change and calls
            // SortChatRooms with the new value. The strings compared there ("Recent", "Name A-Z",
            // "Name Z-A", "Horoscope", "Blocked") must match the option list exactly, because the
            // comparison is ordinal.
            set
            {
                // If the value has not changed, we just return  
                if (string.Equals(selectedSortOption, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.RaiseAndSetIfChanged(ref selectedSortOption, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>  
        /// Gets or sets the is refreshing
        /// </summary>  
        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }
            // Reset only at the end of RefreshData, after both lists have been reloaded.
            set
            {
                // If the value has not changed, we just return  
                if (_isRefreshing == value)
                {
                    return;
                }
                _isRefreshing = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>  
        /// Gets or sets the is loading for initial load
        /// </summary>  
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            // True while RefreshData replaces the lists; while it is set, LoadMoreItems will not
            // page, so a page cannot be added to a list that is about to be replaced.
            set
            {
                // If the value has not changed, we just return  
                if (_isLoading == value)
                {
                    return;
                }
                _isLoading = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>  
        /// Gets or sets the is loading fro more items (pagination)
        /// </summary>  
        public bool IsLoadingMoreItems
        {
            get
            {
                return _isLoadingMoreItems;
            }
            // Guards against overlapping page loads when the threshold is reached again before the
            // previous page has returned.
            set
            {
                // If the value has not changed, we just return  
                if (_isLoadingMoreItems == value)
                {
                    return;
                }
                _isLoadingMoreItems = value;
                RaisePropertyChanged();
            }
        }


        /// <summary>  
        /// Gets or sets the Chatrooms for the list
        /// </summary>  
        public ObservableCollection<Chatroom> Chatrooms
        {
            get
            {
                return _shownChatrooms;
            }
            // Search and sort replace this collection wholesale instead of editing it, so each
            // rebuild raises one property notification; only paging appends to the existing
            // instance.
            set
            {
                // If the value has not changed, we just return  
                if (object.Equals(Chatrooms, value))
                {
                    return;
                }
                _shownChatrooms = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>  
        /// Gets or sets the selected item in the list
        /// </summary>  
        public Chatroom SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // If the value has not changed, we just return  
                if (object.Equals(_selectedItem, value))
                {
                    return;
                }
                _selectedItem = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Full, unfiltered list of normal chatrooms loaded so far, and the source that every
        /// search and sort rebuild starts from. Paging grows it in place with AddRange.
        /// </summary>
        private List<Chatroom> _chatrooms
        {
            get
            {
                return chatrooms;
            }
            set
            {
                // If the value has not changed, we just return  
                if (object.Equals(_chatrooms, value))
                {
                    return;
                }
                chatrooms = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Full list of blocked chatrooms loaded so far, shown when the sort option is "Blocked";
        /// it is kept apart from the normal list, so switching views needs no reload.
        /// </summary>
        private List<Chatroom> _blockedChatrooms
        {
            get
            {
                return blockedChatrooms;
            }
            set
            {
                // If the value has not changed, we just return  
                if (object.Equals(_blockedChatrooms, value))
                {
                    return;
                }
                blockedChatrooms = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Instance Variables
        MessageService MessageService;

        ReactiveCommand<Xamarin.Forms.TextChangedEventArgs, Unit> _searchTextChangedCommand;
        ReactiveCommand<Unit, Unit> _refreshCommand;
        ReactiveCommand<Unit, Unit> _thresholdReachedCommand;

        ReactiveCommand<Chatroom, Unit> _chatroomSelectedCommand;
        ReactiveCommand<Chatroom, Unit> _reportCommand;
        ReactiveCommand<Chatroom, Unit> _blockCommand;

        string _searchText;
        List<string> _messageSortOptions = Constants.MessageSortOptions;
        string selectedSortOption;

        bool _isRefreshing;
        bool _isLoading;
        bool _isLoadingMoreItems;

        /// <summary>
        /// Starts empty so the view has a collection to bind to before the first load finishes.
        /// </summary>
        ObservableCollection<Chatroom> _shownChatrooms = new ObservableCollection<Chatroom>();

        Chatroom _selectedItem;

        List<Chatroom> chatrooms = new List<Chatroom>();
        List<Chatroom> blockedChatrooms = new List<Chatroom>();
        #endregion

        #region Constructors  
        /// <summary>  
        /// Initializes a new instance of the <see cref="MessagesPageModel" /> class.  
        /// </summary>  
        public MessagesPageModel(MessageService messageService)
        {
            MessageService = messageService;

            // The event arguments are passed to SearchTextChanged but not used; filtering relies
            // on the bound SearchText.
            SearchTextChangedCommand = ReactiveCommand.Create<Xamarin.Forms.TextChangedEventArgs>(SearchTextChanged);

            RefreshCommand = ReactiveCommand.CreateFromTask(RefreshData);
            ThresholdReachedCommand = ReactiveCommand.CreateFromTask(LoadMoreItems);

            ChatroomSelectedCommand = ReactiveCommand.CreateFromTask<Chatroom>(HandleChatroomSelected);
            BlockCommand = ReactiveCommand.CreateFromTask<Chatroom>(Block);
            ReportCommand = ReactiveCommand.CreateFromTask<Chatroom>(Report);

            // First throws if the option list is empty. WhenAnyValue emits the current value when
            // subscribed, so SortChatRooms runs once right away with this default, on lists that
            // are still empty.
            SelectedSortOption = MessageSortOptions.First();
            this.WhenAnyValue(pm => pm.SelectedSortOption).Subscribe(SortChatRooms);
        }
        #endregion
        /// <summary>
        /// Runs on every appearance, including a return from a pushed conversation. Each time, both
        /// lists are reloaded from their first page and the search text is cleared, while the
        /// chosen sort option is kept.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            await RefreshData();
        }

        #region Data Loading
        private async Task RefreshData()
        {
            IsLoading = true;

            // Emptied first so stale rows are not shown while the requests are in flight.
            Chatrooms = new ObservableCollection<Chatroom>();

            // Both lists are reloaded from their first page, which discards any pages appended
            // earlier. Each result is copied into a new List so later AddRange calls grow a list
            // this class owns.
            var result = await MessageService.GetStartOfChatRoomList();
            _chatrooms = new List<Chatroom>(result);

            result = await MessageService.GetStartOfBlockedList();
            _blockedChatrooms = new List<Chatroom>(result);

            // Rebuilds the view for the current option, which also clears any search text.
            SortChatRooms(SelectedSortOption);

            IsLoading = false;
            IsRefreshing = false;
        }

        private async Task LoadMoreItems()
        {
            // A threshold hit during a full reload or another page load is dropped, not queued.
            if (IsLoading || IsLoadingMoreItems)
            {
                return;
            }
            IsLoadingMoreItems = true;

            // The target list is chosen from the sort option when paging starts, and the page is
            // always stored in that list, even if the view changes while it loads.
            if (selectedSortOption == "Blocked")
            {
                var loadedItems = await MessageService.GetMoreBlockedMessages();
                _blockedChatrooms.AddRange(loadedItems);
                // New items are appended to the end as returned. They are not re-sorted and not
                // filtered by the current SearchText, so after paging the list can be out of the
                // chosen order or include non-matching rows until the next search or sort. A page
                // that arrives after the sort option changed is shown only by the next rebuild.
                if (SelectedSortOption == "Blocked")
                {
                    Chatrooms.AddRange(loadedItems);
                }
            }
            else
            {
                // Copied into a List so the same items can be appended to both the full list and
                // the displayed collection.
                var loadedItems = new List<Chatroom>(await MessageService.GetMoreChatrooms());
                _chatrooms.AddRange(loadedItems);
                if (SelectedSortOption != "Blocked")
                {
                    Chatrooms.AddRange(loadedItems);
                }
            }

            IsLoadingMoreItems = false;
        }
        #endregion

        #region Search Methods
        /// <summary>
        /// Rebuilds Chatrooms from the full list for the active view. Empty or null text shows
        /// every room. Otherwise a room is kept when the other user's first name contains the text,
        /// with both lower-cased first, so "an" matches "Dana". The result keeps the full list's
        /// loaded order, not the chosen sort.
        /// </summary>
        private void SearchTextChanged(Xamarin.Forms.TextChangedEventArgs args)
        {
            if (SelectedSortOption == "Blocked")
            {
                if (string.IsNullOrEmpty(SearchText))
                {
                    Chatrooms = new ObservableCollection<Chatroom>(_blockedChatrooms);
                }
                else
                {
                    Chatrooms = new ObservableCollection<Chatroom>(_blockedChatrooms.Where(m => m.OtherUser.FirstName.ToLower().Contains(SearchText.ToLower())));
                }
            }
            else
            {
                if (string.IsNullOrEmpty(SearchText))
                {
                    Chatrooms = new ObservableCollection<Chatroom>(_chatrooms);
                }
                else
                {
                    Chatrooms = new ObservableCollection<Chatroom>(_chatrooms.Where(m => m.OtherUser.FirstName.ToLower().Contains(SearchText.ToLower())));
                }
            }
        }

        /// <summary>
        /// Clears the search, rebuilds the unfiltered view through SearchTextChanged, then orders
        /// that copy. "Recent" puts a room sent later before one sent earlier. The name options
        /// order by the other user's first name, and "Horoscope" orders by the horoscope's name.
        /// "Blocked" shows the blocked list in loaded order, and an option not listed here leaves
        /// the unfiltered view in loaded order.
        /// </summary>
        private void SortChatRooms(string sortOrder)
        {
            // Setting SearchText to empty notifies but does not filter; the explicit call does the
            // filtering, and it passes null because the arguments are never read.
            SearchText = "";
            SearchTextChanged(null);

            if (sortOrder == "Recent")
            {
                Chatrooms = new ObservableCollection<Chatroom>(Chatrooms.OrderByDescending(c => c.Sent));
            }
            else if (sortOrder == "Name A-Z")
            {
                Chatrooms = new ObservableCollection<Chatroom>(Chatrooms.OrderBy(c => c.OtherUser.FirstName));
            }
            else if (sortOrder == "Name Z-A")
            {
                Chatrooms = new ObservableCollection<Chatroom>(Chatrooms.OrderByDescending(c => c.OtherUser.FirstName));
            }
            else if (sortOrder == "Horoscope")
            {
                Chatrooms = new ObservableCollection<Chatroom>(Chatrooms.OrderBy(c => c.OtherUser.Horoscope.Name));
            }
            else if (sortOrder == "Blocked")
            {
                Chatrooms = new ObservableCollection<Chatroom>(_blockedChatrooms);
            }
        }
        #endregion


        #region Chatroom Selection
        /// <summary>
        /// A null parameter is ignored.
        /// </summary>
        private async Task HandleChatroomSelected(Chatroom chatroom)
        {
            if (chatroom == null)
            {
                return;
            }
            // Clears the bound selection so that selecting the same room again counts as a change.
            this.SelectedItem = null;

            // In the normal views the Chatroom itself is the init data for the conversation page.
            if (SelectedSortOption != "Blocked")
            {
                await CoreMethods.PushPageModel<MessageDetailPageModel>(chatroom, animate: true);
            }
            else
            {
                // IsBlockedBySelf being false means the other user made the block, so there is
                // nothing to undo here; true or no value falls through to the unblock prompt.
                if (chatroom.IsBlockedBySelf.HasValue)
                {
                    if (!(bool)chatroom.IsBlockedBySelf)
                    {
                        await CoreMethods.DisplayAlert("This user has blocked you.", null, "Ok");
                        return;
                    }
                }

                var confirmed = await CoreMethods.DisplayAlert("You have blocked this user", "Would you like to unblock this user?", "Yes", "No");
                if (!confirmed)
                {
                    return;
                }

                await ShowLoading("Unblocking user");

                // The room id is sent along with the other user's id.
                var unblockRequest = new BlockUserRequest()
                {
                    OtherUserId = chatroom.OtherUser.UserId,
                    RoomId = chatroom.Id
                };
                var result = await MessageService.UnblockUser(unblockRequest);

                // The loading overlay is hidden before either outcome alert is shown.
                await HideLoading();

                if (!result.IsSuccessful)
                {
                    await DisplayErrorAlert(result.ErrorMessage);
                }
                else
                {
                    await CoreMethods.DisplayAlert("You have successfully unblocked " + chatroom.OtherUser.FirstName, null, "Ok");
                    // Reloads both lists from their first page, which also resets any paging done
                    // so far.
                    await RefreshData();
                }
            }
        }
        #endregion

        #region Context Menu Methods

        /// <summary>
        /// Resolves the reporting service from the container at call time instead of taking it in
        /// the constructor, and passes the room id along with the other user's id.
        /// </summary>
        private async Task Report(Chatroom chatroom)
        {
            var reportingService = FreshIOC.Container.Resolve<ReportingService>();
            await reportingService.SubmitUserReport(chatroom.OtherUser.UserId, chatroom.Id);
        }

        /// <summary>
        /// Asks for confirmation first, and cancelling returns before any request is sent. On
        /// success both lists are reloaded; on failure the service's error message is shown and
        /// nothing is reloaded.
        /// </summary>
        private async Task Block(Chatroom chatroom)
        {
            var confirmed = await CoreMethods.DisplayAlert("Are you sure?", "Are you sure you want to block this user", "Yes", "Cancel");

            if (!confirmed)
            {
                return;
            }

            await ShowLoading("Blocking User...");
            var blockRequest = new BlockUserRequest()
            {
                OtherUserId = chatroom.OtherUser.UserId,
                RoomId = chatroom.Id
            };
            var result = await MessageService.BlockUser(blockRequest);
            await HideLoading();

            if (result.IsSuccessful)
            {
                await CoreMethods.DisplayAlert("Success", "You have successfully blocked this user", "Ok");
                await RefreshData();
            }
            else
            {
                await DisplayErrorAlert(result.ErrorMessage);
            }
        }
        #endregion

    }

}
