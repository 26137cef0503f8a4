// Stand-in for Plugin.FirebasePushNotification and Firebase Cloud Messaging: this device's token,
// the plugin's events, and delivery of notifications the server sends to that token.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase.Backend;

namespace Plugin.FirebasePushNotification
{
    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; } = new FirebasePushNotificationManager();
    }

    public interface IFirebasePushNotification
    {
        /// <summary>
        /// This device's registration token; null until it is registered or asked for a token.
        /// </summary>
        string Token { get; }
        Task<string> GetTokenAsync();
        void RegisterForPushNotifications();
        event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;
        event EventHandler<FirebasePushNotificationErrorEventArgs> OnNotificationError;
    }

    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationErrorEventArgs : EventArgs
    {
        public FirebasePushNotificationErrorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public class FirebasePushNotificationManager : IFirebasePushNotification
    {
        private readonly List<IDictionary<string, object>> _received = new List<IDictionary<string, object>>();
        private string _token;

        public string Token
        {
            get { lock (Shared.Sync) return _token; }
        }

        /// <summary>
        /// What this device received, newest last. Each entry holds the data payload plus the
        /// notification's "title" and "body".
        /// </summary>
        public IReadOnlyList<IDictionary<string, object>> ReceivedNotifications
        {
            get { lock (Shared.Sync) return _received.ToArray(); }
        }

        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;
#pragma warning disable 67 // Delivery here cannot fail, so no error is ever raised.
        public event EventHandler<FirebasePushNotificationErrorEventArgs> OnNotificationError;
#pragma warning restore 67

        public void RegisterForPushNotifications() => EnsureToken();

        public Task<string> GetTokenAsync() => Task.FromResult(EnsureToken());

        /// <summary>
        /// A person tapping a notification: raises OnNotificationOpened with its data.
        /// </summary>
        public void OpenNotification(IDictionary<string, object> data)
        {
            OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(data));
        }

        /// <summary>
        /// The app's process ends (a phone starts afresh): the handlers its objects attached go
        /// with it; the token and what was received stay.
        /// </summary>
        public void ClearHandlers()
        {
            OnTokenRefresh = null;
            OnNotificationReceived = null;
            OnNotificationOpened = null;
            OnNotificationError = null;
        }

        private string EnsureToken()
        {
            string token;
            lock (Shared.Sync)
            {
                if (_token != null)
                    return _token;
                _token = token = Shared.NewId(22) + ":APA91b" + Shared.NewId(40);
                PushService.Register(token, this);
            }
            OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(token));
            return token;
        }

        internal void Deliver(IDictionary<string, object> notification)
        {
            lock (Shared.Sync)
                _received.Add(notification);
            OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(notification));
        }
    }

    /// <summary>
    /// The messaging service: which device holds which token.
    /// </summary>
    internal static class PushService
    {
        private static readonly Dictionary<string, FirebasePushNotificationManager> Devices = new Dictionary<string, FirebasePushNotificationManager>();

        internal static void Register(string token, FirebasePushNotificationManager device)
        {
            lock (Shared.Sync)
                Devices[token] = device;
        }

        /// <summary>
        /// Delivers to the device holding the token; false when no device holds it. Call outside
        /// the backend lock, since the device's handlers run synchronously.
        /// </summary>
        internal static bool Send(string token, string title, string body, IDictionary<string, object> data)
        {
            FirebasePushNotificationManager device;
            lock (Shared.Sync)
            {
                if (token == null || !Devices.TryGetValue(token, out device))
                    return false;
            }

            var notification = new Dictionary<string, object>();
            if (data != null)
            {
                foreach (var entry in data)
                    notification[entry.Key] = entry.Value;
            }
            notification["title"] = title;
            notification["body"] = body;
            device.Deliver(notification);
            return true;
        }
    }
}
