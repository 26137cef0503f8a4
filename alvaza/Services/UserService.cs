/*
 * Handles user accounts for the app. Three write methods call named cloud functions and turn the
 * dictionary each returns into a ServiceResponse. The read methods fetch a user's document from
 * one of two Firestore collections and map it to a model. Reads for the signed-in user rely on the
 * AuthService's current user. When that user's document is missing, the app is sent back to login
 * and registration and null is returned.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using alvaza.Helpers;
using alvaza.Interfaces;
using alvaza.Models;
using alvaza.Models.Requests;
using alvaza.Models.Responses;
using Plugin.CloudFirestore;
using Xamarin.Forms;

namespace alvaza.Services {
    public class UserService  {
        private IFirebaseFunctions _functions;
        private AuthService _auth;
        private IFirestore _firestore;
        private ICollectionReference _userSmall;
        private ICollectionReference _userProfile;

        /// <summary>
        /// Reads the Uid from AuthService on every access, so it follows sign-in changes rather
        /// than caching one id.
        /// </summary>
        public string UserId {
            get => _auth.CurrentUser.Uid;
        }

        /// <summary>
        /// Functions come from the Xamarin DependencyService and Firestore from the
        /// CrossCloudFirestore singleton; both collection references are resolved once here and
        /// reused by every read.
        /// </summary>
        public UserService(AuthService authService) {
            _functions = DependencyService.Get<IFirebaseFunctions>();
            _auth = authService;
            _firestore = CrossCloudFirestore.Current.Instance;
            _userSmall = _firestore.Collection(FirebaseConstants.Firestore.UserSmallCollection);
            _userProfile = _firestore.Collection(FirebaseConstants.Firestore.UserProfileCollection);
        }

        public async Task<ServiceResponse<string>> CreateNewUser(NewUserRequest request) {
            try {
                var response = await _functions.CallFunction(FirebaseConstants.Functions.NewUser, request);
                // Success is judged only by the presence of the Success key, and its value is
                // never read; any other reply becomes the default error message.
                if (response.ContainsKey(FirebaseConstants.Success)) {
                    return ServiceResponse<string>.FromSuccess(FirebaseConstants.Success);
                }
                return ServiceResponse<string>.FromError(FirebaseConstants.DefaultErrorMessage);
            } catch (Exception e) {
                return ServiceResponse<string>.FromError(e.Message);
            }
        }
        
        /// <summary>
        /// Sends the same NewUserRequest shape as CreateNewUser, but to a different function, and
        /// handles the result identically.
        /// </summary>
        public async Task<ServiceResponse<string>> EditUserProfile(NewUserRequest request) {
            try {
                var response = await _functions.CallFunction(FirebaseConstants.Functions.EditUserProfile, request);
                if (response.ContainsKey(FirebaseConstants.Success)) {
                    return ServiceResponse<string>.FromSuccess(FirebaseConstants.Success);
                }
                return ServiceResponse<string>.FromError(FirebaseConstants.DefaultErrorMessage);
            } catch (Exception e) {
                return ServiceResponse<string>.FromError(e.Message);
            }
        }
        
        public async Task<ServiceResponse<string>> EditPhotoGallery(List<string> photos) {
            try {
                // The photo list is wrapped in a request object so the function receives it under
                // a Photos field.
                var request = new EditPhotoGalleryRequest {
                    Photos = photos
                };
                var response = await _functions.CallFunction(FirebaseConstants.Functions.EditPhotoGallery, request);
                if (response.ContainsKey(FirebaseConstants.Success)) {
                    return ServiceResponse<string>.FromSuccess(FirebaseConstants.Success);
                }
                return ServiceResponse<string>.FromError(FirebaseConstants.DefaultErrorMessage);
            } catch (Exception e) {
                return ServiceResponse<string>.FromError(e.Message);
            }
        }

        public async Task<UserSmall> GetUserSmall() {
            // With no one signed in, the app is routed to login before any Firestore read, and
            // null is returned.
            if (_auth.CurrentUser == null) {
                App.SetupLoginAndRegistration();
                return null;
            }
            return await GetUserSmall(_auth.CurrentUser.Uid);
        }

        public async Task<UserSmall> GetUserSmall(string userId) {
            var result = await _userSmall.Document(userId).GetAsync();
            if (!result.Exists) {
                // A missing document triggers the login redirect only when it belongs to the
                // current user; for any other id, null just means not found.
                if (userId == _auth.CurrentUser.Uid) {
                    App.SetupLoginAndRegistration();
                }
                return null;
            }
            return UserSmall.FromFirebaseData(result);
        }
        
        public async Task<UserProfile> GetUserProfile() {
            return await GetUserProfile(_auth.CurrentUser.Uid);
        }
        
        public async Task<UserProfile> GetUserProfile(string userId) {
            var result = await _userProfile.Document(userId).GetAsync();
            // Follows the same pattern as GetUserSmall, but against the profile collection.
            if (!result.Exists) {
                if (userId == _auth.CurrentUser.Uid) {
                    App.SetupLoginAndRegistration();
                }
                return null;
            }
            return UserProfile.FromFirebaseData(result);
        }
    }
}
