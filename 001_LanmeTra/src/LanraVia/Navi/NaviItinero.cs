/*
 * Routes between waypoints with the Itinero library over a routing file that is opened on demand,
 * and turns the result into a track and a list of direction waypoints. Open deserializes the file
 * and records which vehicle profiles it supports. GetSupportedProfiles and GetProfile map the
 * app's option flags onto those Itinero profiles. CalcRoute or CalcRouteAsync resets earlier
 * results, handles the cases of zero or one station, and otherwise calls DoCalcRoute, which snaps
 * each station to the network and calculates the route. ResultTrack and ResultDirectons convert
 * the route lazily on first read, and NewLocation feeds live positions to a DirectionsOnroad built
 * from them.
 */
using Itinero;
using Itinero.Navigation.Instructions;
using Itinero.Navigation.Language;
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Helper;
using LanraVia.Localization;
using LanraVia.Navi.Profiles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace LanraVia.Navi
{
    public class NaviItinero : INavi, IDisposable
    {
        /// <summary>
        /// Created by Open and kept with _router while the stream stays open; Close disposes the
        /// stream but leaves these references in place.
        /// </summary>
        RouterDb _routerDb;
        Router _router;
        Itinero.Route _calculatedRoute;
        /// <summary>
        /// The stations of the current request, filtered by JustStations; ResultDirectons indexes
        /// into this list to attach start, intermediate and stop instructions.
        /// </summary>
        List<RouteWaypoint> _stations;
        List<RouteWaypoint> _resultDirectons;
        Segment _resultTrack;
        /// <summary>
        /// Built by NewLocation on the first position after a successful result, and set back to
        /// null by each new calculation so that the next route gets a fresh instance.
        /// </summary>
        IDirections _directions;
        /// <summary>
        /// Replaced by a new object on every calculation, so a caller that kept the old reference
        /// does not see later results.
        /// </summary>
        NaviStatus _status = new NaviStatus();
        RouterPoint[] _routerPoints;
        /// <summary>
        /// Set by Open from the contracted profiles and vehicles found in the routing file. They
        /// decide both the profiles offered and the fallbacks chosen in GetProfile.
        /// </summary>
        bool _hasProfileCarFastest = false;
        bool _hasProfileCarOverlandFastest = false;
        bool _hasProfileCarShortest = false;
        bool _hasProfileBicycleBalanced = false;
        bool _hasProfilePedestrian = false;
        bool _hasProfileCarT4AOffroadFastest = false;
        bool _hasProfileCarT4AOffroadShortest = false;
        bool _hasProfileCarT4AStreetFastest = false;
        bool _hasProfileCarT4AStreetShortest = false;

        /// <summary>
        /// Looked up by name in the routing file, and null when the file does not define them; the
        /// T4A flags follow from whether each one is null.
        /// </summary>
        Itinero.Profiles.Vehicle _t4a_car_4x4;
        Itinero.Profiles.Vehicle _t4a_car;

        Itinero.Profiles.Profile _itineroProfile;
        string _qmrFile;
        Stream _stream;


        /// <summary>
        /// The points used for routing. Match these with the input points to see where the points were resolved.
        /// </summary>
        public RouterPoint[] ResolvedPoints { get { return _routerPoints; } }
        public Action<NaviStatus> StatusAction { get; set; }
        public NaviStatus Status { get { return _status; } }

        public Itinero.Route ResultingRoute { get { return _calculatedRoute; } }

        public OptionFlags Engine { get { return OptionFlags.EngineItinero; } }

        public NaviItinero(string qmrfile)
        {
            _qmrFile = qmrfile;
        }
        /// <summary>
        /// Restores a result that was already stored without recalculating. It only marks the
        /// status as successful when the route has a summary and a navigation track; otherwise the
        /// instance stays empty, as it would after the plain constructor.
        /// </summary>
        public NaviItinero(string qmrfile, LanraVia.Db.Route route, List<RouteWaypoint> rwps)
            : this(qmrfile)
        {
            if (route != null && !string.IsNullOrEmpty(route.Summary) && route.Navitrack != null)
            {
                _status.ResultOk = true;
                _status.ResultSummary = route.Summary;
                // Goes through the property setter, so ResultDirectons returns this list as it is
                // and never regenerates it from an Itinero route.
                ResultDirectons = rwps;
                _resultTrack = new Segment(route.Navitrack);
            }
        }

        /// <summary>
        /// Does nothing when a stream is already open, the path is empty or the file is missing, so
        /// repeated calls reuse one router. In those last two cases _router stays null and the next
        /// routing call fails later.
        /// </summary>
        void Open()
        {
            if (_stream == null && !string.IsNullOrEmpty(_qmrFile) && File.Exists(_qmrFile))
            {
                try
                {
                    // FileShare.Read lets other readers open the same routing file at the same
                    // time. The stream stays open because the router database was deserialized
                    // from it with RouterDbProfile.NoCache.
                    _stream = new FileStream(_qmrFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                    _routerDb = RouterDb.Deserialize(_stream, RouterDbProfile.NoCache);
                    _router = new Router(_routerDb);
                    _hasProfileCarFastest = _routerDb.HasContractedFor(Itinero.Osm.Vehicles.Vehicle.Car.Fastest());
                    _hasProfileCarShortest = _routerDb.HasContractedFor(Itinero.Osm.Vehicles.Vehicle.Car.Shortest());
                    _hasProfileBicycleBalanced = _routerDb.HasContractedFor(Itinero.Osm.Vehicles.Vehicle.Bicycle.Profile("balanced"));
                    _hasProfilePedestrian = _routerDb.HasContractedFor(Itinero.Osm.Vehicles.Vehicle.Pedestrian.Fastest());

                    _t4a_car_4x4 = _routerDb.GetVehicle("t4a.car.4x4");
                    _t4a_car = _routerDb.GetVehicle("t4a.car");

                    // Both the fastest and the shortest flag depend only on whether the vehicle
                    // exists, so a T4A vehicle always offers both modes.
                    _hasProfileCarT4AOffroadFastest = _t4a_car_4x4 != null;
                    _hasProfileCarT4AOffroadShortest = _t4a_car_4x4 != null;

                    _hasProfileCarT4AStreetFastest = _t4a_car != null;
                    _hasProfileCarT4AStreetShortest = _t4a_car != null;
                }
                catch(Exception)
                { 
                    _stream?.Dispose();
                    throw;
                }
            }

        }
        /// <summary>
        /// After Close, _stream is null, so the next Open deserializes the file again.
        /// </summary>
        public void Close()
        {
            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }

        }

        /// <summary>
        /// Only passes positions to the directions helper when a result exists. It calls
        /// locationaction in every case, so the caller also receives the status when no route is
        /// available.
        /// </summary>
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

        /// <summary>
        /// Opens the routing file first, because the availability flags are only filled in by Open.
        /// The T4A street vehicle appears as the generic Car profiles, so users see Car options
        /// even in a file that has only that vehicle.
        /// </summary>
        public List<Profile> GetSupportedProfiles()
        {
            Open();

            var result = new List<Profile>();

            if (_hasProfileCarFastest || _hasProfileCarOverlandFastest || _hasProfileCarT4AStreetFastest)
                result.Add(new Profile(Engine | OptionFlags.Car | OptionFlags.Fastest));
            if (_hasProfileCarShortest || _hasProfileCarT4AStreetShortest)
                result.Add(new Profile(Engine | OptionFlags.Car | OptionFlags.Shortest));
            if (_hasProfilePedestrian)
                result.Add(new Profile(Engine | OptionFlags.Foot));
            if (_hasProfileBicycleBalanced)
                result.Add(new Profile(Engine | OptionFlags.Bicycle));

            if (_hasProfileCarT4AOffroadFastest)
                result.Add(new Profile(Engine | OptionFlags.CarT4AOffroad | OptionFlags.Fastest));
            if (_hasProfileCarT4AOffroadShortest)
                result.Add(new Profile(Engine | OptionFlags.CarT4AOffroad | OptionFlags.Shortest));
            return result;
        }

        /// <summary>
        /// This engine offers no extra options for any profile.
        /// </summary>
        public List<MoreOptionFlags> GetSupportedOptions(Profile profile)
        {
            return new List<MoreOptionFlags>();
        }

        /// <summary>
        /// Picks the first matching mode in the order Foot, Bicycle, Car, CarT4AOffroad. For Car,
        /// Shortest is checked before Fastest, and the standard car profile is preferred over the
        /// T4A street vehicle.
        /// </summary>
        Itinero.Profiles.Profile GetProfile(Profile profile)
        {
            Itinero.Profiles.Profile result = null;
            var f_foot = profile.HasFlag(OptionFlags.Foot);
            var f_bicycle = profile.HasFlag(OptionFlags.Bicycle);
            var f_car = profile.HasFlag(OptionFlags.Car);
            var f_cart4Aoffroad = profile.HasFlag(OptionFlags.CarT4AOffroad);
            var fastest = profile.HasFlag(OptionFlags.Fastest);
            var shortest = profile.HasFlag(OptionFlags.Shortest);

            if (f_foot)
            {
                if (_hasProfilePedestrian)
                    result = Itinero.Osm.Vehicles.Vehicle.Pedestrian.Fastest();
            }
            else if (f_bicycle)
            {
                if (_hasProfileBicycleBalanced)
                    result = Itinero.Osm.Vehicles.Vehicle.Bicycle.Profile("balanced");
            }
            else if (f_car)
            {
                // Example: with Car and Shortest set, a file that has no contracted Car.Shortest
                // but does define "t4a.car" resolves to _t4a_car.Shortest().
                if (shortest)
                {
                    if (_hasProfileCarShortest)
                        result = Itinero.Osm.Vehicles.Vehicle.Car.Shortest();
                    else if (_hasProfileCarT4AStreetShortest)
                        result = _t4a_car.Shortest();
                }
                else if (fastest)
                {
                    if (_hasProfileCarFastest)
                        result = Itinero.Osm.Vehicles.Vehicle.Car.Fastest();
                    else if (_hasProfileCarT4AStreetFastest)
                        result = _t4a_car.Fastest();
                }
            }
            else if (f_cart4Aoffroad)
            {
                if (shortest)
                {
                    if (_hasProfileCarT4AOffroadShortest)
                        result = _t4a_car_4x4.Shortest();
                }
                else if (fastest)
                if (_hasProfileCarT4AOffroadFastest)
                    result = _t4a_car_4x4.Fastest();
            }
            // Reached when no flag matched, when neither Fastest nor Shortest was set for a car
            // mode, or when the routing file lacks the profile. DoCalcRoute catches the exception
            // and reports its message in the status.
            if (result==null)
                throw new Exception("Profile " + profile.ToString() + " not found in current local routing file");
            return result;
        }
        /// <summary>
        /// Reports each outcome through StatusAction. With zero or one station it finishes at once
        /// with ResultOk true and no routing; otherwise it publishes a busy status before
        /// DoCalcRoute runs.
        /// </summary>
        public void CalcRoute(List<RouteWaypoint> rwps, Profile profile)
        {
            // Clears every cached result first, so the lazy ResultTrack and ResultDirectons
            // getters rebuild from the new route rather than returning the old one.
            _resultDirectons = null;
            _resultTrack = null;
            _directions = null;
            _calculatedRoute = null;

            _status = new NaviStatus() { ResultOk = false };
            _stations = rwps.JustStations();

            if (_stations.Count == 0)
            {
                _status.ResultSummary = AppResources.TextEmpty;
                _status.ResultOk = true;
                StatusAction(_status);
                return;
            }
            if (_stations.Count == 1)
            {
                // A single station cannot form a route, so the summary is just the record count
                // and CountPoints is 1.
                _status.ResultSummary = DbHelper.CountRecords(EnumsConsts.eDatatypes.Station, _stations.Count);
                _status.ResultOk = true;
                _status.CountPoints = 1;
                StatusAction(_status);
                return;
            }
            _status.IsBusy = true;
            _status.ResultSummary = string.Format(AppResources.NaviCalculating, _stations.Count.ToString(), "");
            StatusAction(_status);

            DoCalcRoute(_stations, profile);
        }

        /// <summary>
        /// Unlike CalcRoute, this returns the status for zero or one station and does not raise
        /// StatusAction. For longer routes it reports start progress and then either takes the
        /// quick offroad path or waits for DoCalcRoute to finish.
        /// </summary>
        public async Task<NaviStatus> CalcRouteAsync(List<RouteWaypoint> rwps, Profile profile, ReportProgressDelegate progress)
        {
            _resultDirectons = null;
            _resultTrack = null;
            _directions = null;
            _calculatedRoute = null;

            _status = new Navi.NaviStatus() { ResultOk = false };

            _stations = rwps.JustStations();

            if (_stations.Count == 0)
            {
                _status.ResultSummary = AppResources.TextEmpty;
                _status.ResultOk = true;
                return _status;
            }
            if (_stations.Count == 1)
            {
                _status.ResultSummary = DbHelper.CountRecords(EnumsConsts.eDatatypes.Station, _stations.Count);
                _status.ResultOk = true;
                _status.CountPoints = 1;
                return _status;
            }

            _status.IsBusy = true;

            progress(string.Format(AppResources.NaviCalculating, _stations.Count.ToString(), "QMR"), eReportStatus.Start, 0);


            if (profile.QuickCalc)
                NaviOffroad.QuickCalc(rwps, profile, progress, ref _status, ref _resultDirectons, ref _resultTrack);
            else
                await DoCalcRoute(_stations, profile);
            return _status;
        }

        /// <summary>
        /// The resolving and routing run on a worker thread. Every outcome, whether success, failed
        /// snapping or an exception, ends in the finally block, which clears IsBusy and raises
        /// StatusAction once.
        /// </summary>
        async Task DoCalcRoute(List<RouteWaypoint> rwps, Profile profile)
        {
            try
            {
                Open();
                _itineroProfile = GetProfile(profile);

                await Task.Run(() =>
                {
                    // Search radii in metres, tried in increasing order: a station is snapped to
                    // the nearest road within 60 m first, and only when that fails is the search
                    // widened to 5 km, 50 km and finally 200 km.
                    var distances = new float[] { 60, 5000, 50000, 200000 };

                    _routerPoints = new RouterPoint[rwps.Count];
                    for (int i = 0; i < rwps.Count; i++)
                    {
                        Result<RouterPoint> resolved = null;
                        for (int k = 0; k < distances.Length; k++)
                        {
                            resolved = _router.TryResolve(_itineroProfile, (float)rwps[i].Lat, (float)rwps[i].Lon, distances[k]);
                            if (!resolved.IsError)
                            {
                                _routerPoints[i] = resolved.Value;
                                break;
                            }
                        }
                        // If a station cannot be snapped even at 200 km, the lambda returns with
                        // ResultOk still false and a summary that names the failing index and
                        // coordinate, for example station 2. No route is calculated.
                        if (resolved.IsError)
                        {
                            _status.ResultSummary = resolved.ErrorMessage + " " + i.ToString() + " (" + rwps[i].Coordinate.ToString5() + ")";
                            return;
                        }

                    }

                    var tm = new MeasureElapsedTime();

                    // Calculate receives the stations in their list order, so the route visits
                    // them in that order.
                    _calculatedRoute = _router.Calculate(_itineroProfile, _routerPoints);
                    tm.PrintElapsed("Calculate route");

                    _status.IsBusy = false;
                    _status.ResultOk = true;
                    _status.ResultSummary = Summary;
                });

                return;
            }
            catch (Itinero.Exceptions.RouteNotFoundException ex)
            {
                _status.Error = ex;
                _status.ResultSummary = $"No route found for these points and vehicle:\n{_itineroProfile.FullName}\n{RouterPointsInfo}";
                return;
            }
            catch (Exception ex)
            {
                _status.Error = ex;
                _status.ResultSummary = ex.Message;
                return;
            }
            finally
            {
                _status.IsBusy = false;
                StatusAction?.Invoke(_status);
            }
        }
        /// <summary>
        /// Builds a newline-separated text from every resolved router point; it is used only in the
        /// route-not-found message.
        /// </summary>
        string RouterPointsInfo
        {
            get
            {
                string msg = "";
                foreach (var rp in _routerPoints)
                    HelperX.AddToString(ref msg, "\n", rp.ToString());
                return msg;
            }
        }

        /// <summary>
        /// Reading this property also writes the length, duration and point count into _status, so
        /// DoCalcRoute reads it at the end to fill in both the numbers and the summary text.
        /// </summary>
        string Summary
        {
            get
            {
                if (_calculatedRoute != null)
                {
                    _status.LengthMeters = _calculatedRoute.TotalDistance;
                    _status.DurationSeconds = _calculatedRoute.TotalTime;
                    _status.CountPoints = _calculatedRoute.Stops.Count();

                    // The template from TextRouteSummary receives distance, duration and stop
                    // count as arguments 0 to 2, and argument 3 is appended in parentheses.
                    return string.Format(
                        AppResources.TextRouteSummary + " ({3})",
                        Units.ToStringDist(_status.LengthMeters),
                        Units.ToStringDuration(TimeSpan.FromSeconds(_status.DurationSeconds)),
                        _calculatedRoute.Stops.Count(),
                        _status.CountPoints);
                }
                return "no route";
            }
        }

        /// <summary>
        /// Convert Itinero.Route.Shape to Segment
        /// </summary>
        public Segment ResultTrack
        {
            // Converts the route shape into a Segment only on the first read after a calculation
            // and caches it. With no route and nothing stored it returns a new empty Segment each
            // time, without caching it.
            get
            {
                if (_resultTrack == null && _calculatedRoute != null)
                {
                    _resultTrack = new Segment();

                    for (int i = 0; i < _calculatedRoute.Shape.Length; i++)
                    {
                        var c = _calculatedRoute.Shape[i];
                        _resultTrack.Add(new Trackpoint() { Lat = c.Latitude, Lon = c.Longitude });
                    }
                }
                return _resultTrack ?? new Segment();
            }
            set { _resultTrack = value; }
        }
        public Segment ResultTrack_0
        {
            get
            {
                if (_resultTrack == null)
                {
                    _resultTrack = new Segment();

                    if (_calculatedRoute != null)
                    {
                        for (int i = 0; i < _calculatedRoute.Shape.Length; i++)
                        {
                            var c = _calculatedRoute.Shape[i];
                            _resultTrack.Add(new Trackpoint() { Lat = c.Latitude, Lon = c.Longitude });
                        }
                    }
                    else if (_stations?.Count == 1)
                    {
                        _resultTrack.Add(_stations[0]);
                    }
                }
                return _resultTrack;
            }
            set { _resultTrack = value; }
        }


        /// <summary>
        /// Convert Itinero instructions to direction waypoints
        /// </summary>
        public List<RouteWaypoint> ResultDirectons
        {
            get
            {
                // Generated once and cached. It stays an empty list when there is no route and not
                // exactly one station, and it may be partial if an exception is thrown part way
                // through.
                if (_resultDirectons == null)
                {
                    _resultDirectons = new List<RouteWaypoint>();

                    try
                    {
                        if (_calculatedRoute != null)
                        {
                            ILanguageReference reference = new DefaultLanguageReference();
                            if (HelperX.IsGerman)
                                reference = new GermanLanguageReference();

                            IList<Instruction> instr = _calculatedRoute.GenerateInstructions(reference);

                            int istat = 0;
                            int icount = 0;

                            //Itinero provides no instructions with Stops
                            //=> insert in the middle of the list
                            for (int i = 1; i < _stations.Count - 1; i++)
                            {
                                var shape = _calculatedRoute.Stops[i].Shape;
                                var shape_instr = instr.First(x => x.Shape > shape);
                                int insert_pos = instr.IndexOf(shape_instr);
                                instr.Insert(insert_pos, new Instruction() { Type = "intermediatestop", Shape = shape, Text = "Station" });
                            }

                            foreach (var instruction in instr)
                            {
                                // The coordinate at the instruction's shape index gives the
                                // position of a plain turn waypoint.
                                var by = _calculatedRoute.Shape[instruction.Shape];

                                // The first shape meta entry at or after the instruction's shape
                                // index supplies the cumulative distance and time.
                                var meta = _calculatedRoute.ShapeMeta.FirstOrDefault(s => s.Shape >= instruction.Shape);
                                var attribs = meta.Attributes.ToList();

                                RouteWaypoint directon;
                                // Start, stop and intermediate stops reuse the station waypoint
                                // objects from _stations and update them in place. istat counts
                                // intermediate stops in order, which relies on the inserted stops
                                // appearing in route order.
                                if (instruction.Type == "start")
                                {
                                    istat = 0;
                                    directon = _stations[istat];
                                }
                                else if (instruction.Type == "stop")
                                {
                                    istat = _stations.Count - 1;
                                    directon = _stations[istat];
                                }
                                else if (instruction.Type == "intermediatestop")
                                {
                                    istat++;
                                    directon = _stations[istat];
                                }
                                else
                                {
                                    // IdParent keeps the shape index, which links the waypoint
                                    // back to its position on the route geometry.
                                    directon = new RouteWaypoint()
                                    {
                                        Lat = by.Latitude,
                                        Lon = by.Longitude,
                                        Flags = (int)EnumsConsts.eStationFlags.NaviDirection,
                                        IdParent = instruction.Shape
                                    };
                                }

                                // Distance and time come from the shape meta entry found above, so
                                // they are totals from the route start rather than values for one
                                // leg.
                                directon.TotalMeters = meta.Distance;
                                directon.TotalSeconds = meta.Time;
                                directon.Maneuver = (int)GetManeuver(instruction);
                                directon.Info = instruction.Text;

                                _resultDirectons.Add(directon);
                                icount++;
                            }
                        }
                        else
                        {
                            if (_stations?.Count == 1)
                            {
                                _resultDirectons.Add(_stations[0]);
                            }
                        }

                    }// try
                    catch (Exception)
                    {

                    }

                }
                return _resultDirectons;
            }
            set { _resultDirectons = value; }
        }

        /// <summary>
        /// Maps Itinero instruction types to maneuvers. For turns the text is searched in English
        /// and German, because the language reference is German when HelperX.IsGerman is true.
        /// </summary>
        eManeuver GetManeuver(Itinero.Navigation.Instructions.Instruction instr)
        {
            switch (instr.Type)
            {
                case "start": return eManeuver.Start;
                case "intermediatestop": return eManeuver.Station;
                case "stop": return eManeuver.Stop;
                case "roundabout": return eManeuver.RoundAbout;
                case "turn":
                    {
                        // The slight checks must come first, because "slightlyleft" also contains
                        // "left" and would otherwise be classified as a plain left turn. Turns
                        // that match no keyword fall through to Unknown.
                        if (instr.Text.ContainsCaseInvariant("slightlyleft") || instr.Text.ContainsCaseInvariant("halb links")) return eManeuver.CarSlightLeft;
                        if (instr.Text.ContainsCaseInvariant("slightlyright") || instr.Text.ContainsCaseInvariant("halb rechts")) return eManeuver.CarSlightRight;
                        if (instr.Text.ContainsCaseInvariant("left") || instr.Text.ContainsCaseInvariant("links")) return eManeuver.CarLeft;
                        if (instr.Text.ContainsCaseInvariant("right") || instr.Text.ContainsCaseInvariant("rechts")) return eManeuver.CarRight;
                    }
                    break;
            }
            return eManeuver.Unknown;
        }

        /// <summary>
        /// Only releases the routing file stream, through Close.
        /// </summary>
        public void Dispose()
        {
            Close();
        }


    }

    public static class ItineroExtensions
    {
        /// <summary>
        /// Returns null when the routing file has no vehicle with exactly this name
        /// (case-sensitive), which Open treats as the profile being absent.
        /// </summary>
        public static Itinero.Profiles.Vehicle GetVehicle(this RouterDb routerdb, string vehiclename)
        {
            return routerdb.GetSupportedVehicles().FirstOrDefault(x => x.Name == vehiclename);
        }
    }
}
