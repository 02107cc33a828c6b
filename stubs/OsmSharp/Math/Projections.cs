// Stand-in for OsmSharp 4 OsmSharp.Math.Geo.Projections (IProjection, WebMercator).
using System;

namespace OsmSharp.Math.Geo.Projections
{
    /// <summary>Maps geo coordinates to scene coordinates and zoom levels to zoom factors
    /// (scene units times zoom factor gives pixels).</summary>
    public interface IProjection
    {
        double ToZoomFactor(double zoomLevel);
        double ToZoomLevel(double zoomFactor);
        double XToLongitude(double x);
        double YToLatitude(double y);
        double LongitudeToX(double longitude);
        double LatitudeToY(double latitude);
        GeoCoordinate ToGeoCoordinates(double x, double y);
        double[] ToPixel(double latitude, double longitude);
    }

    /// <summary>Spherical web mercator. The world is the unit square: x runs 0..1 from 180°W
    /// eastward, y runs 0..1 from the southern to the northern edge (85.0511°), so y grows
    /// northward. Zoom level z shows the world 256·2^z pixels wide.</summary>
    public class WebMercator : IProjection
    {
        public double ToZoomFactor(double zoomLevel)
        {
            return 256.0 * System.Math.Pow(2, zoomLevel);
        }

        public double ToZoomLevel(double zoomFactor)
        {
            return System.Math.Log(zoomFactor / 256.0, 2);
        }

        public double LongitudeToX(double longitude)
        {
            return (longitude + 180.0) / 360.0;
        }

        public double XToLongitude(double x)
        {
            return x * 360.0 - 180.0;
        }

        public double LatitudeToY(double latitude)
        {
            double phi = latitude * System.Math.PI / 180.0;
            return 0.5 + System.Math.Log(System.Math.Tan(System.Math.PI / 4 + phi / 2)) / (2 * System.Math.PI);
        }

        public double YToLatitude(double y)
        {
            double m = (y - 0.5) * 2 * System.Math.PI;
            return (2 * System.Math.Atan(System.Math.Exp(m)) - System.Math.PI / 2) * 180.0 / System.Math.PI;
        }

        public GeoCoordinate ToGeoCoordinates(double x, double y)
        {
            return new GeoCoordinate(YToLatitude(y), XToLongitude(x));
        }

        /// <summary>The scene coordinates { x, y } of the position.</summary>
        public double[] ToPixel(double latitude, double longitude)
        {
            return new double[] { LongitudeToX(longitude), LatitudeToY(latitude) };
        }
    }
}
