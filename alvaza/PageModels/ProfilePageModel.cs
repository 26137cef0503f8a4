/*
 * Shows the user's profile page. ViewIsAppearing reloads the profile from UserService each time
 * the page appears. The settings command pushes the settings page. A social media tap passes its
 * type string to the profile's SocialAccounts. A photo tap pushes the photo detail page with the
 * image URL and then clears SelectedItem.
 */
using alvaza.Models;
using alvaza.Services;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace alvaza.PageModels
{
    public class ProfilePageModel : BasePageModel
    { 
        private ReactiveCommand<Unit, Unit> settingsCommand;
        public ReactiveCommand<Unit, Unit> SettingsCommand
        {
            get => settingsCommand;
            private set => SetProperty(ref settingsCommand, value);
        }

        private ReactiveCommand<string, Unit> socialMediaCommand;
        public ReactiveCommand<string, Unit> SocialMediaCommand
        {
            get => socialMediaCommand;
            private set => SetProperty(ref socialMediaCommand, value);
        }

        private ReactiveCommand<string, Unit> photoSelectedCommand;
        public ReactiveCommand<string, Unit> PhotoSelectedCommand
        {
            get => photoSelectedCommand;
            private set => SetProperty(ref photoSelectedCommand, value);
        }

        private string selectedItem;
        public string SelectedItem
        {
            get => selectedItem;
            set => SetProperty(ref selectedItem, value);
        }

        private UserProfile profile;
        public UserProfile Profile
        {
            get => profile;
            set => SetProperty(ref profile, value);
        }

        private UserService UserService;

        public ProfilePageModel(UserService userService) {
            UserService = userService;
            SettingsCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await CoreMethods.PushPageModel<SettingsPageModel>();
            });
            // The generic form lets the view pass the account type as the command parameter. That
            // string reaches DisplayProfile unchanged.
            SocialMediaCommand = ReactiveCommand.CreateFromTask<string>(async (string type) =>
            {
                // Profile is null until the first load in ViewIsAppearing finishes, so a tap
                // before then does nothing.
                if (Profile == null)
                {
                    return;
                }
                await Profile.SocialAccounts.DisplayProfile(type);
            });
            PhotoSelectedCommand = ReactiveCommand.CreateFromTask<string>(HandlePhotoSelected);
        }

        /// <summary>
        /// The base handling runs first. Profile is then replaced once GetUserProfile completes,
        /// and bindings refresh through SetProperty.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            Profile = await UserService.GetUserProfile();
        }

        private async Task HandlePhotoSelected(string imageUrl) {
            // Null, empty, or whitespace-only URLs are ignored, so no detail page is pushed for
            // them.
            if (string.IsNullOrWhiteSpace(imageUrl))
            {
                return;
            }
            await CoreMethods.PushPageModel<PhotoDetailPageModel>(imageUrl);
            // SelectedItem is cleared only after the push is awaited, so tapping the same photo
            // again counts as a new selection.
            SelectedItem = null;
        }
    }
}
