/*
 * Install-wide helpers: age from a birthday, opening the OS settings, a few Preferences flags, and
 * a registration draft stored as JSON per user id. Apart from the map flag, the flag setters here
 * only write true. Reading and deleting the draft take the uid of the Firebase user signed in at
 * that moment, while saving takes the uid from the caller, so both must refer to the same account.
 * PropertyName holds shared event args.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using alvaza.Models;
using alvaza.Models.Requests;
using Newtonsoft.Json;
using Plugin.FirebaseAuth;
using Xamarin.Essentials;

namespace alvaza.Helpers
{
    /// <summary>
    /// Small app-wide helpers. The flags and the partial registration are kept in Preferences, so
    /// they last for the install.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// These are preference keys; changing one makes existing installs read the default again.
        /// </summary>
        const string ShowUserOnMapKey = "show_user_on_map";
        const string HasShownHowToBlockUserKey = "has_shown_how_to_block_user";
        const string HasSeenOnboardingKey = "has_seen_onboarding";
        /// <summary>
        /// The signed-in user's uid is appended, so each account on the device keeps its own draft.
        /// </summary>
        const string PartialRegistrationKeyPrefix = "partial_registration_";

        public static int GetAgeFromDate(DateTime birthday)
        {
            // DateTime.Today is local time, so the age changes at local midnight.
            var today = DateTime.Today;
            // Only the date part of birthday is compared, not its time. Someone born on 29
            // February turns a year older on 1 March in non-leap years, because the check moves
            // today back by age years, and AddYears never lands on 29 February then.
            var age = today.Year - birthday.Year;
            // The birthday has not come yet this year.
            if (birthday.Date > today.AddYears(-age))
            {
                age--;
            }
            return age;
        }

        public static void OpenOSSettings()
        {
            AppInfo.ShowSettingsUI();
        }

        public static bool ShowUserOnMap()
        {
            // A new install reads false here until SetShowUserOnMap runs.
            return Preferences.Get(ShowUserOnMapKey, false);
        }

        public static void SetShowUserOnMap(bool showUser)
        {
            Preferences.Set(ShowUserOnMapKey, showUser);
        }

        public static bool HasShownHowToBlockUserOnMessageDetailPage()
        {
            return Preferences.Get(HasShownHowToBlockUserKey, false);
        }

        /// <summary>
        /// This only writes true; nothing in this class clears the flag.
        /// </summary>
        public static void SetHasShowHowToBlockUserOnMessageDetailPage()
        {
            Preferences.Set(HasShownHowToBlockUserKey, true);
        }

        /// <summary>
        /// App reads this to open onboarding instead of login while it is false.
        /// </summary>
        public static bool HasSeenOnboarding()
        {
            return Preferences.Get(HasSeenOnboardingKey, false);
        }

        public static void SetHasSeenOnboarding()
        {
            Preferences.Set(HasSeenOnboardingKey, true);
        }

        /// <summary>
        /// The registration kept for the signed-in user, or a new one with empty Social and Photos
        /// when none is kept or nobody is signed in. Never null.
        /// </summary>
        public static NewUserRequest GetPartialRegistration()
        {
            // With nobody signed in there is no key to read, so a fresh request is returned.
            var uid = CrossFirebaseAuth.Current.Instance.CurrentUser?.Uid;
            var json = uid == null ? null : Preferences.Get(PartialRegistrationKeyPrefix + uid, (string)null);
            if (string.IsNullOrEmpty(json))
            {
                // Social and Photos are set to empty objects. The other fields start null, and
                // BirthdayTimestamp starts at 0.
                return new NewUserRequest { Social = new SocialMediaAccounts(), Photos = new List<string>() };
            }
            // A stored draft comes back as it was saved, so Social or Photos may still be null if
            // they were null at that time.
            return JsonConvert.DeserializeObject<NewUserRequest>(json);
        }

        /// <summary>
        /// The uid must be the signed-in user's for GetPartialRegistration and
        /// DeletePartialRegistration to find the draft later. The write itself is synchronous, and
        /// the returned task is already complete.
        /// </summary>
        public static Task SetPartialRegistration(NewUserRequest request, string uid)
        {
            Preferences.Set(PartialRegistrationKeyPrefix + uid, JsonConvert.SerializeObject(request));
            return Task.CompletedTask;
        }

        public static void DeletePartialRegistration()
        {
            // This needs the same signed-in uid the draft was saved under; with nobody signed in,
            // nothing is removed.
            var uid = CrossFirebaseAuth.Current.Instance.CurrentUser?.Uid;
            if (uid != null)
            {
                Preferences.Remove(PartialRegistrationKeyPrefix + uid);
            }
        }

        /// <summary>
        /// Event args for the properties the view models raise by hand; each one carries the name
        /// of its property.
        /// </summary>
        public static class PropertyName
        {
            /// <summary>
            /// Each args object is created once and reused by every raise.
            /// </summary>
            public static readonly PropertyChangedEventArgs ShowMale = new PropertyChangedEventArgs(nameof(ShowMale));
            public static readonly PropertyChangedEventArgs ShowFemale = new PropertyChangedEventArgs(nameof(ShowFemale));
            public static readonly PropertyChangedEventArgs ShowAllGenders = new PropertyChangedEventArgs(nameof(ShowAllGenders));
            public static readonly PropertyChangedEventArgs ShowStraight = new PropertyChangedEventArgs(nameof(ShowStraight));
            public static readonly PropertyChangedEventArgs ShowGay = new PropertyChangedEventArgs(nameof(ShowGay));
            public static readonly PropertyChangedEventArgs ShowBi = new PropertyChangedEventArgs(nameof(ShowBi));
            public static readonly PropertyChangedEventArgs ShowAllOrientations = new PropertyChangedEventArgs(nameof(ShowAllOrientations));

            /// <summary>
            /// The sign names and their Selected forms are separate properties, each with its own
            /// args.
            /// </summary>
            public static readonly PropertyChangedEventArgs Aquarius = new PropertyChangedEventArgs(nameof(Aquarius));
            public static readonly PropertyChangedEventArgs Aries = new PropertyChangedEventArgs(nameof(Aries));
            public static readonly PropertyChangedEventArgs Cancer = new PropertyChangedEventArgs(nameof(Cancer));
            public static readonly PropertyChangedEventArgs Capricorn = new PropertyChangedEventArgs(nameof(Capricorn));
            public static readonly PropertyChangedEventArgs Gemini = new PropertyChangedEventArgs(nameof(Gemini));
            public static readonly PropertyChangedEventArgs Leo = new PropertyChangedEventArgs(nameof(Leo));
            public static readonly PropertyChangedEventArgs Libra = new PropertyChangedEventArgs(nameof(Libra));
            public static readonly PropertyChangedEventArgs Pisces = new PropertyChangedEventArgs(nameof(Pisces));
            public static readonly PropertyChangedEventArgs Sagittarius = new PropertyChangedEventArgs(nameof(Sagittarius));
            public static readonly PropertyChangedEventArgs Scorpio = new PropertyChangedEventArgs(nameof(Scorpio));
            public static readonly PropertyChangedEventArgs Taurus = new PropertyChangedEventArgs(nameof(Taurus));
            public static readonly PropertyChangedEventArgs Virgo = new PropertyChangedEventArgs(nameof(Virgo));

            public static readonly PropertyChangedEventArgs AquariusSelected = new PropertyChangedEventArgs(nameof(AquariusSelected));
            public static readonly PropertyChangedEventArgs AriesSelected = new PropertyChangedEventArgs(nameof(AriesSelected));
            public static readonly PropertyChangedEventArgs CancerSelected = new PropertyChangedEventArgs(nameof(CancerSelected));
            public static readonly PropertyChangedEventArgs CapricornSelected = new PropertyChangedEventArgs(nameof(CapricornSelected));
            public static readonly PropertyChangedEventArgs GeminiSelected = new PropertyChangedEventArgs(nameof(GeminiSelected));
            public static readonly PropertyChangedEventArgs LeoSelected = new PropertyChangedEventArgs(nameof(LeoSelected));
            public static readonly PropertyChangedEventArgs LibraSelected = new PropertyChangedEventArgs(nameof(LibraSelected));
            public static readonly PropertyChangedEventArgs PiscesSelected = new PropertyChangedEventArgs(nameof(PiscesSelected));
            public static readonly PropertyChangedEventArgs SagittariusSelected = new PropertyChangedEventArgs(nameof(SagittariusSelected));
            public static readonly PropertyChangedEventArgs ScorpioSelected = new PropertyChangedEventArgs(nameof(ScorpioSelected));
            public static readonly PropertyChangedEventArgs TaurusSelected = new PropertyChangedEventArgs(nameof(TaurusSelected));
            public static readonly PropertyChangedEventArgs VirgoSelected = new PropertyChangedEventArgs(nameof(VirgoSelected));
        }
    }
}
