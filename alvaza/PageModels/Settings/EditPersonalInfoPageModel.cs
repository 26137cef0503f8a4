/*
 * Backs a settings page for editing a user's about text, height in feet and inches, orientation
 * and gender. The constructor wires the update and cancel commands, and Init loads the stored
 * profile from UserService and copies its values into the bound properties. UpdateProfile compares
 * those properties with the loaded profile. If nothing differs it closes the page without sending
 * anything; otherwise it builds a request from the profile, overlays the edits and sends it. On
 * success the page closes, and on failure the error is shown and the page stays open.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;
using alvaza.Helpers;
using alvaza.Models;
using alvaza.Models.Requests;
using alvaza.Models.Responses;
using alvaza.Services;
using ReactiveUI;

namespace alvaza.PageModels.Settings
{
    public class EditPersonalInfoPageModel : BasePageModel
    {
        ReactiveCommand<Unit, Unit> _UpdateCommand;
        /// <summary>
        /// Assigned once in the constructor. The private setter still raises change notification so
        /// bindings see the command.
        /// </summary>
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
        /// Picker choices start as the shared lists in Constants. The field refers to that same
        /// list instance, and assigning a new list through the setter replaces the reference
        /// without touching Constants.
        /// </summary>
        List<string> _FeetSource = Constants.FeetSource;
        public List<string> FeetSource
        {
            get => _FeetSource;
            set => this.RaiseAndSetIfChanged(ref _FeetSource, value);
        }

        List<string> _InchesSource = Constants.InchesSource;
        public List<string> InchesSource
        {
            get => _InchesSource;
            set => this.RaiseAndSetIfChanged(ref _InchesSource, value);
        }

        List<string> _OrientationSource = Constants.OrientationSource;
        public List<string> OrientationSource
        {
            get => _OrientationSource;
            set => this.RaiseAndSetIfChanged(ref _OrientationSource, value);
        }

        List<string> _GenderSource = Constants.GenderSource;
        public List<string> GenderSource
        {
            get => _GenderSource;
            set => this.RaiseAndSetIfChanged(ref _GenderSource, value);
        }

        string _About;
        public string About
        {
            get => _About;
            set => this.RaiseAndSetIfChanged(ref _About, value);
        }

        /// <summary>
        /// Height is held as the same strings the profile's HeightFeet and HeightInches provide. It
        /// is read from and written back to the profile without any number parsing.
        /// </summary>
        string _SelectedFeet;
        public string SelectedFeet
        {
            get => _SelectedFeet;
            set => this.RaiseAndSetIfChanged(ref _SelectedFeet, value);
        }

        string _SelectedInches;
        public string SelectedInches
        {
            get => _SelectedInches;
            set => this.RaiseAndSetIfChanged(ref _SelectedInches, value);
        }

        string _Orientation;
        public string Orientation
        {
            get => _Orientation;
            set => this.RaiseAndSetIfChanged(ref _Orientation, value);
        }

        string _Gender;
        public string Gender
        {
            get => _Gender;
            set => this.RaiseAndSetIfChanged(ref _Gender, value);
        }

        /// <summary>
        /// Loaded by Init and not modified anywhere afterwards, so HasChanges always compares
        /// against the values as they were saved.
        /// </summary>
        UserProfile OriginalProfile;
        UserService UserService;

        public EditPersonalInfoPageModel(UserService userService)
        {
            UserService = userService;

            UpdateCommand = ReactiveCommand.CreateFromTask(UpdateProfile);
            CancelCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                // Edits live only in this page model's properties, so popping here discards them.
                await CoreMethods.PopPageModel(false, true);
            });
        }

        /// <summary>
        /// async void, so base Init returns before the profile has loaded; until then
        /// OriginalProfile is null and Update does nothing.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);

            OriginalProfile = await UserService.GetUserProfile();
            About = OriginalProfile.About;
            SelectedFeet = OriginalProfile.HeightFeet;
            SelectedInches = OriginalProfile.HeightInches;
            // A profile with no orientation leaves Orientation null. HasChanges then treats it as
            // equal to the missing value, because null?.ToString() is also null.
            if(OriginalProfile.Orientation.HasValue)
            {
                Orientation = OriginalProfile.Orientation.Value.ToString();
            }
            if(OriginalProfile.Gender.HasValue)
            {
                Gender = OriginalProfile.Gender.Value.ToString();
            }
        }

        async Task UpdateProfile()
        {
            if (OriginalProfile == null)
            {
                return;
            }

            // Example: opening the page and tapping update without editing anything sends no
            // request and just closes the page.
            if(!HasChanges())
            {
                await CoreMethods.PopPageModel(false, true);
                return;
            }

            // The edits go into the request only, so OriginalProfile keeps the saved values and a
            // failed request can be saved again.
            NewUserRequest request = OriginalProfile.ToUpdateRequest();
            request.About = About;
            request.HeightFeet = SelectedFeet;
            request.HeightInches = SelectedInches;

            // The first orientation choice is sent as an empty string instead of its text, and any
            // other choice is sent as shown. Example: selecting OrientationSource[0] yields
            // request.Orientation equal to "".
            if (Orientation != OrientationSource[0])
            {
                request.Orientation = Orientation;
            }
            else
            {
                request.Orientation = "";
            }

            // Gender uses the same mapping, but it is keyed on the third entry of the shared
            // Constants.GenderSource rather than on this page's GenderSource property.
            if (Gender != Constants.GenderSource[2])
            {
                request.Gender = Gender;
            }
            else
            {
                request.Gender = "";
            }

            // The loading indicator covers only the network call. It is hidden before the result
            // is inspected, so it is gone whether the error alert appears or the page closes.
            await ShowLoading("Updating Profile...");

            ServiceResponse<string> result = await UserService.EditUserProfile(request);

            await HideLoading();
            if (!result.IsSuccessful)
            {
                // On failure the page stays open with the edits intact, so the user can run
                // UpdateCommand again.
                await DisplayErrorAlert(result.ErrorMessage);
                return;
            }

            await CoreMethods.PopPageModel(false, true);
        }

        /// <summary>
        /// Requires OriginalProfile to be loaded, which UpdateProfile checks first. String
        /// comparison here is ordinal, so a change of letter case or an added trailing space counts
        /// as an edit.
        /// </summary>
        bool HasChanges()
        {
            // Orientation and Gender are compared with the profile's values as Init shows them.
            if (Orientation != OriginalProfile.Orientation?.ToString() ||
                Gender != OriginalProfile.Gender?.ToString() ||
                About != OriginalProfile.About ||
                SelectedFeet != OriginalProfile.HeightFeet ||
                SelectedInches != OriginalProfile.HeightInches)
            {
                return true;
            }

            return false;
        }
    }
}
