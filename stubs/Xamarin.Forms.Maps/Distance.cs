// Stand-in for Xamarin.Forms.Maps' Distance: a length kept in meters, read in miles, kilometers or meters.
namespace Xamarin.Forms.Maps
{
    public struct Distance
    {
        private const double MetersPerMile = 1609.344;
        private const double MetersPerKilometer = 1000;

        private Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public double Kilometers => Meters / MetersPerKilometer;

        public double Miles => Meters / MetersPerMile;

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * MetersPerKilometer);

        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
    }
}
