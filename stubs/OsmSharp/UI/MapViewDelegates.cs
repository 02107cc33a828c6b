// Stand-in for OsmSharp 4 OsmSharp.UI.IMapView and MapViewDelegates.
using OsmSharp.Math.Geo;
using OsmSharp.Units.Angle;

namespace OsmSharp.UI
{
    /// <summary>A view showing a map.</summary>
    public interface IMapView
    {
    }

    public static class MapViewDelegates
    {
        public delegate void MapTouchedDelegate(IMapView mapView, float newZoom, Degree newTilt, GeoCoordinate newCenter);

        public delegate void MapMoveDelegate(IMapView mapView, float newZoom, Degree newTilt, GeoCoordinate newCenter);
    }
}
