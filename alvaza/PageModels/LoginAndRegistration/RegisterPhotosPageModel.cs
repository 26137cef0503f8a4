/*
 * Final registration step, which manages a gallery of uploaded photo strings on the partial
 * registration and then submits the whole request. Photos is loaded from the stored request
 * whenever the page appears. Adding a photo uploads the picked image and appends the returned
 * string. Deleting works as a two-tap toggle: the first tap turns on multiple selection, and the
 * second confirms and removes the selected photos. After each change, Photos is copied into the
 * request and saved under the current uid. Continue creates the user through UserService and, on
 * success, deletes the partial registration and switches to the main layout.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using DynamicData;
using FreshMvvm;
using alvaza.Helpers;
using alvaza.Models.Requests;
using alvaza.Models.Responses;
using alvaza.Services;
using ReactiveUI;
using Xamarin.Forms;

namespace alvaza.PageModels.LoginAndRegistration
{
    public class RegisterPhotosPageModel : BasePageModel
    {
        #region fields

        ObservableCollection<string> photos = new ObservableCollection<string>();
        /// <summary>
        /// Replaced as a whole on each selection change and read only when deleting; it is not
        /// exposed to the view.
        /// </summary>
        ObservableCollection<string> SelectedPhotos = new ObservableCollection<string>();
        ReactiveCommand<Unit, Unit> addPhotoCommand;
        ReactiveCommand<Unit, Unit> continueCommand;
        ReactiveCommand<Unit, Unit> deleteCommand;
        ReactiveCommand<SelectionChangedEventArgs, Unit> selectionChangedCommand;
        /// <summary>
        /// Recomputed from Photos.Any() after every load, add and delete, so it is false exactly
        /// when the gallery is empty.
        /// </summary>
        bool showDelete;
        bool isDeleting;
        SelectionMode selectionMode;

        NewUserRequest PartialRegistration;
        AuthService AuthService;
        RemoteStorageService RemoteStorageService;
        UserService UserService;

        #endregion

        #region properties

        public ReactiveCommand<Unit, Unit> AddPhotoCommand
        {
            get => addPhotoCommand;
            private set => this.RaiseAndSetIfChanged(ref addPhotoCommand, value);
        }

        public ReactiveCommand<Unit, Unit> ContinueCommand
        {
            get => continueCommand;
            private set => this.RaiseAndSetIfChanged(ref continueCommand, value);
        }

        public ReactiveCommand<Unit, Unit> DeleteCommand
        {
            get => deleteCommand;
            private set => this.RaiseAndSetIfChanged(ref deleteCommand, value);
        }

        public ReactiveCommand<SelectionChangedEventArgs, Unit> SelectionChangedCommand
        {
            get => selectionChangedCommand;
            private set => this.RaiseAndSetIfChanged(ref selectionChangedCommand, value);
        }

        public ObservableCollection<string> Photos
        {
            get => photos;
            set => this.RaiseAndSetIfChanged(ref photos, value);
        }

        public bool ShowDelete
        {
            get => showDelete;
            set => this.RaiseAndSetIfChanged(ref showDelete, value);
        }

        public bool IsDeleting
        {
            get => isDeleting;
            set => this.RaiseAndSetIfChanged(ref isDeleting, value);
        }

        public SelectionMode SelectionMode
        {
            get => selectionMode;
            set => this.RaiseAndSetIfChanged(ref selectionMode, value);
        }

        #endregion

        #region constructor

        public RegisterPhotosPageModel(AuthService authService, RemoteStorageService remoteStorageService, UserService userService)
        {
            AuthService = authService;
            RemoteStorageService = remoteStorageService;
            UserService = userService;

            AddPhotoCommand = ReactiveCommand.CreateFromTask(AddPhoto);
            DeleteCommand = ReactiveCommand.CreateFromTask(DeleteSelectedPhotos);
            SelectionChangedCommand = ReactiveCommand.Create<SelectionChangedEventArgs>(SelectedPhotosChanged);
            ContinueCommand = ReactiveCommand.CreateFromTask(Continue);
        }

        #endregion

        #region protected methods

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            PartialRegistration = Utils.GetPartialRegistration();
            // Builds a new collection from the stored list, which needs PartialRegistration.Photos
            // to be non-null; RegisterPageModel starts it as an empty list.
            Photos = new ObservableCollection<string>(PartialRegistration.Photos);
            ShowDelete = Photos.Any();
        }

        #endregion

        #region private methods

        async Task AddPhoto()
        {
            var image = await TakeOrPickPhoto("Photo Gallery");
            if (image == null)
            {
                return;
            }

            await ShowLoading("Uploading image...");

            // The string returned by the upload is what the gallery holds and what is later saved
            // as the photo entry.
            string uploadImageResult = await RemoteStorageService.UploadImage(image.FullPath, Enums.RemoteImageStorageFolder.PhotoGallery);
            Photos.Add(uploadImageResult);
            ShowDelete = Photos.Any();

            // The whole list is copied into the request and saved after each addition, so the
            // stored registration matches the gallery.
            PartialRegistration.Photos = Photos.ToList();
            await Utils.SetPartialRegistration(PartialRegistration, AuthService.CurrentUser.Uid);
            await HideLoading();
        }

        async Task DeleteSelectedPhotos()
        {
            // The first tap (IsDeleting false) switches to multiple selection and sets IsDeleting
            // to true. The second tap asks for confirmation only if something is selected, removes
            // the photos on "Yes", and then always leaves selection mode and sets IsDeleting back
            // to false. For example, with 2 photos selected the prompt reads "delete 2 photos";
            // with none selected the tap just exits delete mode.
            if (IsDeleting)
            {
                int selectedPhotosCount = SelectedPhotos.Count;

                if (selectedPhotosCount > 0)
                {
                    bool deleteResult = await CoreMethods.DisplayAlert(
                        "Confirm Delete",
                        $"Are you sure you want to delete {selectedPhotosCount} photos?", "Yes", "No");

                    if (deleteResult == true)
                    {
                        await ShowLoading("Removing photos...");

                        // Removes every entry in SelectedPhotos from the bound collection.
                        Photos.RemoveMany(SelectedPhotos);
                        ShowDelete = Photos.Any();

                        PartialRegistration.Photos = Photos.ToList();
                        await Utils.SetPartialRegistration(PartialRegistration, AuthService.CurrentUser.Uid);
                        await HideLoading();
                    }
                }

                SelectionMode = SelectionMode.None;
            }
            else
            {
                SelectionMode = SelectionMode.Multiple;
            }

            IsDeleting = !IsDeleting;
        }

        void SelectedPhotosChanged(SelectionChangedEventArgs args)
        {
            // Keeps only string items that are currently in Photos, so items from a stale
            // selection are ignored.
            var selection = args.CurrentSelection
                .Where(i => i is string)
                .Select(i => i as string)
                .Where(i => Photos.Contains(i));

            SelectedPhotos = new ObservableCollection<string>(selection);
        }

        async Task Continue()
        {
            await ShowLoading("Finishing setting up your account...");

            // The loading indicator is hidden before the result is checked, so both outcomes clear
            // it.
            ServiceResponse<string> createProfileResult = await UserService.CreateNewUser(PartialRegistration);
            await HideLoading();

            if (createProfileResult.IsSuccessful == false)
            {
                await DisplayErrorAlert(createProfileResult.ErrorMessage);
                return;
            }

            // Reached only on success; after a failure the partial registration remains stored so
            // Continue can be retried.
            Utils.DeletePartialRegistration();
            App.SetupMainLayout();
        }

        #endregion
    }
}
