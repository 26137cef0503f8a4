// Stand-in for the Firebase callable-functions client: calls a function of the in-process server
// for the signed-in user, with JSON-shaped data in and out.
using System;
using System.Threading.Tasks;
using Firebase.Server;
using Plugin.FirebaseAuth;

namespace Firebase.Functions
{
    public class FirebaseFunctions
    {
        public static FirebaseFunctions Instance { get; } = new FirebaseFunctions();

        private FirebaseFunctions()
        {
        }

        public HttpsCallableReference GetHttpsCallable(string name) => new HttpsCallableReference(name);
    }

    public class HttpsCallableReference
    {
        private readonly string _name;

        internal HttpsCallableReference(string name)
        {
            _name = name ?? throw new ArgumentNullException(nameof(name));
        }

        /// <summary>
        /// Data is made of Dictionary&lt;string, object&gt;, lists, strings, numbers, booleans and
        /// nulls; the result comes back in the same shapes (integers as long, other numbers as
        /// double). A function's error is thrown as FirebaseFunctionsException.
        /// </summary>
        public Task<HttpsCallableResult> CallAsync(object data)
        {
            try
            {
                var caller = CrossFirebaseAuth.Current.Instance.CurrentUser?.Uid;
                return Task.FromResult(new HttpsCallableResult(CloudFunctions.Invoke(caller, _name, data)));
            }
            catch (Exception ex)
            {
                return Task.FromException<HttpsCallableResult>(ex);
            }
        }
    }

    public class HttpsCallableResult
    {
        internal HttpsCallableResult(object data)
        {
            Data = data;
        }

        public object Data { get; }
    }

    public class FirebaseFunctionsException : Exception
    {
        public FirebaseFunctionsException(string code, string message, Exception innerException = null)
            : base(message, innerException)
        {
            Code = code;
        }

        /// <summary>
        /// The error's status, e.g. "unauthenticated", "invalid-argument", "not-found",
        /// "permission-denied", "internal".
        /// </summary>
        public string Code { get; }
    }
}
