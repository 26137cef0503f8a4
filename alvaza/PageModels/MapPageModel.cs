/*
 * Keeps a map screen's pins of nearby users in step with the visible region, the user's location
 * and a filter popup. Throttled region changes go to AddUsersInRadius, which fetches through
 * LocationService only when the radius grows, merges results by user id into AllPins and publishes
 * the filtered set as MapPins. Filter selection changes re-run the same filtering over AllPins
 * without a fetch, while distance changes only recenter and resize the map. RefreshData, run from
 * Init and RefreshCommand, checks permission and reads the location that the fetch, distance and
 * visibility handlers rely on; IsRefreshing is shared between it and the fetch.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using alvaza.Enums;
using alvaza.Helpers;
using alvaza.Models;
using alvaza.Services;
using alvaza.ViewModels.Popups;
using alvaza.Views;
using alvaza.Views.Popups;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Services;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;

namespace alvaza.PageModels
{
    using Horoscope = alvaza.Models.Horoscope;
    public class MapPageModel : BasePageModel
    {
        ReactiveCommand<Unit, Unit> openSettingsCommand;
        public ReactiveCommand<Unit, Unit> OpenSettingsCommand
        {
            get => openSettingsCommand;
            private set => this.RaiseAndSetIfChanged(ref openSettingsCommand, value);
        }

        ReactiveCommand<Unit, Unit> filterCommand;
        public ReactiveCommand<Unit, Unit> FilterCommand
        {
            get => filterCommand;
            private set => this.RaiseAndSetIfChanged(ref filterCommand, value);
        }

        ReactiveCommand<Unit, Unit> refreshCommand;
        public ReactiveCommand<Unit, Unit> RefreshCommand
        {
            get => refreshCommand;
            private set => this.RaiseAndSetIfChanged(ref refreshCommand, value);
        }

        bool hasLocationPermissions;
        public bool HasLocationPermissions
        {
            get => hasLocationPermissions;
            set => this.RaiseAndSetIfChanged(ref hasLocationPermissions, value);
        }

        bool isRefreshing;
        public bool IsRefreshing
        {
            get => isRefreshing;
            set => this.RaiseAndSetIfChanged(ref isRefreshing, value);
        }

        Position mapCenter = new Position(0, 0);
        public Position MapCenter
        {
            get => mapCenter;
            set => this.RaiseAndSetIfChanged(ref mapCenter, value);
        }

        double mapRadiusInKm;
        public double MapRadiusInKm
        {
            get => mapRadiusInKm;
            set => this.RaiseAndSetIfChanged(ref mapRadiusInKm, value);
        }

        MapSpan _visibleRegion;
        public MapSpan VisibleRegion
        {
            get => _visibleRegion;
            set => this.RaiseAndSetIfChanged(ref _visibleRegion, value);
        }

        /// <summary>
        /// Set after the first prompt in ViewIsAppearing, so the question is asked once per
        /// instance of this page model; later appearances reapply the stored choice instead.
        /// </summary>
        bool hasRequestedShowOnMap;

        /// <summary>
        /// Largest radius fetched since the last RefreshData; AddUsersInRadius skips any region
        /// whose radius is not larger, so zooming in or panning at the same zoom makes no request.
        /// </summary>
        double LastRadiusInMiles;

        ObservableCollection<CustomMapPin> mapPins = new ObservableCollection<CustomMapPin>();
        public ObservableCollection<CustomMapPin> MapPins
        {
            get => mapPins;
            set => this.RaiseAndSetIfChanged(ref mapPins, value);
        }

        /// <summary>
        /// Every pin received so far, unfiltered; the shown code only adds to it, de-duplicated by
        /// user id, and MapPins is rebuilt from it by GetFilteredUsers.
        /// </summary>
        List<CustomMapPin> allPins = new List<CustomMapPin>();
        List<CustomMapPin> AllPins
        {
            get => allPins;
            set => this.RaiseAndSetIfChanged(ref allPins, value);
        }

        MapFilterPopupViewModel filterViewModel = new MapFilterPopupViewModel();
        public MapFilterPopupViewModel FilterViewModel
        {
            get => filterViewModel;
            set => this.RaiseAndSetIfChanged(ref filterViewModel, value);
        }

        /// <summary>
        /// Filled only by RefreshData; while it is null, distance changes are ignored and
        /// visibility changes delete the stored location.
        /// </summary>
        Location CurrentLocation;

        LocationService LocationService;

        public MapPageModel(LocationService locationService)
        {
            LocationService = locationService;
            OpenSettingsCommand = ReactiveCommand.Create(Utils.OpenOSSettings);
            FilterCommand = ReactiveCommand.CreateFromTask(ShowFilterMenu);
            RefreshCommand = ReactiveCommand.CreateFromTask(RefreshData);
            FilterViewModel.LocationEnabled = Utils.ShowUserOnMap();
            // WhenAnyValue also emits the current value on subscribe, so the handler runs right
            // away, and with CurrentLocation still null that first run goes to DeleteLocation.
            this.WhenAnyValue(pm => pm.FilterViewModel.LocationEnabled).Subscribe(HandleLocationEnabledChanged);
            // The half-second throttle turns a burst of distance changes into one map move using
            // the last value, made on the main thread as the map is bound to it.
            this.WhenAnyValue(pm => pm.FilterViewModel.Distance).Throttle(TimeSpan.FromSeconds(.5)).ObserveOn(RxApp.MainThreadScheduler).Subscribe(HandleDistanceChanged);
            // The selector does the work, refiltering on every change of either selection; the
            // empty Subscribe is what makes the pipeline run, since an observable does nothing
            // until subscribed.
            this.WhenAny(pm => pm.FilterViewModel.Horoscopes.SelectedHoroscopes, pm => pm.FilterViewModel.GenderAndOrientationFilters.SelectedGenderAndOrientation, HandleMapFiltersChanged).Subscribe();
            // Region changes are throttled the same way, so a pan or zoom triggers at most one
            // fetch once it settles for half a second, then runs on the main thread with the pins.
            this.WhenAnyValue(pm => pm.VisibleRegion).Throttle(TimeSpan.FromSeconds(.5)).ObserveOn(RxApp.MainThreadScheduler).Subscribe(AddUsersInRadius);
        }

        /// <summary>
        /// Being async void, Init returns to its caller before the refresh finishes and cannot be
        /// awaited.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);
            await RefreshData();
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            if (!hasRequestedShowOnMap)
            {
                // Only the first appearance asks; the answer sets the popup toggle and is passed
                // to the handler, which stores it and updates or deletes the location held by
                // LocationService.
                var result = await CoreMethods.DisplayAlert("Would you like to show on the map?", "This will make it easier for other users near you to say hi!", "Yes!", "Not right now");
                hasRequestedShowOnMap = true;
                FilterViewModel.LocationEnabled = result;
                HandleLocationEnabledChanged(result);
            }
            else
            {
                // Reapplies the stored choice with whatever CurrentLocation RefreshData has found
                // by now.
                HandleLocationEnabledChanged(Utils.ShowUserOnMap());
            }
        }

        async Task RefreshData()
        {
            // IsRefreshing doubles as a re-entry guard, so a refresh started while one is running
            // returns at once.
            if (IsRefreshing) { return; }

            IsRefreshing = true;

            HasLocationPermissions = await LocationService.CheckLocationPermission();

            if (!HasLocationPermissions)
            {
                // Without permission the location kept by LocationService is deleted and no fetch
                // is made.
                await LocationService.DeleteLocation();
                IsRefreshing = false;
                return;
            }

            CurrentLocation = await LocationService.GetLocation();

            // Without a location, or before the map has shown a region, there is nothing to fetch.
            if (CurrentLocation == null || VisibleRegion == null)
            {
                IsRefreshing = false;
                return;
            }
            // Resetting the mark to zero lets the fetch below run again for the region already
            // shown, whatever its radius.
            LastRadiusInMiles = default;
            AddUsersInRadius(VisibleRegion);
        }

        async Task ShowFilterMenu()
        {
            await PopupNavigation.Instance.PushAsync(new MapFilterPopup(filterViewModel));
        }

        async void AddUsersInRadius(MapSpan span)
        {
            // The first throttled emission is null, because the region field starts unset until
            // the map reports one.
            if (span == null) { return; }
            // Fetch only when the region is wider than any fetched since the last reset: with the
            // mark at 5 miles, a 3-mile view returns here, while an 8-mile view fetches and raises
            // the mark to 8.
            if (LastRadiusInMiles >= span.Radius.Miles) { return; }

            LastRadiusInMiles = span.Radius.Miles;

            // The users already shown are passed with their positions, along with the center and
            // the radius in kilometers; each result is turned into a pin that carries CoreMethods.
            var users = await LocationService.GetNearbyUsers(span.Center, span.Radius.Kilometers, MapPins.Select(pin => new UserSmallAndLocation { User = pin.User, Location = pin.Position }).ToList());

            var pins = users.Select(u => u.ToMapPin(CoreMethods));

            foreach (var newPin in pins)
            {
                // Matching by UserId against AllPins, which grows inside this loop, drops users
                // already known as well as repeats within the same batch, so existing pins keep
                // their old position.
                if (AllPins.Where(pin => pin.User.UserId == newPin.User.UserId).Any()) { continue; }

                AllPins.Add(newPin);
            }

            // The merged set is filtered with the popup's current selections and published as a
            // new collection, so the MapPins setter raises one change for the whole list.
            var filteredUsers = GetFilteredUsers(filterViewModel.Horoscopes.SelectedHoroscopes, filterViewModel.GenderAndOrientationFilters.SelectedGenderAndOrientation);
            MapPins = new ObservableCollection<CustomMapPin>(filteredUsers);

            // IsRefreshing set by RefreshData is cleared here, once the fetch it ends with is done,
            // or on RefreshData's early returns.
            IsRefreshing = false;
        }

        async void HandleLocationEnabledChanged(bool showUser)
        {
            // The choice is stored before the location call, so it is kept even if that call
            // throws.
            Utils.SetShowUserOnMap(showUser);
            if (CurrentLocation != null)
            {
                await LocationService.UpdateLocation(CurrentLocation, showUser);
            }
            else
            {
                await LocationService.DeleteLocation();
            }
        }

        void HandleDistanceChanged(int radiusInMiles)
        {
            if (CurrentLocation == null)
            {
                return;
            }

            // Example: a 10-mile setting becomes about 16.09 km, with the map centered on the
            // user's own position rather than the current view.
            Distance radiusDistance = Distance.FromMiles(radiusInMiles);
            MapCenter = new Position(CurrentLocation.Latitude, CurrentLocation.Longitude);
            MapRadiusInKm = radiusDistance.Kilometers;
        }

        List<CustomMapPin> GetFilteredUsers(List<Horoscope> horoscopes, List<GenderAndOrientationFilters> genderAndOrientation)
        {
            var genderFilteredPins = new List<CustomMapPin>();
            // Gender stage: a null or empty list, or one holding AllGenders, keeps every pin;
            // otherwise Male and Female each add their matching pins, and as a pin has one gender
            // it is added at most once.
            if (genderAndOrientation != null && genderAndOrientation.Any() == true && !genderAndOrientation.Contains(GenderAndOrientationFilters.AllGenders))
            {
                if (genderAndOrientation.Contains(GenderAndOrientationFilters.Male))
                {
                    var newPins = AllPins.Where(pin => pin.User.Gender == Gender.Male);
                    genderFilteredPins.AddRange(newPins);
                }

                if (genderAndOrientation.Contains(GenderAndOrientationFilters.Female))
                {
                    var newPins = AllPins.Where(pin => pin.User.Gender == Gender.Female);
                    genderFilteredPins.AddRange(newPins);
                }
            }
            else
            {
                genderFilteredPins.AddRange(AllPins);
            }

            var orientationFilteredPins = new List<CustomMapPin>();
            // The orientation stage works the same way on the gender result, using AllOrientations
            // and Gay, Straight and Bi; for example {Male, Straight} keeps straight male pins and
            // {AllGenders, Bi} keeps every bi pin.
            if (genderAndOrientation != null && genderAndOrientation.Any() == true && !genderAndOrientation.Contains(GenderAndOrientationFilters.AllOrientations))
            {
                if (genderAndOrientation.Contains(GenderAndOrientationFilters.Gay))
                {
                    var newPins = genderFilteredPins.Where(pin => pin.User.Orientation == Orientation.Gay);
                    orientationFilteredPins.AddRange(newPins);
                }

                if (genderAndOrientation.Contains(GenderAndOrientationFilters.Straight))
                {
                    var newPins = genderFilteredPins.Where(pin => pin.User.Orientation == Orientation.Straight);
                    orientationFilteredPins.AddRange(newPins);
                }

                if (genderAndOrientation.Contains(GenderAndOrientationFilters.Bi))
                {
                    var newPins = genderFilteredPins.Where(pin => pin.User.Orientation == Orientation.Bi);
                    orientationFilteredPins.AddRange(newPins);
                }
            }
            else
            {
                orientationFilteredPins.AddRange(genderFilteredPins);
            }

            // The horoscope check comes last and has no "all" case, so an empty horoscope
            // selection leaves no pins.
            return orientationFilteredPins.Where(pin => horoscopes.Contains(pin.User.Horoscope)).ToList();
        }

        /// <summary>
        /// Called as the WhenAny selector with both changed values; it refilters the pins already
        /// held and replaces MapPins without fetching, and the returned true is ignored by the
        /// empty subscription.
        /// </summary>
        bool HandleMapFiltersChanged(IObservedChange<MapPageModel, List<Horoscope>> selectedHoroscopes, IObservedChange<MapPageModel, List<GenderAndOrientationFilters>> selectedGenderAndOrientation)
        {
            var horoscopes = selectedHoroscopes.GetValue();
            var gendersAndOrientations = selectedGenderAndOrientation.GetValue();
            var filteredUsers = GetFilteredUsers(horoscopes, gendersAndOrientations);
            MapPins = new ObservableCollection<CustomMapPin>(filteredUsers);
            return true;
        }
    }
}
