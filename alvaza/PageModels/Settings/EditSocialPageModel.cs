using System.Reactive;
using System.Threading.Tasks;
using alvaza.Models;
using alvaza.Models.Requests;
using alvaza.Models.Responses;
using alvaza.Services;
using ReactiveUI;

namespace alvaza.PageModels.Settings
{
    /// <summary>
    /// Edits the six social account handles of the signed-in user's profile and closes after
    /// saving or cancelling.
    /// </summary>
    public class EditSocialPageModel : BasePageModel
    {
        ReactiveCommand<Unit, Unit> _UpdateCommand;
        public ReactiveCommand<Unit, Unit> UpdateCommand
        {
            get => _UpdateCommand;
            private set => this.RaiseAndSetIfChanged(ref _UpdateCommand, value);
        }

        ReactiveCommand<Unit, Unit> _CancelCommand;
        public ReactiveCommand<Unit, Unit> CancelCommand
        {
            get => _CancelCommand;
            private set => this.RaiseAndSetIfChanged(ref _CancelCommand, value);
        }

        /// <summary>
        /// Starts empty so bindings have a target before the profile has loaded; then it is the
        /// profile's own instance, which the entries edit in place.
        /// </summary>
        SocialMediaAccounts _Social = new SocialMediaAccounts();
        public SocialMediaAccounts Social
        {
            get => _Social;
            set => this.RaiseAndSetIfChanged(ref _Social, value);
        }

        UserProfile OriginalProfile;
        UserService UserService;

        public EditSocialPageModel(UserService userService)
        {
            UserService = userService;

            UpdateCommand = ReactiveCommand.CreateFromTask(UpdateProfile);
            CancelCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await CoreMethods.PopPageModel(false, true);
            });
        }

        /// <summary>
        /// async void, so base Init returns before the profile has loaded; until then
        /// OriginalProfile is null.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);

            OriginalProfile = await UserService.GetUserProfile();
            Social = OriginalProfile.SocialAccounts;
        }

        async Task UpdateProfile()
        {
            UserProfile newUser = OriginalProfile;
            newUser.SocialAccounts = Social;

            NewUserRequest request = newUser.ToUpdateRequest();

            await ShowLoading("Updating Profile...");

            ServiceResponse<string> result = await UserService.EditUserProfile(request);

            await HideLoading();
            if (!result.IsSuccessful)
            {
                await DisplayErrorAlert(result.ErrorMessage);
                return;
            }

            await CoreMethods.PopPageModel(false, true);
        }
    }
}
