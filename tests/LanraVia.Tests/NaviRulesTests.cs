/*
 * Checks the routing engines on a grid route from S via V to D, which turns right, passes the via
 * point, turns left and arrives. The tests cover the directions and track parsed from each
 * engine's replies, the next maneuver and lost-route state as positions come in, the offroad
 * engine's compass guidance, and the way back and recalculation of a route. Calculate runs an
 * engine and waits for its final status. Later tests then feed positions through At and read the
 * status that each one produces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Navi;
using Xunit;

namespace LanraVia.Tests
{
    /// <summary>
    /// The routing engines against the online services stand-in (which routes on a north-south /
    /// east-west grid), the guidance as positions move along and off the route, and the way back.
    /// </summary>
    public class NaviRulesTests
    {
        /// <summary>
        /// Each grid leg is 0.01 degrees long. At this latitude, 0.01 degrees is about 1112 m
        /// north-south and about 743 m east-west, so the whole route is about 3710 m.
        /// </summary>
        static readonly Coordinate S = new Coordinate(48.100, 11.500), V = new Coordinate(48.110, 11.510), D = new Coordinate(48.120, 11.500);
        // The grid goes north, then east to the via point, then north and west to the destination.
        static readonly Coordinate TurnRight = new Coordinate(48.110, 11.500), TurnLeft = new Coordinate(48.120, 11.510);

        static NaviRulesTests()
        {
            Network.Use();
        }

        static List<RouteWaypoint> Stations()
        {
            return new List<RouteWaypoint>
            {
                new RouteWaypoint { Name = "Start", Coordinate = S },
                new RouteWaypoint { Name = "Via", Coordinate = V },
                new RouteWaypoint { Name = "Dest", Coordinate = D },
            };
        }

        /// <summary>
        /// StatusAction is set before CalcRoute so that no status is missed. The first status that
        /// is no longer busy releases the wait. The test fails if none comes within 10 seconds or
        /// if the result is not ok. Units are set to metric so the summaries match the
        /// Units.ToStringDist texts the tests compare against.
        /// </summary>
        static NaviStatus Calculate(INavi navi, List<RouteWaypoint> rwps, EnumsConsts.eFlags options)
        {
            Units.Init(Units.eUnits.Metric);
            var done = new ManualResetEventSlim();
            NaviStatus last = null;
            navi.StatusAction = s => { last = s; if (!s.IsBusy) done.Set(); };
            navi.CalcRoute(rwps, options);
            Assert.True(done.Wait(10000), "no result");
            Assert.True(last.ResultOk, last.ResultSummary);
            return last;
        }

        /// <summary>
        /// Sums CalcDistanceMeter over consecutive pairs; fewer than two points give 0.
        /// </summary>
        static double Dist(params Coordinate[] points)
        {
            double m = 0;
            for (int i = 1; i < points.Length; i++)
                m += Calculations.CalcDistanceMeter(points[i - 1], points[i]);
            return m;
        }

        static void AssertDirections(List<RouteWaypoint> directions, List<RouteWaypoint> stations)
        {
            Assert.Equal(new[] { eManeuver.Straight, eManeuver.Right, eManeuver.ViaPoint, eManeuver.Left, eManeuver.Destination },
                directions.Select(d => (eManeuver)d.Maneuver));
            // The stations themselves stand for start, via point and destination.
            Assert.Same(stations[0], directions[0]);
            // Assert.Same means the engine puts the caller's own station objects into the
            // directions, not copies of them.
            Assert.Same(stations[1], directions[2]);
            Assert.Same(stations[2], directions[4]);
            Assert.Equal(TurnRight.Latitude, directions[1].Lat, 4);
            Assert.Equal(TurnRight.Longitude, directions[1].Lon, 4);
            Assert.Equal(TurnLeft.Latitude, directions[3].Lat, 4);
            Assert.Equal(TurnLeft.Longitude, directions[3].Lon, 4);
            // Each point holds the distance up to its maneuver.
            Assert.Equal(new[] { 0, Dist(S, TurnRight), Dist(S, TurnRight, V), Dist(S, TurnRight, V, TurnLeft), Dist(S, TurnRight, V, TurnLeft, D) },
                directions.Select(d => d.TotalMeters), new Tolerance(3));
        }

        /// <summary>
        /// Treats doubles within a fixed delta as equal, so the engine's cumulative meters may
        /// differ from Dist by up to 3 m. The hash is constant so that nearby values never land in
        /// different buckets.
        /// </summary>
        sealed class Tolerance : IEqualityComparer<double>
        {
            readonly double _delta;
            public Tolerance(double delta) { _delta = delta; }
            public bool Equals(double a, double b) { return Math.Abs(a - b) <= _delta; }
            public int GetHashCode(double d) { return 0; }
        }

        // ---- parsing into route points and directions

        [Fact]
        public void Google_XmlRepliesBecomeTrackAndDirectionsWithTurnsViaPointAndDestination()
        {
            var stations = Stations();
            var google = new NaviGoogle(new Route(), null);
            // The summary starts with the road names and holds the formatted total of the four
            // grid legs.
            NaviStatus status = Calculate(google, stations, EnumsConsts.eFlags.GoogleMaps | EnumsConsts.eFlags.NaviDriving);

            Assert.StartsWith("Grid roads, ", status.ResultSummary);
            Assert.Contains(Units.ToStringDist(Dist(S, TurnRight, V, TurnLeft, D)), status.ResultSummary);
            AssertDirections(google.ResultDirectons, stations);
            Assert.Equal("Turn right heading east", google.ResultDirectons[1].Info);
            Assert.Equal("Destination", google.ResultDirectons[4].Info);
            Segment track = google.ResultTrack;
            Assert.Equal(S.Latitude, track[0].Lat, 5);
            Assert.Equal(D.Longitude, track[track.Count - 1].Lon, 5);
            // The polylines give points along the roads, more than there are directions.
            Assert.True(track.Count > 10);
        }

        [Fact]
        public void Bing_JsonRepliesBecomeTheSameDirectionsWithoutArrivalItems_InMetersFromKilometers()
        {
            var stations = Stations();
            var bing = new NaviBing(new Route(), null);
            // Walking mode on the other engine must yield the same five directions and cumulative
            // meters.
            NaviStatus status = Calculate(bing, stations, EnumsConsts.eFlags.BingMaps | EnumsConsts.eFlags.NaviWalking);

            Assert.Contains(Units.ToStringDist(Dist(S, TurnRight, V, TurnLeft, D)), status.ResultSummary);
            AssertDirections(bing.ResultDirectons, stations);
            Assert.Equal("Turn left heading west", bing.ResultDirectons[3].Info);
            Assert.Equal(D.Latitude, bing.ResultTrack[bing.ResultTrack.Count - 1].Lat, 5);
        }

        // ---- next maneuver and lost route as positions move

        static NaviStatus At(INavi navi, double lat, double lon, double course)
        {
            // Feeds one position with the given course and a speed value of 36, and returns the
            // status passed to the callback. It stays null if the engine does not call back during
            // NewLocation.
            NaviStatus seen = null;
            navi.NewLocation(new Coordinate(lat, lon, 0, course, 36), s => seen = s);
            return seen;
        }

        [Fact]
        public void Onroad_NextManeuverFollowsThePosition_AndLeavingTheRoadLosesTheRoute()
        {
            var google = new NaviGoogle(new Route(), null);
            Calculate(google, Stations(), EnumsConsts.eFlags.GoogleMaps);

            // 48.105 is halfway up the first leg, heading north. The next maneuver is the right
            // turn about 556 m ahead, and the destination lies about 556 + 743 + 1112 + 743 = 3154
            // m away, compared to whole meters.
            NaviStatus status = At(google, 48.105, 11.500, 0);
            Assert.Equal(eManeuver.Right, status.Symbol);
            Assert.False(status.LostRoute);
            Assert.Equal(Dist(new Coordinate(48.105, 11.5), TurnRight), status.NextDistMeter, 0);
            Assert.Equal(Dist(new Coordinate(48.105, 11.5), TurnRight, V, TurnLeft, D), status.DestDistMeter, 0);

            // Each later position sits mid-leg with its course along that leg, and the symbol
            // moves on to the maneuver that ends the leg.
            Assert.Equal(eManeuver.ViaPoint, At(google, 48.110, 11.505, 90).Symbol);
            Assert.Equal(eManeuver.Left, At(google, 48.115, 11.510, 0).Symbol);
            status = At(google, 48.120, 11.505, 270);
            Assert.Equal(eManeuver.Destination, status.Symbol);
            Assert.Equal(4, status.NextManeuverIndex);

            // 1 km beside the road: lost, and the last maneuver stays.
            status = At(google, 48.120, 11.520, 270);
            Assert.True(status.LostRoute);
            Assert.Equal(eManeuver.Destination, status.Symbol);
            // Back on the last leg at lon 11.504, the route is no longer lost.
            Assert.False(At(google, 48.120, 11.504, 270).LostRoute);
        }

        [Fact]
        public void Onroad_ATrackWithAPointPerManeuver_LeadsToTheManeuverAtTheSegmentEnd()
        {
            // A short route whose polylines have just their ends: as many trackpoints as maneuvers.
            var start = new RouteWaypoint { Coordinate = new Coordinate(48.1000, 11.5000), Maneuver = (int)eManeuver.Straight, Info = "Head north" };
            var turn = new RouteWaypoint { Coordinate = new Coordinate(48.1005, 11.5000), Maneuver = (int)eManeuver.Right, Info = "Turn right" };
            var dest = new RouteWaypoint { Coordinate = new Coordinate(48.1005, 11.5007), Maneuver = (int)eManeuver.Destination, Info = "Destination" };
            turn.TotalMeters = Dist(start.Coordinate, turn.Coordinate);
            dest.TotalMeters = turn.TotalMeters + Dist(turn.Coordinate, dest.Coordinate);
            var track = new Segment();
            foreach (var p in new[] { start, turn, dest })
                track.Add(new Trackpoint { Lat = p.Lat, Lon = p.Lon });
            var status = new NaviStatus();
            // DirectionsOnroad writes into the status object passed here, and the asserts read
            // that object after each NewLocation.
            var directions = new DirectionsOnroad(track, new List<RouteWaypoint> { start, turn, dest }, status);

            // About 11 m before the turn, heading north, the turn comes next. Past it, heading
            // east, the destination comes next, about 22 m away.
            directions.NewLocation(new Coordinate(48.1004, 11.5000, 0, 0, 20));
            Assert.Equal(eManeuver.Right, status.Symbol);
            directions.NewLocation(new Coordinate(48.1005, 11.5004, 0, 90, 20));
            Assert.Equal(eManeuver.Destination, status.Symbol);
            Assert.Equal(Dist(new Coordinate(48.1005, 11.5004), dest.Coordinate), status.NextDistMeter, 0);
        }

        [Fact]
        public void Offroad_TheCompassPointsToTheNextStation_WhichAdvancesWhenPassed_UntilArrival()
        {
            var offroad = new NaviOffroad();
            var rwps = new List<RouteWaypoint>
            {
                new RouteWaypoint { Coordinate = S },
                new RouteWaypoint { Coordinate = TurnRight, Name = "Corner" },
                new RouteWaypoint { Coordinate = new Coordinate(48.110, 11.510), Name = "Hut" },
            };
            Calculate(offroad, rwps, EnumsConsts.eFlags.NaviOffroad);

            At(offroad, 48.102, 11.500, 0);
            // After a first position further south, at 48.105 heading north the next station is
            // index 1, and the compass is green. With course 180, facing away from that station,
            // it turns red.
            NaviStatus status = At(offroad, 48.105, 11.500, 0);
            Assert.Equal(1, status.NextManeuverIndex);
            Assert.Equal("Corner", status.NextDirectionText);
            Assert.Equal(eManeuver.CompassGreen, status.Symbol);
            Assert.Equal(eManeuver.CompassRed, At(offroad, 48.106, 11.500, 180).Symbol);

            At(offroad, 48.1099, 11.500, 0);
            // Just past the corner going east (about 37 m on), the next station moves to index 2.
            status = At(offroad, 48.110, 11.5005, 90);
            Assert.Equal(2, status.NextManeuverIndex);
            Assert.False(status.Arrived);
            // About 15 m short of the last station counts as arrival, shown with the Destination
            // symbol.
            status = At(offroad, 48.110, 11.5098, 90);
            Assert.True(status.Arrived);
            Assert.Equal(eManeuver.Destination, status.Symbol);
        }

        // ---- way back and recalculation

        [Fact]
        public void WayBack_LeadsToTheStart_OrReversesAllPoints_AndRecalcSkipsWhatIsPassed()
        {
            using var db = new TempDb();
            var target = new RouteEx(new Route { Name = "Tour", Flags = (int)EnumsConsts.eFlags.NaviOffroad }, db.Vm);
            target.RWPs = Stations();
            // PrepareNavi puts the given position in front of the stations.
            target.PrepareNavi(new Waypoint { Name = "Here", Lat = 48.09, Lon = 11.49 }, db.Vm);
            Assert.Equal(new[] { "Here", "Start", "Via", "Dest" }, target.RWPs.Select(p => p.Name));

            // Without an argument, the way back holds only the added first point. With true, it
            // reverses all points into new objects and ends at the added point.
            RouteEx back = target.GetBackRoute();
            Assert.Equal("Back to Here", back.Destination);
            Assert.Equal(48.09, Assert.Single(back.RWPs).Lat, 5);

            RouteEx reversed = target.GetBackRoute(true);
            Assert.Equal(new[] { "Dest", "Via", "Start", "Here" }, reversed.RWPs.Select(p => p.Name));
            Assert.Equal("Back to Here", reversed.Destination);
            Assert.NotSame(target.RWPs[3], reversed.RWPs[0]);

            // With Pos 1 to 4 and Pos 2 passed, the recalculated route keeps only Pos 3 and 4.
            for (int i = 0; i < 4; i++) target.RWPs[i].Pos = i + 1;
            target.Navi.Status.LastRwpPosPassed = 2;
            Assert.Equal(new[] { "Via", "Dest" }, target.GetRecalcRoute().RWPs.Select(p => p.Name));
        }
    }
}
