/*
 * Shows another user's profile, loaded in Init from the navigation data, together with the actions
 * available on it. Init takes the user id from either of two init data types. If no profile comes
 * back, it shows an error and pops the page; otherwise it asks MessageService whether this user is
 * blocked. IsUserBlocked and BlockButtonText are kept in step, so one command switches between
 * blocking and unblocking. Other commands open social accounts, start a conversation with the
 * profile as init data, report the user, or open a photo in PhotoDetailPageModel, which turns a
 * URL string into an image source.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using System.Linq;
using FreshMvvm;
using alvaza.Models;
using alvaza.Services;
using alvaza.Models.Requests;

namespace alvaza.PageModels
{
    public class OtherProfilePageModel : BasePageModel
    {

        #region IndividualCommand Properties  
        /// <summary>  
        /// Command for social media selectection
        /// </summary>  
        public ReactiveCommand<string, Unit> SocialMediaCommand
        {
            get { return _socialMediaCommand; }
            private set
            {
                if (object.Equals(SocialMediaCommand, value))
                {
                    return;
                }

                _socialMediaCommand = value;
                RaisePropertyChanged();
            }
        }

        public ReactiveCommand<Unit, Unit> SendMessageCommand
        {
            get { return _sendMessageCommand; }
            private set
            {
                if (object.Equals(SendMessageCommand, value))
                {
                    return;
                }

                _sendMessageCommand = value;
                RaisePropertyChanged();
            }
        }

        public ReactiveCommand<Unit, Unit> BlockUserCommand
        {
            get { return _blockUserCommand; }
            private set
            {
                if (object.Equals(BlockUserCommand, value))
                {
                    return;
                }

                _blockUserCommand = value;
                RaisePropertyChanged();
            }
        }

        public ReactiveCommand<Unit, Unit> ReportUserCommand
        {
            get { return _reportUserCommand; }
            private set
            {
                if (object.Equals(ReportUserCommand, value))
                {
                    return;
                }

                _reportUserCommand = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Takes the selected image URL; HandlePhotoSelected ignores blank values.
        /// </summary>
        public ReactiveCommand<string, Unit> PhotoSelectedCommand
        {
            get { return _photoSelectedCommand; }
            private set
            {
                if (object.Equals(PhotoSelectedCommand, value))
                {
                    return;
                }

                _photoSelectedCommand = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Individual Property Set/Get 

        string blockButtonText = "Block User";
        /// <summary>
        /// Follows IsUserBlocked: "Unblock User" when the user is blocked and "Block User"
        /// otherwise. Init and BlockUser always set the two together.
        /// </summary>
        public string BlockButtonText
        {
            get
            {
                return blockButtonText;
            }
            set
            {
                // If the value has not changed, we just return  
                if (string.Equals(blockButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }
                blockButtonText = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>  
        /// Gets or sets the selected item from the list
        /// </summary>  
        public string SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            // Bound photo selection; HandlePhotoSelected resets it to null after navigating so the
            // same photo can be chosen again.
            set
            {
                // If the value has not changed, we just return  
                if (string.Equals(_selectedItem, value, StringComparison.Ordinal))
                {
                    return;
                }
                _selectedItem = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>  
        /// Gets or sets the user profile
        /// </summary>  
        public UserProfile Profile
        {
            get
            {
                return _profile;
            }
            set
            {
                // If the value has not changed, we just return  
                if (object.Equals(Profile, value))
                {
                    return;
                }
                _profile = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>  
        /// Gets or sets whether the user is blocked
        /// </summary>  
        public bool IsUserBlocked
        {
            get
            {
                return isUserBlocked;
            }
            // Starts false and is read from MessageService once the profile has loaded; BlockUser
            // changes it only after a successful request.
            set
            {
                // If the value has not changed, we just return  
                if (isUserBlocked == value)
                {
                    return;
                }
                isUserBlocked = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        #region Instance Variables
        UserService UserService;
        MessageService MessageService;

        ReactiveCommand<string, Unit> _socialMediaCommand;
        ReactiveCommand<Unit, Unit> _sendMessageCommand;
        ReactiveCommand<Unit, Unit> _blockUserCommand;
        ReactiveCommand<Unit, Unit> _reportUserCommand;
        ReactiveCommand<string, Unit> _photoSelectedCommand;

        string _selectedItem;
        UserProfile _profile;

        bool isUserBlocked = false;
        #endregion

        #region Constructors  
        /// <summary>  
        /// Initializes a new instance of the <see cref="OtherProfilePageModel" /> class.  
        /// </summary>  
        public OtherProfilePageModel(UserService userService, MessageService messageService)
        {
            UserService = userService;
            MessageService = messageService;

            // Profile is read when the command runs; before Init has loaded a profile the command
            // does nothing.
            SocialMediaCommand = ReactiveCommand.CreateFromTask<string>(async (type) =>
            {
                if (Profile != null)
                {
                    await Profile.SocialAccounts.DisplayProfile(type);
                }
            });

            // Profile is read when the command runs and passed to the conversation page as init
            // data; it stays null until Init's profile request completes.
            SendMessageCommand = ReactiveCommand.CreateFromTask(async () => await CoreMethods.PushPageModel<MessageDetailPageModel>(Profile, animate: true));

            BlockUserCommand = ReactiveCommand.CreateFromTask(BlockUser);
            ReportUserCommand = ReactiveCommand.CreateFromTask(ReportUser);
            PhotoSelectedCommand = ReactiveCommand.CreateFromTask<string>(HandlePhotoSelected);
        }
        #endregion

        /// <summary>
        /// Because this is async void, navigation does not wait for the profile, so the page can
        /// show and its commands can run before Profile is set.
        /// </summary>
        public async override void Init(object initData)
        {
            base.Init(initData);

            // Both accepted init types carry a user id; any other init data, including null,
            // leaves Profile unset and leads to the error below.
            if (initData is UserSmall user)
            {
                this.Profile = await UserService.GetUserProfile(user.UserId);
            }
            else if (initData is UserSmallAndLocation andLocation)
            {
                this.Profile = await UserService.GetUserProfile(andLocation.User.UserId);
            }

            // Also covers a lookup that returns no profile; the error alert is awaited before the
            // page is popped.
            if (Profile == null)
            {
                await this.DisplayErrorAlert("This user no longer exists.");
                await this.CoreMethods.PopPageModel(animate: true);
                return;
            }

            // Only the blocked case needs new button text, since the default is already "Block
            // User".
            IsUserBlocked = await MessageService.IsUserBlocked(Profile.UserId);
            if (IsUserBlocked)
            {
                IsUserBlocked = true;
                BlockButtonText = "Unblock User";
            }
        }

        #region Block / Report
        /// <summary>
        /// Toggles the block state: unblocking runs without confirmation, while blocking asks
        /// first. Both requests carry only the other user's id, with no room id. The flag and
        /// button text change only when the service reports success; otherwise the service's error
        /// message is shown and the state is left as it was.
        /// </summary>
        async Task BlockUser()
        {
            if (IsUserBlocked)
            {
                await ShowLoading("Unblocking User...");
                var result = await MessageService.UnblockUser(new BlockUserRequest() { OtherUserId = Profile.UserId });
                await HideLoading();

                if (result.IsSuccessful)
                {
                    await CoreMethods.DisplayAlert("Success", "You have succssfully unblocked this user.", "Ok");
                    IsUserBlocked = false;
                    BlockButtonText = "Block User";
                }
                else
                {
                    await DisplayErrorAlert(result.ErrorMessage);
                }
            }
            else
            {
                var confirmed = await CoreMethods.DisplayAlert("Confirm Block", "Are you sure that you want to block this user", "Yes", "No");

                if (!confirmed)
                    return;

                await ShowLoading("Blocking User...");
                var result = await MessageService.BlockUser(new BlockUserRequest() { OtherUserId = Profile.UserId });
                await HideLoading();

                if (result.IsSuccessful)
                {
                    await CoreMethods.DisplayAlert("Success", "You have succssfully blocked this user.", "Ok");
                    IsUserBlocked = true;
                    BlockButtonText = "Unblock User";
                }
                else
                {
                    await DisplayErrorAlert(result.ErrorMessage);
                }
            }
        }

        /// <summary>
        /// The room id is null because this report is made from a profile, not from a conversation.
        /// </summary>
        async Task ReportUser()
        {
            var reportingService = FreshIOC.Container.Resolve<ReportingService>();
            await reportingService.SubmitUserReport(Profile.UserId, null);
        }
        #endregion

        /// <summary>
        /// Blank or whitespace URLs are ignored. The selection is cleared only after the push has
        /// completed.
        /// </summary>
        async Task HandlePhotoSelected(string imageUrl)
        {
            if (string.IsNullOrWhiteSpace(imageUrl))
            {
                return;
            }

            await CoreMethods.PushPageModel<PhotoDetailPageModel>(imageUrl, animate: true);
            this.SelectedItem = null;
        }
    }

    /// <summary>
    /// Holds one image built from a URL string passed as init data.
    /// </summary>
    public class PhotoDetailPageModel : BasePageModel
    {
        Xamarin.Forms.ImageSource image;
        public Xamarin.Forms.ImageSource Image
        {
            get { return image; }
            set
            {
                if (object.Equals(image, value))
                {
                    return;
                }

                image = value;
                RaisePropertyChanged();
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            // Non-string init data leaves Image null. new Uri requires an absolute URI and throws
            // UriFormatException for a relative or malformed string.
            if (initData is string imageUrl)
            {
                Image = Xamarin.Forms.ImageSource.FromUri(new Uri(imageUrl));
            }
        }
    }
}
