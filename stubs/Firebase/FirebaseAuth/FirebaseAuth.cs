// Stand-in for Firebase Authentication: e-mail/password accounts, the signed-in user and the
// reset e-mail, held in process memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Firebase.Backend;
using Firebase.Server;

namespace Plugin.FirebaseAuth
{
    internal sealed class FirebaseAuth : IFirebaseAuth
    {
        public IAuth Instance { get; } = new Auth();
        public IEmailAuthProvider EmailAuthProvider { get; } = new EmailAuthProvider();
    }

    internal sealed class EmailAuthProvider : IEmailAuthProvider
    {
        public IAuthCredential GetCredential(string email, string password) => new EmailCredential(email, password);
    }

    internal sealed class EmailCredential : IAuthCredential
    {
        public EmailCredential(string email, string password)
        {
            Email = email;
            Password = password;
        }

        public string Email { get; }
        public string Password { get; }
    }

    internal sealed class AuthResult : IAuthResult
    {
        public AuthResult(IUser user)
        {
            User = user;
        }

        public IUser User { get; }
    }

    internal sealed class Auth : IAuth
    {
        public IUser CurrentUser => Accounts.Current;

        public Task<IAuthResult> CreateUserWithEmailAndPasswordAsync(string email, string password) =>
            Accounts.Run<IAuthResult>(() =>
            {
                var user = Accounts.Create(email, password);
                Accounts.Current = user;
                return new AuthResult(user);
            });

        public Task<IAuthResult> SignInWithEmailAndPasswordAsync(string email, string password) =>
            Accounts.Run<IAuthResult>(() =>
            {
                var user = Accounts.Verify(email, password);
                Accounts.Current = user;
                return new AuthResult(user);
            });

        public void SignOut() => Accounts.Current = null;

        public Task SendPasswordResetEmailAsync(string email) =>
            Accounts.Run(() =>
            {
                var user = Accounts.Find(email);
                FirebaseServer.RecordPasswordResetEmail(user.Email);
                return true;
            });
    }

    internal sealed class User : IUser
    {
        internal User(string uid, string email, string password)
        {
            Uid = uid;
            Email = email;
            Password = password;
        }

        public string Uid { get; }
        public string Email { get; }
        internal string Password { get; set; }
        internal bool Deleted { get; set; }

        public Task<IAuthResult> ReauthenticateAndRetrieveDataAsync(IAuthCredential credential) =>
            Accounts.Run<IAuthResult>(() =>
            {
                Accounts.CheckNotDeleted(this);
                if (!(credential is EmailCredential emailCredential))
                    throw new FirebaseAuthException("The supplied auth credential is malformed or has expired.", ErrorType.InvalidCredentials);
                var user = Accounts.Verify(emailCredential.Email, emailCredential.Password);
                if (user != this)
                    throw new FirebaseAuthException("The supplied credentials do not correspond to the previously signed in user.", ErrorType.InvalidUser);
                return new AuthResult(this);
            });

        /// <summary>
        /// No recent-login check is made here, whereas Firebase Authentication rejects a password
        /// change when the user last signed in too long ago.
        /// </summary>
        public Task UpdatePasswordAsync(string password) =>
            Accounts.Run(() =>
            {
                Accounts.CheckNotDeleted(this);
                Accounts.CheckPassword(password);
                lock (Shared.Sync)
                    Password = password;
                return true;
            });

        /// <summary>
        /// No recent-login check is made here, whereas Firebase Authentication rejects an account
        /// deletion when the user last signed in too long ago.
        /// </summary>
        public Task DeleteAsync() =>
            Accounts.Run(() =>
            {
                Accounts.Delete(this);
                return true;
            });
    }

    internal static class Accounts
    {
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        private static readonly Dictionary<string, User> ByEmail = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The signed-in user lives only in process memory and is lost when the process ends,
        /// whereas Firebase Authentication keeps the session across app restarts.
        /// </summary>
        private static User _current;

        internal static User Current
        {
            get { lock (Shared.Sync) return _current; }
            set { lock (Shared.Sync) _current = value; }
        }

        internal static Task<T> Run<T>(Func<T> work)
        {
            try
            {
                return Task.FromResult(work());
            }
            catch (Exception ex)
            {
                return Task.FromException<T>(ex);
            }
        }

        private static string CheckEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                throw new FirebaseAuthException("Given String is empty or null", ErrorType.Email);
            email = email.Trim();
            if (!EmailPattern.IsMatch(email))
                throw new FirebaseAuthException("The email address is badly formatted.", ErrorType.Email);
            return email;
        }

        internal static void CheckPassword(string password)
        {
            if (string.IsNullOrEmpty(password) || password.Length < 6)
                throw new FirebaseAuthException("The given password is invalid. [ Password should be at least 6 characters ]", ErrorType.WeakPassword);
        }

        internal static User Create(string email, string password)
        {
            email = CheckEmail(email);
            CheckPassword(password);
            lock (Shared.Sync)
            {
                if (ByEmail.ContainsKey(email))
                    throw new FirebaseAuthException("The email address is already in use by another account.", ErrorType.UserCollision);
                var user = new User(Shared.NewId(28), email, password);
                ByEmail[email] = user;
                return user;
            }
        }

        internal static User Find(string email)
        {
            email = CheckEmail(email);
            lock (Shared.Sync)
            {
                if (!ByEmail.TryGetValue(email, out var user))
                    throw new FirebaseAuthException("There is no user record corresponding to this identifier. The user may have been deleted.", ErrorType.InvalidUser);
                return user;
            }
        }

        internal static User Verify(string email, string password)
        {
            var user = Find(email);
            if (string.IsNullOrEmpty(password))
                throw new FirebaseAuthException("Given String is empty or null", ErrorType.InvalidCredentials);
            lock (Shared.Sync)
            {
                if (user.Password != password)
                    throw new FirebaseAuthException("The password is invalid or the user does not have a password.", ErrorType.WrongPassword);
            }
            return user;
        }

        internal static void CheckNotDeleted(User user)
        {
            lock (Shared.Sync)
            {
                if (user.Deleted)
                    throw new FirebaseAuthException("There is no user record corresponding to this identifier. The user may have been deleted.", ErrorType.InvalidUser);
            }
        }

        internal static void Delete(User user)
        {
            lock (Shared.Sync)
            {
                CheckNotDeleted(user);
                user.Deleted = true;
                ByEmail.Remove(user.Email);
                if (_current == user)
                    _current = null;
            }
        }

        internal static bool Exists(string uid)
        {
            lock (Shared.Sync)
                return uid != null && ByEmail.Values.Any(u => u.Uid == uid);
        }
    }
}
