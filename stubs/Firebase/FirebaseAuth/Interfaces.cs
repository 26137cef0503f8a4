// Stand-in for Plugin.FirebaseAuth's API surface: the entry point, the auth instance, users,
// credentials, results and errors the app uses.
using System;
using System.Threading.Tasks;

namespace Plugin.FirebaseAuth
{
    public static class CrossFirebaseAuth
    {
        public static IFirebaseAuth Current { get; } = new FirebaseAuth();
    }

    public interface IFirebaseAuth
    {
        IAuth Instance { get; }
        IEmailAuthProvider EmailAuthProvider { get; }
    }

    public interface IEmailAuthProvider
    {
        IAuthCredential GetCredential(string email, string password);
    }

    public interface IAuthCredential
    {
    }

    public interface IAuth
    {
        /// <summary>
        /// The signed-in user, or null.
        /// </summary>
        IUser CurrentUser { get; }
        /// <summary>
        /// Creates the account and signs it in.
        /// </summary>
        Task<IAuthResult> CreateUserWithEmailAndPasswordAsync(string email, string password);
        Task<IAuthResult> SignInWithEmailAndPasswordAsync(string email, string password);
        void SignOut();
        Task SendPasswordResetEmailAsync(string email);
    }

    public interface IAuthResult
    {
        IUser User { get; }
    }

    public interface IUser
    {
        string Uid { get; }
        string Email { get; }
        Task<IAuthResult> ReauthenticateAndRetrieveDataAsync(IAuthCredential credential);
        Task UpdatePasswordAsync(string password);
        /// <summary>
        /// Deletes the account; a signed-in user is signed out.
        /// </summary>
        Task DeleteAsync();
    }

    public enum ErrorType
    {
        Email,
        InvalidUser,
        WeakPassword,
        UserCollision,
        InvalidCredentials,
        WrongPassword,
    }

    public class FirebaseAuthException : Exception
    {
        public FirebaseAuthException(string message, ErrorType errorType) : base(message)
        {
            ErrorType = errorType;
        }

        public ErrorType ErrorType { get; }
    }
}
