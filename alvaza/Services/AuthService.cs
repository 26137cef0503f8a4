/*
 * Wraps Firebase email and password authentication so that each outcome comes back as a
 * ServiceResponse<string> and no exception escapes. Each public method awaits a call inside
 * try/catch, returns FromSuccess(FirebaseConstants.Success) when it completes, and returns
 * FromError with the exception message when it throws. UpdatePassword and ArchiveAccount first
 * reauthenticate the signed-in user with an email credential, so they need CurrentUser to be set.
 * ArchiveAccount also calls a cloud function and deletes the account only after that function
 * reports success.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using alvaza.Helpers;
using alvaza.Interfaces;
using alvaza.Models.Responses;
using Plugin.FirebaseAuth;
using FreshMvvm;

namespace alvaza.Services
{
    public class AuthService
    {
        /// <summary>
        /// Resolved once in the constructor from DependencyService and used only by ArchiveAccount
        /// to call the server-side function.
        /// </summary>
        private IFirebaseFunctions _functions;

        private IAuth _authInstance;

        /// <summary>
        /// Read through on every access, so it reflects the latest sign-in or sign-out; it is null
        /// while nobody is signed in, which sends the reauthenticating methods into their catch
        /// blocks.
        /// </summary>
        public IUser CurrentUser => _authInstance.CurrentUser;

        public AuthService()
        {
            _authInstance = CrossFirebaseAuth.Current.Instance;
            _functions = Xamarin.Forms.DependencyService.Resolve<IFirebaseFunctions>();
        }

        public async Task<ServiceResponse<string>> SignUpAsync(string email, string password)
        {
            try
            {
                var newUser = await _authInstance.CreateUserWithEmailAndPasswordAsync(email, password);
                // A call that completes but yields no user still counts as a failure and returns
                // the generic message.
                if (newUser.User == null)
                {
                    return ServiceResponse<string>.FromError(FirebaseConstants.DefaultErrorMessage);
                }

                return ServiceResponse<string>.FromSuccess(FirebaseConstants.Success);
            }
            catch (Exception ex)
            {
                return ServiceResponse<string>.FromError(ex.Message);
            }
        }

        public async Task<ServiceResponse<string>> SignIn(string email, string password)
        {
            try
            {
                var userSignedIn = await _authInstance.SignInWithEmailAndPasswordAsync(email, password);
                if (userSignedIn.User == null)
                {
                    return ServiceResponse<string>.FromError(FirebaseConstants.DefaultErrorMessage);
                }

                return ServiceResponse<string>.FromSuccess(FirebaseConstants.Success);
            }
            catch (Exception ex)
            {
                return ServiceResponse<string>.FromError(ex.Message);
            }
        }

        public async Task<ServiceResponse<string>> SignOut()
        {
            try
            {
                // Push registration is removed before the Firebase sign-out; if unregistering
                // throws, the sign-out line is skipped, so the user stays signed in while the
                // error message is returned.
                await FreshIOC.Container.Resolve<NotificationService>().UnregisterForPushNotifications();
                _authInstance.SignOut();
                return ServiceResponse<string>.FromSuccess(FirebaseConstants.Success);
            }
            catch (Exception ex)
            {
                return ServiceResponse<string>.FromError(ex.Message);
            }
        }

        public async Task<ServiceResponse<string>> ForgotPassword(string email)
        {
            try
            {
                await _authInstance.SendPasswordResetEmailAsync(email);

                return ServiceResponse<string>.FromSuccess(FirebaseConstants.Success);
            }
            catch (Exception ex)
            {
                return ServiceResponse<string>.FromError(ex.Message);
            }
        }

        public async Task<ServiceResponse<string>> UpdatePassword(string currentPassword, string newPassword)
        {
            try
            {
                // reauthenticate with current users email and currentPassword parameter 
                var credential = CrossFirebaseAuth.Current.EmailAuthProvider.GetCredential(CurrentUser.Email, currentPassword);
                // Firebase rejects password changes after an old sign-in, so reauthenticating
                // first lets UpdatePasswordAsync succeed. A wrong current password throws here,
                // and UpdatePasswordAsync is then never reached.
                await CurrentUser.ReauthenticateAndRetrieveDataAsync(credential);

                await CurrentUser.UpdatePasswordAsync(newPassword);

                return ServiceResponse<string>.FromSuccess(FirebaseConstants.Success);
            }
            catch (Exception ex)
            {
                // Only the wrong-password case gets a readable message; every other failure passes
                // the raw exception message through.
                if (ex is FirebaseAuthException fae && fae.ErrorType == ErrorType.WrongPassword)
                {
                    return ServiceResponse<string>.FromError("You did not enter your current password correctly");
                }

                return ServiceResponse<string>.FromError(ex.Message);
            }
        }

        public async Task<ServiceResponse<string>> ArchiveAccount(string email, string password)
        {
            try
            {
                var credential = CrossFirebaseAuth.Current.EmailAuthProvider.GetCredential(email, password);
                await CurrentUser.ReauthenticateAndRetrieveDataAsync(credential);

                var parameters = new Dictionary<string, string>();

                // The function receives an empty parameter dictionary, so the server must identify
                // the account from the authenticated caller. Its reply counts as success only if
                // it contains the Success key.
                var response = await _functions.CallFunction(FirebaseConstants.Functions.ArchiveAccount, parameters);

                if (response.ContainsKey(FirebaseConstants.Success))
                {
                    // The Firebase login is deleted only after the server reports success, so a
                    // failed archive leaves the account usable.
                    await CrossFirebaseAuth.Current.Instance.CurrentUser.DeleteAsync();
                    return ServiceResponse<string>.FromSuccess(FirebaseConstants.Success);
                }

                return ServiceResponse<string>.FromError(FirebaseConstants.DefaultErrorMessage);
            }
            catch (Exception ex)
            {
                return ServiceResponse<string>.FromError(ex.Message);
            }
        }
    }
}
