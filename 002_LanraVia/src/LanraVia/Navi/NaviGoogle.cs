/*
 * Computes a route through the Google Directions XML service and turns the reply into a track and
 * a turn-by-turn waypoint list. CalcRoute resets all state and checks the station count.
 * DoCalcRoute builds the request URL, downloads it asynchronously and deserializes the reply into
 * the nested DirectionsResponse classes, reporting each stage through StatusAction, which must be
 * set before CalcRoute runs. ResultTrack and ResultDirectons are built lazily from routes[0] of
 * the stored reply and cached until the next CalcRoute. The constructor instead restores a saved
 * route's summary, track and directions without a download. NewLocation hands positions to a
 * DirectionsOnroad created on the first call after a successful result.
 */
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using static LanraVia.Db.EnumsConsts;

namespace LanraVia.Navi
{
    public class NaviGoogle : INavi
    {
        /// <summary>
        /// Deserialized reply; null until a download is parsed. Summary, ResultTrack and
        /// ResultDirectons all read routes[0] from it.
        /// </summary>
        DirectionsResponse _googleResult;
        /// <summary>
        /// The station objects themselves, not copies: ResultDirectons writes Info, Maneuver and
        /// the running totals into them.
        /// </summary>
        List<RouteWaypoint> _stations;

        /// <summary>
        /// Lazy caches; null means the next get rebuilds from _googleResult. CalcRoute sets all
        /// three back to null.
        /// </summary>
        List<RouteWaypoint> _resultDirectons = null;
        Segment _resultTrack = null;
        IDirections _directions = null;
        public Action<NaviStatus> StatusAction { get; set; }

        NaviStatus _status = new NaviStatus();
        public NaviStatus Status { get { return _status; } }

        /// <summary>
        /// Restores a stored route only when it has both a summary and a track; otherwise nothing
        /// is filled in and ResultOk is not set here.
        /// </summary>
        public NaviGoogle(Route route, List<RouteWaypoint> rwps)
        {
            if (route.Summary != null && route.Navitrack != null)
            {
                _status.ResultOk = true;
                _status.ResultSummary = route.Summary;
                // Goes through the setter so the cache holds rwps, and the getter returns it
                // without rebuilding from _googleResult, which is null here.
                ResultDirectons = rwps;
                _resultTrack = new Segment(route.Navitrack);
            }
        }

        public void NewLocation(Coordinate newlocation, Action<NaviStatus> locationaction)
        {
            if (_status.ResultOk)
            {
                // Created once from the cached track and directions, then reused for every later
                // position. CalcRoute clears it so a new route gets a fresh one.
                if (_directions == null)
                    _directions = new DirectionsOnroad (ResultTrack, ResultDirectons, _status);

                _directions.NewLocation(newlocation);
            }
            // Called on every location, whether or not a route is available.
            locationaction(_status);
        }

        public void CalcRoute(List<RouteWaypoint> rwps, EnumsConsts.eFlags navioptions)
        {
            _resultDirectons = null;
            _resultTrack = null;
            _directions = null;
            _googleResult = null;
            // A new status object replaces the old one, so a NaviStatus fetched from Status
            // earlier keeps the previous route's values.
            _status = new NaviStatus { ResultOk = false };

            _stations = RouteEx.JustStations(rwps);
            // Ten stations means origin, destination and at most eight intermediate waypoints in
            // the request.
            int maxpointsroute = 10;

            // Zero or one station reports success at once with no request sent.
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
                _status.ResultSummary = string.Format(AppResources.NaviCalculating, _stations.Count.ToString(), "Google");
                StatusAction(_status);

                DoCalcRoute(_stations, navioptions);
            }
            else
            {
                // Above the limit no request is made and ResultOk stays false.
                _status.ResultSummary = string.Format("not more then {0} stations.", maxpointsroute);
                StatusAction(_status);
            }
        }

        void DoCalcRoute(List<RouteWaypoint> rwps, eFlags navioptions)
        {
            try
            {
                // Placeholders are replaced one at a time. "%mode&" and "%avoid&" remove their own
                // trailing "&", and "&%waypoints" removes its leading one. With two stations and
                // no foot option the tail becomes "destination=lat,lon&language=..".
                string request_string = "http://maps.google.com/maps/api/directions/xml?origin=%lat1,%lon1&destination=%lat2,%lon2&%waypoints&%mode&%avoid&language=%lang&sensor=false";
                request_string = request_string.Replace("%lang", AppResources.ResourceLanguage);
                int last = rwps.Count - 1;
                request_string = request_string.Replace("%lat1", Units.FormatDouble5US(rwps[0].Lat));
                request_string = request_string.Replace("%lon1", Units.FormatDouble5US(rwps[0].Lon));
                request_string = request_string.Replace("%lat2", Units.FormatDouble5US(rwps[last].Lat));
                request_string = request_string.Replace("%lon2", Units.FormatDouble5US(rwps[last].Lon));
                // The foot option adds "mode=walking&"; otherwise no mode is sent.
                request_string = request_string.Replace("%mode&", 
                    HelperX.IsFlagSet((int)navioptions, (int)eFlags.navioption_opt_foot) ? "mode=walking&" : "");
                request_string = request_string.Replace("%avoid&", "");

                string more_waypoints = "";
                // Only the indices between first and last become waypoints, joined by '|'. Four
                // stations give "&waypoints=lat1,lon1|lat2,lon2".
                for (int i = 1; i <= last - 1; i++)
                {
                    string one_wps = Units.FormatDouble5US(rwps[i].Lat) + "," + Units.FormatDouble5US(rwps[i].Lon);
                    if (string.IsNullOrEmpty(more_waypoints))
                        more_waypoints = "&waypoints=" + one_wps;
                    else
                        more_waypoints += "|" + one_wps;
                }
                request_string = request_string.Replace("&%waypoints", more_waypoints);

                // The callback runs after the download finishes. Every path through it clears
                // IsBusy and calls StatusAction. The outer catch only sees errors raised while
                // building and starting the request.
                HelperWeb.DownloadAsync(request_string, HelperWeb.eWhat.text, delegate (HelperWeb.DownloadResult response) {
                    try
                    {
                    if (response.IsOk)
                    {
                        XmlSerializer ser = new XmlSerializer(typeof(DirectionsResponse));
                        System.IO.StringReader reader = new System.IO.StringReader(response.ResultAsString);
                        _googleResult = (DirectionsResponse)ser.Deserialize(reader);

                        // Only "OK" marks success. Any other status text becomes the summary and
                        // ResultOk stays false.
                        if (_googleResult.status == "OK")
                        {
                            _status.ResultOk = true;
                            _status.ResultSummary = Summary;
                           
                        }
                        else
                        {
                            _status.ResultSummary = _googleResult.status;
                        }
                    }
                    else
                    {
                        _status.ResultSummary = response.ErrorMessage;
                    }
                    }
                    catch (Exception ex)
                    {
                        _status.Error = ex;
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
        /// Adds up distance and duration over all legs of the first route. The route's own summary,
        /// ", " and TextRouteSummary filled with distance, duration and leg count are joined. For
        /// two legs of 1200 m/90 s and 800 m/60 s, it formats 2000 m, 150 s and 2.
        /// </summary>
        string Summary
        {
            get
            {
                int seconds = 0;
                int meter = 0;
                foreach (var leg in _googleResult.routes[0].legs)
                {
                    seconds += leg.duration.seconds;
                    meter += leg.distance.meter;
                }
                return _googleResult.routes[0].summary + ", " + string.Format(AppResources.TextRouteSummary + "\n",
                        Units.ToStringDist(meter), Units.ToStringDuration(new TimeSpan(0, 0, seconds)), _googleResult.routes[0].legs.Length);
            }
        }

        /// <summary>
        /// Built once from routes[0] and cached. Each step's polyline is decoded, and each point
        /// gets the step's speed and its course from the previous kept point. Within a step every
        /// point shares that speed.
        /// </summary>
        public Segment ResultTrack {
            get 
            {
                if (_resultTrack == null)
                {
                    _resultTrack = new Segment();
                    StringBuilder allpolyline = new StringBuilder();
                    if (_googleResult != null && _googleResult.routes != null)
                    {
                        int stepc = 0;
                        Double Speed = 0;
                        Double Course = 0;
                        double totalmeter = 0;
                        TimeSpan totalduration = new TimeSpan();
                        IMarkPoint lastpoint = null;
                        foreach (var leg in _googleResult.routes[0].legs)
                        {
                            foreach (var step in leg.steps)
                            {
                                stepc++;
                                // For example, 500 m in 50 s gives 10 m/s, scaled by Units.MS2KMH.
                                // A step with zero duration keeps the previous step's speed.
                                if (step.duration.seconds > 0)
                                    Speed = (double)step.distance.meter / step.duration.seconds * Units.MS2KMH;

                                allpolyline.Append(step.polyline.points + "\n");
                                // lastpoint carries over across steps and legs. A point that
                                // repeats the end of the previous step is 0 m from it and gets
                                // dropped below.
                                List<IMarkPoint> onestep = GooglePoly.DecodePolyline(step.polyline.points);
                                foreach (IMarkPoint p in onestep)
                                {
                                    bool show = true;
                                    if (lastpoint != null)
                                    {
                                        double meter = Calculations.CalcDistanceMeter(lastpoint.Coordinate, p.Coordinate);
                                        totalmeter += meter;
                                        double seconds = (meter / step.distance.meter) * step.duration.seconds;
                                        totalduration += new TimeSpan(0, 0, (int)seconds);
                                        Course = Calculations.CalcCourse(lastpoint.Coordinate, p.Coordinate);
                                        // The first point is always kept. Later points are kept
                                        // only if they are more than 1 m from the last kept point,
                                        // and course and distance are measured from that point.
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
                    }
                }
                return _resultTrack; 
            }
        }

        /// <summary>
        /// Builds one entry per step plus a closing destination entry. The first step of each leg
        /// reuses a station object: the start station for leg 0, and a ViaPoint for later legs.
        /// Other steps become new waypoints at the step's start location. For 3 stations and legs
        /// of 3 and 2 steps, the order is S0, new, new, S1, new, S2, giving 6 entries.
        /// </summary>
        public List<RouteWaypoint> ResultDirectons
        {
            get
            {
                if (_resultDirectons == null)
                {
                    double totalmeter = 0;
                    int totalseconds = 0;
                    _resultDirectons = new List<RouteWaypoint>();
                    RouteWaypoint rwp = null;

                    if (_googleResult != null && _googleResult.routes != null)
                    {
                        int lastr = _googleResult.routes[0].legs.Length - 1;
                        int stationindex = 0;
                        for (int ir = 0; ir <= lastr; ir++)
                        {
                            int lasts = _googleResult.routes[0].legs[ir].steps.Length - 1;
                            for (int ix = 0; ix <= lasts; ix++)
                            {
                                gmStep step = _googleResult.routes[0].legs[ir].steps[ix];
                                // One-based position of the entry about to be added; the fourth
                                // entry is named "rwp_4".
                                int waypointlength = _resultDirectons.Count + 1;

                                if (ir == 0 && ix == 0)
                                {
                                    stationindex = 0;
                                    rwp = _stations[stationindex];
                                    rwp.Info = GetInstruction(step.html_instructions);
                                    // An empty instruction is passed, so a step without a maneuver
                                    // code finds no left or right words and maps to Straight.
                                    rwp.Maneuver = (int)GetManeuverSymbol(step.maneuver, "");
                                }
                                else
                                {
                                    if (ix == 0)
                                    {
                                        stationindex++;
                                        // Advances one station per leg. This relies on the reply
                                        // having one leg per gap between stations, as the waypoint
                                        // request asks for.
                                        rwp = _stations[stationindex];
                                        rwp.Info = GetInstruction(step.html_instructions);
                                        rwp.Maneuver = (int)eManeuver.ViaPoint;
                                    }

                                    else
                                    {
                                        rwp = new RouteWaypoint
                                        {
                                            Name = "rwp_" + waypointlength,
                                            Lat = step.start_location.lat,
                                            Lon = step.start_location.lng,
                                            Flags = (int)eFlags.routepoint_adeviate,
                                        };
                                        rwp.Info = GetInstruction(step.html_instructions);
                                        rwp.Maneuver = (int)GetManeuverSymbol(step.maneuver, rwp.Info);
                                    }
                                }
                                // Totals are stored before adding this step, so each entry holds
                                // the distance and time from the start to where its step begins.
                                rwp.TotalMeters = totalmeter;
                                rwp.TotalSeconds = totalseconds;
                                _resultDirectons.Add(rwp);

                                totalmeter += step.distance.meter;
                                totalseconds += step.duration.seconds;

                                // After the very last step the final station is appended with the
                                // full totals and marked Destination.
                                if (ir == lastr && ix == lasts)
                                {
                                    stationindex = _stations.Count - 1;
                                    rwp = _stations[stationindex];
                                    rwp.Info = AppResources.NaviTextDest;
                                    rwp.TotalMeters = totalmeter;
                                    rwp.TotalSeconds = totalseconds;
                                    rwp.Maneuver = (int)eManeuver.Destination;
                                    _resultDirectons.Add(rwp);
                                }
                            }
                        }
                    }

                    else
                        if (_stations.Count == 1)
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
        /// Turns an HTML instruction into plain text. A ", " is put before each "&lt;div ", so
        /// "Turn &lt;b&gt;left&lt;/b&gt;&lt;div x&gt;Toll road&lt;/div&gt;" becomes "Turn left,
        /// Toll road".
        /// </summary>
        string GetInstruction(string html_instruction)
        {
            if (html_instruction.Contains("<div "))
                html_instruction = html_instruction.Replace("<div ", ", <div ");

            string result = "";
            bool taganzeige = true;
            // Everything between '<' and '>' is dropped, and so are the brackets. Entities such as
            // "&amp;" are left as they are.
            foreach (char c in html_instruction)
            {
                if (c == '<')
                    taganzeige = false;
                else if (c == '>')
                    taganzeige = true;
                else if (taganzeige)
                    result += c;
            }
            return result;
        }

        /// <summary>
        /// With no maneuver code, guesses one from German or English words in the instruction. Left
        /// is tested first, so text naming both sides maps to a left turn. If nothing matches,
        /// maneuver stays null and the switch falls to Straight.
        /// </summary>
        eManeuver GetManeuverSymbol(string maneuver, string instruction)
        {
            if (maneuver == null)
            {
                if (instruction.Contains("links") || instruction.Contains("left"))
                    maneuver = "turn-left";
                else if (instruction.Contains("rechts") || instruction.Contains("right"))
                    maneuver = "turn-right";
            }

            switch (maneuver)
            {
                case "turn-sharp-left": return eManeuver.SharpLeft;
                case "turn-left": return eManeuver.Left;
                case "turn-sharp-right": return eManeuver.SharpRight;
                case "turn-right": return eManeuver.Right;
                case "uturn-right": return eManeuver.UTurnRight;
                case "uturn-left": return eManeuver.UTurnLeft;
                case "turn-slight-right": return eManeuver.HalfRight;
                case "turn-slight-left": return eManeuver.HalfLeft;
                case "ramp-right": return eManeuver.RampRight;
                case "ramp-left": return eManeuver.RampLeft;
                case "roundabout-left":
                    // Roundabouts are refined by the ordinal word of the exit. "Take the second
                    // exit" with "roundabout-right" gives RoundAboutRight2, and any exit past the
                    // third gives the plain RoundAbout.
                    if (instruction.Contains("erste ") || instruction.Contains("first "))
                        return eManeuver.RoundAboutLeft1;
                    if (instruction.Contains("zweite ") || instruction.Contains("second "))
                        return eManeuver.RoundAboutLeft2;
                    if (instruction.Contains("dritte ") || instruction.Contains("third "))
                        return eManeuver.RoundAboutLeft3;
                    return eManeuver.RoundAbout;

                case "roundabout-right":
                    if (instruction.Contains("erste ") || instruction.Contains("first "))
                        return eManeuver.RoundAboutRight1;
                    if (instruction.Contains("zweite ") || instruction.Contains("second "))
                        return eManeuver.RoundAboutRight2;
                    if (instruction.Contains("dritte ") || instruction.Contains("third "))
                        return eManeuver.RoundAboutRight3;
                    return eManeuver.RoundAbout;

                case "fork-right": return eManeuver.ForkRight;
                case "fork-left": return eManeuver.ForkLeft;
                // Merge, FerryTrain and Ferry have no own case in ManeuverSymbols, so they are
                // drawn grey.
                case "merge": return eManeuver.Merge;
                case "ferry-train": return eManeuver.FerryTrain;
                case "ferry": return eManeuver.Ferry;
                case "keep-left": return eManeuver.KeepLeft;
                case "keep-right": return eManeuver.KeepRight;
                default: return eManeuver.Straight;
            }
        }

        /// <summary>
        /// XmlSerializer fills these public fields from child elements of the same name. Element
        /// names with no matching field are skipped.
        /// </summary>
        [XmlType(AnonymousType = true)]
        public class DirectionsResponse
        {
            public string status;

            /// <summary>
            /// Repeated &lt;route&gt; children fill the array directly, with no wrapping element;
            /// the same applies to &lt;leg&gt; and &lt;step&gt; below.
            /// </summary>
            [XmlElement("route")]
            public gmRoute[] routes;
        }


        [XmlTypeAttribute(AnonymousType = true)]
        public class gmRoute
        {
            public string summary;
            public string copyrights;

            [XmlElementAttribute("leg")]
            public gmLeg[] legs;
        }
        [XmlTypeAttribute(AnonymousType = true)]
        public class gmLeg
        {
            public string start_address;
            public string end_address;

            public gmLocation start_location;
            public gmLocation end_location;

            public gmDuration duration;
            public gmDistance distance;

            [XmlElementAttribute("step")]
            public gmStep[] steps;
        }

        [XmlTypeAttribute(AnonymousType = true)]
        public class gmStep
        {
            public string travel_mode;
            public gmLocation start_location;
            public gmLocation end_location;
            public gmPolyline polyline;
            public gmDuration duration;
            public gmDistance distance;
            public string html_instructions;
            public string maneuver;
        }


        [XmlTypeAttribute(AnonymousType = true)]
        public class gmDistance
        {
            /// <summary>
            /// Read from the &lt;value&gt; child. Summary and ResultTrack treat it as meters.
            /// </summary>
            [XmlElementAttribute("value")]
            public int meter;
        }

        [XmlTypeAttribute(AnonymousType = true)]
        public class gmDuration
        {
            [XmlElementAttribute("value")]
            public int seconds;
        }

        [XmlTypeAttribute(AnonymousType = true)]
        public class gmLocation
        {
            public double lat;
            public double lng;
        }
        [XmlTypeAttribute(AnonymousType = true)]
        public class gmPolyline
        {
            /// <summary>
            /// Encoded polyline that ResultTrack decodes with GooglePoly.DecodePolyline into the
            /// track points.
            /// </summary>
            public string points;
            public string levels;
        }
    }
}
