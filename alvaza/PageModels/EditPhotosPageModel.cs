/*
 * Edits the user's photo gallery. Init loads the profile and copies its photo URLs into a bindable
 * collection. Adding takes or picks a photo, uploads it to remote storage, appends its URL, and
 * saves the whole list through UserService, removing the URL again if the save fails. Deleting is
 * a two-tap toggle: the first tap turns on multiple selection, and the second tap asks for
 * confirmation, removes the photos gathered by SelectionChanged, saves, and turns selection off.
 * Every save sends the full list rather than a single change.
 */
using DynamicData;
using alvaza.Enums;
using alvaza.Extensions;
using alvaza.Models;
using alvaza.Services;
using ReactiveUI;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace alvaza.PageModels
{
    public class EditPhotosPageModel : BasePageModel
    {
        private ReactiveCommand<Unit, Unit> addCommand;
        public ReactiveCommand<Unit, Unit> AddCommand
        {
            get => addCommand;
            private set => SetProperty(ref addCommand, value);
        }

        private ReactiveCommand<Unit, Unit> deleteCommand;
        public ReactiveCommand<Unit, Unit> DeleteCommand {
            get => deleteCommand;
            private set => SetProperty(ref deleteCommand, value);
        }

        private ReactiveCommand<SelectionChangedEventArgs, Unit> selectionChangedCommand;
        public ReactiveCommand<SelectionChangedEventArgs, Unit> SelectionChangedCommand {
            get => selectionChangedCommand;
            private set => SetProperty(ref selectionChangedCommand, value);
        }

        private ObservableCollection<string> photos;
        public ObservableCollection<string> Photos
        {
            get => photos;
            set => SetProperty(ref photos, value);
        }

        /// <summary>
        /// This collection is replaced on each selection change rather than edited in place. It
        /// holds only strings that were in Photos at that moment.
        /// </summary>
        private ObservableCollection<string> SelectedPhotos = new ObservableCollection<string>();

        private bool isDeleting;
        public bool IsDeleting { 
            get => isDeleting;
            set => SetProperty(ref isDeleting, value);
        }

        private SelectionMode selectionMode;
        public SelectionMode SelectionMode {
            get => selectionMode;
            set => SetProperty(ref selectionMode, value);
        }

        private UserService UserService;
        private RemoteStorageService RemoteStorageService;

        public EditPhotosPageModel(UserService userService, RemoteStorageService remoteStorageService) {
            UserService = userService;
            RemoteStorageService = remoteStorageService;
            AddCommand = ReactiveCommand.CreateFromTask(AddSelected);
            DeleteCommand = ReactiveCommand.CreateFromTask(DeleteSelected);
            SelectionChangedCommand = ReactiveCommand.Create<SelectionChangedEventArgs>(SelectionChanged);
        }

        private UserProfile userProfile;
        /// <summary>
        /// The override returns void, so Photos stays null until GetUserProfile completes.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);
            userProfile = await UserService.GetUserProfile();
            Photos = new ObservableCollection<string>(userProfile.Photos);
        }

        private void SelectionChanged(SelectionChangedEventArgs args) {
            // Non-string items and entries no longer in Photos are dropped. For example, a
            // selection of {"a", "x"} with Photos ["a", "b"] gives ["a"].
            var selected = args.CurrentSelection.Where(i => i is string).Select(i => i as string).Where(i => Photos.Contains(i));
            SelectedPhotos = new ObservableCollection<string>(selected);
        }

        private async Task AddSelected() {
            // A null result ends the command before any loading indicator or upload.
            var file = await TakeOrPickPhoto("Photo Gallery");
            if(file == null) {
                return;
            }
            await ShowLoading("Uploading image...");
            var photoUrl = await RemoteStorageService.UploadImage(file.FullPath, RemoteImageStorageFolder.PhotoGallery);
            // The URL is added locally first so the list sent to EditPhotoGallery already contains
            // it. If the save fails it is removed again, so Photos keeps matching the saved
            // gallery.
            Photos.Add(photoUrl);
            var result = await UserService.EditPhotoGallery(Photos.ToList());
            await HideLoading();
            if (!result.IsSuccessful) {
                Photos.Remove(photoUrl);
                await DisplayErrorAlert(result.ErrorMessage);
            }
        }

        /// <summary>
        /// On the first tap, when IsDeleting is false, the only effects are turning on multiple
        /// selection and setting IsDeleting to true. Removal happens only on the next tap.
        /// </summary>
        private async Task DeleteSelected() {
            if (IsDeleting)
            {
                var selectedCount = SelectedPhotos.Count;
                // With nothing selected, the second tap just leaves delete mode without showing a
                // prompt.
                if (selectedCount > 0)
                {
                    var confirmed = await CoreMethods.DisplayAlert("Confirm Delete", $"Are you sure you want to delete {selectedCount} photos?", "Yes", "No");
                    if (confirmed)
                    {
                        await ShowLoading("Removing photos...");
                        // The selected URLs are removed before the save, so the list passed to
                        // EditPhotoGallery no longer contains them.
                        Photos.RemoveMany(SelectedPhotos);
                        var result = await UserService.EditPhotoGallery(Photos.ToList());
                        await HideLoading();
                        if (!result.IsSuccessful)
                        {
                            // On a failed save the selected URLs go back into Photos before the
                            // error is shown.
                            Photos.Add(SelectedPhotos);
                            await DisplayErrorAlert(result.ErrorMessage);
                        }
                    }
                }
                // This runs whether the delete was confirmed, declined, or had nothing selected,
                // so every second tap ends delete mode.
                SelectionMode = SelectionMode.None;
            } else
            {
                SelectionMode = SelectionMode.Multiple;
            }
            // IsDeleting is flipped last, after any awaited prompt and save, so it stays true
            // while the removal is in progress.
            IsDeleting = !IsDeleting;
        }
    }
}
