/*
 * Offline routing engine built on an OsmSharp routing file. Open deserializes the file once and
 * records which contracted vehicle profiles it holds; GetSupportedProfiles and GetProfile read
 * these flags. CalcRoute reduces the waypoints to stations and answers zero or one station at
 * once. Otherwise DoCalcRoute resolves every station to a RouterPoint on a background task, using
 * a static cache keyed by rounded coordinates, then calculates the route and reports through
 * StatusAction. ResultTrack and ResultDirectons lazily turn the result into trackpoints and
 * turn-by-turn waypoints, and NewLocation feeds both to DirectionsOnroad.
 */
using Math = System.Math;
using OsmSharp.Routing.Navigation.Language;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using OsmSharp.Osm;
using OsmSharp.Routing;
using OsmSharp.Routing.Navigation;
using OsmSharp.Routing.Osm.Vehicles;

using LanraVia;
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Helper;
using LanraVia.Localization;
using LanraVia.Navi.Profiles;

using static LanraVia.Db.EnumsConsts;

namespace LanraVia.Navi
{
    /// <summary>
    /// Offline Routing using Osmsharp.Routing, http://osmsharp.com/
    /// </summary>
    public class NaviOsmSharp : INavi, IDisposable
    {
        /// <summary>
        /// Holds the last calculated route. CalcRoute clears it, and it stays null until a
        /// calculation succeeds or when the preloaded-route constructor is used.
        /// </summary>
        OsmSharp.Routing.Route _osmsharpResult;
        Router _router;
        /// <summary>
        /// Holds one entry per station, in the same order as _stations. ResultDirectons uses
        /// entries 1 to Length-2 to place intermediate stops.
        /// </summary>
        RouterPoint[] _routerPoints;                                // point in data set (input)

        /// <summary>
        /// The cache is static, so all instances share it. It is replaced by an empty dictionary
        /// whenever an instance opens its file, so resolved points from a previously opened file
        /// are not reused.
        /// </summary>
        static Dictionary<string, RouterPoint> _routerpointCache = null;

        /// <summary>
        /// These flags are only valid after Open, which is why GetSupportedProfiles and DoCalcRoute
        /// call Open before reading them.
        /// </summary>
        bool _hasProfileCarFastest;
        bool _hasProfileCarOverlandFastest;
        bool _hasProfileCarShortest;
        bool _hasProfileBicycle;
        bool _hasProfilePedestrian;

        /// <summary>
        /// Holds only the stations selected by JustStations in CalcRoute. ResultDirectons maps
        /// start, intermediate and stop instructions back to entries of this list by position.
        /// </summary>
        List<RouteWaypoint> _stations;
        List<RouteWaypoint> _resultDirectons;
        Segment _resultTrack;

        /// <summary>
        /// This delegate is invoked without a null check in CalcRoute and DoCalcRoute, so it must
        /// be assigned before CalcRoute is called.
        /// </summary>
        public Action<NaviStatus> StatusAction { get; set; }
        public NaviStatus Status { get { return _status; } }
        /// <summary>
        /// CalcRoute replaces this object, so a NaviStatus reference obtained before the call no
        /// longer receives updates.
        /// </summary>
        NaviStatus _status = new NaviStatus();


        public OsmSharp.Routing.Route ResultingRoute
        {
            get { return _osmsharpResult; }
        }
        public LanraVia.Navi.Profiles.OptionFlags Engine
        {
            get { return OptionFlags.Osmsharp; }
        }

        string _qmrFile;
        Stream _stream;

        public NaviOsmSharp(string qmrfile)
        {
            _qmrFile = qmrfile;
        }

        /// <summary>
        /// Fills status, directions and track from stored data so NewLocation can work without
        /// routing. _osmsharpResult stays null here. If the route, its Summary or its Navitrack is
        /// null, this behaves like the single-argument constructor.
        /// </summary>
        public NaviOsmSharp(string qmrfile, Db.Route route, List<Db.RouteWaypoint> rwps) : this(qmrfile)
        {
            // this is for a preloaded route, avoid recalculation -> but must prepare for directions display
            if (route != null && route.Summary != null && route.Navitrack != null)
            {
                Status.ResultOk = true;
                Status.ResultSummary = route.Summary;
                ResultDirectons = rwps;
                _resultTrack = new Geo.Segment(route.Navitrack); // this has the right TotalMeters fields
            }
        }

        /// <summary>
        /// Loads the file only while no stream is held. The stream stays open until Close, so later
        /// calls reuse the loaded router.
        /// </summary>
        void Open()
        {
            if (_stream == null)
            {
                _stream = new FileStream(_qmrFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                RouterDb routerDb = RouterDb.Deserialize(_stream, RouterDbProfile.NoCache);
                _routerpointCache = new Dictionary<string, RouterPoint>();
                _router = new Router(routerDb);

                // Each flag records whether the file contains contracted data for that exact
                // vehicle profile.
                _hasProfileCarFastest = routerDb.HasContractedFor(Vehicle.Car.Fastest());
                _hasProfileCarShortest = routerDb.HasContractedFor(Vehicle.Car.Shortest());
                _hasProfileCarOverlandFastest = routerDb.HasContractedFor(Vehicle.CarOverland.Fastest());
                _hasProfileBicycle = routerDb.HasContractedFor(new Bicycle().Balanced());
                _hasProfilePedestrian = routerDb.HasContractedFor(Vehicle.Pedestrian.Fastest());
            }
        }

        /// <summary>
        /// After Close, the next Open reads the file again and also resets the shared resolve
        /// cache.
        /// </summary>
        void Close()
        {
            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }
        }

        /// <summary>
        /// Car-fastest and car-overland-fastest both map to one Car|Overland profile, while
        /// shortest gets its own entry. The list is empty when the file holds none of these
        /// profiles.
        /// </summary>
        public List<Navi.Profiles.Profile> GetSupportedProfiles()
        {
            Open();
            var result = new List<Navi.Profiles.Profile>();

            if (_hasProfileCarFastest || _hasProfileCarOverlandFastest)
            {
                result.Add(new Navi.Profiles.Profile(Engine | OptionFlags.Car | OptionFlags.Overland));
            }
            if (_hasProfileCarShortest)
            {
                result.Add(new Navi.Profiles.Profile(Engine | OptionFlags.Car | OptionFlags.Shortest));
            }
            if (_hasProfilePedestrian)
            {
                result.Add(new Navi.Profiles.Profile(Engine | OptionFlags.Pedestrian));
            }
            if (_hasProfileBicycle)
            {
                result.Add(new Navi.Profiles.Profile(Engine | OptionFlags.Bicycle));
            }

            return result;
        }
        /// <summary>
        /// This engine offers no extra options, so the list is always empty.
        /// </summary>
        public List<MoreOptionFlags> GetSupportedOptions(Profile profile)
        {
            var result = new List<MoreOptionFlags>();
            return result;
        }

        /// <summary>
        /// Pedestrian is checked first, then Bicycle, then Car/Overland. Within the car branch,
        /// Shortest wins over Overland. For example, Car|Overland on a file with only overland data
        /// yields CarOverland.Fastest.
        /// </summary>
        private OsmSharp.Routing.Profiles.Profile GetProfile(Profile profile)
        {
            OsmSharp.Routing.Profiles.Profile osmsharpProfile = null;
            string error = string.Empty;
            string format = "Profile {0} not found in current local routing file";

            // check for common type
            bool isPedestrian = profile.HasFlag(OptionFlags.Pedestrian);
            bool isBicycle = profile.HasFlag(OptionFlags.Bicycle);
            bool isCarfastest = profile.HasFlag(OptionFlags.Car);
            bool isCarFastest2 = profile.HasFlag(OptionFlags.Overland);
            bool isCarShortest = profile.HasFlag(OptionFlags.Shortest);

            if (isPedestrian)
            {
                if (_hasProfilePedestrian)
                {
                    osmsharpProfile = Vehicle.Pedestrian.Fastest();
                }
                else
                {
                    error = string.Format(format, "Pedestrian");
                }
            }
            else if (isBicycle)
            {
                if (_hasProfileBicycle)
                {
                    osmsharpProfile = new Bicycle().Balanced();
                }
                else
                {
                    error = string.Format(format, "Bicycle");
                }
            }
            else if (isCarfastest || isCarFastest2)
            {
                if (isCarShortest)
                {
                    if (_hasProfileCarShortest)
                    {
                        osmsharpProfile = Vehicle.Car.Shortest();
                    }
                    else
                    {
                        error = string.Format(format, "Car.Shortest");
                    }
                }
                else if (isCarFastest2)
                {
                    if (_hasProfileCarFastest)
                    {
                        osmsharpProfile = Vehicle.Car.Fastest();
                    }
                    else if (_hasProfileCarOverlandFastest)
                    {
                        osmsharpProfile = Vehicle.CarOverland.Fastest();
                    }
                    else
                    {
                        error = string.Format(format, "Car.Fastest");
                    }
                }
            }

            if (osmsharpProfile == null)
            {
                // DoCalcRoute catches this exception and shows its message as the result summary.
                throw new Exception(error);
            }
            return osmsharpProfile;
        }

        /// <summary>
        /// calculate a route
        /// </summary>
        /// <param name="rwps">Routewaypoints including possibly preset waypoints in-between</param>
        /// <param name="profile">e.g. bicyle</param>
        public void CalcRoute(List<RouteWaypoint> rwps, Profile profile)
        {
            // The cached results are cleared so the lazy properties rebuild from the new route.
            // _directions is cleared so the next NewLocation creates a fresh DirectionsOnroad.
            _resultDirectons = null;
            _resultTrack = null;
            _directions = null;
            _osmsharpResult = null;

            _status = new NaviStatus() { ResultOk = false };
            _stations = rwps.JustStations();
            // With no stations, the result is reported as successful with an empty text and no
            // routing is done.
            if (_stations.Count == 0)
            {
                Status.ResultSummary = AppResources.TextEmpty;
                Status.ResultOk = true;
                StatusAction(Status);
                return;
            }
            else if (_stations.Count == 1)      // if on station only just zoom to it
            {
                Status.ResultSummary = DbHelper.CountRecords((eDatatypes.Waypoint), _stations.Count); // station only
                Status.ResultOk = true;
                StatusAction(Status);
                return;
            }

            // DoCalcRoute is async void and yields at its first await, so CalcRoute returns before
            // routing finishes. The outcome arrives later through StatusAction.
            Status.IsBusy = true;
            Status.ResultSummary = string.Format(AppResources.NaviCalculating, _stations.Count.ToString(), ""); //no serial no -> new routing
            StatusAction(Status);
            DoCalcRoute(_stations, profile);
        }

        /// <summary>
        /// Every exception from the task surfaces at the await and lands in one of the catches. The
        /// finally block always clears IsBusy and reports status, including after an early return
        /// for an unresolved point, in which case ResultOk stays false.
        /// </summary>
        async void DoCalcRoute(List<RouteWaypoint> rwps, Profile profile)
        {
            try
            {
                await Task.Run(() =>
                {
                    Open();
                    var osmsharpProfile = GetProfile(profile);

                    // Each point is first resolved within 60 m, and only on failure within 5000 m.
                    float[] resolveTries = { 60f, 5000f };    //maximal search distance from point
                    _routerPoints = new RouterPoint[rwps.Count];
                    for (int n = 0; n < rwps.Count; n++)
                    {
                        // Coordinates are formatted with five decimals, so points that round to
                        // the same key share one cached RouterPoint.
                        var key = rwps[n].Lat.ToString("F5") + " " + rwps[n].Lon.ToString("F5");

                        // Resolve cache
                        if (!_routerpointCache.ContainsKey(key))
                        {
                            Result<RouterPoint> rpResult = null;
                            // The loop stops at the first success. If both tries fail, rpResult
                            // holds the error from the 5000 m attempt.
                            for (int i = 0; i < resolveTries.Length; i++)   // -> tries: 60m, 5000m
                            {
                                var ms = new MeasureElapsedTime();
                                rpResult = _router.TryResolve(osmsharpProfile, (float)rwps[n].Lat, (float)rwps[n].Lon, resolveTries[i]);
                                ms.PrintElapsed("Resolve time " + key + "  " + !rpResult.IsError + "  " + resolveTries[i].ToString());
                                if (!rpResult.IsError)
                                {
                                    _routerpointCache.Add(key, rpResult.Value);
                                    break;
                                }
                            }
                            if (rpResult.IsError)
                            {
                                Status.ResultSummary = "Can't resolve point " + n.ToString() + " (" + key + ")";
                                // This returns from the lambda only. The summary set above is then
                                // reported by the finally block with ResultOk still false.
                                return;
                            }
                        }
                        _routerPoints[n] = _routerpointCache[key];
                    }

                    var ms2 = new MeasureElapsedTime();
                    // The route passes through all router points in station order.
                    _osmsharpResult = _router.Calculate(osmsharpProfile, _routerPoints);
                    ms2.PrintElapsed("Calculate route");

                    Status.IsBusy = false;
                    Status.ResultOk = true;
                    // Reading Summary also builds ResultDirectons, so the directions are generated
                    // on the background task.
                    Status.ResultSummary = Summary;
                });
            }
            catch (OsmSharp.Routing.Exceptions.RouteNotFoundException ex)
            {
                Status.Error = ex;
                Status.ResultSummary = "No route found, try other points";
            }
            catch (Exception ex)
            {
                Status.Error = ex;
                Status.ResultSummary = ex.Message;
            }
            finally
            {
                Status.IsBusy = false;
                StatusAction(Status);
            }
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Builds the text from total distance, total duration and segment count. When the total
        /// distance is 0, it uses the last segment's Distance and Time instead, which ResultTrack
        /// also treats as running totals. Seconds are truncated to whole seconds.
        /// </summary>
        private string Summary
        {
            get
            {
                if (_osmsharpResult != null)
                {
                    var directions = this.ResultDirectons;

                    double meters = _osmsharpResult.TotalDistance;
                    double seconds = _osmsharpResult.TotalTime;

                    if (meters == 0)
                    {
                        int lastSegment = _osmsharpResult.Segments.Count - 1;
                        meters = _osmsharpResult.Segments[lastSegment].Distance;
                        seconds = _osmsharpResult.Segments[lastSegment].Time;
                    }

                    return string.Format(LanraVia.Localization.AppResources.TextRouteSummary + "\n", Units.ToStringDist(meters), Units.ToStringDuration(new TimeSpan(0, 0, (int)seconds)), _osmsharpResult.Segments.Count); // \n is used to distinct for the footer
                }
                else
                {
                    return "no route";
                }
            }
        }

        /// <summary>
        /// track
        /// </summary>
        public Segment ResultTrack
        {
            // Built once and then cached: one trackpoint per route segment with cumulative meters
            // and seconds. With no route but a single station, the track holds only that station.
            get
            {
                if (_resultTrack == null)
                {
                    _resultTrack = new Segment();
                    if (_osmsharpResult != null)
                    {
                        foreach (RouteSegment seg in _osmsharpResult.Segments)
                        {
                            _resultTrack.Add(new Db.Trackpoint() { Lat = seg.Latitude, Lon = seg.Longitude, TotalMeters = seg.Distance, TotalSeconds = seg.Time });
                        }
                    }
                    else if (_stations.Count == 1)
                    {
                        _resultTrack.Add(_stations[0]);
                    }
                }
                return _resultTrack;
            }
            set
            {
                _resultTrack = value;
            }
        }

        /// <summary>
        /// directions
        /// </summary>
        public List<RouteWaypoint> ResultDirectons
        {
            // Built once from the route. The generator's instructions are extended with
            // intermediate stops, and each instruction becomes a RouteWaypoint carrying cumulative
            // distance, time, maneuver and text.
            get
            {
                if (_resultDirectons == null)
                {
                    _resultDirectons = new List<RouteWaypoint>();
                    try
                    {
                        if (_osmsharpResult != null)
                        {
                            ILanguageReference lang;
                            // The language reference determines the instruction text, which
                            // GetManeuver later searches in both English and German.
                            if (LanraVia.HelperX.IsGerman)
                                lang = new OsmSharp.Routing.Navigation.Language.GermanLanguageReference();
                            else
                                lang = new DefaultLanguageReference();

                            var generator = new OsmSharp.Routing.Navigation.Osm.InstructionCarGenerator(_osmsharpResult, lang);
                            generator.Run();
                            var instructions = generator.Instructions;

                            // inject stations in instructions in segments after _routerPoints
                            int segmentOfLastInjectedStation = 1;
                            // For each intermediate station, this finds the nearest route segment,
                            // searching forward from the previous station's segment and excluding
                            // the last segment. It then inserts a stop before the first
                            // instruction after the start whose Segment is at or beyond that
                            // index. For example, with a station nearest segment 40 and
                            // instructions at segments 0, 12, 45 and 99, the stop goes in before
                            // the instruction at 45.
                            for (int n = 1; n < _routerPoints.Length - 1; n++) //skip first and last
                            {
                                RouterPoint rp = _routerPoints[n];
                                double minimalDistance = double.MaxValue;
                                int minimalIndex = 0;
                                for (int i = segmentOfLastInjectedStation; i < _osmsharpResult.Segments.Count - 1; i++)
                                {
                                    var segment = _osmsharpResult.Segments[i];
                                    var meters = Geo.Calculations.CalcDistanceMeter(rp.Latitude, rp.Longitude, segment.Latitude, segment.Longitude);
                                    if (meters < minimalDistance)
                                    {
                                        minimalDistance = meters;
                                        minimalIndex = i;
                                    }
                                }
                                // Index 0 means no segment was closer than MaxValue, for example
                                // when the search range is empty, so nothing is inserted.
                                if (minimalIndex > 0)
                                {
                                    for (int i = 1; i < instructions.Count; i++)
                                    {
                                        if (instructions[i].Segment >= minimalIndex)
                                        {
                                            var instruction = new Instruction() { Segment = minimalIndex, Text = _stations[n].Name, Type = "intermediatestop" };
                                            instructions.Insert(i, instruction);
                                            break;
                                        }
                                    }
                                    // The next search starts at this segment, which keeps stops in
                                    // route order even if the route passes near a later station
                                    // earlier.
                                    segmentOfLastInjectedStation = minimalIndex;
                                }
                            }

                            // stationNo counts injected stops to pick the matching station, so the
                            // stops must appear in station order. "stop" always maps to the last
                            // station.
                            int stationNo = 0;
                            foreach (var instr in instructions)
                            {
                                var segment = _osmsharpResult.Segments[instr.Segment];
                                RouteWaypoint rpt;
                                switch (instr.Type)
                                {
                                    case "start":
                                        stationNo = 0; //reset just in case
                                        rpt = _stations[stationNo];
                                        break;
                                    case "intermediatestop":
                                        stationNo++;
                                        rpt = _stations[stationNo];
                                        break;
                                    case "stop":
                                        stationNo = _stations.Count - 1;
                                        rpt = _stations[stationNo];
                                        break;
                                    default:
                                        // Every other instruction becomes a new waypoint at the
                                        // segment position, with IdParent set to the segment
                                        // index.
                                        rpt = new RouteWaypoint() { Lat = segment.Latitude, Lon = segment.Longitude, Flags = 0, IdParent = instr.Segment };
                                        rpt.Flags = (int)WayPointFormatFlags.UserInfo;
                                        break;
                                }
                                // The segment's Distance and Time are cumulative, so each waypoint
                                // carries totals from the route start.
                                rpt.TotalMeters = segment.Distance;
                                rpt.TotalSeconds = segment.Time;
                                rpt.Maneuver = (int)GetManeuver(instr);
                                rpt.Info = instr.Text;
                                _resultDirectons.Add(rpt);
                            }
                        }
                        else
                        {
                            if (_stations.Count == 1)
                                _resultDirectons.Add(_stations[0]);
                        }
                    }
                    catch (Exception ex)
                    { }
                }
                return _resultDirectons;
            }
            set
            {
                _resultDirectons = value;
            }
        }

        /// <summary>
        /// Maps instruction types to maneuvers. Turn instructions are classified by searching their
        /// text for English or German direction words.
        /// </summary>
        eManeuver GetManeuver(Instruction instr)
        {
            switch (instr.Type)
            {
                case "start":
                    return eManeuver.Start;
                case "intermediatestop":
                    return eManeuver.Via;
                case "stop":
                    return eManeuver.Destination;
                case "roundabout":
                    return eManeuver.TrafficCircle;    // one maneuver for all kind of exits
                case "turn":
                    // The "slightly" forms are tested before plain left and right, because
                    // "slightlyleft" also contains "left" and "halb links" also contains "links".
                    if (instr.Text.ContainsCaseInvariant("slightlyleft") || instr.Text.ContainsCaseInvariant("halb links"))
                        return eManeuver.NameChange;
                    else if (instr.Text.ContainsCaseInvariant("slightlyright") || instr.Text.ContainsCaseInvariant("halb rechts"))
                        return eManeuver.KeepStraight;
                    else if (instr.Text.ContainsCaseInvariant("left") || instr.Text.ContainsCaseInvariant("links"))
                        return eManeuver.LeftTurn;
                    else if (instr.Text.ContainsCaseInvariant("right") || instr.Text.ContainsCaseInvariant("rechts"))
                        return eManeuver.RightTurn;
                    else
                        return eManeuver.Default; // undefined "going straight on";
            }
            // Instruction types not listed above fall back to the default maneuver.
            return eManeuver.Default;
        }

        /// <summary>
        /// This is created lazily on the first NewLocation after a successful result and is cleared
        /// by CalcRoute.
        /// </summary>
        IDirections _directions;
        /// <summary>
        /// The position is only forwarded to the directions while the last result is OK.
        /// locationaction is called in every case, with the current status.
        /// </summary>
        public void NewLocation(Coordinate newlocation, Action<NaviStatus> locationaction)
        {
            if (Status.ResultOk)
            {
                if (_directions == null)
                    _directions = new DirectionsOnroad(ResultTrack, ResultDirectons, Status);
                _directions.NewLocation(newlocation);
            }
            locationaction(Status);
        }
    }
}
