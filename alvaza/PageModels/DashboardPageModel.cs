/*
 * Drives a dashboard listing nearby users. A change to DisplayedRadiusInMiles, after a half-second
 * pause, and the refresh command both lead into LoadData. LoadData checks location permission,
 * fetches the user's own profile and current location, uploads that location, queries users within
 * the radius and appends them to the bound Users list. The IsLoading flag admits one load at a
 * time, and a finally block resets all loading flags however the load ends. Selecting a user
 * navigates to their profile page, and the settings command opens the OS settings.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using alvaza.Enums;
using alvaza.Helpers;
using alvaza.Models;
using alvaza.Services;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;

namespace alvaza.PageModels
{
    public class DashboardPageModel : BasePageModel
    {
        private ReactiveCommand<Unit, Unit> openSettingsCommand;
        private ReactiveCommand<Unit, Unit> refreshCommand;
        private ReactiveCommand<UserSmallAndLocation, Unit> userSelectedCommand;
        
        private ObservableCollection<UserSmallAndLocation> users = new ObservableCollection<UserSmallAndLocation>();
        private UserSmallAndLocation selectedItem;

        /// <summary>
        /// Set from each load's permission check; false leads LoadData to delete the stored
        /// location and stop.
        /// </summary>
        private bool hasLocationPermissions;

        private bool isRefreshing;
        /// <summary>
        /// Guards LoadData against overlapping runs: a call made while this is true returns at
        /// once.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// True while a load runs and Users already held items when it started, which separates an
        /// added batch of results from a first load.
        /// </summary>
        private bool isLoadingMoreItems;
        /// <summary>
        /// Radius in miles; it is converted to kilometres only when searching.
        /// </summary>
        private int displayedRadiusInMiles = 5;

        private Location currentLocation;

        private bool hasUsers;
        
        private LocationService LocationService;
        private UserService UserService;

        public ReactiveCommand<Unit, Unit> OpenSettingsCommand
        {
            get => openSettingsCommand;
            private set
            {
                if (Equals(OpenSettingsCommand, value))
                    return;
                openSettingsCommand = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(OpenSettingsCommand)));
            }
        }
        
        public ReactiveCommand<Unit, Unit> RefreshCommand
        {
            get => refreshCommand;
            private set
            {
                if (Equals(RefreshCommand, value))
                    return;
                refreshCommand = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(RefreshCommand)));
            }
        }
        
        public ReactiveCommand<UserSmallAndLocation, Unit> UserSelectedCommand
        {
            get => userSelectedCommand;
            private set
            {
                if (Equals(UserSelectedCommand, value))
                    return;
                userSelectedCommand = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(UserSelectedCommand)));
            }
        }
        
        public ObservableCollection<UserSmallAndLocation> Users
        {
            get => users;
            set
            {
                if (Equals(Users, value))
                    return;
                users = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Users)));
            }
        }
        
        public UserSmallAndLocation SelectedItem
        {
            get => selectedItem;
            set
            {
                if (Equals(selectedItem, value))
                    return;
                selectedItem = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(SelectedItem)));
            }
        }

        public bool HasLocationPermissions
        {
            get => hasLocationPermissions;
            set
            {
                if (hasLocationPermissions == value)
                    return;
                hasLocationPermissions = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(HasLocationPermissions)));
            }
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                if (isRefreshing == value)
                    return;
                isRefreshing = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsRefreshing)));
            }
        }
        
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading == value)
                    return;
                isLoading = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsLoading)));
            }
        }

        public bool IsLoadingMoreItems
        {
            get => isLoadingMoreItems;
            set
            {
                if (isLoadingMoreItems == value)
                    return;
                isLoadingMoreItems = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsLoadingMoreItems)));
            }
        }
        
        public int DisplayedRadiusInMiles
        {
            get => displayedRadiusInMiles;
            set
            {
                if (displayedRadiusInMiles == value)
                    return;
                // RaiseAndSetIfChanged stores the value and notifies through ReactiveUI, which is
                // what the WhenAnyValue pipeline in the constructor observes.
                this.RaiseAndSetIfChanged(ref displayedRadiusInMiles, value, nameof(DisplayedRadiusInMiles));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(DisplayedRadiusInMiles)));
            }
        }

        public bool HasUsers
        {
            get => hasUsers;
            set
            {
                if (hasUsers == value)
                    return;
                hasUsers = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(HasUsers)));
            }
        }
        
        /// <summary>
        /// Kept private; each load overwrites it with the latest device location, and a null
        /// reading ends that load.
        /// </summary>
        private Location CurrentLocation
        {
            get => currentLocation;
            set
            {
                if (Equals(currentLocation, value))
                    return;
                currentLocation = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(CurrentLocation)));
            }
        }


        public DashboardPageModel(LocationService locationService, UserService userService)
        {
            LocationService = locationService;
            UserService = userService;
            
            // Opening settings is synchronous, so Create is used; the other two commands wrap
            // async methods with CreateFromTask, which keeps each command from executing again
            // while its task runs.
            OpenSettingsCommand = ReactiveCommand.Create(Utils.OpenOSSettings);

            RefreshCommand = ReactiveCommand.CreateFromTask(RefreshData);

            UserSelectedCommand = ReactiveCommand.CreateFromTask<UserSmallAndLocation>(HandleUserSelected);
            
            // Waits for the radius to rest for half a second before loading, so dragging a slider
            // fires one search rather than one per step; the load then runs on the main thread,
            // since it fills the bound list. WhenAnyValue also emits the starting value of 5,
            // which triggers the first load.
            this.WhenAnyValue(pm => pm.DisplayedRadiusInMiles)
                .Throttle(TimeSpan.FromSeconds(0.5))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(LoadUsersByRadius);
        }

        /// <summary>
        /// Runs from the throttled radius subscription; LoadData reads DisplayedRadiusInMiles
        /// itself, and because this method is async void the subscription does not wait for the
        /// load.
        /// </summary>
        private async void LoadUsersByRadius(int radius)
        {
            await LoadData();
        }
        
        private async Task RefreshData()
        {
            // Replacing the collection rather than clearing it means LoadData starts from an empty
            // list, so IsLoadingMoreItems is false and GetNearbyUsers gets an empty snapshot.
            Users = new ObservableCollection<UserSmallAndLocation>();
            await LoadData();
        }

        private async Task LoadData()
        {
            if (IsLoading)
                return;

            IsLoading = true;
            try
            {
                // Set before any await, so the flag reflects the list as it stood when this load
                // began.
                IsLoadingMoreItems = Users.Any();

                HasLocationPermissions = await LocationService.CheckLocationPermission();
                if (HasLocationPermissions == false)
                {
                    // Without permission the stored location is deleted and nothing more loads;
                    // Users and HasUsers keep their previous values.
                    await LocationService.DeleteLocation();
                    return;
                }

                var selfProfile = await UserService.GetUserSmall();
                
                // A missing own profile ends the load here, before the location is read or
                // uploaded, since the filtering below reads its orientation and gender.
                if (selfProfile == null)
                    return;

                CurrentLocation = await LocationService.GetLocation();

                if (CurrentLocation == null)
                    return;
                
                // The fresh location is stored through the service before searching around it.
                await LocationService.UpdateLocation(CurrentLocation);
                
                // Converts the miles setting for the search; the default 5 miles becomes about
                // 8.05 km.
                var searchRadiusInKm = Distance.FromMiles(DisplayedRadiusInMiles).Kilometers;

                // Users.ToList() hands the service a copy of the users already shown, not the
                // bound collection itself.
                var nearbyUsersList = await LocationService.GetNearbyUsers(
                    new Position(
                        CurrentLocation.Latitude,
                        CurrentLocation.Longitude), searchRadiusInKm, Users.ToList());

                // Keeps one gender according to the user's own profile: Gay keeps users of the
                // same gender, Straight keeps the other one; e.g. Straight and Female leaves only
                // Male users. A null gender, or an orientation other than these two, leaves the
                // list unfiltered.
                if (selfProfile.Orientation != null)
                {
                    //Use gender to split results
                    if (selfProfile.Orientation.Value == Orientation.Gay)
                    {
                        if (selfProfile.Gender != null && selfProfile.Gender.Value == Gender.Male)
                            nearbyUsersList = nearbyUsersList.Where(u => u.User.Gender == Gender.Male).ToList();
                        else if (selfProfile.Gender != null && selfProfile.Gender.Value == Gender.Female) 
                            nearbyUsersList = nearbyUsersList.Where(u => u.User.Gender == Gender.Female).ToList();
                    }
                    else if (selfProfile.Orientation.Value == Orientation.Straight)
                    {
                        if (selfProfile.Gender != null && selfProfile.Gender.Value == Gender.Male)
                            nearbyUsersList = nearbyUsersList.Where(u => u.User.Gender == Gender.Female).ToList();
                        else if (selfProfile.Gender != null && selfProfile.Gender.Value == Gender.Female) 
                            nearbyUsersList = nearbyUsersList.Where(u => u.User.Gender == Gender.Male).ToList();
                    }
                }
                
                // Appends rather than replaces, so a radius change adds to what is already listed;
                // only RefreshData starts from an empty collection.
                Users.AddRange(nearbyUsersList);
                
                HasUsers = Users.Any();
            }
            finally
            {
                // Runs on every exit, including the early returns and any exception, so IsLoading
                // cannot stay set and block later loads.
                IsLoading = false;
                IsRefreshing = false;
                IsLoadingMoreItems = false;
            }
        }
        
        /// <summary>
        /// Pushes the profile page with the selected user as its init data, then clears
        /// SelectedItem; since that setter ignores equal values, resetting to null lets a later
        /// pick of the same user register as a new change. A null user is ignored.
        /// </summary>
        private async Task HandleUserSelected(UserSmallAndLocation user)
        {
            if (user == null)
                return;

            await CoreMethods.PushPageModel<OtherProfilePageModel>(user);
            
            //Clean up
            SelectedItem = null;
        }
    }
}
