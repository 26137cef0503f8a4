// Stand-in for the app's Firebase project seen from outside the phone: lets tests (or a second
// phone) create accounts, call functions as another user and read the reset e-mails sent.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase.Backend;
using Plugin.FirebaseAuth;

namespace Firebase.Server
{
    public sealed class PasswordResetEmail
    {
        internal PasswordResetEmail(string email)
        {
            Email = email;
        }

        public string Email { get; }
    }

    public static class FirebaseServer
    {
        private static readonly List<PasswordResetEmail> ResetEmails = new List<PasswordResetEmail>();

        /// <summary>
        /// Every reset e-mail sent in this process, oldest first.
        /// </summary>
        public static IReadOnlyList<PasswordResetEmail> SentPasswordResetEmails
        {
            get { lock (Shared.Sync) return ResetEmails.ToArray(); }
        }

        /// <summary>
        /// Creates an e-mail/password account without signing it in on this device; returns its
        /// uid. Fails with FirebaseAuthException as sign-up does.
        /// </summary>
        public static string CreateUser(string email, string password) => Accounts.Create(email, password).Uid;

        /// <summary>
        /// Calls a cloud function as the given user, as that user's phone would.
        /// </summary>
        public static Task<object> CallFunctionAs(string uid, string functionName, object data)
        {
            try
            {
                if (!Accounts.Exists(uid))
                    throw new Functions.FirebaseFunctionsException("unauthenticated", $"There is no account with uid {uid}.");
                return Task.FromResult(CloudFunctions.Invoke(uid, functionName, data));
            }
            catch (Exception ex)
            {
                return Task.FromException<object>(ex);
            }
        }

        internal static void RecordPasswordResetEmail(string email)
        {
            var sent = new PasswordResetEmail(email);
            lock (Shared.Sync)
                ResetEmails.Add(sent);
        }
    }
}
