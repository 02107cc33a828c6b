using BingJsonData;
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Localization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using static LanraVia.Db.EnumsConsts;

namespace LanraVia.Navi
{
    /// <summary>
    /// Route provider for the Bing Maps REST route service. It builds the request from the
    /// stations and parses the JSON reply into a track and turn-by-turn waypoints. Results are
    /// built lazily from the last reply and cached until the next CalcRoute.
    /// </summary>
    public class NaviBing : INavi
    {
        /// <summary>
        /// Bing Maps key sent with every request. Without a valid key the service refuses the
        /// request, and the error text arrives as the status summary.
        /// </summary>
        const string BingMapsKey = "";

        /// <summary>
        /// The first route of the last reply, or null.
        /// </summary>
        Resource _bingResult;
        List<RouteWaypoint> _stations;

        List<RouteWaypoint> _resultDirectons = null;
        Segment _resultTrack = null;
        IDirections _directions = null;
        public Action<NaviStatus> StatusAction { get; set; }

        NaviStatus _status = new NaviStatus();
        public NaviStatus Status { get { return _status; } }

        /// <summary>
        /// Restores a stored route without a request. Only a route with both a summary and a track
        /// counts as a result; otherwise ResultOk stays false and NewLocation does no guidance.
        /// </summary>
        public NaviBing(Route route, List<RouteWaypoint> rwps)
        {
            if (route.Summary != null && route.Navitrack != null)
            {
                _status.ResultOk = true;
                _status.ResultSummary = route.Summary;
                // Assigning through the setter stores the given list as is, so the getter will not
                // rebuild it from a reply.
                ResultDirectons = rwps;
                _resultTrack = new Segment(route.Navitrack);
            }
        }

        public void NewLocation(Coordinate newlocation, Action<NaviStatus> locationaction)
        {
            if (_status.ResultOk)
            {
                if (_directions == null)
                    _directions = new DirectionsOnroad(ResultTrack, ResultDirectons, _status);

                _directions.NewLocation(newlocation);
            }
            locationaction(_status);
        }

        public void CalcRoute(List<RouteWaypoint> rwps, EnumsConsts.eFlags navioptions)
        {
            // Every cached result is dropped first; otherwise the lazy getters would return data
            // from the previous route.
            _resultDirectons = null;
            _resultTrack = null;
            _directions = null;
            _bingResult = null;
            _status = new NaviStatus { ResultOk = false };

            _stations = RouteEx.JustStations(rwps);
            // The service takes up to 25 waypoints, origin and destination included.
            int maxpointsroute = 25;

            if (_stations.Count == 0)
            {
                _status.ResultSummary = AppResources.TextEmpty;
                _status.ResultOk = true;
                StatusAction(_status);
                return;
            }

            if (_stations.Count == 1)
            {
                _status.ResultSummary = DbHelper.CountRecords(eDatatypes.RouteWP, _stations.Count);
                _status.ResultOk = true;
                StatusAction(_status);
                return;
            }

            if (_stations.Count <= maxpointsroute)
            {
                _status.IsBusy = true;
                _status.ResultSummary = string.Format(AppResources.NaviCalculating, _stations.Count.ToString(), "Bing");
                StatusAction(_status);

                DoCalcRoute(_stations, navioptions);
            }
            else
            {
                _status.ResultSummary = string.Format("not more then {0} stations.", maxpointsroute);
                StatusAction(_status);
            }
        }

        /// <summary>
        /// Every station becomes a waypoint wp.0 ... wp.n, so the reply has one leg per span
        /// between two stations.
        /// </summary>
        void DoCalcRoute(List<RouteWaypoint> rwps, eFlags navioptions)
        {
            try
            {
                string request_string = "https://dev.virtualearth.net/REST/V1/Routes/%mode?%waypoints&optimize=%optimize&routePathOutput=Points&distanceUnit=km&c=%lang&output=json&key=%key";
                request_string = request_string.Replace("%mode",
                    HelperX.IsFlagSet((int)navioptions, (int)eFlags.navioption_opt_foot) ? "Walking" : "Driving");
                request_string = request_string.Replace("%optimize",
                    HelperX.IsFlagSet((int)navioptions, (int)eFlags.navioption_opt_fast) ? "time" : "distance");
                request_string = request_string.Replace("%lang", AppResources.ResourceLanguage);
                request_string = request_string.Replace("%key", BingMapsKey);

                string waypoints = "";
                for (int i = 0; i < rwps.Count; i++)
                {
                    if (i > 0)
                        waypoints += "&";
                    waypoints += "wp." + i + "=" + Units.FormatDouble5US(rwps[i].Lat) + "," + Units.FormatDouble5US(rwps[i].Lon);
                }
                request_string = request_string.Replace("%waypoints", waypoints);

                // The callback runs once the download completes, so CalcRoute returns while IsBusy
                // is still true; all status changes below arrive through StatusAction.
                HelperWeb.DownloadAsync(request_string, HelperWeb.eWhat.text, delegate (HelperWeb.DownloadResult response) {
                    if (response.IsOk)
                    {
                        ParseReply(rwps, response.ResultAsString);
                    }
                    else
                    {
                        _status.ResultSummary = response.ErrorMessage;
                    }
                    _status.IsBusy = false;
                    StatusAction(_status);
                });
            }
            catch (Exception exp)
            {
                _status.Error = exp;
                StatusAction(_status);
            }
        }

        /// <summary>
        /// Reads a JSON reply of the route service for the given stations and sets the status.
        /// ResultOk is set only for status code 200 with at least one route that has legs; any
        /// other reply passes its status description and error details on as the summary. Does
        /// not call StatusAction, so it also works on a reply text without any download.
        /// </summary>
        public void ParseReply(List<RouteWaypoint> rwps, string json)
        {
            _resultDirectons = null;
            _resultTrack = null;
            _directions = null;
            _bingResult = null;
            _stations = RouteEx.JustStations(rwps);
            _status.ResultOk = false;

            try
            {
                RootObject reply = JsonConvert.DeserializeObject<RootObject>(json);
                if (reply == null)
                    return;

                if (reply.statusCode == 200 && reply.resourceSets != null && reply.resourceSets.Count > 0 &&
                    reply.resourceSets[0].resources != null && reply.resourceSets[0].resources.Count > 0 &&
                    reply.resourceSets[0].resources[0].routeLegs != null && reply.resourceSets[0].resources[0].routeLegs.Count > 0)
                {
                    _bingResult = reply.resourceSets[0].resources[0];
                    _status.ResultOk = true;
                    _status.ResultSummary = Summary;
                }
                else
                {
                    _status.ResultSummary = reply.statusCode + " " + reply.statusDescription;
                    if (reply.errorDetails != null)
                        _status.ResultSummary += ", " + string.Join(", ", reply.errorDetails);
                }
            }
            catch (Exception exp)
            {
                _bingResult = null;
                _status.ResultOk = false;
                _status.Error = exp;
                _status.ResultSummary = exp.Message;
            }
        }

        /// <summary>
        /// Factor from the reply's distance unit to meters. The request asks for kilometers, but
        /// the unit given in the reply is what counts.
        /// </summary>
        double MeterPerUnit
        {
            get
            {
                if (_bingResult != null && _bingResult.distanceUnit != null &&
                    _bingResult.distanceUnit.StartsWith("Mi", StringComparison.OrdinalIgnoreCase))
                    return 1609.344;
                return 1000;
            }
        }

        /// <summary>
        /// Adds up distance and time over all legs of the first route. The last format argument
        /// is the number of legs, which is the station count minus one.
        /// </summary>
        string Summary
        {
            get
            {
                double seconds = 0;
                double meter = 0;
                foreach (var leg in _bingResult.routeLegs)
                {
                    seconds += leg.travelDuration;
                    meter += leg.travelDistance * MeterPerUnit;
                }
                return string.Format(AppResources.TextRouteSummary + "\n",
                        Units.ToStringDist(meter), Units.ToStringDuration(new TimeSpan(0, 0, (int)seconds)), _bingResult.routeLegs.Count);
            }
        }

        /// <summary>
        /// Built lazily from the route path of the reply, unless a stored track was passed in.
        /// Without a reply the result is an empty segment, and that empty segment is then kept.
        /// </summary>
        public Segment ResultTrack
        {
            get
            {
                if (_resultTrack == null)
                {
                    _resultTrack = new Segment();
                    if (_bingResult != null && _bingResult.routePath != null && _bingResult.routePath.Line != null &&
                        _bingResult.routePath.Line.Coordinates != null)
                    {
                        double[][] path = _bingResult.routePath.Line.Coordinates;

                        // Each itinerary item gets one speed in km/h, given to the path points
                        // its details cover. Items of 0 seconds set no speed.
                        double[] speeds = new double[path.Length];
                        foreach (var leg in _bingResult.routeLegs)
                        {
                            if (leg.itineraryItems == null)
                                continue;
                            foreach (var item in leg.itineraryItems)
                            {
                                if (item.travelDuration <= 0 || item.details == null)
                                    continue;
                                double speed = item.travelDistance * MeterPerUnit / item.travelDuration * Units.MS2KMH;
                                foreach (var detail in item.details)
                                {
                                    if (detail.startPathIndices == null || detail.endPathIndices == null)
                                        continue;
                                    for (int k = 0; k < detail.startPathIndices.Count && k < detail.endPathIndices.Count; k++)
                                        for (int idx = detail.startPathIndices[k]; idx <= detail.endPathIndices[k] && idx < path.Length; idx++)
                                            if (idx >= 0)
                                                speeds[idx] = speed;
                                }
                            }
                        }

                        double Speed = 0;
                        double Course = 0;
                        IMarkPoint lastpoint = null;
                        for (int i = 0; i < path.Length; i++)
                        {
                            // Each entry holds latitude, then longitude.
                            if (path[i] == null || path[i].Length < 2)
                                continue;
                            Trackpoint p = new Trackpoint { Lat = path[i][0], Lon = path[i][1] };
                            // A point without a speed keeps the previous point's speed.
                            if (speeds[i] > 0)
                                Speed = speeds[i];

                            bool show = true;
                            if (lastpoint != null)
                            {
                                double meter = Calculations.CalcDistanceMeter(lastpoint.Coordinate, p.Coordinate);
                                Course = Calculations.CalcCourse(lastpoint.Coordinate, p.Coordinate);
                                // Points 1 m or less from the last kept point are skipped, and
                                // lastpoint stays on the kept point.
                                show = (meter > 1);
                            }

                            if (show)
                            {
                                p.Speed = Speed;
                                p.Course = Course;

                                _resultTrack.Add(p);
                                lastpoint = p;
                            }
                        }
                    }
                }
                return _resultTrack;
            }
        }

        /// <summary>
        /// Lazy turn-by-turn list. The stations themselves are reused as the start, via and final
        /// entries, and each of them gets instruction text, maneuver and totals written onto it.
        /// Arrival items are not added, because the next station or the destination stands at
        /// their place.
        /// </summary>
        public List<RouteWaypoint> ResultDirectons
        {
            get
            {
                if (_resultDirectons == null)
                {
                    double totalmeter = 0;
                    double totalseconds = 0;
                    _resultDirectons = new List<RouteWaypoint>();
                    RouteWaypoint rwp = null;

                    if (_bingResult != null && _bingResult.routeLegs != null)
                    {
                        double meterperunit = MeterPerUnit;
                        int lastr = _bingResult.routeLegs.Count - 1;
                        for (int ir = 0; ir <= lastr; ir++)
                        {
                            List<ItineraryItem> items = _bingResult.routeLegs[ir].itineraryItems ?? new List<ItineraryItem>();
                            int lasts = items.Count - 1;
                            for (int ix = 0; ix <= lasts; ix++)
                            {
                                ItineraryItem item = items[ix];
                                string text = item.instruction != null ? item.instruction.text : null;
                                string maneuver = item.instruction != null ? item.instruction.maneuverType : null;
                                int waypointlength = _resultDirectons.Count + 1;
                                rwp = null;

                                // The first item of each leg belongs to the station the leg
                                // starts at: the start station for the first leg, else a via
                                // station.
                                if (ix == 0 && ir < _stations.Count)
                                {
                                    rwp = _stations[ir];
                                    rwp.Info = text;
                                    rwp.Maneuver = (int)(ir == 0 ? GetManeuverSymbol(maneuver, text ?? "") : eManeuver.ViaPoint);
                                }
                                else if (maneuver == null || !maneuver.StartsWith("Arrive"))
                                {
                                    // Every other item becomes a new point at its maneuver
                                    // point. The name counts entries, e.g. "rwp_7" for the
                                    // seventh entry.
                                    rwp = new RouteWaypoint
                                    {
                                        Name = "rwp_" + waypointlength,
                                        Flags = (int)eFlags.routepoint_adeviate,
                                    };
                                    if (item.maneuverPoint != null && item.maneuverPoint.coordinates != null && item.maneuverPoint.coordinates.Count >= 2)
                                    {
                                        rwp.Lat = item.maneuverPoint.coordinates[0];
                                        rwp.Lon = item.maneuverPoint.coordinates[1];
                                    }
                                    rwp.Info = text;
                                    rwp.Maneuver = (int)GetManeuverSymbol(maneuver, text ?? "");
                                }

                                // Totals are written before this item's own length is added, so
                                // each entry holds the distance and time up to the start of its
                                // maneuver.
                                if (rwp != null)
                                {
                                    rwp.TotalMeters = totalmeter;
                                    rwp.TotalSeconds = totalseconds;
                                    _resultDirectons.Add(rwp);
                                }

                                totalmeter += item.travelDistance * meterperunit;
                                totalseconds += item.travelDuration;
                            }
                        }

                        // After the last item, the final station is added as the destination
                        // with the full totals.
                        if (_stations.Count > 0)
                        {
                            rwp = _stations[_stations.Count - 1];
                            rwp.Info = AppResources.NaviTextDest;
                            rwp.TotalMeters = totalmeter;
                            rwp.TotalSeconds = totalseconds;
                            rwp.Maneuver = (int)eManeuver.Destination;
                            _resultDirectons.Add(rwp);
                        }
                    }

                    else
                        if (_stations != null && _stations.Count == 1)
                        _resultDirectons.Add(_stations[0]);
                }
                return _resultDirectons;
            }
            set
            {
                _resultDirectons = value;
            }
        }

        /// <summary>
        /// Maps the reply's maneuver type. Combined types such as "TurnLeftThenTurnRight" are shown
        /// by their first maneuver. Without a usable type, the direction is guessed from German or
        /// English words in the instruction.
        /// </summary>
        eManeuver GetManeuverSymbol(string maneuver, string instruction)
        {
            if (string.IsNullOrEmpty(maneuver) || maneuver == "None" || maneuver == "Unknown")
            {
                if (instruction.Contains("links") || instruction.Contains("left"))
                    return eManeuver.Left;
                if (instruction.Contains("rechts") || instruction.Contains("right"))
                    return eManeuver.Right;
                return eManeuver.Straight;
            }

            if (maneuver == "ArriveFinish") return eManeuver.Destination;
            if (maneuver.StartsWith("ArriveIntermediate")) return eManeuver.ViaPoint;
            if (maneuver.Contains("Roundabout")) return eManeuver.RoundAbout;
            if (maneuver.StartsWith("UTurn") || maneuver == "TurnBack") return eManeuver.UTurnLeft;
            if (maneuver.StartsWith("TakeRampLeft") || maneuver.StartsWith("KeepOnRampLeft") || maneuver.StartsWith("RampThenHighwayLeft")) return eManeuver.RampLeft;
            if (maneuver.StartsWith("TakeRampRight") || maneuver.StartsWith("KeepOnRampRight") || maneuver.StartsWith("RampThenHighwayRight")) return eManeuver.RampRight;
            if (maneuver.StartsWith("KeepLeft") || maneuver.StartsWith("KeepToStayLeft")) return eManeuver.KeepLeft;
            if (maneuver.StartsWith("KeepRight") || maneuver.StartsWith("KeepToStayRight")) return eManeuver.KeepRight;
            if (maneuver.StartsWith("BearLeft")) return eManeuver.HalfLeft;
            if (maneuver.StartsWith("BearRight")) return eManeuver.HalfRight;
            if (maneuver.StartsWith("TurnLeft") || maneuver.StartsWith("TurnToStayLeft")) return eManeuver.Left;
            if (maneuver.StartsWith("TurnRight") || maneuver.StartsWith("TurnToStayRight")) return eManeuver.Right;
            if (maneuver.Contains("Merge")) return eManeuver.Merge;
            if (maneuver.Contains("Ferry")) return eManeuver.Ferry;
            // Depart, Continue, KeepStraight, RoadNameChange and all other types are shown as
            // Straight.
            return eManeuver.Straight;
        }
    }
}
