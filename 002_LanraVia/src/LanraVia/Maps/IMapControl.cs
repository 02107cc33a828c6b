/*
 * Defines what a map view must offer: events for heading, center, map-click and mark-click
 * changes, zoom and center properties, and methods to add, update, hide or remove waypoints,
 * tracks, routes, maps and marks. Adding a map or a mark returns a Task that callers can await.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using LanraVia.Geo;
using LanraVia.Db;

namespace LanraVia.Maps {
    public interface IMapControl {
        event MapHeadingChangedDelegate OnMapHeadingChanged;
        event MapCenterChangedDelegate OnMapCenterChanged;
        event MapClickedDelegate OnMapClicked;

        event MarkClickedDelegate OnMarkClicked;

        float Zoom { get; set; }
        Coordinate Center { get; set; }

        // all_hidden is true if marks are loaded but all of them have been manual hidden
        List<IMarkEx> GetLoadedMarks(EnumsConsts.eDatatypes datatype, out bool all_hidden);

        /// <summary>
        /// These two are set-only: callers can push the positions to the map but cannot read them
        /// back through this interface.
        /// </summary>
        Coordinate MyLocation { set; }
        Coordinate CursorLocation { set; }

        // Map elements
        void AddWaypoint(WaypointEx wpex);
        void AddTrack(TrackEx trackex);
        void AddOnlineTrackPoint(Coordinate newpoint);

        void AddRoute(RouteEx routeex);
        void AddRouteWpDrag(RouteEx routeex, Coordinate start_coo, int insert_at, bool isvia);
        void UpdateRoute(RouteEx routeex);

        Task AddMap(MapEx mapex);
        Task AddMark(IMarkEx markex);
        void RemoveMark(IMarkEx markex);
        void HideMark(IMarkEx markex);

        LocationArea CurrentVisibleMapDetail { get; set; }

        void UpdateMapParams();
    }

    public delegate void MapCenterChangedDelegate();
    public delegate void MapClickedDelegate(Coordinate coordinate);
    public delegate void MapHeadingChangedDelegate(double heading);

    /// <summary>
    /// Handlers receive the mark, the clicked coordinate, a segment index, the px and py values,
    /// and the mark again as a plain object.
    /// </summary>
    public delegate void MarkClickedDelegate(IMarkEx markex, Coordinate coo, int segment_index, double px, double py, object mark);
}
