// Stand-in for Xamarin.Forms.Maps' MapSpan: the region a map shows, a center and a radius around it.
namespace Xamarin.Forms.Maps
{
    public class MapSpan
    {
        private MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }
}
