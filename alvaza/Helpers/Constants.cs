using System.Collections.Generic;

namespace alvaza.Helpers
{
    public static class Constants
    {
        /// <summary>
        /// MessagesPageModel compares these texts literally; the first is the starting sort.
        /// </summary>
        public static readonly List<string> MessageSortOptions = new List<string> { "Recent", "Name A-Z", "Name Z-A", "Horoscope", "Blocked" };

        /// <summary>
        /// Joined as feet then inches they read as a height, e.g. 5'10".
        /// </summary>
        public static readonly List<string> FeetSource = new List<string> { "4'", "5'", "6'", "7'" };
        public static readonly List<string> InchesSource = new List<string> { "0\"", "1\"", "2\"", "3\"", "4\"", "5\"", "6\"", "7\"", "8\"", "9\"", "10\"", "11\"" };

        /// <summary>
        /// Index 0 is the "no answer" entry; the others are the Orientation names as stored.
        /// </summary>
        public static readonly List<string> OrientationSource = new List<string> { "Orientation", "Straight", "Gay", "Bi" };

        /// <summary>
        /// Index 2 is the "no answer" entry; the others are the Gender names as stored.
        /// </summary>
        public static readonly List<string> GenderSource = new List<string> { "Male", "Female", "Gender" };

        public const string TermsConditionsUrl = "https://alvaza.app/terms";
        public const string PrivacyPolicyUrl = "https://alvaza.app/privacy";
        public const string EULAUrl = "https://alvaza.app/eula";
    }
}
