/*
 * Loads the partial registration whenever the page appears and shows its college, job and employer
 * in the entries. Continue writes the entries back into that object, stores it under the signed-in
 * user's Uid and pushes the social accounts page with it. Skip pushes the same object as it was
 * loaded, so anything typed here is dropped.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using alvaza.Helpers;
using alvaza.Models.Requests;
using alvaza.Services;
using ReactiveUI;

namespace alvaza.PageModels.LoginAndRegistration
{
    /// <summary>
    /// Optional employment and education step. Both Skip and Continue lead to the social accounts
    /// step, but only Continue saves this page's values.
    /// </summary>
    public class RegisterEmploymentInfoPageModel : BasePageModel
    {
        #region fields

        ReactiveCommand<Unit, Unit> continueCommand;
        ReactiveCommand<Unit, Unit> skipCommand;
        string college;
        string job;
        string employeer;

        /// <summary>
        /// The partial registration object, replaced on each appearance and handed on to the next
        /// page.
        /// </summary>
        NewUserRequest User;
        AuthService AuthService;

        #endregion

        #region properties

        public ReactiveCommand<Unit, Unit> ContinueCommand
        {
            get => continueCommand;
            private set => this.RaiseAndSetIfChanged(ref continueCommand, value);
        }

        public ReactiveCommand<Unit, Unit> SkipCommand
        {
            get => skipCommand;
            private set => this.RaiseAndSetIfChanged(ref skipCommand, value);
        }

        public string College
        {
            get => college;
            set => this.RaiseAndSetIfChanged(ref college, value);
        }

        public string Job
        {
            get => job;
            set => this.RaiseAndSetIfChanged(ref job, value);
        }

        public string Employeer
        {
            get => employeer;
            set => this.RaiseAndSetIfChanged(ref employeer, value);
        }

        #endregion

        #region constructor

        public RegisterEmploymentInfoPageModel(AuthService authService)
        {
            AuthService = authService;
            SkipCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                // User is passed without this page's entries, so skipped values stay as they were
                // last stored.
                await CoreMethods.PushPageModel<RegisterSocialAccountsPageModel>(User);
            });

            ContinueCommand = ReactiveCommand.CreateFromTask(Continue);
        }

        #endregion

        #region protected methods

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // This is read on every appearance, not only once, so coming back from a later step
            // shows what was last stored and discards any unsaved entries.
            User = Utils.GetPartialRegistration();
            College = User.College;
            Job = User.Job;
            Employeer = User.Employeer;
        }

        #endregion

        #region private methods

        async Task Continue()
        {
            User.College = this.College;
            User.Job = this.Job;
            User.Employeer = this.Employeer;

            // The object is stored before the push, so the saved state already holds these values
            // when the next page starts; AuthService.CurrentUser must be set at this point.
            await Utils.SetPartialRegistration(User, AuthService.CurrentUser.Uid);

            await CoreMethods.PushPageModel<RegisterSocialAccountsPageModel>(User);
        }

        #endregion
    }
}
