/*
 * Checks the address with the shared e-mail validator, asks AuthService to send the reset mail
 * behind a loading indicator, and on success confirms with an alert before popping this page.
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
    /// Sends a password reset e-mail to the address entered and goes back to login once it is
    /// sent.
    /// </summary>
    public class ResetPasswordPageModel : BasePageModel
    {
        #region fields

        ReactiveCommand<Unit, Unit> sendEmailCommand;
        string email;

        AuthService AuthService;

        #endregion

        #region properties

        public ReactiveCommand<Unit, Unit> SendEmailCommand
        {
            get => sendEmailCommand;
            private set => this.RaiseAndSetIfChanged(ref sendEmailCommand, value);
        }

        public string Email
        {
            get => email;
            set => this.RaiseAndSetIfChanged(ref email, value);
        }

        #endregion

        #region constructor

        public ResetPasswordPageModel(AuthService authService)
        {
            AuthService = authService;
            SendEmailCommand = ReactiveCommand.CreateFromTask(SendEmail);
        }

        #endregion

        #region private methods

        async Task SendEmail()
        {
            // This is the same validator the login page uses; a non-empty result is the message
            // shown, and nothing is sent.
            string emailValidationResult = Validators.EmailErrorMessage(Email);
            if (string.IsNullOrEmpty(emailValidationResult) == false)
            {
                await DisplayMissingDataAlert(emailValidationResult);
                return;
            }

            await ShowLoading("Sending email...");
            ServiceResponse<string> result = await AuthService.ForgotPassword(Email);
            // The indicator is hidden before the result is read, so the alert that follows is not
            // covered.
            await HideLoading();

            // On failure the page stays open with the address kept, so the user can correct it and
            // send again.
            if (result.IsSuccessful == false)
            {
                await DisplayErrorAlert(result.ErrorMessage);
                return;
            }

            // The pop waits until the alert is dismissed.
            await CoreMethods.DisplayAlert("Success", "A password reset email has been sent to " + Email, "Ok");
            await CoreMethods.PopPageModel();
        }

        #endregion
    }
}
