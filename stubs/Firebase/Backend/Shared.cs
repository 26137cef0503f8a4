// Stand-in for the Firebase backend's shared state: one lock, ids and a server clock for the
// in-process store that the Firestore, Auth, Storage, push and functions stand-ins share.
using System;
using System.Text;

namespace Firebase.Backend
{
    internal static class Shared
    {
        /// <summary>
        /// Guards every piece of backend state; events are raised only after it is released.
        /// </summary>
        internal static readonly object Sync = new object();

        private const string IdChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        private static readonly Random Random = new Random();
        private static DateTime _lastNow = DateTime.MinValue;

        internal static string NewId(int length)
        {
            var builder = new StringBuilder(length);
            lock (Random)
            {
                for (var i = 0; i < length; i++)
                    builder.Append(IdChars[Random.Next(IdChars.Length)]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// The server's UTC clock; never returns the same instant twice, so writes made one after
        /// another sort in the order they were made.
        /// </summary>
        internal static DateTime Now()
        {
            lock (Random)
            {
                var now = DateTime.UtcNow;
                if (now <= _lastNow)
                    now = _lastNow.AddTicks(1);
                _lastNow = now;
                return now;
            }
        }
    }
}
