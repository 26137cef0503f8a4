/*
 * Second registration step, which edits the about text, height in feet and inches, orientation and
 * gender on the saved partial registration. Each time the page appears, the stored NewUserRequest
 * is reloaded and its values are copied into the bound properties. Continue writes the edited
 * values back, turning placeholder picker entries into null, saves the request under the current
 * uid and pushes the employment step. Skip pushes the employment step with the loaded request as
 * it is, without saving this page's edits.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;
using alvaza.Helpers;
using alvaza.Models.Requests;
using alvaza.Services;
using ReactiveUI;

namespace alvaza.PageModels.LoginAndRegistration
{
    public class RegisterPersonalInfoPageModel : BasePageModel
    {
        #region fields

        ReactiveCommand<Unit, Unit> continueCommand;
        ReactiveCommand<Unit, Unit> skipCommand;
        /// <summary>
        /// The picker lists come from Constants. Continue treats OrientationSource[0] and
        /// GenderSource[2] as "no choice", so the order of these lists matters.
        /// </summary>
        List<string> feetSource = Constants.FeetSource;
        List<string> inchesSource = Constants.InchesSource;
        List<string> orientationSource = Constants.OrientationSource;
        List<string> genderSource = Constants.GenderSource;
        string about;
        string selectedFeet;
        string selectedInches;
        string orientation;
        string gender;

        /// <summary>
        /// Loaded in ViewIsAppearing; both commands use it, so they depend on the page having
        /// appeared first.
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

        public List<string> FeetSource
        {
            get => feetSource;
            set => this.RaiseAndSetIfChanged(ref feetSource, value);
        }

        public List<string> InchesSource
        {
            get => inchesSource;
            set => this.RaiseAndSetIfChanged(ref inchesSource, value);
        }

        public List<string> OrientationSource
        {
            get => orientationSource;
            set => this.RaiseAndSetIfChanged(ref orientationSource, value);
        }

        public List<string> GenderSource
        {
            get => genderSource;
            set => this.RaiseAndSetIfChanged(ref genderSource, value);
        }

        public string About
        {
            get => about;
            set => this.RaiseAndSetIfChanged(ref about, value);
        }

        public string SelectedFeet
        {
            get => selectedFeet;
            set => this.RaiseAndSetIfChanged(ref selectedFeet, value);
        }

        public string SelectedInches
        {
            get => selectedInches;
            set => this.RaiseAndSetIfChanged(ref selectedInches, value);
        }

        public string Orientation
        {
            get => orientation;
            set => this.RaiseAndSetIfChanged(ref orientation, value);
        }

        public string Gender
        {
            get => gender;
            set => this.RaiseAndSetIfChanged(ref gender, value);
        }

        #endregion

        #region constructor

        public RegisterPersonalInfoPageModel(AuthService authService)
        {
            AuthService = authService;
            SkipCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                // Passes the request as last loaded, so values changed on this page are neither
                // saved nor applied.
                await CoreMethods.PushPageModel<RegisterEmploymentInfoPageModel>(User);
            });

            ContinueCommand = ReactiveCommand.CreateFromTask(Continue);
        }

        #endregion

        #region protected methods

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Reloading on every appearance means that returning to this page replaces any unsaved
            // edits in the properties with the stored values.
            User = Utils.GetPartialRegistration();
            About = User.About;
            SelectedFeet = User.HeightFeet;
            SelectedInches = User.HeightInches;
            Orientation = User.Orientation;
            Gender = User.Gender;
        }

        #endregion

        #region private methods

        async Task Continue()
        {
            // Read before saving; it assumes a user is still signed in after the first
            // registration step.
            string uid = AuthService.CurrentUser.Uid;
            string orientationResult = null;
            // A placeholder selection is stored as null. For example, if Gender equals
            // GenderSource[2], User.Gender becomes null, while any other value is stored
            // unchanged. A null Orientation also ends up null.
            if (this.Orientation != Constants.OrientationSource[0])
            {
                orientationResult = this.Orientation;
            }
            string genderResult = null;
            if (this.Gender != Constants.GenderSource[2])
            {
                genderResult = this.Gender;
            }

            User.About = this.About;
            User.HeightFeet = this.SelectedFeet;
            User.HeightInches = this.SelectedInches;
            User.Orientation = orientationResult;
            User.Gender = genderResult;

            // Saved before navigating so the stored copy matches what the employment step
            // receives.
            await Utils.SetPartialRegistration(User, uid);

            await CoreMethods.PushPageModel<RegisterEmploymentInfoPageModel>(User);
        }

        #endregion
    }
}
