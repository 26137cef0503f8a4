/*
 * Reads and writes the signed-in user's location and finds where other users are. Permission
 * checks and device location reads run on the main thread through Xamarin.Essentials. Updates,
 * deletion and the radius search go through cloud functions, whose replies count as success only
 * when they contain the Success key, while GetAllUsers reads the whole location collection from
 * Firestore directly. Both user-listing methods build UserSmallAndLocation entries and sort them
 * nearest first from a given point. They rely on UserService for the current user id and for each
 * user's small profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using alvaza.Helpers;
using alvaza.Interfaces;
using alvaza.Models;
using alvaza.Models.Requests;
using alvaza.Models.Responses;
using Plugin.CloudFirestore;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace alvaza.Services
{
    public class LocationService
    {
        private IFirebaseFunctions _functions;

        /// <summary>
        /// Supplies UserId, which GetAllUsers uses to leave the caller out, and GetUserSmall, which
        /// fills in each listed user's profile.
        /// </summary>
        private UserService UserService;

        private IFirestore _firestore;

        /// <summary>
        /// Documents in this collection are keyed by user id and hold a coordinates GeoPoint, as
        /// read in GetAllUsers.
        /// </summary>
        private ICollectionReference _userLocation;

        public LocationService(UserService userService)
        {
            _functions = DependencyService.Get<IFirebaseFunctions>();
            UserService = userService;
            _firestore = CrossCloudFirestore.Current.Instance;
            _userLocation = _firestore.Collection(FirebaseConstants.Firestore.UserLocationCollection);
        }

        public static async Task<bool> CheckLocationPermission()
        {
            // Xamarin.Essentials permission requests must run on the main thread, so the whole
            // check-then-request sequence is marshalled there.
            return await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var permission = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (permission == PermissionStatus.Granted)
                    return true;

                // The user is prompted only when the current status is not Granted; a denial or
                // any other status returns false.
                permission = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                if (permission == PermissionStatus.Granted)
                    return true;

                return false;
            });

        }

        /// <summary>
        /// Queries for user's location, assuming permissions are in place.
        /// </summary>
        /// <returns>Object representing user's location.</returns>
        public async Task<Location> GetLocation()
        {
            return await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var permission = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                // Unlike CheckLocationPermission this never prompts; without permission the caller
                // gets null instead of a location.
                if (permission != PermissionStatus.Granted)
                {
                    return null;
                }

                // A cached fix is used when one exists because it returns quickly; otherwise a
                // fresh fix is requested, and that request can also come back null.
                var location = await Geolocation.GetLastKnownLocationAsync();

                if (location == null)
                {
                    location = await Geolocation.GetLocationAsync();
                }

                return location;
            });
        }

        /// <summary>
        /// Updates user's location
        /// </summary>
        /// <param name="currentLocation">Object representing user's current location</param>
        /// <param name="showOnMap">Indicates user's desire to be visible on map</param>
        /// <returns>Success message if locataion was updated, error message if not</returns>
        public async Task<ServiceResponse<string>> UpdateLocation(Location currentLocation, bool showOnMap = false)
        {
            // The request is built outside the try block, so a null currentLocation throws to the
            // caller instead of becoming an error response.
            var request = new LocationRequest
            {
                Latitude = currentLocation.Latitude,
                Longitude = currentLocation.Longitude,
                ShowOnMap = showOnMap
            };

            try
            {
                var updateLocation = await _functions.CallFunction(FirebaseConstants.Functions.UpdateLocation, request);

                if (updateLocation.ContainsKey(FirebaseConstants.Success))
                {
                    return ServiceResponse<string>.FromSuccess(FirebaseConstants.Success);
                }

                return ServiceResponse<string>.FromError(FirebaseConstants.DefaultErrorMessage);
            }
            catch (Exception ex)
            {
                return ServiceResponse<string>.FromError(ex.Message);
            }
        }

        /// <summary>
        /// Deletes user's location data
        /// </summary>
        /// <returns>Success if location data is deleted, error message if not</returns>
        public async Task<ServiceResponse<string>> DeleteLocation()
        {
            try
            {
                // An empty LocationRequest is sent, so the server must pick the record to delete
                // from the caller's identity and not from any field here.
                var deleteLocation = await _functions.CallFunction(FirebaseConstants.Functions.DeleteLocation, new LocationRequest());

                if (deleteLocation.ContainsKey(FirebaseConstants.Success))
                {
                    return ServiceResponse<string>.FromSuccess(FirebaseConstants.Success);
                }

                return ServiceResponse<string>.FromError(FirebaseConstants.DefaultErrorMessage);
            }
            catch (Exception ex)
            {
                return ServiceResponse<string>.FromError(ex.Message);
            }
        }

        /// <summary>
        /// Returns all users with location and small user data
        /// </summary>
        /// <returns>List of all the users with lcoation and small user data</returns>
        public async Task<List<UserSmallAndLocation>> GetAllUsers(Location userLocation)
        {
            var usersWithLocation = new List<UserSmallAndLocation>();

            // Fetches every document in the collection in one read; an empty collection returns
            // the empty list straight away.
            var userLocationCollection = await _userLocation.GetAsync();
            if (userLocationCollection.IsEmpty)
                return usersWithLocation;

            foreach (var userLoc in userLocationCollection.Documents)
            {
                if (userLoc.Id == UserService.UserId)
                    continue;

                // Documents without a GeoPoint under coordinates give null here and are skipped.
                var coordinates = userLoc.Data["coordinates"] as GeoPoint?;

                if (coordinates == null) continue;

                // Each entry starts with a UserSmall that holds only the id; the full profile
                // replaces it after sorting.
                usersWithLocation.Add(new UserSmallAndLocation
                {
                    User = new UserSmall { UserId = userLoc.Id, },
                    Location = new Position(coordinates.Value.Latitude, coordinates.Value.Longitude),
                });
            }

            // Sorted by distance in kilometres from userLocation, so a user 2 km away comes before
            // one 10 km away.
            usersWithLocation = usersWithLocation
                .OrderBy(u => Location.CalculateDistance(userLocation.Latitude,
                                                            userLocation.Longitude,
                                                            u.Location.Latitude,
                                                            u.Location.Longitude,
                                                            DistanceUnits.Kilometers))
                .ToList();

            // Profiles are fetched one at a time in sorted order, with one awaited call per listed
            // user, and each overwrites the placeholder User.
            foreach (var user in usersWithLocation)
            {
                var userSmall = await UserService.GetUserSmall(user.User.UserId);
                user.User = userSmall;
            }

            return usersWithLocation;
        }

        /// <summary>
        /// Gets list of users with location within specified radius of user
        /// </summary>
        /// <returns>List of all the users with lcoation and small user data</returns>
        public async Task<List<UserSmallAndLocation>> GetNearbyUsers(Position location, double radiusInKm = 500, List<UserSmallAndLocation> visibleUsers = null, bool forMap = false)
        {
            var usersWithLocation = new List<UserSmallAndLocation>();

            try
            {

                // Radius is in kilometres and defaults to 500; IsForMapPage passes the forMap flag
                // to the server unchanged.
                var parameters = new GetNearbyUsersRequest
                {
                    Latitude = location.Latitude,
                    Longitude = location.Longitude,
                    Radius = radiusInKm,
                    IsForMapPage = forMap
                };

                var nearbyUsers = await _functions.CallFunction(FirebaseConstants.Functions.GetNearbyUsers, parameters);

                if (nearbyUsers.ContainsKey(FirebaseConstants.Success))
                {
                    // The reply is read as an objects list of dictionaries with lat, long and uid
                    // entries; a missing key or a value of another type throws and lands in the
                    // empty catch below.
                    var users = nearbyUsers["objects"] as List<object>;
                    foreach (Dictionary<string, object> user in users)
                    {
                        var lat = (double)user["lat"];
                        var lng = (double)user["long"];
                        var uid = (string)user["uid"];

                        // Check if we already have this user visibile on screen, no need to query for their small object
                        if (visibleUsers != null && visibleUsers.Where(u => u.User.UserId == uid).Any())
                            continue;

                        // Users already in visibleUsers were skipped above, so only new users cost
                        // a profile lookup; a null profile drops that user from the result.
                        var userSmall = await UserService.GetUserSmall(uid);
                        if (userSmall == null) continue;

                        usersWithLocation.Add(new UserSmallAndLocation
                        {
                            User = userSmall,
                            Location = new Position(lat, lng)
                        });
                    }
                    // Like GetAllUsers, this sorts nearest first, for example 1 km before 3 km.
                    return usersWithLocation.OrderBy(u => Location.CalculateDistance(location.Latitude, location.Longitude, u.Location.Latitude, u.Location.Longitude, DistanceUnits.Kilometers)).ToList();
                }
            }
            catch (Exception)
            {
            }

            // Reached when the reply lacks the Success key, which gives an empty list, or after
            // any exception, which gives the entries added before it, unsorted.
            return usersWithLocation;
        }
    }
}
