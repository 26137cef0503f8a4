// Stand-in for Xamarin.Essentials' Geolocation, Location and DistanceUnits: the device's location is
// where the device's user put the phone (EssentialsDevice.Location); there is none until it is set.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Both calls return the device's fix or null with no check of the location permission, unlike
    /// Xamarin.Essentials, which throws PermissionException when it is not granted.
    /// </summary>
    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(EssentialsDevice.CurrentFix());

        public static Task<Location> GetLocationAsync() => Task.FromResult(EssentialsDevice.CurrentFix());
    }

    public class Location
    {
        private const double EarthRadiusInKilometers = 6371.0;

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public Location(Location point)
        {
            Latitude = point.Latitude;
            Longitude = point.Longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// The great-circle (haversine) distance between two points.
        /// </summary>
        public static double CalculateDistance(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd, DistanceUnits units)
        {
            var dLat = ToRadians(latitudeEnd - latitudeStart);
            var dLon = ToRadians(longitudeEnd - longitudeStart);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(ToRadians(latitudeStart)) * Math.Cos(ToRadians(latitudeEnd)) *
                    Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            var kilometers = EarthRadiusInKilometers * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            // The units argument is ignored and the result is always in kilometers, unlike
            // Xamarin.Essentials, which can also give miles.
            return kilometers;
        }

        private static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
    }

    public enum DistanceUnits
    {
        Kilometers,
    }
}
