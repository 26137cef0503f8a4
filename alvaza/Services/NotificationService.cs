/*
 * Links Firebase push notifications to the signed-in account. The device token is sent to a cloud
 * function when registration runs or the token refreshes, and a null token is sent on unregister
 * or on a notification error. The constructor subscribes four plugin events, so each instance
 * built adds another set of handlers. Opening a chat-message notification goes to that room's
 * detail page.
 */
using System;
using System.Threading.Tasks;
using alvaza.Helpers;
using alvaza.Interfaces;
using alvaza.Models;
using alvaza.Models.Requests;
using alvaza.Models.Responses;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;

namespace alvaza.Services
{
    public class NotificationService
    {
        private IFirebaseFunctions _functions;
        /// <summary>
        /// Used only to check that someone is signed in before a refreshed token is forwarded.
        /// </summary>
        private AuthService AuthService;

        public NotificationService(AuthService authService)
        {
            AuthService = authService;
            _functions = DependencyService.Get<IFirebaseFunctions>();
            
            CrossFirebasePushNotification.Current.OnTokenRefresh += OnTokenRefresh;
            CrossFirebasePushNotification.Current.OnNotificationReceived += OnNotificationReceived;
            CrossFirebasePushNotification.Current.OnNotificationOpened += OnNotificationOpened;
            CrossFirebasePushNotification.Current.OnNotificationError += OnNotificationError;
        }

        /// <summary>
        /// async void: callers cannot await it. The cached token is sent first, then whatever
        /// GetTokenAsync returns, which can mean two calls with the same token.
        /// </summary>
        public async void RegisterForPushNotifications()
        {
            CrossFirebasePushNotification.Current.RegisterForPushNotifications();
            // The cached token can be null or empty before the first registration completes, in
            // which case only the fetched token is sent.
            var token = CrossFirebasePushNotification.Current.Token;
            
            if(!String.IsNullOrEmpty(token))
            {
                await UpdatePushNotificationToken(token);
            }
            
            try
            {
                var updatedToken = await CrossFirebasePushNotification.Current.GetTokenAsync();
                await UpdatePushNotificationToken(updatedToken);
            }
            catch (Exception)
            {
                // No token to be had now, offline for example; OnTokenRefresh sends it later.
            }
        }

        /// <summary>
        /// Sends a request whose token is null; the response is ignored.
        /// </summary>
        public async Task UnregisterForPushNotifications()
        {
            await UpdatePushNotificationToken(null);
        }
        
        /// <summary>
        /// Success means the response contains the Success key. Every caller in this class ignores
        /// the returned value, so a failure here goes unreported.
        /// </summary>
        private async Task<ServiceResponse<string>> UpdatePushNotificationToken(string token)
        {
            try
            {
                var request = new UpdatePushTokenRequest()
                {
                    RegistrationToken = token
                };

                var response = await _functions.CallFunction(FirebaseConstants.Functions.UpdatePushNotificationToken, request);
                
                if (response.ContainsKey(FirebaseConstants.Success))
                {
                    return ServiceResponse<string>.FromSuccess(FirebaseConstants.Success);
                }
                else
                {
                    return ServiceResponse<string>.FromError(FirebaseConstants.DefaultErrorMessage);
                }
            }
            catch (Exception e)
            {
                return ServiceResponse<string>.FromError(e.Message);
            }
        }
        
        // Event callback for registration token updates
        async void OnTokenRefresh(object source, FirebasePushNotificationTokenEventArgs e)
        {
            // A refresh that comes while nobody is signed in isn't sent; a later
            // RegisterForPushNotifications call fetches the current token anyway.
            if(AuthService.CurrentUser != null)
            {
                await UpdatePushNotificationToken(e.Token);
            }
        }

        // Event callback for received notification
        void OnNotificationReceived(object source, FirebasePushNotificationDataEventArgs e)
        {
        }

        void OnNotificationOpened(object source, FirebasePushNotificationResponseEventArgs e)
        {
            // Only notifications whose data carry a type equal to the chat-message constant lead
            // anywhere.
            if(!e.Data.ContainsKey(FirebaseConstants.Type)) return;

            if (e.Data[FirebaseConstants.Type] as String == FirebaseConstants.ChatMessage)
            {

                // The Chatroom holds only the room id and the sender's id. Both keys have to be
                // present in the data, or the dictionary indexer throws KeyNotFoundException.
                App.NavigateToMessageDetails(new Chatroom()
                {
                    Id = (string) e.Data[FirebaseConstants.RoomId], OtherUser = new UserSmall() { UserId = (string)e.Data[FirebaseConstants.SenderId] }
                });
            }
        }

        /// <summary>
        /// Any plugin error is answered by sending a null token.
        /// </summary>
        async void OnNotificationError(object source, FirebasePushNotificationErrorEventArgs e)
        {
            await UpdatePushNotificationToken(null);
        }
    }
}
