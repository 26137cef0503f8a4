// Stand-in for Xamarin.Essentials' Preferences: the app's key/value settings. Kept in memory for
// as long as the process (the phone) lives; Clear empties them as clearing the app's data does.
using System.Collections.Concurrent;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly ConcurrentDictionary<string, object> Values = new ConcurrentDictionary<string, object>();

        public static void Remove(string key) => Values.TryRemove(key, out _);

        public static void Clear() => Values.Clear();

        public static string Get(string key, string defaultValue) => Get<string>(key, defaultValue);

        public static bool Get(string key, bool defaultValue) => Get<bool>(key, defaultValue);

        /// <summary>
        /// A null value removes the key, as on Android.
        /// </summary>
        public static void Set(string key, string value)
        {
            if (value == null)
                Remove(key);
            else
                Values[key] = value;
        }

        public static void Set(string key, bool value) => Values[key] = value;

        private static T Get<T>(string key, T defaultValue)
        {
            return Values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;
        }
    }
}
