using System;
using System.Collections.Generic;
using System.Threading;
using AndroidDevice;
using alvaza.Helpers;
using Firebase.Server;
using Plugin.FirebaseAuth;
using Xamarin.Essentials;
using Xunit;

// One phone runs per process, and the Firebase stand-in's store lives as long as the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace alvaza.Tests
{
    /// <summary>
    /// Starts the app for each test the way the device does: a phone with no app data, launching
    /// MainActivity. Other people's data is written as their phones would, through the backend.
    /// </summary>
    public abstract class PhoneTest : IDisposable
    {
        public const string Password = "secret1";
        private static int _count;

        protected Phone Phone { get; private set; }

        protected static string NewEmail(string name) =>
            $"{name.ToLowerInvariant()}{Interlocked.Increment(ref _count)}.{Guid.NewGuid().ToString("N").Substring(0, 6)}@test.com";

        /// <summary>
        /// Launches the app signed out, with onboarding already seen unless asked otherwise.
        /// </summary>
        protected Phone StartSignedOut(bool onboardingSeen = true)
        {
            Preferences.Clear();
            EssentialsDevice.Reset();
            CrossFirebaseAuth.Current.Instance.SignOut();
            if (onboardingSeen)
                Utils.SetHasSeenOnboarding();
            Phone = Phone.Start();
            return Phone;
        }

        /// <summary>
        /// Launches the app and logs in through the login page as a new user made by
        /// <see cref="CreateUser"/>; the phone is at the given place with location allowed.
        /// Returns the user's uid.
        /// </summary>
        protected string StartSignedIn(string email, double latitude = 48.8566, double longitude = 2.3522)
        {
            StartSignedOut();
            EssentialsDevice.SetPermission("LocationWhenInUse", PermissionStatus.Granted);
            Phone.SetLocation(latitude, longitude);
            Phone.Type("Email", email);
            Phone.Type("Password", Password);
            Phone.Tap("Login");
            Phone.WaitUntil(screen => screen.Contains("Dashboard") || screen.Dialog != null);
            return CrossFirebaseAuth.Current.Instance.CurrentUser.Uid;
        }

        /// <summary>
        /// Another person with a full profile, made as their phone would make it; with a location
        /// when one is given. Returns the uid.
        /// </summary>
        protected static string CreateUser(string email, string firstName, string gender = "Female",
            string orientation = "Straight", DateTime? birthday = null, double? latitude = null,
            double? longitude = null, bool showOnMap = true)
        {
            var uid = FirebaseServer.CreateUser(email, Password);
            var born = birthday ?? new DateTime(1995, 6, 1, 12, 0, 0, DateTimeKind.Utc);
            FirebaseServer.CallFunctionAs(uid, FirebaseConstants.Functions.NewUser, new Dictionary<string, object>
            {
                ["firstName"] = firstName, ["lastName"] = "Tester", ["avatar"] = "https://alvaza.app/a.jpg",
                ["birthday"] = new DateTimeOffset(born).ToUnixTimeMilliseconds(), ["city"] = "Paris",
                ["about"] = "About " + firstName, ["college"] = "Sorbonne", ["job"] = "Chef", ["employeer"] = "Cafe",
                ["heightFeet"] = "5'", ["heightInches"] = "10\"", ["gender"] = gender, ["orientation"] = orientation,
                ["photoGallery"] = new List<object> { "https://alvaza.app/p1.jpg" },
                ["socialMediaAccounts"] = new Dictionary<string, object>
                {
                    ["facebook"] = null, ["instagram"] = "insta_" + firstName, ["linkedIn"] = null,
                    ["snapchat"] = null, ["tiktok"] = null, ["twitter"] = null
                }
            }).GetAwaiter().GetResult();
            if (latitude != null)
            {
                FirebaseServer.CallFunctionAs(uid, FirebaseConstants.Functions.UpdateLocation, new Dictionary<string, object>
                {
                    ["latitude"] = latitude.Value, ["longitude"] = longitude.Value, ["showOnMap"] = showOnMap
                }).GetAwaiter().GetResult();
            }
            return uid;
        }

        public void Dispose()
        {
            Phone?.Dispose();
        }
    }
}
