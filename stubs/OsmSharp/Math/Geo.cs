// Stand-in for OsmSharp 4 OsmSharp.Math.Geo (GeoCoordinate, GeoCoordinateBox).
using OsmSharp.Math.Primitives;

namespace OsmSharp.Math.Geo
{
    /// <summary>A WGS84 position; as a point, [0] is the longitude and [1] the latitude.</summary>
    public class GeoCoordinate : PointF2D
    {
        public GeoCoordinate(double latitude, double longitude)
            : base(longitude, latitude)
        {
        }

        public double Latitude { get { return this[1]; } }

        public double Longitude { get { return this[0]; } }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", Latitude, Longitude);
        }
    }

    /// <summary>A latitude/longitude box spanned by two corners in any order.</summary>
    public class GeoCoordinateBox
    {
        public GeoCoordinateBox(GeoCoordinate a, GeoCoordinate b)
        {
            MinLat = System.Math.Min(a.Latitude, b.Latitude);
            MaxLat = System.Math.Max(a.Latitude, b.Latitude);
            MinLon = System.Math.Min(a.Longitude, b.Longitude);
            MaxLon = System.Math.Max(a.Longitude, b.Longitude);
        }

        public double MinLat { get; private set; }

        public double MaxLat { get; private set; }

        public double MinLon { get; private set; }

        public double MaxLon { get; private set; }

        /// <summary>True when the other box lies wholly inside this one.</summary>
        public bool Contains(GeoCoordinateBox box)
        {
            return box.MinLat >= MinLat && box.MaxLat <= MaxLat && box.MinLon >= MinLon && box.MaxLon <= MaxLon;
        }

        /// <summary>A new box with the same center and each side multiplied by factor.</summary>
        public GeoCoordinateBox Scale(double factor)
        {
            double cLat = (MinLat + MaxLat) / 2, cLon = (MinLon + MaxLon) / 2;
            double hLat = (MaxLat - MinLat) / 2 * factor, hLon = (MaxLon - MinLon) / 2 * factor;
            return new GeoCoordinateBox(new GeoCoordinate(cLat - hLat, cLon - hLon), new GeoCoordinate(cLat + hLat, cLon + hLon));
        }
    }
}
