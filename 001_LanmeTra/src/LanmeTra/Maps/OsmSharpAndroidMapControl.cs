/*
 * Renders an OsmSharp map view as the Android native control behind a Xamarin.Forms
 * MapControlView, and exposes it to shared code through IMapControlQvm3. Waypoints and route
 * waypoints are drawn as MapMarker views, while tracks, routes and maps are added as layers; every
 * marker's or layer's Tag holds its IMarkEx, and lookup, hide, remove and hit testing all find
 * objects by matching that Tag. Routes are drawn asynchronously: Calculate reports back through a
 * NaviStatus callback that fills an already returned polyline layer. Shared live locations start
 * one timer that polls their servers, moves their markers and grows their tracks on the main
 * thread. Map taps are hit-tested against markers first and polylines second, then raised as
 * OnMarkClicked or OnMapClicked.
 */
using System;
using System.Threading.Tasks;
using OsmSharp.UI;
using OsmSharp.Android.UI;
using Android.Widget;
using Android.Views;
using QvmXF.Maps;
using LanraVia;
using LanraVia.Maps;
using LanraVia.Db;
using QvmXF;
using LanraVia.Geo;
using LanraVia.Navi;
using Xamarin.Forms;
using SQLite;
using System.Collections.Generic;
using QvmXF.Db;
using OsmSharp.UI.Map.Layers;
using Android.Graphics;
using Android.Content;
using OsmSharp.Android.UI.Controls;
using Android.Support.V4.View;
using static OsmSharp.Android.UI.MapViewEvents;
using LanraVia.Qmv;
using OsmSharp.UI.Map;
using LanraVia.Tiles;
using QvmXF.Sports;
using LanraVia.Live;
using Xamarin.Forms.Platform.Android;
using OsmSharp.Android;
using OsmSharp.Math.Geo;
using OsmSharp.Units.Angle;
using OsmSharp.Math.Primitives;

namespace LanmeTra.Maps
    {
    /// <summary>
    /// Map Control, Android side
    /// </summary>
    public class OsmSharpAndroidMapControl : ViewRenderer, IMapControlQvm3
        {
        /// <summary>
        /// The native OsmSharp view; it is created once in CreateMapView, and every other member
        /// reads it without a null check, so nothing may be called before OnElementChanged has run.
        /// </summary>
        MapView _mapView;
        /// <summary>
        /// Cursor marker, created lazily by the CursorLocation setter and then only moved.
        /// </summary>
        MapMarker _cursor;
        /// <summary>
        /// Own-position marker; the MyLocation setter creates it on first use and removes it again
        /// when given null.
        /// </summary>
        MapMarker _mylocation;
        MapViewSurface _mapViewSurface;

        /// <summary>
        /// The Forms element this renderer serves; progress reports are forwarded to it.
        /// </summary>
        MapControlView _mapcontrolView;
        /// <summary>
        /// Polyline layer of the live online track; AddOnlineTrackPoint appends to it, and
        /// CloseLayer resets it to null when that layer is removed so that it gets rebuilt.
        /// </summary>
        LayerPolyline_Qvm onlinetrack;

        /// <summary>
        /// Last center and tilt seen by _mapView_MapMove, kept so that the change events fire only
        /// when the value actually differs.
        /// </summary>
        GeoCoordinate _oldCenter;
        Degree _oldTilt;
        /// <summary>
        /// Polling timer for shared locations; AddSharedUpdates starts it at most once and
        /// StopSharedUpdates disposes it.
        /// </summary>
        System.Threading.Timer _sharedTimer;
        protected override void OnDetachedFromWindow()
            {
            base.OnDetachedFromWindow();
            }

        protected override void Dispose(bool disposing)
            {
            // The timer is stopped before anything is torn down, so that no UpdateAllShared
            // callback is posted while the view is being disposed.
            StopSharedUpdates();
            base.Dispose(disposing);
            // Unhooks the tap and move handlers from _mapView, which is not cleared by
            // base.Dispose.
            RemoveEvents();
            }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
            {
            base.OnElementChanged(e);
            // A new element that is not a MapControlView leaves the renderer without a native
            // control.
            _mapcontrolView = e.NewElement as MapControlView;
            if (_mapcontrolView != null)
                {
                // Links the Forms element back to this renderer, so shared code reaches the map
                // through the IMapControlQvm3 interface.
                _mapcontrolView.MapControl = this;
                CreateMapView();
                // Events are hooked only after CreateMapView, because AddEvents dereferences
                // _mapView.
                AddEvents();
                SetNativeControl(_mapView);
                }
            }

        void CreateMapView()
            {
            // The guard keeps the view, and with it all its markers and layers, when
            // OnElementChanged runs again.
            if (_mapView == null)
                {
                // Native platform initialisation runs before MapViewSurface and MapView are
                // constructed.
                Native.Initialize();
                _mapViewSurface = new MapViewSurface(this.Context);
                _mapView = new MapView(this.Context, _mapViewSurface);
                _mapView.Map = new OsmSharp.UI.Map.Map();
                // Allowed zoom runs from 1 to 19.5; tilt starts at 0 and user tilting is off, so
                // rotation only comes from code setting MapTilt (heading-up mode in MyLocation).
                _mapView.MapMaxZoomLevel = 19.5F;
                _mapView.MapMinZoomLevel = 1;
                _mapView.MapTilt = 0;
                _mapView.MapAllowTilt = false;
                // The start view comes from the stored settings for center and zoom level.
                _mapView.MapCenter = new GeoCoordinate(App.Settings.MapCenter.Latitude, App.Settings.MapCenter.Longitude);
                _mapView.MapZoom = App.Settings.MapZoomlevel;
                }
            }

        bool ReportProgress(string message, eReportStatus status, int percent = 0)
            {
            return _mapcontrolView.ReportProgress(message, status, 0);
            }

        #region IMapControl


        public void Close()
            {
            }

        public void UpdateMapParams()
            {
            // Applies the current scale setting to the drawing surface.
            _mapViewSurface.MapScaleFactor = App.Settings.MapScaleFactorF;

            // Leaving heading-up mode turns the map back to north-up at once instead of waiting
            // for the next location fix.
            if (!App.Settings.MapSettingHeadingUp)
                _mapView.MapTilt = 0;
            }

        public void Pause()
            {
            // Pause and Resume pass the host lifecycle straight through to the native view.
            _mapView.Pause();
            }

        public void Resume()
            {
            _mapView.Resume();
            }

        #region Properties

        public float Zoom
            {
            get { return _mapView.MapZoom; }
            set
                {
                // Setting the zoom also raises OnMapCenterChanged, so listeners treat a zoom
                // change like a move of the visible area.
                _mapView.MapZoom = value;
                OnMapCenterChanged?.Invoke();
                }
            }

        public Coordinate Center
            {
            get { return new Coordinate(_mapView.MapCenter.Latitude, _mapView.MapCenter.Longitude); ; }
            set
                {
                // The event is raised only when latitude or longitude really changes, so assigning
                // the current center is a no-op.
                if (value.Latitude != _mapView.MapCenter.Latitude || value.Longitude != _mapView.MapCenter.Longitude)
                    {
                    _mapView.MapCenter = new GeoCoordinate(value.Latitude, value.Longitude);
                    OnMapCenterChanged?.Invoke();
                    }
                }
            }

        public double ResolutionMeterPixel
            {
            get
                {
                var metrics = Resources.DisplayMetrics;
                // With zero width no map area is known, and 0 is returned instead of a ratio.
                if (_mapView.CurrentWidth != 0)
                    return CurrentVisibleMapDetail.WidthInMeter / WidthPixel;
                return 0;
                }
            }

        double WidthPixel
            {
            get
                {
                // CurrentView.Width is in projected map units; multiplying by the projection's
                // zoom factor for the current zoom turns it into a width in pixels.
                var locationfactor = _mapView.Map.Projection.ToZoomFactor(_mapView.MapZoom);
                return _mapView.CurrentView.Width * locationfactor;
                }
            }

        public LocationArea CurrentVisibleMapDetail
            {
            get
                {
                // With no size or no view yet, an empty area is returned rather than projecting
                // undefined corners.
                if (_mapView.CurrentHeight == 0 || _mapView.CurrentView == null)
                    return new LocationArea();

                // Android GetGeoByPixel is not good enough, so we calculate the geo boundaries ourselves
                PointF2D lt = _mapView.CurrentView.LeftTop;
                PointF2D rb = _mapView.CurrentView.RightBottom;
                // The edges are computed by converting the projected corner points of the current
                // view back to longitude and latitude through the map's projection.
                return new LocationArea() { West = _mapView.Map.Projection.XToLongitude(lt[0]), South = _mapView.Map.Projection.YToLatitude(lt[1]), East = _mapView.Map.Projection.XToLongitude(rb[0]), North = _mapView.Map.Projection.YToLatitude(rb[1]) };
                }
            set
                {
                // A valid center is applied first; the zoom that fits the area is set afterwards,
                // so both the Center and Zoom setters can raise OnMapCenterChanged.
                if (value.Center.IsOk) Center = value.Center;
                if (value.WidthInDegree > 0 && value.HeightInDegree > 0)
                    {
                    // determine zoomlevel to fit WidthInDegree and HeightInDegree in view
                    // width=180 is the whole world at zoomlevel 0

                    float newzoomfactor = 0;
                    double maxdef = 180;

                    // Each step halves the covered degrees and raises the zoom by one until the
                    // larger side of the area fits, with 17 as the cap. Example: the larger side
                    // is 10 degrees; the loop runs 180→90→45→22.5→11.25→5.625, so zoom ends at 5.
                    // An area of 180 degrees or more gives zoom 0.
                    for (double deg = Math.Max(value.WidthInDegree, value.HeightInDegree); maxdef > deg && newzoomfactor < 17; newzoomfactor++, maxdef /= 2) { }
                    Zoom = newzoomfactor;
                    }
                return;
                }
            }

        public Coordinate MyLocation
            {
            set
                {
                // Null clears the own-position marker; the next non-null value creates it again.
                if (value == null)
                    {
                    _mapView.RemoveMarker(_mylocation);
                    _mylocation = null;
                    return;
                    }

                if (_mylocation == null)
                    {
                    // The symbol size scales with the mark scale setting and display density; for
                    // example, scale 1.0 at density 2 gives a 128 pixel bitmap.
                    Bitmap bm = Styles.GetWpSymbol("map/" + App.Settings.NaviMyLocationSymbol, (int)(64 * App.Settings.MarkScaleFactorF * App.HelperOS.DisplayDensity));
                    // The marker is created at 0,0 and placed by the assignment at the end of this
                    // setter.
                    _mylocation = new MapMarker(Context, new GeoCoordinate(0, 0), bm);
                    _mapView.AddMarker(_mylocation);
                    }
                // In heading-up mode the map is rotated against the course so that the direction
                // of travel points up; course 90 gives tilt 270.
                if (App.Settings.MapSettingHeadingUp)
                    _mapView.MapTilt = 360 - value.Course;
                else _mapView.MapTilt = 0;
                // The marker rotates with the course whether or not the map is rotated.
                _mylocation.CourseRotation = value.Course;
                _mylocation.Location = new GeoCoordinate(value.Latitude, value.Longitude);
                }
            }

        public Coordinate CursorLocation
            {
            // Reading needs a cursor marker, and only the setter creates one, so the setter must
            // run first.
            get { return new Coordinate(_cursor.Location.Latitude, _cursor.Location.Longitude); }
            set
                {
                // The cursor marker is made once, at 48 pixels scaled like the location symbol,
                // and is then only moved.
                if (_cursor == null)
                    {
                    Bitmap bm = Styles.GetWpSymbol("map/cursor", (int)(48 * App.Settings.MarkScaleFactorF * App.HelperOS.DisplayDensity));
                    _cursor = new MapMarker(Context, new GeoCoordinate(0, 0), bm);
                    _mapView.AddMarker(_cursor);
                    }
                _cursor.Location = new GeoCoordinate(value.Latitude, value.Longitude);
                }
            }
        #endregion

        #endregion



        #region Add Methods





        public List<IMarkEx> GetLoadedMarks(EnumsConsts.eDatatypes datatype)
            {
            // Waypoints come from marker tags; every other datatype comes from layer tags, in the
            // map's layer order.
            List<IMarkEx> ret = new List<IMarkEx>();
            if (datatype == EnumsConsts.eDatatypes.Waypoints)
                {
                foreach (MapMarker mm in _mapView.Markers)
                    {
                    if (mm.Tag is WaypointEx w) ret.Add(w);
                    }
                }
            else
                {
                for (int i = 0; i < _mapView.Map.LayerCount; i++)
                    {
                    if ((_mapView.Map[i]).Tag is IMarkEx b)
                        {
                        if (b.Datatype == datatype)
                            {
                            // For a vector map layer, the VectorMap it has open is copied onto its
                            // MapEx, so callers get the live map object.
                            if (_mapView.Map[i] is LayerMultiQmvChild qc)
                                ((MapEx)b).VectorMap = qc.VectorMap;
                            ret.Add(b);
                            }
                        }
                    }
                }
            return ret;
            }

        public List<IMarkEx> GetLoadedMarks_old(EnumsConsts.eDatatypes datatype, out bool all_hidden)
            {
            /// <param name="all_hidden">out: true if no map matches datatype, or datatype==LAYERS and all tracks are hidden</param>
            List<IMarkEx> ret = new List<IMarkEx>();
            // Starts true and is cleared by the first matching mark that is not hidden, so an
            // empty result also reports all hidden.
            all_hidden = true;
            if (datatype == EnumsConsts.eDatatypes.Waypoints)
                {
                foreach (MapMarker mm in _mapView.Markers)
                    {
                    if (mm.Tag is WaypointEx w)
                        {
                        ret.Add(w);
                        if (!w.Hidden) all_hidden = false;  // both visible and shared waypoints
                        }
                    }
                }
            else
                {
                for (int i = 0; i < _mapView.Map.LayerCount; i++)
                    {
                    if ((_mapView.Map[i]).Tag is IMarkEx b)
                        {
                        if (b.Datatype == datatype)
                            {
                            if (_mapView.Map[i] is LayerMultiQmvChild qc)
                                ((MapEx)b).VectorMap = qc.VectorMap;
                            if (!b.Hidden) all_hidden = false;
                            ret.Add(b);
                            }
                        }
                    }
                }
            return ret;
            }

        /// <summary>
        /// True if markex is loaded in map, does not fit map.containsmark
        /// </summary>
        public bool ContainsMark(IMarkEx markex)
            {
            // Waypoints and selections live as markers, while tracks, routes and maps live as
            // layers; any other datatype counts as not loaded.
            switch (markex.Datatype)
                {
                case EnumsConsts.eDatatypes.Waypoints:
                case EnumsConsts.eDatatypes.Selection:
                    return (GetMarker(markex) != null);
                case EnumsConsts.eDatatypes.Tracks:
                case EnumsConsts.eDatatypes.Routes:
                case EnumsConsts.eDatatypes.Maps:
                    return (GetLayer(markex) != null);
                    }
                return false;
            }


        /// <summary>
        /// Adds a waypoint or routewaypoint or shared location to map
        /// </summary>
        public void AddWaypoint(WaypointEx wpex)
            {
            try
                {
                Waypoint wp = (Waypoint)wpex.Mark;
                string label = null;
                // A shared location gets its name plus the local date as label and starts the
                // shared polling timer; other waypoints show their name unless the hide-name style
                // flag is set, in which case the label stays null.
                if (wpex.IsSharedLocation)
                    {
                    label = wp.Name + " " + LanraVia.Geo.Units.ToStringDateShort(wp.Datetime.ToLocalTime());
                    AddSharedUpdates();
                    }
                else  if (HelperX.IsFlagNotSet(wp.Flagstyle, Waypoint.eWayPointStyleFlags.STYLE_HIDE_NAME))
                    label = wp.Name;

                // Defaults are filled in before Size1 and the colors are read for the symbol.
                DbHelper.SetDefaultStyle(wp);

                Bitmap bm = Styles.GetWpSymbol("wps/" + wp.Symbol, Styles.SymbolSize(wp.Size1), wp.Color1, wp.Color2);
                var markpoint = new MapMarker(Context, new GeoCoordinate(wp.Coordinate.Latitude, wp.Coordinate.Longitude), bm, label);
                // The Tag ties the marker to its IMarkEx; GetMarker, RemoveMark, HideMark and the
                // hit tests all find markers through it.
                markpoint.Tag = wpex;

                _mapView.AddMarker(markpoint);
                // Only shared locations turn their symbol to the reported course.
                if (wpex.IsSharedLocation)
                    markpoint.CourseRotation = wp.Course;
                }
            catch (Exception ex)
                {
                // Any failure is shown to the user and the waypoint is left off the map; the
                // exception is not passed on.
                HelperXF.ShowExceptionMessage(ex);
                }
            }



        public void AddOnlineTrackPoint(Coordinate newpoint)
            {
            // The layer is built lazily from the stored online track of this device's share ID.
            // Any layer already showing that track is removed first, so the track is not drawn
            // twice. When there is no stored track, the point is dropped and the build is tried
            // again on the next call.
            if (onlinetrack == null)
                {
                var tmptrackex = new TrackEx(App.AllMyData.GpsOnlineLogs.GetOnlineTrack(App.Settings.ShareMyID, true), App.AllMyData.GpsOnlineLogs);
                if (tmptrackex.Mark != null)
                    {
                    RemoveMark(tmptrackex);
                    onlinetrack = AddTrack(tmptrackex) as LayerPolyline_Qvm;
                    }
                }
            if (onlinetrack != null)
                {
                onlinetrack.AddPointToPolyline(newpoint.Latitude, newpoint.Longitude);
                (onlinetrack.Tag as TrackEx).Track = null; // reset cache
                }
            }



        public object AddTrack(TrackEx trackex)
            {
            // Nothing is drawn, and null is returned, for a missing mark or a track without
            // points.
            if (trackex == null || trackex.Mark == null) return null;
            if (trackex.Track.FirstPoint == null) return null;

            var track = (Track)trackex.Mark;
            LayerPolyline_Qvm polyline = new LayerPolyline_Qvm();

            // The layer's Tag is what GetLayer and HitTestPolylines use to map the layer back to
            // its TrackEx.
            polyline.Tag = trackex;

            DbHelper.SetDefaultStyle(track);
            float LineWidthPixel = Styles.LineWidth(track.Size1);
            // The outline is drawn 1.5 times as wide as the line itself; for example, a 4 pixel
            // line gets a 6 pixel outline in Color2 under it.
            float LineOutWidthPixel = LineWidthPixel * 1.5f;

            // Each track segment becomes its own polyline within the one layer, so gaps between
            // segments are not joined.
            foreach (Segment trackSegment in trackex.Track)
                {
                double[] trackSegmentLon = new double[trackSegment.Count];
                double[] trackSegmentLat = new double[trackSegment.Count];
                for (int i = 0; i < trackSegment.Count; i++)
                    {
                    trackSegmentLon[i] = trackSegment[i].Lon;
                    trackSegmentLat[i] = trackSegment[i].Lat;
                    }
                polyline.AddPolyline(trackSegmentLat, trackSegmentLon, LineWidthPixel, track.Color1, LineOutWidthPixel, track.Color2);
                }
            // The layer is added to the map, and returned, only when IsOk reports it drawable;
            // otherwise null is returned and the map is unchanged.
            if (polyline.IsOk)
                {
                _mapView.Map.AddLayer(polyline);
                return polyline;
                }
            return null;
            }


        public object AddRoute(RouteEx routex)
            {
            var ll = new LayerPolyline_Qvm();
            ll.Tag = routex;
            Route rt = (Route)routex.Mark;
            // A route whose Flags are 0 is not drawn, and null is returned before any layer is
            // created.
            if (rt.Flags == 0) return null;

            if (routex.PointsCount > 0)  // do not add empty track
                    _mapView.Map.AddLayer(ll);  // otherwise map.neststed throws exception when map is longclicked

            // Runs when the calculation reports back. On success it fills the polyline already
            // returned to the caller and adds its route waypoint markers; on failure it only
            // reports the summary, as Loading while the calculation is still busy.
            Action<NaviStatus> status = result =>
            {
                if (result.ResultOk)
                {
                    ReportProgress(routex.Mark.Name, eReportStatus.Loading, 0);
                    // The full save is done only for stored routes; Id 0 marks an unsaved route.
                    if (routex.NeedFullsave && routex.Mark.Id != 0) // not for preview route
                    {
                        routex.Save(true);
                    }

                    DbHelper.SetDefaultStyle(rt);
                    float LineWidthPixel = Styles.LineWidth(rt.Size1);
                    float LineOutWidthPixel = LineWidthPixel * 1.5f;

                    // Only the first segment of the calculated track is drawn.
                    Segment routeSegment = routex.Track[0];
                    int SegmentCount = routeSegment.Count;
                    var lons = new double[SegmentCount];
                    var lats = new double[SegmentCount];
                    for (int i = 0; i < SegmentCount; i++)
                        {
                        lons[i] = routeSegment[i].Lon;
                        lats[i] = routeSegment[i].Lat;
                        }
                    ll.AddPolyline(lats, lons, LineWidthPixel, rt.Color1, LineOutWidthPixel, rt.Color2);

                    // Route waypoint markers are added unless the route flags hide them.
                    if (HelperX.IsFlagNotSet(rt.Flags, Desktopnavi.DesktopnaviDll.ROUTING_FLAGS.FLAG_HIDE_RWP_MARKERS))
                        {
                        foreach (RouteWaypoint rwp in routex.Navi.ResultDirectons)
                            AddRouteWaypoint(rwp, routex, ll);
                        }

                    QvmXF.Maps.MapPage.NotifyNaviRouteChanges(routex);
                    ReportProgress("", eReportStatus.Done, 0);
                    }
                else
                {
                    ReportProgress(result.ResultSummary, result.IsBusy ? eReportStatus.Loading : eReportStatus.NotInstantiated, 0);
                }
            };

            ReportProgress(routex.Mark.Name, eReportStatus.Loading, 0);
            // With the callback in place, Calculate may take long; the layer is returned at once
            // and gets its lines only when a successful result arrives.
            routex.Calculate(status, true);  // takes long
            return ll;
            }




        internal void AddRouteWaypoint(RouteWaypoint rwp, RouteEx parent_route, LayerPolyline_Qvm ll)
            {
            // Route waypoints flagged hidden get no marker.
            if (HelperX.IsFlagNotSet(rwp.Flags, Desktopnavi.DesktopnaviDll.ROUTING_FLAGS.FLAG_HIDDEN))
                {
                DbHelper.SetDefaultStyle(rwp);

                string labeltext = rwp.Name;
                // The name is hidden if either the waypoint or its parent route sets the hide-name
                // style flag, so the route setting overrides the waypoint's own.
                if (HelperX.IsFlagSet(rwp.Flagstyle, Waypoint.eWayPointStyleFlags.STYLE_HIDE_NAME) ||
                    HelperX.IsFlagSet(((Route)parent_route.Mark).Flagstyle, Waypoint.eWayPointStyleFlags.STYLE_HIDE_NAME)  // override
                    ) labeltext = null;
                Bitmap bm = Styles.GetWpSymbol("wps/" + rwp.Symbol, Styles.SymbolSize(rwp.Size1), rwp.Color1, rwp.Color2); 

                // The marker is created on the main thread because this method is called from the
                // route calculation callback.
                Device.BeginInvokeOnMainThread(() =>  // Needed for WaypointEditPage
                    {
                        var rwp_marker = new MapMarker(Context, new GeoCoordinate(rwp.Coordinate.Latitude, rwp.Coordinate.Longitude), bm, labeltext);
                        rwp_marker.Tag = new RouteWaypointEx(rwp, parent_route);

                        // The marker is also kept in the layer's RwpMarker list, so that
                        // CloseLayer removes it and HideMark hides it together with the route
                        // line.
                        ll.RwpMarker.Add(rwp_marker);
                        _mapView.AddMarker(rwp_marker);
                    });
                }
            }


        public void AddRouteWpDrag(RouteEx routeex, Coordinate start_coo, int insert_at, bool isvia)
            {
            // Holds a clone of the waypoint the dragged marker is over, if any; when set, that
            // waypoint is inserted in place of a new point at the drop position.
            IMark use_wp = null;  // and not new pos
            var newrwp = new RouteWaypoint { Name = LanraVia.Localization.AppResources.MoveNewRWP, Coordinate = start_coo };
            DbHelper.SetDefaultStyle(newrwp);
            // The station style is applied before the symbol is built, so the dragged marker
            // already looks like a via point.
            if (isvia)  newrwp.MakeStation();  // before drawing
            // Wrapped for display only; the route waypoint is inserted into the route only on
            // drop.
            var newrwp_ex = new RouteWaypointEx(newrwp, routeex);  // but dont yet add to route !
            Bitmap bm = Styles.GetWpSymbol("wps/" + newrwp.Symbol, Styles.SymbolSize(newrwp.Size1), newrwp.Color1, newrwp.Color2);
            var newrwp_mark = new MapMarker(Context, new GeoCoordinate(newrwp.Coordinate.Latitude, newrwp.Coordinate.Longitude), bm, newrwp.Name);
            _mapView.AddMarker(newrwp_mark);
            var delta = GetPickDeltaDegree();

            Action<double, double, bool> drag_action = (double newlat, double newlon, bool done) =>
            {
                // On drop the temporary marker is removed and the new route waypoint is chosen.
                // When over a waypoint, a plain Waypoint is converted with ToRwp and a route
                // waypoint is taken as it is; otherwise a new point is made at the drop coordinate
                // with an empty name.
                if (done)
                    {
                        _mapView.RemoveMarker(newrwp_mark);
                        if (use_wp != null)
                            {
                                if ((use_wp).GetType() == typeof(Waypoint))
                                    newrwp = ((Waypoint)use_wp).ToRwp;
                                else
                                    newrwp = use_wp as RouteWaypoint;
                            }
                        else
                            {
                                newrwp.Coordinate = new Coordinate(newlat, newlon);
                                newrwp.Name = "";
                            }

                        // MakeStation is applied again because the snapped waypoint replaced the
                        // one styled at the start.
                        if (isvia)  newrwp.MakeStation();  // again, because previous may changed
                        routeex.InsertRouteWp(newrwp, insert_at); 
                        // Inserting changes the route, so it is recalculated and redrawn through
                        // UpdateRoute.
                        UpdateRoute(routeex);
                    }
                else
                    {
                        // During the drag, the first tagged marker that the dragged marker
                        // overlaps is chosen, and the label shows which waypoint will be used.
                        use_wp = null;
                        foreach (MapMarker mark in _mapView.Markers)  // find marker which contains this rwp
                            {
                            if (mark.Tag != null && newrwp_mark.IsIntersecting(mark))
                                {
                                    newrwp_mark.LabelText = LanraVia.Localization.AppResources.UseThisWp + mark.LabelText;
                                    // A clone is taken so that the waypoint under the marker is
                                    // left unchanged when the route takes over the point.
                                    use_wp = (((mark.Tag) as IMarkEx).Mark.Clone);  // do not change this waypoint, clone it
                                    break;
                                }
                            }
                        if (use_wp == null)
                            newrwp_mark.LabelText = LanraVia.Localization.AppResources.MoveNewRWP;
                        }
            };

            // StartDrag drives drag_action for every move and once more with done set when the
            // marker is dropped.
            newrwp_mark.StartDrag(drag_action);  // takes over control until dropped

            }


        public void UpdateRoute(RouteEx routex)
            {
            // A successful calculation replaces the route's layer by removing it and adding it
            // again; AddRoute then calculates and draws the route anew. A finished failure undoes
            // the last route change and shows the reason as a toast; a busy status is left alone.
            Action<NaviStatus> status = result =>
            {
                if (result.ResultOk)
                {
                    RemoveMark(routex);
                    AddRoute(routex);
                    ReportProgress("", eReportStatus.Done, 0);
                }
                else if (!result.IsBusy)
                {
                    routex.UndoLast();
                    HelperXF.ShowToast(result.ResultSummary);  // Undo
                    ReportProgress("", eReportStatus.Done, 0);
                }
            };

            ReportProgress(routex.Mark.Name, eReportStatus.Loading, 0);
            routex.Calculate(status, true);  // do immediatly and run in background
            }



        LayerMultiQmv FindLayerMultiQmvParent()
            {
            // All vector map layers share one LayerMultiQmv parent; the first one found in the map
            // is used.
            for (int i = 0; i < _mapView.Map.LayerCount; i++)  // find parent
                {
                var ret = (_mapView.Map[i]) as LayerMultiQmv;
                if (ret != null) return ret;
                }
            return null;
            }

        public async Task<bool> AddMap(MapEx mapex)
            {
            try
                {
                // A map that fails the pre-open check is not added, and false is returned.
                if (!CheckBeforeOpen.CheckMap(mapex))
                    return false;

                Layer ll = null;
                Layer qmvparentlayer = null;
                var map = (MapItem)mapex.Mark;

                if (map.Url.StartsWith("http", StringComparison.CurrentCultureIgnoreCase))  // online map
                    {
                    // The online layer uses the named cache only if the map enables caching, and
                    // may load tiles only while the connectivity check passes, which requires
                    // Wi‑Fi when the settings say so.
                    ll = new LayerTileQweb(map, map.UseCache ? App.AllMyData.GetMapCache(map.Name) : null, () => { return (App.HelperOS.IsConnectedInternet(App.Settings.TileDownloadNeedWifi)); }, ReportProgress, LanraVia.Localization.AppResources.ResourceLanguage, 80);
                    }
                else  if (map.Url.EndsWith(".qmv", StringComparison.CurrentCultureIgnoreCase))   // local map  .qmv
                    {
                    // A null file name means the file is not in the data folder, and no layer is
                    // made.
                    string filename = App.AllMyData.FilenameInData(map.Url);
                    if (filename != null)
                        {
                        var conn = App.AllMyData.OpenNewSqliteDb(filename, true);
                        VectorMap vecmap = new VectorMap(conn);
                        vecmap.OpenForRead(map);
                        // A non-empty reason means the map may not be opened. The user is told,
                        // and the map is stored as not visible, so it is not opened again.
                        string reason = await vecmap.CheckUserIfCanOpen(App.Settings.QvShopUser, false);
                        if (!string.IsNullOrEmpty(reason))
                            {
                            HelperXF.Message(reason + Environment.NewLine + map.Name);
                            mapex.Mark.Visible = false;
                            mapex.Save(false);
                            }
                        else
                            {
                            LayerMultiQmv qmvdummy = FindLayerMultiQmvParent();
                            // When no parent exists yet, a new one is created and remembered in
                            // qmvparentlayer so that it is inserted into the map together with
                            // this child.
                            if (qmvdummy == null)
                                {
                                qmvdummy = new LayerMultiQmv(ReportProgress, App.HelperOS.DisplayDensity);
                                qmvparentlayer = qmvdummy;
                                }
                            ll = LayerMultiQmvChild.Create(qmvdummy, vecmap);
                            }
                        }
                    }
                else if (map.Url.EndsWith(".mbtiles", StringComparison.CurrentCultureIgnoreCase))  // local map, Tilebased
                    {
                    string filename = App.AllMyData.FilenameInData(map.Url);

                    if (filename != null)
                        {
                        var conn = App.AllMyData.OpenNewSqliteDb(filename, true);
                        MapBoxTileManager tm = new MapBoxTileManager(map, conn, ReportProgress);
                        ll = new LayerTileQmz(map, tm);
                        }
                    }
                else if (map.Url.EndsWith(".qmz", StringComparison.CurrentCultureIgnoreCase))  // local map, Tilebased
                    {
                    string filename = App.AllMyData.FilenameInData(map.Url);

                    if (filename != null)
                        {
                        // The .qmz file is opened read-only and handed to the QmzManager together
                        // with the configured key.
                        QmzManager tm = new QmzManager(new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read), map, App.Settings.QmzKey, ReportProgress);
                        ll = new LayerTileQmz(map, tm);
                        }
                    }
                else
                    {
                    HelperXF.Todo("Unsupported maptype: " + map.Url);
                    }

                if (ll != null)
                    {
                    // The MapEx in the Tag lets GetLayer, HideMark and RemoveMark find this map
                    // later.
                    ll.Tag = mapex;

                    int i;
                    // With map.Layer 0 the map goes to index 0. Otherwise the loop passes over the
                    // MapEx layers at the front and inserts after them. Example: layers map A, map
                    // B, track give index 2.
                    for (i = 0; map.Layer != 0 && i < _mapView.Map.LayerCount; i++)  // insert below markers
                        {
                        if (!(_mapView.Map[i].Tag is MapEx)) break;
                        }
                    // The parent is inserted first and the child at the same index next, so the
                    // child ends up at i and its parent right after it.
                    if (qmvparentlayer != null)
                        _mapView.Map.InsertLayer(i, qmvparentlayer);
                    _mapView.Map.InsertLayer(i, ll);
                    }
                }
            catch (Exception ex)  // timeout
                {
                HelperXF.ShowExceptionMessage(ex);
                return false;
                }

            return true;
            }


        public async Task AddMark(IMarkEx markex)
            {
            // Dispatches by datatype; only maps are awaited, while a route's calculation keeps
            // running after this returns.
            if (markex.Datatype == EnumsConsts.eDatatypes.Waypoints)
                AddWaypoint((WaypointEx)markex);
            else if (markex.Datatype == EnumsConsts.eDatatypes.Routes)
                AddRoute((RouteEx)markex);
            else if (markex.Datatype == EnumsConsts.eDatatypes.Tracks)
                AddTrack((TrackEx)markex);
            else if (markex.Datatype == EnumsConsts.eDatatypes.Maps)
                await AddMap((MapEx)markex);
            }

        #endregion

        #region Remove methods


        public void RemoveMark(IMarkEx markex)
            {
            if (markex == null) return;
            switch (markex.Datatype)
                {
                case EnumsConsts.eDatatypes.Waypoints:
                    // Only the first matching marker is removed; the break also ends the
                    // enumeration as soon as the marker collection has been changed.
                    foreach (MapMarker marker in _mapView.Markers)
                        {
                        if (markex.IsSame((marker.Tag) as IMarkEx))
                            {
                            _mapView.RemoveMarker(marker);
                            break;
                            }
                        }
                    break;

                case EnumsConsts.eDatatypes.Tracks:
                case EnumsConsts.eDatatypes.Routes:
                case EnumsConsts.eDatatypes.Maps:
                    // Tracks, routes and maps are layers and go through CloseLayer, which also
                    // removes the route waypoint markers.
                    CloseLayer(markex);
                    break;
                    }
            }

        /// <summary>
        /// This is called from anywhere in the app that updates the geo object.
        /// Type in marksm_ref will be preset already, this is passed again as markex.
        /// </summary>
        /// <param name="markex"></param>
        public void UpdateMark(IMarkEx markex)
            {
            WaypointEx wpex = markex as WaypointEx;
            // Only shared locations need a refresh here: their label and their route to the
            // destination are rebuilt.
            if (wpex != null && wpex.IsSharedLocation)
                {
                UpdateLabel(wpex);
                }
            }

        public void HideMark(IMarkEx markex)
            {
            switch (markex.Datatype)
                {
                case EnumsConsts.eDatatypes.Tracks:
                case EnumsConsts.eDatatypes.Routes:
                case EnumsConsts.eDatatypes.Maps:
                    Layer layer = GetLayer(markex);
                    if (layer != null)
                        {
                        // The layer's visibility follows the mark's Hidden flag, and its route
                        // waypoint markers are hidden or shown with it.
                        layer.IsVisible = !markex.Hidden;
                        LayerPolyline_Qvm ll = layer as LayerPolyline_Qvm;
                        if (ll != null)
                            foreach (MapMarker markrwp in ll.RwpMarker)
                                markrwp.View.Visibility = markex.Hidden ? ViewStates.Invisible : ViewStates.Visible;
                        }
                    break;
                case EnumsConsts.eDatatypes.Waypoints:
                case EnumsConsts.eDatatypes.Selection:
                    MapMarker mm = GetMarker(markex);
                    if (mm != null)
                        mm.View.Visibility = markex.Hidden ? ViewStates.Invisible : ViewStates.Visible;
                    break;
                }
            }

        /// <summary>
        /// remove layer from map
        /// </summary>
        /// <param name="layer"></param>
        void CloseLayer(Layer layer)
            {
            if (layer != null)
                {
                LayerPolyline_Qvm llp = layer as LayerPolyline_Qvm;
                if (llp != null)
                    {
                    // The route waypoint markers are removed before the layer itself, since they
                    // are views outside the layer.
                    foreach (MapMarker markrwp in llp.RwpMarker)
                        _mapView.RemoveMarker(markrwp);
                    }
                _mapView.Map.RemoveLayer(layer);
                // The layer is closed after it leaves the map, releasing what it holds.
                layer.Close();
                // Clearing onlinetrack makes AddOnlineTrackPoint build a new layer on its next
                // point.
                if (layer == onlinetrack)
                    {
                    onlinetrack = null;
                    }
                layer = null;
                }
            }


        /// <summary>
        /// Removes the layer of markex from map.
        /// </summary>
        /// <param name="markex"></param>
        void CloseLayer(IMarkEx markex)
            {
            // Relies on the Tag set when the layer was added; a mark with no layer is ignored.
            Layer layer = GetLayer(markex);  // set in AddxxxLayer methods
            if (layer != null)
                {
                CloseLayer(layer);
                }
            }

        /// <summary>
        /// find layer for this IMarkEx object
        /// </summary>
        Layer GetLayer(IMarkEx markex)
            {
            try
                {
                if (markex != null)
                    {
                    // The first layer whose Tag IsSame as markex is returned; exceptions during
                    // the search give null.
                    for (int i = 0; i < _mapView.Map.LayerCount; i++)
                        {
                        if (markex.IsSame((_mapView.Map[i].Tag) as IMarkEx))
                            {
                            return (_mapView.Map[i]);
                            }
                        }
                    }
                }
            catch (Exception) { }
            return null;
            }

        MapMarker GetMarker(IMarkEx markex)
            {
            if (markex != null)  // doesnt happen
                {
                // Returns the first marker whose Tag matches; markers without an IMarkEx tag never
                // match.
                foreach (MapMarker marker in _mapView.Markers)
                    {
                    if (markex.IsSame((marker.Tag) as IMarkEx))
                        return marker;
                    }
                }
            return null;
            }

        #endregion

        #region IMapControl Events

        /// <summary>
        /// Event is raised when the map rotates ( headingUp Mode)
        /// </summary>
        public event MapHeadingChangedDelegate OnMapHeadingChanged;

        /// <summary>
        /// Event is raised when the map center changed
        /// </summary>
        public event MapCenterChangedDelegate OnMapCenterChanged;

        /// <summary>
        /// Event is raised when the user clicks on the map, but not on a WP
        /// </summary>
        public event MapClickedDelegate OnMapClicked;

        /// <summary>
        /// Event is raised when the user clicks on a wp, Polyline(track/route) or map
        /// </summary>
        public event MarkClickedDelegate OnMarkClicked;
        #endregion

        #region Event Handler

        void AddEvents()
            {
            // Tap and move events from the native view are the only map input this class handles.
            _mapView.MapTapEvent += _mapView_MapTapEvent;
            _mapView.MapMove += _mapView_MapMove;
            }

        void RemoveEvents()
            {
            _mapView.MapTapEvent -= _mapView_MapTapEvent;
            _mapView.MapMove -= _mapView_MapMove;
            }

        private void _mapView_MapTapEvent(GeoCoordinate geoCoordinate)
            {
            Coordinate Coo = new Coordinate(geoCoordinate.Latitude, geoCoordinate.Longitude);

            int track_index = 0;
            IMarkEx markex = null;  // WP of track/route

            // first, hit wp
            MapMarker mapmarker = null;
            // Markers are tested first, so a waypoint on top of a line wins over the line.
            if (markex == null)
                HitTestMarkers(Coo, out markex, out mapmarker);
            if (markex == null)
                HitTestPolylines(Coo, out markex, out track_index);

            // A hit is raised as OnMarkClicked with the index of the hit track point or route leg.
            // When nothing is hit, or no one listens to OnMarkClicked, the tap is raised as
            // OnMapClicked.
            if (markex != null && OnMarkClicked != null)
                {
                OnMarkClicked(markex, Coo, track_index, 0, 0, mapmarker);
                }
            else if (OnMapClicked != null)
                {
                OnMapClicked(Coo);
                }
            }

        void _mapView_MapMove(IMapView mapView, float newZoom, Degree newTilt, GeoCoordinate newCenter)
            {
            // The first move raises both events, because the cached values start at their
            // defaults.
            if (_oldCenter != (PointF2D)newCenter)
                {
                _oldCenter = newCenter;
                OnMapCenterChanged?.Invoke();
                }
            if (_oldTilt != newTilt)
                {
                _oldTilt = newTilt;
                // Listeners get the new tilt in degrees.
                OnMapHeadingChanged?.Invoke(newTilt.Value);
                }
            }

        void Waypoint_Tapped(object sender, object e)
            {
            }


        #endregion Event Handler

        #region map functions



        /// <summary>
        /// Gets delta width and heigth in degrees of zoomed in mapview for a allowed hittest offset in view pixels converted to point lated/lonzed distance  
        /// </summary>
        /// <returns>delta width and heigth in degrees</returns>
        double GetPickDeltaDegree()
            {
            // Tolerance is the mean of the visible width and height divided by 50; for example,
            // 0.2 by 0.1 degrees gives 0.15 / 50 = 0.003 degrees.
            LocationArea mapdetailarea = CurrentVisibleMapDetail;
            double HitTest = (mapdetailarea.WidthInDegree + mapdetailarea.HeightInDegree) / 2 / 50;
            return HitTest;
            }


        /// <summary>
        /// sees if coo is inside a marker rectangle
        /// </summary>
        /// <param name="coo">the coordinate to test</param>
        /// <param name="hit_markex">out: the hit markex</param>
        void HitTestMarkers(Coordinate coo, out IMarkEx hit_markex, out MapMarker mapmarker)
            {
            hit_markex = null;
            mapmarker = null;

            // The tap is projected to map x,y and then to viewport pixels, since markers are
            // hit-tested in view pixels.
            var x = _mapView.Map.Projection.LongitudeToX(coo.Longitude);
            var y = _mapView.Map.Projection.LatitudeToY(coo.Latitude);

            var pts = _mapView.CurrentView.ToViewPort(_mapView.CurrentWidth, _mapView.CurrentHeight, x, y);

            foreach (MapMarker mm in _mapView.Markers)
                {
                if (mm.HitTest((float)pts[0], (float)pts[1]))
                    {
                    // Markers with no IMarkEx tag, such as the cursor and the own-position marker,
                    // are skipped and the search goes on.
                    hit_markex = mm.Tag as IMarkEx;
                    if (hit_markex != null)
                        {
                        mapmarker = mm;
                        break;
                        }
                    }
                }
            }


        bool HitTestPolylines(Coordinate coo, out IMarkEx hit_markex, out int segment_index)
            {
            // The degree tolerance scales with the visible area, so a tap hits a line at about the
            // same screen distance at any zoom.
            double hit_test = GetPickDeltaDegree();

            for (int i = 0; i < _mapView.Map.LayerCount; i++)
                {
                if ((_mapView.Map[i] as LayerPolyline_Qvm) != null)
                    {
                    IMarkEx markex = (IMarkEx)_mapView.Map[i].Tag;
                    // Hidden tracks and routes cannot be hit; the first visible layer in layer
                    // order that HitLine finds wins.
                    if (!markex.Hidden)
                        {
                        int trkpt_rte_idx = markex.Track.HitLine(coo, hit_test, true);
                        if (trkpt_rte_idx >= 0)
                            {
                            // For routes, the hit track point index is mapped to route waypoint
                            // indices; the next waypoint index minus one gives the leg that
                            // contains the hit.
                            if (markex.Datatype == EnumsConsts.eDatatypes.Routes)  // recalc track pt index to rte pt index
                                {
                                Segment res = ((RouteEx)markex).Navi.ResultTrack;
                                res.RecalcTrpIdx2RwpIdx(((RouteEx)markex).RWPs);
                                trkpt_rte_idx = res.GetNextRwpIdx(trkpt_rte_idx) - 1;
                                }

                            hit_markex = markex;
                            segment_index = trkpt_rte_idx;
                            return true;
                            }
                        }
                    }
                }
            hit_markex = null;
            segment_index = 0;
            return false;
            }

        Coordinate MapXY2Geo(object xy)
            {
            return new Coordinate();
            }

        #endregion map functions


        /// <summary>
        /// See Shared waypoints
        /// </summary>
        void StopSharedUpdates()
            {
            // Safe to call repeatedly; the field is cleared so that AddSharedUpdates can start a
            // new timer.
            if (_sharedTimer != null) _sharedTimer.Dispose();
            _sharedTimer = null;
            }

        /// <summary>
        /// Add timer schedule to update all shared waypoints every some seconds
        /// </summary>
        void AddSharedUpdates()
            {
            // Only one timer runs no matter how many shared locations are added.
            if (_sharedTimer == null)
                {
                // The interval is given in seconds; 30 seconds gives 30000 ms. The first poll
                // comes after 5000 ms.
                int interval = (App.Settings.SharedIntervallSeconds) * 1000;
                _sharedTimer = new System.Threading.Timer((status) =>
                {
                    // The timer fires on a pool thread, so the update is posted to the main
                    // thread.
                    Device.BeginInvokeOnMainThread(() => UpdateAllShared());
                }, null, 5000, interval);  // restart after 5, then every interval millisec
                }
            }

        /// <summary>
        /// update all shared waypoints from a live server
        /// </summary>
        private async void UpdateAllShared()
            {
            try
                {
                // The markers are copied into a list first, because the awaits below give other
                // code the chance to change the marker collection during the loop.
                foreach (MapMarker mark in new List<MapMarker>(_mapView.Markers))
                    {
                    WaypointEx wpex = mark.Tag as WaypointEx;
                    if (wpex != null && wpex.IsSharedLocation)
                        {
                        // get data from server
                        Waypoint wp = (Waypoint)wpex.Mark;
                        ILiveLocation live = LiveLocation.GetServer(wp.Source);
                        // Only a successful server update is saved and moves the marker; the label
                        // is refreshed either way.
                        if (await live.UpdateWaypoint(wpex, ReportProgress))  // may take long over slow connections
                            {
                            wpex.Save(true);
                            Device.BeginInvokeOnMainThread(() =>  // Needed for WaypointEditPage
                            {
                                mark.Location = new GeoCoordinate(wp.Coordinate.Latitude, wp.Coordinate.Longitude);
                                mark.CourseRotation = wp.Course;
                                // The shared location's track is created as a layer on the first
                                // update that has one, and later updates append the new position
                                // to it.
                                if (wpex.SharedLocationTrack != null)
                                    {
                                    if (!(mark.LayerTrack is LayerPolyline_Qvm))
                                        mark.LayerTrack = AddTrack(new TrackEx(wpex.SharedLocationTrack, wpex.Viewmodel));
                                    else
                                        ((LayerPolyline_Qvm)mark.LayerTrack).AddPointToPolyline(wp.Coordinate.Latitude, wp.Coordinate.Longitude);
                                    }
                                // Waypoint flags can make the map follow this location and speak
                                // its name on every update.
                                if (HelperX.IsFlagSet(wp.Flags, Waypoint.eWayPointFlags.ZOOM_TO_ME))
                                    Center = wp.Coordinate;
                                if (HelperX.IsFlagSet(wp.Flags, Waypoint.eWayPointFlags.SPEAK))
                                    App.HelperOS.Speak(wp.Name, true);
                            });
                            }
                        UpdateLabel(wpex, mark, live);  // needed at least for better label
                        }
                    }

                ReportProgress("", eReportStatus.Done);
                }
            catch (Exception) { }
            }



        /// <summary>
        /// Updates the label of a WaypointEx, incl RouteEx if dest_route is wp.location
        /// </summary>
        /// <param name="wpex"></param>
        void UpdateLabel(WaypointEx wpex, MapMarker mark = null, ILiveLocation server = null)
            {
            // Runs on the main thread because it changes marker views and map layers.
            Device.BeginInvokeOnMainThread(() =>  // Needed for WaypointEditPage
            {
                if (mark == null)
                    mark = GetMarker(wpex);
                if (mark == null)
                    return;
                // The old route to the destination is closed before a new one is added, so only
                // one such route layer belongs to the waypoint at a time.
                mark.LabelText = wpex.GetSharedLabel();
                CloseLayer(wpex.SharedDestRouteLayer as Layer);
                var destroute = wpex.SharedDestRoute;
                if (destroute != null)
                    {
                    // The route is calculated in the background; the returned layer is kept so it
                    // can be closed on the next label update.
                    wpex.SharedDestRouteLayer = AddRoute(destroute);  // mind Invoke
                    }
                else
                    {
                    wpex.SharedDestRouteLayer = null;
                    }
            });
            }



        double _lastMapTilt = 0;
        internal void UpdateMapTilt()
            {
            // Markers are re-rotated only when the map tilt has actually changed since the last
            // call.
            if (_lastMapTilt != _mapView.MapTilt.Value)
                {
                _lastMapTilt = _mapView.MapTilt.Value;
                foreach (MapMarker mark in _mapView.Markers)
                    mark.UpdateRotation();
                }
            }



        void Polyline_Popup(IMarkEx markex, int point_idx, Coordinate coo)
            {
            }

        private void MapMarker_Click_000(object sender, EventArgs e)
            {
            // A marker click is passed on as OnMarkClicked with no coordinate and zero indices.
            if (OnMarkClicked != null)
                {
                MapMarker mm = (MapMarker)sender;
                IMarkEx markex = (IMarkEx)mm.Tag;
                OnMarkClicked(markex, null, 0, 0, 0, mm);


                }
            }
        }
    }
