// Stand-in for Plugin.CloudFirestore's GeoPoint: a latitude/longitude pair stored in a document.
using System;

namespace Plugin.CloudFirestore
{
    public struct GeoPoint : IEquatable<GeoPoint>
    {
        public GeoPoint(double latitude, double longitude)
        {
            if (double.IsNaN(latitude) || latitude < -90 || latitude > 90)
                throw new ArgumentOutOfRangeException(nameof(latitude), "Latitude must be in the range of [-90, 90]");
            if (double.IsNaN(longitude) || longitude < -180 || longitude > 180)
                throw new ArgumentOutOfRangeException(nameof(longitude), "Longitude must be in the range of [-180, 180]");
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public bool Equals(GeoPoint other) => Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);

        public override bool Equals(object obj) => obj is GeoPoint other && Equals(other);

        public override int GetHashCode() => Latitude.GetHashCode() * 397 ^ Longitude.GetHashCode();
    }
}
