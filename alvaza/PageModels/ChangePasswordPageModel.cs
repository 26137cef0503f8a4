/*
 * Lets the user change their password. The view binds the three password fields and two commands.
 * The update command checks the fields through Validators, shows a loading indicator around the
 * AuthService call, and then either confirms and pops back or shows the returned error. The cancel
 * command only pops the page and never calls the service.
 */
using alvaza.Helpers;
using alvaza.Services;
using ReactiveUI;
using System.Reactive;
using System.Threading.Tasks;

namespace alvaza.PageModels
{
    public class ChangePasswordPageModel : BasePageModel
    {
        private ReactiveCommand<Unit, Unit> updatePasswordCommand;
        public ReactiveCommand<Unit, Unit> UpdatePasswordCommand {
            get => updatePasswordCommand;
            private set => SetProperty(ref updatePasswordCommand, value);
        }

        private ReactiveCommand<Unit, Unit> cancelCommand;
        public ReactiveCommand<Unit, Unit> CancelCommand {
            get => cancelCommand;
            private set => SetProperty(ref cancelCommand, value);
        }

        private string currentPassword;
        public string CurrentPassword
        {
            get => currentPassword;
            set => SetProperty(ref currentPassword, value);
        }

        private string newPassword;
        public string NewPassword
        {
            get => newPassword;
            set => SetProperty(ref newPassword, value);
        }

        private string confirmNewPassword;
        public string ConfirmNewPassword
        {
            get => confirmNewPassword;
            set => SetProperty(ref confirmNewPassword, value);
        }

        private AuthService AuthService;

        public ChangePasswordPageModel(AuthService authService) {
            AuthService = authService;
            // Because no can-execute condition is given, ReactiveUI only disables the command
            // while an update is still running, so a second tap cannot start a parallel request.
            UpdatePasswordCommand = ReactiveCommand.CreateFromTask(UpdatePassword);
            CancelCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await CoreMethods.PopPageModel();
            });
        }

        private async Task UpdatePassword()
        {
            // Validation runs before the loading indicator is shown. An invalid form never reaches
            // AuthService, and ValidateParams has already shown its own alert by the time this
            // returns false.
            var isValid = await ValidateParams();
            if (!isValid)
            {
                return;
            }

            await ShowLoading("Updating password...");

            var result = await AuthService.UpdatePassword(CurrentPassword, NewPassword);

            // The indicator is hidden before either branch, so it is already gone when the success
            // or error alert appears.
            await HideLoading();

            if (result.IsSuccessful)
            {
                await CoreMethods.DisplayAlert("Success", "Password successfully updated", "Ok");
                // The pop is awaited after the alert, so the page closes only on success; on
                // failure the user stays on the form and can try again.
                await CoreMethods.PopPageModel();
            }
            else
            {
                await DisplayErrorAlert(result.ErrorMessage);
            }
        }

        private async Task<bool> ValidateParams()
        {
            string errorMessage = Validators.ChangePasswordErrorMessage(CurrentPassword, NewPassword, ConfirmNewPassword);
            // A null or empty message means all three fields passed. Any other text blocks the
            // update and is shown to the user unchanged.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                await DisplayErrorAlert(errorMessage);
                return false;
            }
            return true;
        }
    }
}
