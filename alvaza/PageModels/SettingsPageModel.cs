/*
 * Wires each settings row to a command. Two commands open action sheets, and the chosen label is
 * matched against the same string constants to push a profile edit page or open a legal document
 * URL. The other commands push the photos page, show the in-development alert, open the OS
 * settings, submit a generic report, sign out, or archive the account. Log out and account
 * deletion both run their service call behind a loading indicator and replace the layout with the
 * login and registration flow only on success.
 */
using alvaza.Helpers;
using alvaza.PageModels.Settings;
using alvaza.Services;
using ReactiveUI;
using System.Reactive;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace alvaza.PageModels
{
    /// <summary>
    /// Lists the account settings: the profile edit pages, photos, notifications, location,
    /// reports, the legal documents, log out and account deletion.
    /// </summary>
    public class SettingsPageModel : BasePageModel
    {
        /// <summary>
        /// Each constant is both a button label in the Edit Profile sheet and the case that matches
        /// it, so changing a label in one place changes both.
        /// </summary>
        private const string BasicInfo = "Basic Info";
        private const string PersonalInfo = "Personal Info";
        private const string EmploymentAndEducation = "Employment and Education";
        private const string SocialAccounts = "Social Accounts";
        private const string ChangePassword = "Change Password";

        /// <summary>
        /// These constants play the same two roles for the Legal sheet.
        /// </summary>
        private const string TermsAndConditions = "Terms and Conditions";
        private const string PrivacyPolicy = "Privacy Policy";
        private const string EULA = "End User License Agreement";

        private ReactiveCommand<Unit, Unit> editProfileCommand;
        public ReactiveCommand<Unit, Unit> EditProfileCommand
        {
            get => editProfileCommand;
            private set => SetProperty(ref editProfileCommand, value);
        }

        private ReactiveCommand<Unit, Unit> editPhotosCommand;
        public ReactiveCommand<Unit, Unit> EditPhotosCommand
        {
            get => editPhotosCommand;
            private set => SetProperty(ref editPhotosCommand, value);
        }

        private ReactiveCommand<Unit, Unit> notificationSettingsCommand;
        public ReactiveCommand<Unit, Unit> NotificationSettingsCommand
        {
            get => notificationSettingsCommand;
            private set => SetProperty(ref notificationSettingsCommand, value);
        }

        private ReactiveCommand<Unit, Unit> locationSettingsCommand;
        public ReactiveCommand<Unit, Unit> LocationSettingsCommand
        {
            get => locationSettingsCommand;
            private set => SetProperty(ref locationSettingsCommand, value);
        }

        private ReactiveCommand<Unit, Unit> sendReportCommand;
        public ReactiveCommand<Unit, Unit> SendReportCommand
        {
            get => sendReportCommand;
            private set => SetProperty(ref sendReportCommand, value);
        }

        private ReactiveCommand<Unit, Unit> showLegalCommand;
        public ReactiveCommand<Unit, Unit> ShowLegalCommand
        {
            get => showLegalCommand;
            private set => SetProperty(ref showLegalCommand, value);
        }

        private ReactiveCommand<Unit, Unit> logoutCommand;
        public ReactiveCommand<Unit, Unit> LogoutCommand
        {
            get => logoutCommand;
            private set => SetProperty(ref logoutCommand, value);
        }

        private ReactiveCommand<Unit, Unit> deleteAccountCommand;
        public ReactiveCommand<Unit, Unit> DeleteAccountCommand
        {
            get => deleteAccountCommand;
            private set => SetProperty(ref deleteAccountCommand, value);
        }

        /// <summary>
        /// The version string is read once, when the page model is built, from the installed app.
        /// </summary>
        private string versionName = AppInfo.VersionString;
        public string VersionName
        {
            get => versionName;
            set => SetProperty(ref versionName, value);
        }

        private AuthService AuthService;
        private ReportingService ReportingService;

        public SettingsPageModel(AuthService authService, ReportingService reportingService)
        {
            AuthService = authService;
            ReportingService = reportingService;
            EditProfileCommand = ReactiveCommand.CreateFromTask(EditProfile);
            EditPhotosCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await CoreMethods.PushPageModel<EditPhotosPageModel>();
            });
            // This row only shows the in-development alert.
            NotificationSettingsCommand = ReactiveCommand.CreateFromTask(DisplayInDevelopmentAlert);
            // OpenOSSettings is a plain void method, so this command is made with Create rather
            // than CreateFromTask.
            LocationSettingsCommand = ReactiveCommand.Create(Utils.OpenOSSettings);
            // The report call is the command's whole task, so this page adds no indicator or alert
            // around it.
            SendReportCommand = ReactiveCommand.CreateFromTask(ReportingService.SubmitGenericReport);
            ShowLegalCommand = ReactiveCommand.CreateFromTask(ShowLegal);
            LogoutCommand = ReactiveCommand.CreateFromTask(Logout);
            DeleteAccountCommand = ReactiveCommand.CreateFromTask(DeleteAccount);
        }

        /// <summary>
        /// Cancelling or dismissing the sheet pushes nothing.
        /// </summary>
        private async Task EditProfile()
        {
            // DisplayActionSheet returns the text of the tapped button; with no destruction button
            // given, Cancel or a dismissal yields a value that no case matches.
            var action = await CoreMethods.DisplayActionSheet("Edit Profile", "Cancel", null,
                BasicInfo, PersonalInfo, EmploymentAndEducation, SocialAccounts, ChangePassword);

            switch (action)
            {
                case BasicInfo:
                    await CoreMethods.PushPageModel<EditBasicInfoPageModel>();
                    break;
                case PersonalInfo:
                    await CoreMethods.PushPageModel<EditPersonalInfoPageModel>();
                    break;
                case EmploymentAndEducation:
                    await CoreMethods.PushPageModel<EditEmployementPageModel>();
                    break;
                case SocialAccounts:
                    await CoreMethods.PushPageModel<EditSocialPageModel>();
                    break;
                case ChangePassword:
                    await CoreMethods.PushPageModel<ChangePasswordPageModel>();
                    break;
            }
        }

        private async Task ShowLegal()
        {
            var action = await CoreMethods.DisplayActionSheet("Legal", "Cancel", null,
                TermsAndConditions, PrivacyPolicy, EULA);

            // Every case assigns url and the default case returns, so url is always set before the
            // launch; for example, tapping Privacy Policy gives Constants.PrivacyPolicyUrl.
            string url;
            switch (action)
            {
                case TermsAndConditions:
                    url = Constants.TermsConditionsUrl;
                    break;
                case PrivacyPolicy:
                    url = Constants.PrivacyPolicyUrl;
                    break;
                case EULA:
                    url = Constants.EULAUrl;
                    break;
                default:
                    return;
            }

            // Launcher hands the URL to the system, which opens it outside the app.
            await Launcher.OpenAsync(url);
        }

        private async Task Logout()
        {
            await ShowLoading("Logging out...");
            var result = await AuthService.SignOut();
            // The indicator is hidden before the result is checked, so the error alert is visible.
            await HideLoading();

            if (!result.IsSuccessful)
            {
                await DisplayErrorAlert(result.ErrorMessage);
                return;
            }

            // The app returns to the login flow only after a successful sign-out; on failure it
            // stays on settings.
            App.SetupLoginAndRegistration();
        }

        /// <summary>
        /// The password is asked again because the account is only archived after signing in anew
        /// with it; cancelling the confirmation or the prompt leaves the account as it is.
        /// </summary>
        private async Task DeleteAccount()
        {
            var confirmed = await CoreMethods.DisplayAlert("Delete Account",
                "Are you sure you want to delete your account? This cannot be undone.", "Yes", "No");
            // DisplayAlert returns true only for Yes.
            if (!confirmed)
            {
                return;
            }

            var password = await CurrentPage.DisplayPromptAsync("Confirm Password",
                "Enter your password to delete your account", "Delete", "Cancel");
            // The prompt returns null on Cancel; an empty entry is not null, so it goes on to the
            // archive call.
            if (password == null)
            {
                return;
            }

            await ShowLoading("Deleting account...");
            // The e-mail comes from the signed-in user, so AuthService.CurrentUser must be set at
            // this point.
            var result = await AuthService.ArchiveAccount(AuthService.CurrentUser.Email, password);
            await HideLoading();

            if (!result.IsSuccessful)
            {
                await DisplayErrorAlert(result.ErrorMessage);
                return;
            }

            // On success the layout is rebuilt as login and registration, the same as after
            // logging out.
            App.SetupLoginAndRegistration();
        }
    }
}
