/*
 * Init loads the signed-in user's profile and copies its college, job and employer into the
 * entries. UpdateProfile writes them back into that loaded profile, turns the whole profile into
 * an update request, and sends it through UserService behind a loading indicator. The page closes
 * only when the service reports success. Unlike the basic info page, these values are not
 * validated, so empty entries are sent as they are.
 */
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
    /// Edits the college, job and employer of the signed-in user's profile and closes after saving
    /// or cancelling.
    /// </summary>
    public class EditEmployementPageModel : BasePageModel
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

        string _College;
        public string College
        {
            get => _College;
            set => this.RaiseAndSetIfChanged(ref _College, value);
        }

        string _Job;
        public string Job
        {
            get => _Job;
            set => this.RaiseAndSetIfChanged(ref _Job, value);
        }

        string _Employeer;
        public string Employeer
        {
            get => _Employeer;
            set => this.RaiseAndSetIfChanged(ref _Employeer, value);
        }

        UserProfile OriginalProfile;
        UserService UserService;

        public EditEmployementPageModel(UserService userService)
        {
            UserService = userService;

            UpdateCommand = ReactiveCommand.CreateFromTask(UpdateProfile);
            CancelCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                // Cancel sends nothing and drops the entries.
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
            College = OriginalProfile.College;
            Job = OriginalProfile.Job;
            Employeer = OriginalProfile.Employeer;
        }

        async Task UpdateProfile()
        {
            // newUser is the same object as OriginalProfile, so after a failed request the edits
            // remain in it for the next try.
            UserProfile newUser = OriginalProfile;
            newUser.College = College;
            newUser.Job = Job;
            newUser.Employeer = Employeer;

            // The request is built from the whole profile, so its other fields go back unchanged;
            // it is built before the indicator shows.
            NewUserRequest request = newUser.ToUpdateRequest();

            await ShowLoading("Updating Profile...");

            ServiceResponse<string> result = await UserService.EditUserProfile(request);

            // The indicator is hidden before either outcome, so an error alert is not shown under
            // it.
            await HideLoading();
            if (!result.IsSuccessful)
            {
                await DisplayErrorAlert(result.ErrorMessage);
                return;
            }

            // This is reached only on success; on failure the page stays open.
            await CoreMethods.PopPageModel(false, true);
        }
    }
}
