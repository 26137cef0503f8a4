/*
 * Validates the entered e-mail and password, signs in through AuthService while a loading
 * indicator shows, and on success replaces the app's layout with the main one. A failure shows an
 * alert and leaves the user on this page. The other two commands only push the registration or
 * reset password page. Login runs validation, the sign-in call and the layout switch in that
 * order, and each step returns early if the one before it failed.
 */
using System.Reactive;
using System.Threading.Tasks;
using alvaza.Helpers;
using alvaza.Models.Responses;
using alvaza.Services;
using ReactiveUI;

namespace alvaza.PageModels.LoginAndRegistration
{
    /// <summary>
    /// Signs an existing user in and opens the main tabs, or leads to account creation and
    /// password recovery.
    /// </summary>
    public class LoginPageModel : BasePageModel
    {
        #region fields

        ReactiveCommand<Unit, Unit> loginCommand;
        ReactiveCommand<Unit, Unit> createAccountCommand;
        ReactiveCommand<Unit, Unit> resetPasswordCommand;
        string email;
        string password;

        AuthService AuthService;

        #endregion

        #region properties

        public ReactiveCommand<Unit, Unit> LoginCommand
        {
            get => loginCommand;
            private set => this.RaiseAndSetIfChanged(ref loginCommand, value);
        }

        public ReactiveCommand<Unit, Unit> CreateAccountCommand
        {
            get => createAccountCommand;
            private set => this.RaiseAndSetIfChanged(ref createAccountCommand, value);
        }

        public ReactiveCommand<Unit, Unit> ResetPasswordCommand
        {
            get => resetPasswordCommand;
            private set => this.RaiseAndSetIfChanged(ref resetPasswordCommand, value);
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

        #endregion

        #region constructor

        public LoginPageModel(AuthService authService)
        {
            AuthService = authService;
            // ReactiveUI commands made with CreateFromTask cannot execute again while a run is in
            // progress, so repeated taps during sign-in do not start a second request.
            LoginCommand = ReactiveCommand.CreateFromTask(Login);
            CreateAccountCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await CoreMethods.PushPageModel<RegisterPageModel>();
            });
            ResetPasswordCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await CoreMethods.PushPageModel<ResetPasswordPageModel>();
            });
        }

        #endregion

        #region private methods

        async Task Login()
        {
            // Validation runs before the loading indicator, so a bad entry shows only its own
            // alert.
            if (await IsUserInputValid() == false)
            {
                return;
            }

            await ShowLoading("Logging in...");
            ServiceResponse<string> result = await AuthService.SignIn(Email, Password);
            // The indicator is hidden before the result is checked, so an error alert is never
            // shown underneath it.
            await HideLoading();

            if (result.IsSuccessful == false)
            {
                await DisplayErrorAlert(result.ErrorMessage);
                return;
            }

            // Nothing is pushed here: the whole layout is set up anew.
            App.SetupMainLayout();
        }

        /// <summary>
        /// The password is only checked for presence: the rules for new passwords do not apply to
        /// accounts that already exist.
        /// </summary>
        async Task<bool> IsUserInputValid()
        {
            string emailValidationResult = Validators.EmailErrorMessage(Email);
            // EmailErrorMessage is treated as null or empty for a valid address and as the text to
            // show otherwise.
            if (string.IsNullOrEmpty(emailValidationResult) == false)
            {
                await DisplayMissingDataAlert(emailValidationResult);
                return false;
            }

            // Only a null or empty password fails here; a password made only of spaces is sent on
            // to SignIn.
            if (string.IsNullOrEmpty(Password))
            {
                await DisplayMissingDataAlert("Please enter your password.");
                return false;
            }

            return true;
        }

        #endregion
    }
}
