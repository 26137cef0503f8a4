/*
 * Init loads the signed-in user's profile and copies its avatar, names, birthdate and city into
 * bindable properties that the page edits. UpdateProfile validates those values, uploads a newly
 * chosen avatar to remote storage to get its URL, and writes everything into the loaded profile.
 * It then converts the profile to an update request, sends it through UserService, and closes the
 * page only on success. The avatar command just swaps Avatar for a taken or picked photo; nothing
 * is uploaded until the update.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using alvaza.Enums;
using alvaza.Helpers;
using alvaza.Models;
using alvaza.Models.Requests;
using alvaza.Models.Responses;
using alvaza.Services;
using ReactiveUI;

namespace alvaza.PageModels.Settings
{
    /// <summary>
    /// Edits the avatar, names, birthdate and city of the signed-in user's profile and closes after
    /// saving or cancelling.
    /// </summary>
    public class EditBasicInfoPageModel : BasePageModel
    {
        ReactiveCommand<Unit, Unit> _ChangeAvatarCommand;
        public ReactiveCommand<Unit, Unit> ChangeAvatarCommand
        {
            get => _ChangeAvatarCommand;
            private set => this.RaiseAndSetIfChanged(ref _ChangeAvatarCommand, value);
        }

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
        /// UpdateProfile treats a non-null CustomImage as a newly picked local photo and otherwise
        /// keeps RemoteFile.
        /// </summary>
        SelectedImage _Avatar;
        public SelectedImage Avatar
        {
            get => _Avatar;
            set => this.RaiseAndSetIfChanged(ref _Avatar, value);
        }

        string _FirstName;
        public string FirstName
        {
            get => _FirstName;
            set => this.RaiseAndSetIfChanged(ref _FirstName, value);
        }

        string _LastName;
        public string LastName
        {
            get => _LastName;
            set => this.RaiseAndSetIfChanged(ref _LastName, value);
        }

        DateTime _Birthdate;
        public DateTime Birthdate
        {
            get => _Birthdate;
            set => this.RaiseAndSetIfChanged(ref _Birthdate, value);
        }

        string _City;
        public string City
        {
            get => _City;
            set => this.RaiseAndSetIfChanged(ref _City, value);
        }

        /// <summary>
        /// This is held from Init until UpdateProfile, which writes the edits into this same
        /// instance.
        /// </summary>
        UserProfile OriginalProfile;
        UserService UserService;
        RemoteStorageService StorageService;

        public EditBasicInfoPageModel(UserService userService, RemoteStorageService storageService)
        {
            UserService = userService;
            StorageService = storageService;

            ChangeAvatarCommand = ReactiveCommand.CreateFromTask(SelectAvatarImage);
            UpdateCommand = ReactiveCommand.CreateFromTask(UpdateProfile);
            // Cancel closes the page without any request; the loaded profile is untouched, since
            // the edits live only in this page's properties.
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
            Avatar = SelectedImage.FromRemote(OriginalProfile.Avatar);
            FirstName = OriginalProfile.FirstName;
            LastName = OriginalProfile.LastName;
            Birthdate = OriginalProfile.Birthday;
            City = OriginalProfile.City;
        }

        async Task SelectAvatarImage()
        {
            // A null result is taken as no photo chosen, and the current avatar is kept.
            var image = await TakeOrPickPhoto("Avatar");
            if (image != null)
            {
                Avatar = SelectedImage.FromFile(image);
            }
        }

        async Task UpdateProfile()
        {
            // The check runs before any upload or loading indicator; LastName is not among the
            // values checked, so it may be empty.
            string validationResult = Validators.UserProfileErrorMessage(Avatar, FirstName, Birthdate, City);
            if (!string.IsNullOrEmpty(validationResult))
            {
                await DisplayErrorAlert(validationResult);
                return;
            }

            await ShowLoading("Updating Profile...");

            // Only a newly picked avatar is uploaded; the remote one is sent back unchanged.
            string avatarUrl = Avatar.RemoteFile;
            if (Avatar.CustomImage != null)
            {
                // The upload runs inside the loading indicator, and the URL it returns replaces
                // the old avatar address in the request.
                avatarUrl = await StorageService.UploadImage(Avatar.CustomImage.FullPath, RemoteImageStorageFolder.Avatar);
            }

            // newUser is the same object as OriginalProfile, so a failed request leaves the edits
            // in it for the next try.
            UserProfile newUser = OriginalProfile;
            newUser.Avatar = avatarUrl;
            newUser.FirstName = FirstName;
            newUser.LastName = LastName;
            newUser.Birthday = Birthdate;
            newUser.City = City;

            // The request is built from the whole profile, so fields this page does not show are
            // sent back as they were loaded.
            NewUserRequest request = newUser.ToUpdateRequest();

            ServiceResponse<string> result = await UserService.EditUserProfile(request);

            // The indicator is hidden on both outcomes, before the alert or the pop.
            await HideLoading();
            if (!result.IsSuccessful)
            {
                await DisplayErrorAlert(result.ErrorMessage);
                return;
            }

            // The page is popped only after the service reports success.
            await CoreMethods.PopPageModel(false, true);
        }
    }
}
