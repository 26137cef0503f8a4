// Stand-in for Xamarin.Essentials' AppInfo: the installed app's version (the manifest's
// versionName, which the device reads when it installs the app) and the system's settings page for
// the app, which the device reports as opened.
namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string VersionString => EssentialsDevice.AppVersion;

        public static void ShowSettingsUI() => EssentialsDevice.OpenSettings();
    }
}
