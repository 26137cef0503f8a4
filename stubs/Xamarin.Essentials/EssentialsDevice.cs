// Part of the Xamarin.Essentials stand-in: the device's side of the Essentials calls, set and read
// by the program that plays the phone (stubs/AndroidDevice) and by tests. It holds what a person
// sets on a phone (its location, granted permissions, whether it has a camera), asks the person
// what only they can answer (a permission request), and reports what leaves the app (opened
// addresses, composed e-mails, the app's settings page).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class EssentialsDevice
    {
        private static readonly object Gate = new object();
        private static readonly Dictionary<string, PermissionStatus> Permissions = new Dictionary<string, PermissionStatus>();
        private static readonly List<string> OpenedUriList = new List<string>();
        private static readonly List<EmailMessage> EmailList = new List<EmailMessage>();
        private static readonly Dictionary<string, Task<PermissionStatus>> Requests = new Dictionary<string, Task<PermissionStatus>>();
        private static Location _location;

        /// <summary>
        /// Where the phone is; null while it has no location fix.
        /// </summary>
        public static Location Location
        {
            get
            {
                lock (Gate)
                    return _location;
            }
            set
            {
                lock (Gate)
                    _location = value == null ? null : new Location(value);
            }
        }

        /// <summary>
        /// Asks the person whether to grant a permission (its name, e.g. "LocationWhenInUse");
        /// the task's result is their answer. With nobody to ask, requests are denied.
        /// </summary>
        public static Func<string, Task<bool>> PermissionRequested { get; set; }

        public static bool IsCaptureSupported { get; set; } = true;

        /// <summary>
        /// The installed app's version name.
        /// </summary>
        public static string AppVersion { get; set; } = "1.0";

        public static event Action<string> UriOpened;

        public static event Action<EmailMessage> EmailComposed;

        public static event Action SettingsOpened;

        public static IReadOnlyList<string> OpenedUris
        {
            get
            {
                lock (Gate)
                    return OpenedUriList.ToArray();
            }
        }

        public static IReadOnlyList<EmailMessage> ComposedEmails
        {
            get
            {
                lock (Gate)
                    return EmailList.ToArray();
            }
        }

        public static int SettingsOpenedCount { get; private set; }

        public static PermissionStatus GetPermission(string name)
        {
            lock (Gate)
                return Permissions.TryGetValue(name, out var status) ? status : PermissionStatus.Unknown;
        }

        /// <summary>
        /// What the person sets in the system's settings, or answered when asked.
        /// </summary>
        public static void SetPermission(string name, PermissionStatus status)
        {
            lock (Gate)
                Permissions[name] = status;
        }

        /// <summary>
        /// A phone as new: no location, no permissions, nothing opened or composed, a camera.
        /// (Preferences are the app's data: Preferences.Clear empties them.)
        /// </summary>
        public static void Reset()
        {
            lock (Gate)
            {
                _location = null;
                Permissions.Clear();
                Requests.Clear();
                OpenedUriList.Clear();
                EmailList.Clear();
                SettingsOpenedCount = 0;
            }
            IsCaptureSupported = true;
        }

        /// <summary>
        /// The request being asked for the permission, or a new one.
        /// </summary>
        internal static Task<PermissionStatus> Request(string name, Func<Task<PermissionStatus>> ask)
        {
            lock (Gate)
            {
                if (Requests.TryGetValue(name, out var pending) && !pending.IsCompleted)
                    return pending;
                var request = ask();
                Requests[name] = request;
                return request;
            }
        }

        internal static Location CurrentFix()
        {
            var location = Location;
            return location == null ? null : new Location(location);
        }

        internal static void Open(string uri)
        {
            lock (Gate)
                OpenedUriList.Add(uri);
            UriOpened?.Invoke(uri);
        }

        internal static void Compose(EmailMessage message)
        {
            lock (Gate)
                EmailList.Add(message);
            EmailComposed?.Invoke(message);
        }

        internal static void OpenSettings()
        {
            lock (Gate)
                SettingsOpenedCount++;
            SettingsOpened?.Invoke();
        }
    }
}
