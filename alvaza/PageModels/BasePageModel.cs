/*
 * Gives page models a shared base that joins FreshMvvm page models with ReactiveUI.
 * IReactiveObject members are forwarded to a held FreshMvvmReactiveObject, while
 * RaisePropertyChanged notifies both that helper and the FreshMvvm base, so bindings and
 * ReactiveUI observables see the same changes. Page appearance toggles PageIsVisible, and helper
 * methods show alerts through CoreMethods, push or pop a loading popup, and let the user take or
 * pick a photo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FreshMvvm;
using alvaza.Views.Popups;
using ReactiveUI;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace alvaza.PageModels
{
    public class BasePageModel : FreshBasePageModel, IReactiveObject
    {
        /// <summary>
        /// Receives the PropertyChanging subscriptions and supplies the Changing, Changed and
        /// ThrownExceptions streams; every reactive member below forwards to it.
        /// </summary>
        private readonly FreshMvvmReactiveObject reactiveObject = new FreshMvvmReactiveObject();
        private bool pageIsVisible;

        public BasePageModel()
        {
            // ReactiveUI routes RaiseAndSetIfChanged back to this object only once subscribed.
            this.SubscribePropertyChangingEvents();
            this.SubscribePropertyChangedEvents();
        }

        /// <summary>
        /// The base handler runs first, then PageIsVisible turns true; ViewIsDisappearing sets it
        /// back to false, so the flag tracks whether the page is on screen.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            PageIsVisible = true;
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            PageIsVisible = false;
        }
        
        #region IReactiveObject implementation
    
        public IObservable<Exception> ThrownExceptions => reactiveObject.ThrownExceptions;
    
        event PropertyChangingEventHandler INotifyPropertyChanging.PropertyChanging
        {
            add => reactiveObject.PropertyChanging += value;
            remove => reactiveObject.PropertyChanging -= value;
        }
    
        public void RaisePropertyChanging(PropertyChangingEventArgs args) =>
            reactiveObject.RaisePropertyChanging(args.PropertyName);
    
        /// <summary>
        /// Raises on the reactive helper, feeding Changed and WhenAnyValue, and then on the
        /// FreshMvvm base; PropertyChanged is not redirected here, so INotifyPropertyChanged
        /// listeners are served by the base.
        /// </summary>
        public void RaisePropertyChanged(PropertyChangedEventArgs args)
        {
            reactiveObject.RaisePropertyChanged(args.PropertyName);
            base.RaisePropertyChanged(args.PropertyName);
        }
    
        public IObservable<IReactivePropertyChangedEventArgs<IReactiveObject>> Changing => reactiveObject.Changing;
    
        public IObservable<IReactivePropertyChangedEventArgs<IReactiveObject>> Changed => reactiveObject.Changed;
    
        /// <summary>
        /// Reports whether a change happened by comparing the value captured before the call with
        /// the new one using EqualityComparer&lt;T&gt;.Default; e.g. storage 3 and value 3 gives
        /// false and no notification, while value 4 stores 4 and gives true.
        /// </summary>
        public bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            var previous = storage;
            this.RaiseAndSetIfChanged(ref storage, value, propertyName);
            return !EqualityComparer<T>.Default.Equals(previous, value);
        }
        
        /// <summary>
        /// Wraps the helper's suppressor so that disposing the returned object ends suppression.
        /// </summary>
        public IDisposable SuppressChangeNotifications()
        {
            var suppressor = reactiveObject.SuppressChangeNotifications();
            return new DisposableAction(() => suppressor.Dispose());
        }

        #endregion

        public bool PageIsVisible
        {
            get => pageIsVisible;
            set
            {
                if (pageIsVisible == value)
                    return;
                pageIsVisible = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(PageIsVisible)));
            }
        }

        public async Task DisplayInDevelopmentAlert()
        {
            await CoreMethods.DisplayAlert("", "Feature yet to be completed", "ok");
        }
        
        public async Task DisplayErrorAlert(string errorMessage)
        {
            await CoreMethods.DisplayAlert("Error", errorMessage, "Ok");
        }
        
        public async Task DisplayMissingDataAlert(string missingReason)
        {
            await CoreMethods.DisplayAlert("Missing Data", missingReason, "Ok");
        }

        public async Task ShowLoading(string labelText)
        {
            await PopupNavigation.Instance.PushAsync(new LoadingPopup(labelText));
        }
        
        /// <summary>
        /// Pops the topmost popup, whichever it is, so each call pairs with one earlier
        /// ShowLoading.
        /// </summary>
        public async Task HideLoading()
        {
            await PopupNavigation.Instance.PopAsync();
        }
        
        /// <summary>
        /// Returns null when the chosen action matches neither option (cancel or dismissal), when
        /// capture is unsupported (after an error alert), or when the media plugin yields no file;
        /// otherwise a FileResult for the saved file's path. Both paths request quality 75 at Large
        /// size.
        /// </summary>
        public async Task<FileResult> TakeOrPickPhoto(string title)
        {
            const string take = "Take new Image";
            const string pick = "Pick Image from Gallery";
            
            var action = await CoreMethods.DisplayActionSheet("Choose Photo", "Cancel", null, take, pick);
            MediaFile mediaFile = null;
            
            if (action == take)
            {
                if (MediaPicker.IsCaptureSupported == false)
                {
                    await DisplayErrorAlert("Camera is not available");
                    return null;
                }

                mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {CompressionQuality = 75, PhotoSize = PhotoSize.Large});
            }
            else if (action == pick)
            {
                mediaFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {CompressionQuality = 75, PhotoSize = PhotoSize.Large});
            }
            
            if (mediaFile == null)
                return null;
            
            return new FileResult(mediaFile.Path);
        }
    }
}
