/*
 * Handles the social-accounts step of registration. Each time the view appears, it reads the
 * stored partial registration and exposes its social accounts for binding. Continue copies the
 * edited accounts back, saves the partial registration under the current user's uid, and then
 * opens the photos step. Skip opens the photos step without saving. Continue depends on
 * ViewIsAppearing having run first, because that is where User is set.
 */
using System.Reactive;
using System.Threading.Tasks;
using alvaza.Helpers;
using alvaza.Models;
using alvaza.Models.Requests;
using alvaza.Services;
using ReactiveUI;

namespace alvaza.PageModels.LoginAndRegistration
{
    public class RegisterSocialAccountsPageModel : BasePageModel
    {
        private ReactiveCommand<Unit, Unit> continueCommand;
        public ReactiveCommand<Unit, Unit> ContinueCommand
        {
            get { return continueCommand; }
            private set
            {
                if (Equals(ContinueCommand, value)) return;
                continueCommand = value;
                RaisePropertyChanged();
            }
        }

        private ReactiveCommand<Unit, Unit> skipCommand;
        public ReactiveCommand<Unit, Unit> SkipCommand
        {
            get { return skipCommand; }
            private set
            {
                if (Equals(SkipCommand, value)) return;
                skipCommand = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Starts non-null so bindings have an object before ViewIsAppearing replaces it.
        /// </summary>
        private SocialMediaAccounts social = new SocialMediaAccounts();
        public SocialMediaAccounts Social
        {
            get { return social; }
            set
            {
                if (Equals(Social,value)) return;
                social = value;
                RaisePropertyChanged();
            }
        }

        private NewUserRequest User;
        private AuthService AuthService;



        public RegisterSocialAccountsPageModel(AuthService authService)
        {
            AuthService = authService;
            ContinueCommand = ReactiveCommand.CreateFromTask(Continue);
            SkipCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                // Leaves the stored partial registration untouched.
                await CoreMethods.PushPageModel<RegisterPhotosPageModel>(ignoreSameTypeOfPage: true);
            });
        }


        protected override void ViewIsAppearing(object sender, System.EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Reloaded on every appearance, so returning to this page shows the last saved values.
            User = Utils.GetPartialRegistration();
            Social = User.Social;
        }

        private async Task Continue()
        {
            User.Social = Social;
            await Utils.SetPartialRegistration(User, AuthService.CurrentUser.Uid);
            // Navigation waits for the save to finish, so if the save throws, the user stays on
            // this page.
            await CoreMethods.PushPageModel<RegisterPhotosPageModel>(ignoreSameTypeOfPage: true);

        }
    }
}
