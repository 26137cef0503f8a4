// Stand-in for Xamarin.Essentials' Launcher: the phone has a web browser and none of the social apps,
// so only http and https addresses can be opened; what opens is reported by the device.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task<bool> CanOpenAsync(string uri)
        {
            return Task.FromResult(CanOpen(new Uri(uri)));
        }

        public static Task OpenAsync(string uri)
        {
            var parsed = new Uri(uri);
            if (!CanOpen(parsed))
                throw new FeatureNotSupportedException($"No app on this device opens {uri}.");
            EssentialsDevice.Open(uri);
            return Task.CompletedTask;
        }

        private static bool CanOpen(Uri uri)
        {
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }
    }
}
