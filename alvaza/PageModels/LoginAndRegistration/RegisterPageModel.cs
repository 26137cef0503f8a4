/*
 * Collects account credentials, an avatar, name, birthdate, city and legal agreement, then signs
 * the user up and starts a saved partial registration. The create command first validates input
 * and stops at the first failing check with an alert. It then signs up through AuthService unless
 * the current user already has the entered email, and uploads the avatar. Next it builds a
 * NewUserRequest, stores it under the current user's uid and opens the personal info step on a new
 * navigation stack. The other commands pick an avatar image, open a legal document URL or pop this
 * page.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using FreshMvvm;
using alvaza.Extensions;
using alvaza.Helpers;
using alvaza.Models;
using alvaza.Models.Requests;
using alvaza.Models.Responses;
using alvaza.Services;
using ReactiveUI;
using Xamarin.Essentials;

namespace alvaza.PageModels.LoginAndRegistration
{
    public class RegisterPageModel : BasePageModel
    {
        #region fields

        ReactiveCommand<Unit, Unit> changeAvatarCommand;
        ReactiveCommand<string, Unit> showLegalCommand;
        ReactiveCommand<Unit, Unit> createCommand;
        ReactiveCommand<Unit, Unit> cancelCommand;
        SelectedImage avatar;
        string email;
        string password;
        string confirmPassword;
        string firstName;
        string lastName;
        /// <summary>
        /// Starts exactly Validators.MinimumAge years before today's date, with the time of day
        /// dropped, so the picker opens on that date rather than today.
        /// </summary>
        DateTime birthdate = DateTime.Now.Date.AddYears(-Validators.MinimumAge);
        string city;
        bool hasAgreedToLegal;

        /// <summary>
        /// Injected through the constructor; CreateAccount uses AuthService for sign-up and for the
        /// uid that keys the stored partial registration.
        /// </summary>
        AuthService AuthService;
        RemoteStorageService StorageService;

        #endregion

        #region properties

        public ReactiveCommand<Unit, Unit> ChangeAvatarCommand
        {
            get => changeAvatarCommand;
            private set => this.RaiseAndSetIfChanged(ref changeAvatarCommand, value);
        }

        public ReactiveCommand<string, Unit> ShowLegalCommand
        {
            get => showLegalCommand;
            private set => this.RaiseAndSetIfChanged(ref showLegalCommand, value);
        }

        public ReactiveCommand<Unit, Unit> CreateCommand
        {
            get => createCommand;
            private set => this.RaiseAndSetIfChanged(ref createCommand, value);
        }

        public ReactiveCommand<Unit, Unit> CancelCommand
        {
            get => cancelCommand;
            private set => this.RaiseAndSetIfChanged(ref cancelCommand, value);
        }

        public SelectedImage Avatar
        {
            get => avatar;
            set => this.RaiseAndSetIfChanged(ref avatar, value);
        }

        public string Email
        {
            get => email;
            set => this.RaiseAndSetIfChanged(ref email, value);
        }

        public string Password
        {
            get => password;
            set => this.RaiseAndSetIfChanged(ref password, value);
        }

        public string ConfirmPassword
        {
            get => confirmPassword;
            set => this.RaiseAndSetIfChanged(ref confirmPassword, value);
        }

        public string FirstName
        {
            get => firstName;
            set => this.RaiseAndSetIfChanged(ref firstName, value);
        }

        public string LastName
        {
            get => lastName;
            set => this.RaiseAndSetIfChanged(ref lastName, value);
        }

        public DateTime Birthdate
        {
            get => birthdate;
            set => this.RaiseAndSetIfChanged(ref birthdate, value);
        }

        public string City
        {
            get => city;
            set => this.RaiseAndSetIfChanged(ref city, value);
        }

        public bool HasAgreedToLegal
        {
            get => hasAgreedToLegal;
            set => this.RaiseAndSetIfChanged(ref hasAgreedToLegal, value);
        }

        #endregion

        #region constructor

        public RegisterPageModel(AuthService authService, RemoteStorageService storageService)
        {
            AuthService = authService;
            StorageService = storageService;
            // Each command wraps an async method; a ReactiveCommand reports it cannot execute
            // while it is running, so repeated taps do not start overlapping runs.
            ChangeAvatarCommand = ReactiveCommand.CreateFromTask(SelectAvatarImage);
            ShowLegalCommand = ReactiveCommand.CreateFromTask<string>(ShowLegal);
            CreateCommand = ReactiveCommand.CreateFromTask(CreateAccount);
            CancelCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await CoreMethods.PopPageModel();
            });
        }

        #endregion

        #region private methods

        async Task SelectAvatarImage()
        {
            // A null result leaves the current Avatar unchanged.
            var image = await TakeOrPickPhoto("Avatar");
            if (image != null)
            {
                Avatar = SelectedImage.FromFile(image);
            }
        }

        async Task ShowLegal(string docType)
        {
            // Any docType other than "privacy" or "eula", including null or an unknown string,
            // falls back to the terms and conditions URL. For example, "eula" gives EULAUrl and
            // "other" gives TermsConditionsUrl.
            string url = Constants.TermsConditionsUrl;

            if (docType == "conditions")
            {
                url = Constants.TermsConditionsUrl;
            }
            else if (docType == "privacy")
            {
                url = Constants.PrivacyPolicyUrl;
            }
            else if (docType == "eula")
            {
                url = Constants.EULAUrl;
            }

            await Launcher.OpenAsync(url);
        }

        async Task CreateAccount()
        {
            // Validation runs before the loading indicator is shown, so a rejected form only
            // produces an alert.
            if (await IsUserInputValid() == false)
            {
                return;
            }

            await ShowLoading("Creating account...");

            // Sign-up is skipped when a user is already signed in with the same email, so a second
            // attempt with that email reuses the existing account and goes straight to the upload.
            if (AuthService.CurrentUser == null || AuthService.CurrentUser.Email != Email)
            {
                ServiceResponse<string> createUserResult = await AuthService.SignUpAsync(Email, Password);
                // The loading indicator is hidden before the alert, and the method returns without
                // uploading or saving anything.
                if (createUserResult.IsSuccessful == false)
                {
                    await HideLoading();
                    await DisplayErrorAlert(createUserResult.ErrorMessage);
                    return;
                }
            }

            // The string returned by the upload is what the request stores as Avatar, and the enum
            // value selects the avatar storage folder.
            string uploadImageResult = await StorageService.UploadImage(Avatar.CustomImage.FullPath, Enums.RemoteImageStorageFolder.Avatar);
            // Birthdate is converted to local time and then to a Unix timestamp. Social and Photos
            // start as empty objects rather than null, and RegisterPhotosPageModel later builds an
            // ObservableCollection directly from Photos.
            NewUserRequest userDetails = new NewUserRequest()
            {
                Avatar = uploadImageResult,
                BirthdayTimestamp = Birthdate.ToLocalTime().ToUnixtime(true),
                FirstName = FirstName,
                City = City,
                LastName = LastName,
                Social = new SocialMediaAccounts(),
                Photos = new System.Collections.Generic.List<string>()
            };

            // Saved under the signed-in uid; the next page reads it back with
            // Utils.GetPartialRegistration when it appears.
            await Utils.SetPartialRegistration(userDetails, AuthService.CurrentUser.Uid);
            await HideLoading();
            // The same request is also passed as navigation data to the personal info step.
            await CoreMethods.PushPageModelWithNewNavigation<RegisterPersonalInfoPageModel>(userDetails, true);
        }

        /// <summary>
        /// Runs four checks in order: legal agreement, email, password against its confirmation,
        /// then avatar, first name, birthdate and city. Each validator returns a message, and null
        /// or empty means the value passed. The first non-empty message is shown and false is
        /// returned, so the later checks do not run.
        /// </summary>
        async Task<bool> IsUserInputValid()
        {
            if (HasAgreedToLegal == false)
            {
                await DisplayErrorAlert("You must agree to terms and conditions to register.");
                return false;
            }

            string emailValidationResult = Validators.EmailErrorMessage(Email);
            if (string.IsNullOrEmpty(emailValidationResult) == false)
            {
                await DisplayErrorAlert(emailValidationResult);
                return false;
            }

            string passwordValidationResult = Validators.NewPasswordErrorMessage(Password, ConfirmPassword);
            if (string.IsNullOrEmpty(passwordValidationResult) == false)
            {
                await DisplayErrorAlert(passwordValidationResult);
                return false;
            }

            string profileValidationResult = Validators.UserProfileErrorMessage(Avatar, FirstName, Birthdate, City);
            if (string.IsNullOrEmpty(profileValidationResult) == false)
            {
                await DisplayErrorAlert(profileValidationResult);
                return false;
            }

            return true;
        }

        #endregion
    }
}
