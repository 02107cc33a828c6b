/*
 * Computes car, bicycle or pedestrian routes between route waypoints, either offline from a
 * preprocessed OsmSharp graph read from a stream or online by posting a JSON routing request, and
 * reports progress through NaviStatus. CalcRoute clears every cached result, then one of the two
 * calculators stores the raw OsmSharp Route and calls StatusAction. ResultDirectons and
 * ResultTrack then derive, lazily and once per calculation, a list of waypoints with instructions
 * and cumulative distances and a display track. NewLocation feeds positions into a
 * DirectionsOnroad simulator built from those two results.
 */
using Newtonsoft.Json;
using OsmSharp.Math.Geo;
using OsmSharp.Routing;
using OsmSharp.Routing.CH.PreProcessing;
using OsmSharp.Routing.CH.Serialization.Sorted;
using OsmSharp.Routing.Instructions;
using OsmSharp.Routing.Instructions.LanguageGeneration.Defaults;
using OsmSharp.Routing.Osm.Interpreter;
using OsmSharp.Service.Routing.Core;
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Localization;
using System;
using System.Collections.Generic;
using System.IO;

namespace LanraVia.Navi {
    /// <summary>
    /// Holds one calculation at a time: a new CalcRoute discards the previous raw route,
    /// directions, track and simulator.
    /// </summary>
    public class NaviOsmSharp: INavi {
        // saved after calculation
        Route _osmsharpResult;              // Resultdata of calculation
        /// <summary>
        /// Station waypoints from the last CalcRoute; ResultDirectons indexes into this list using
        /// the "RwpIdx" tag values, so its order must match the hooks sent.
        /// </summary>
        List<RouteWaypoint> _stations;     // input on calculation (final resultDirections)
        List<RouteWaypoint> _resultDirectons; // Resultdata of conversion _osmsharpResult --> with instructions and summaries, saved for later comparison
        Segment _resultTrack;               // result saved for displaying
        IDirections _directions;            // current simulator

        /// <summary>
        /// Preprocessed routing graph; when null, CalcRoute uses the online service instead.
        /// </summary>
        Stream _localGraphStream;
        /// <summary>
        /// Deserialized once from _localGraphStream and reused by every later offline calculation.
        /// </summary>
        OsmSharp.Routing.Graph.Router.IBasicRouterDataSource<CHEdgeData> _graph = null;

        public Action<NaviStatus> StatusAction { get; set; }
        public NaviStatus Status { get { return _status; } }

        /// <summary>
        /// Replaced by a fresh instance on every CalcRoute, so holders of an older reference stop
        /// seeing updates.
        /// </summary>
        NaviStatus _status = new NaviStatus();

        /// <summary>
        /// Restores a saved route: when both summary and navitrack exist, the status is marked OK
        /// and the saved waypoints and track are stored directly, so the lazy getters return them
        /// instead of recomputing.
        /// </summary>
        public NaviOsmSharp(Route route, List<RouteWaypoint> rwps, Stream localgraphstream) {
            _localGraphStream = localgraphstream;
            if (route.Summary != null && route.Navitrack != null) {
                //varified route references for route and saved routewaypoint
                _status.ResultOk = true;
                _status.ResultSummary = route.Summary;
                ResultDirectons = rwps;
                _resultTrack = new Segment(route.Navitrack);
            }
        }

        /// <summary>
        /// The simulator is created on the first location after a good result and reused
        /// afterwards; the callback always receives the status, even when no route exists.
        /// </summary>
        public void NewLocation(Coordinate newlocation, Action<NaviStatus> locationaction) {
            // do directions simulation
            if (_status.ResultOk) {
                if (_directions == null)
                    _directions = new DirectionsOnroad(ResultTrack, ResultDirectons, _status);
                _directions.NewLocation(newlocation);
            }
            locationaction(_status);
        }
        /// <summary>
        /// Always reports through StatusAction, so it must be set before calling.
        /// </summary>
        public void CalcRoute(List<RouteWaypoint> rwps, EnumsConsts.eFlags navioptions) {
            _resultDirectons = null;
            _resultTrack = null;
            // Dropping the simulator forces NewLocation to rebuild it against the new track,
            // directions and status object.
            _directions = null;
            _osmsharpResult = null;
            _status = new NaviStatus { ResultOk = false };

            {   // check, if there is a real route to calculate, or else return empty route immediatly
                // Zero or one station needs no routing; both cases report success at once with
                // only a summary text.
                _stations = RouteEx.JustStations(rwps);
                if (_stations.Count == 0) {
                    _status.ResultSummary = AppResources.TextEmpty;
                    _status.ResultOk = true;
                    StatusAction(_status);
                    return;
                }
                else if (_stations.Count == 1) {
                    _status.ResultSummary = DbHelper.CountRecords(EnumsConsts.eDatatypes.RouteWP, _stations.Count);
                    _status.ResultOk = true;
                    StatusAction(_status);
                    return;
                }
            }

            // waiting for result
            _status.IsBusy = true;
            _status.ResultSummary = String.Format(AppResources.NaviCalculating, _stations.Count.ToString(), "OSM");
            StatusAction(_status);
            // Busy state is reported before routing starts; the offline path runs synchronously,
            // the online path finishes later in a callback.
            if (_localGraphStream != null)
                DoCalcRouteOffline(_stations, navioptions);
            else
                DoCalcRoute(_stations, navioptions);
        }



        /// <summary>
        /// Always routes for Car; navioptions is not read here.
        /// </summary>
        void DoCalcRouteOffline(List<RouteWaypoint> rwps, EnumsConsts.eFlags navioptions) {
            // read routing data from stream
            if (_graph == null) {
                // The second argument is passed to Deserialize on the first offline calculation
                // only, because the graph is then cached.
                var serializer = new CHEdgeDataDataSourceSerializer();
                _graph = serializer.Deserialize(_localGraphStream, true);
            }


            try {

                Router router;
                // Serializes offline calculations that share the same stream and graph.
                lock (_localGraphStream) {
                    // create the router
                    router = Router.CreateCHFrom(_graph, new OsmSharp.Routing.CH.CHRouter(), new OsmRoutingInterpreter());

                    // search fro shortest route, station to station
                    var pt1 = router.Resolve(OsmSharp.Routing.Vehicle.Car, new GeoCoordinate(rwps[0].Lat, rwps[0].Lon));
                    // Each station is resolved to the nearest routable point and one leg is
                    // calculated from the previous resolved point. For stations A, B, C the result
                    // is leg A→B, then A→B concatenated with B→C.
                    var pt2 = pt1;
                    // The loop stops after the first station that cannot be resolved; legs already
                    // joined stay in _osmsharpResult, but ResultOk remains false.
                    for (int i = 1; i < rwps.Count && pt1 != null && pt2 != null; i++) {
                        pt2 = router.Resolve(OsmSharp.Routing.Vehicle.Car, new GeoCoordinate(rwps[i].Lat, rwps[i].Lon));
                        if (pt2 != null) {
                            var leg = router.Calculate(OsmSharp.Routing.Vehicle.Car, pt1, pt2);
                            _osmsharpResult = i == 1 ? leg : Route.Concatenate(_osmsharpResult, leg);
                            pt1 = pt2;
                        }
                    }

                    // Success requires every station resolved, including the first.
                    if (pt1 != null && pt2 != null) {

                        // and show it
                        _status.ResultOk = true;
                        _status.ResultSummary = Summary;
                    }
                }

                _status.IsBusy = false;
                StatusAction(_status);
            }
            catch (Exception ex) {
                // Failures are logged and stored in the status; IsBusy is not reset on this path.
                OsmSharp.Logging.Log.TraceEvent("Router", OsmSharp.Logging.TraceEventType.Critical, "Unhandled exception occured: {0}", ex.ToString());
                _status.Error = ex;
                StatusAction(_status);
            }
        }

        /// <summary>
        /// Posts all stations as one request and handles the answer asynchronously; only exceptions
        /// raised while preparing or starting the request are caught here.
        /// </summary>
        void DoCalcRoute(List<RouteWaypoint> rwps, EnumsConsts.eFlags navioptions) {

            try {
                // register vehicle
                OsmSharp.Routing.Vehicle.RegisterVehicles();

                OsmSharp.Routing.Vehicle _vehicle;
                // Flag 64 selects Pedestrian, otherwise flag 1024 selects Bicycle, otherwise Car;
                // 64 wins if both are set.
                if (HelperX.IsFlagSet((int)navioptions, 64))
                    _vehicle = OsmSharp.Routing.Vehicle.Pedestrian;
                else if (HelperX.IsFlagSet((int)navioptions, 1024))
                    _vehicle = OsmSharp.Routing.Vehicle.Bicycle;
                else
                    _vehicle = OsmSharp.Routing.Vehicle.Car;


                string uri = "http://build.osmsharp.com:666/routing?format=json";   // needs Json

                // prepare data for json                 
                OsmSharp.Service.Routing.Core.Primitives.RoutingHook[] hooks = new OsmSharp.Service.Routing.Core.Primitives.RoutingHook[rwps.Count];
                for (int i=0; i<rwps.Count; i++) {
                    // Each hook carries its station index as tag "RwpIdx", which ResultDirectons
                    // later reads from segment points to map them back to _stations.
                    hooks[i] = new OsmSharp.Service.Routing.Core.Primitives.RoutingHook {
                        Id = i,
                        Latitude = (float)rwps[i].Lat,
                        Longitude = (float)rwps[i].Lon,
                        Tags = new OsmSharp.Service.Routing.Core.Primitives.RoutingHookTag[] { new OsmSharp.Service.Routing.Core.Primitives.RoutingHookTag { Key = "RwpIdx", Value = i.ToString() } },
                    };

                }

                // Flag 256 requests directions along with the track; without it only the track is
                // requested.
                OsmSharp.Service.Routing.Core.RoutingOperation data = new OsmSharp.Service.Routing.Core.RoutingOperation {
                    Vehicle = _vehicle.UniqueName,
                    Hooks = hooks,
                    Type = (HelperX.IsFlagSet((int)navioptions, 256)==true ? OsmSharp.Service.Routing.Core.RoutingOperationType.DirectionsAndTrack : OsmSharp.Service.Routing.Core.RoutingOperationType.Track),
                };
                var json = JsonConvert.SerializeObject(data);

                Action<HelperWeb.DownloadResult> resultCallback = null;
                if (resultCallback == null)
                    resultCallback = (HelperWeb.DownloadResult response) => {
                        if (response.IsOk) {
                            // Cuts out everything from the "Vehicle" property up to just before
                            // the "Entries" property before deserializing. With "Vehicle at index
                            // 40 and "Entries at 120, characters 0–39 are joined to the text from
                            // 120 onward. If either is missing or they are out of order, the text
                            // is used unchanged.
                            var i1 = response.ResultAsString.IndexOf("\"Vehicle");
                            var i2= response.ResultAsString.IndexOf("\"Entries");
                            var routingResponseString = (i1 >= 0 && i2 > i1) ? response.ResultAsString.Substring(0, i1) + response.ResultAsString.Substring(i2) : response.ResultAsString;
                            OsmSharp.Service.Routing.Core.Primitives.RoutingResponse routingResponse = JsonConvert.DeserializeObject<OsmSharp.Service.Routing.Core.Primitives.RoutingResponse>(routingResponseString, new JsonSerializerSettings {
                                TypeNameHandling = TypeNameHandling.None,
                            });

                            if (routingResponse != null) {
                                // Any non-success status or missing route leaves ResultOk false
                                // and shows the service status and message as the summary.
                                if (routingResponse.Status == OsmSharp.Service.Routing.Core.OsmSharpServiceResponseStatusEnum.Success && routingResponse.Route != null) {

                                    _osmsharpResult = routingResponse.Route;
                                    _status.ResultOk = true;
                                    _status.ResultSummary = Summary;
                                }
                                else {
                                    _status.ResultSummary = routingResponse.Status + ", " + routingResponse.StatusMessage;
                                }
                            }
                            else {
                                _status.ResultSummary = "routingResponse==null";
                            }
                        }
                        else {
                            _status.ResultSummary = response.ErrorMessage;
                        }

                        // Busy is cleared and the listener notified in every branch of the
                        // response.
                        _status.IsBusy = false;
                        StatusAction(_status);
                    };

                _status.IsBusy = true;
                _status.ResultSummary = "Calculating " + rwps.Count.ToString() + " stations with Osm...";
                StatusAction(_status);
                HelperWeb.DownloadAsyncJson(uri, resultCallback, json);
            }
            catch (Exception ex) {
                _status.Error = ex;
                StatusAction(_status);
            }
        }



        /// <summary>
        /// Formats total distance and duration; TotalTime is truncated to whole seconds, so 125.9 s
        /// becomes 2 min 5 s.
        /// </summary>
        string Summary {
            get {
                if (_osmsharpResult != null) {
                    return String.Format(AppResources.TextRouteSummary + "\n", Units.ToStringDist(_osmsharpResult.TotalDistance, false, true, false, false), Units.ToStringDuration(new TimeSpan(0, 0, (int)_osmsharpResult.TotalTime)), 1);
                }
                else return "no route";
            }
        }

        /// <summary>
        /// Adds one trackpoint per route segment, in order. The cache is cleared by CalcRoute and
        /// otherwise kept, including a track restored in the constructor.
        /// </summary>
        public Segment ResultTrack {
            // returns complete track for displaying
            get {
                if (_resultTrack == null) {
                    _resultTrack = new Segment();
                    if (_osmsharpResult != null) {
                        int idxDir = 1;         // the first point in _osmsharpResult is the starting point itself
                        int wayPointIdx = 0;    // the first point in _osmsharpResult is the starting point itself
                        foreach (var p in _osmsharpResult.Segments) {
                            // Reading ResultDirectons here computes the directions if they are not
                            // cached yet.
                            if (wayPointIdx > ResultDirectons[idxDir].IdParent) {
                                idxDir++;
                            }
                            wayPointIdx++;
                            _resultTrack.Add(new Trackpoint { Lat = p.Latitude, Lon = p.Longitude });
                        }

                    }
                }
                return _resultTrack;
            }
        }

        /// <summary>
        /// Converts each generated instruction into a waypoint. Instructions at tagged station
        /// points reuse the caller's RouteWaypoint objects, overwriting their IdParent, Maneuver,
        /// TotalMeters and TotalSeconds. Other instructions become new waypoints carrying the
        /// instruction text.
        /// </summary>
        public List<RouteWaypoint> ResultDirectons {
            // calculates complete directions and summaries
            get {
                if (_resultDirectons == null) { // inly once valid
                    _resultDirectons = new List<RouteWaypoint>();
                    if (_osmsharpResult != null) {
                        // prepare fro List of instructions
                        // convert result to list of instructions 
                        var instructions = InstructionGenerator.Generate(_osmsharpResult, new OsmRoutingInterpreter(), new EnglishLanguageGenerator());

                        // Segment index of the previous instruction; distances are summed from
                        // here to the current instruction's segment.
                        int ankImPferch = 0;
                        double totalDistance = 0.0;
                        foreach (var instruction in instructions) {
                            // merge my data

                            var segment = _osmsharpResult.Segments[instruction.SegmentIdx];
                            RouteWaypoint myrwp = null;
                            bool isTagged = false;
                            int tagidx = 0;
                            try {
                                // A segment without points or tags throws; the empty catch turns
                                // that into "not a station".
                                if (segment.Points[0].Tags[0].Key == "RwpIdx") {  // inly Wapoints are tagged
                                    tagidx = int.Parse(segment.Points[0].Tags[0].Value);
                                    isTagged = true;
                                }
                            }
                            catch (Exception) { } // inly Waypoints are tagged

                            if (isTagged) {
                                // The tag value is the hook index assigned in DoCalcRoute, so it
                                // selects the matching station.
                                myrwp = _stations[tagidx];   // get User informations
                                myrwp.IdParent = instruction.SegmentIdx;
                                myrwp.Maneuver = 0;

                                // add turning informations
                                if (segment.Type == RouteSegmentType.Start) {
                                    myrwp.Maneuver = 0;
                                }
                                else if (segment.Type == RouteSegmentType.Along) {
                                    myrwp.Maneuver = 0;
                                }
                                else if (segment.Type == RouteSegmentType.Stop) {
                                    // Only a Stop segment gets maneuver 3; Start and Along keep 0.
                                    myrwp.Maneuver = 3;
                                }
                            }
                            else {
                                // Untagged instruction points get flag value 262144 and the
                                // generated English text.
                                myrwp = new RouteWaypoint() {
                                    Lat = segment.Latitude,
                                    Lon = segment.Longitude,
                                    Flags = 262144,
                                    Info = instruction.Text,    // langauge text on other points
                                    IdParent = instruction.SegmentIdx,
                                    Maneuver = 0,
                                };  // my invisible RouteWaypoints

                                // set Maneuver for RouteLibrary
                                if (segment.Type == RouteSegmentType.Along) {
                                    myrwp.Maneuver = 0;
                                }
                            }
                            myrwp.TotalMeters = segment.Distance;
                            myrwp.TotalSeconds = segment.Time;

                            // add all segement distance between the last one and this new one 
                            for ( int idx = ankImPferch; idx < instruction.SegmentIdx; idx++) {
                                // calculate distance between segments
                                var seg1 = _osmsharpResult.Segments[ idx];
                                var seg2 = _osmsharpResult.Segments[idx + 1];
                                // Sums straight-line distances between consecutive segment points.
                                // With instructions at segments 0, 3 and 5, the first adds
                                // nothing, the second adds 0→1, 1→2 and 2→3, and the third adds
                                // 3→4 and 4→5.
                                var distanceBetweenSegments = Calculations.CalcDistanceMeter(new Coordinate((double)seg1.Latitude, (double)seg1.Longitude), new Coordinate((double)seg2.Latitude, (double)seg2.Longitude));
                                totalDistance += distanceBetweenSegments;
                            }
                            // TotalMeters is the cumulative distance from the route start, not the
                            // length of this step.
                            myrwp.TotalMeters = totalDistance;

                            // Instruction segment indices are assumed to ascend; a lower index
                            // would make the next loop add nothing.
                            ankImPferch = instruction.SegmentIdx;
                            _resultDirectons.Add(myrwp);
                        }

                    }
                    else if(_stations.Count==1) {
                        // only one station
                        _resultDirectons.Add(_stations[0]);
                    }
                }
                return _resultDirectons;
            }
            // Used by the constructor to install saved directions, which then skip computation
            // until CalcRoute clears them.
            set { _resultDirectons = value; }
        }
    }
}
