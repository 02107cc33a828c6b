/*
 * Checks that an offroad route measures straight legs between its visible points, numbers those
 * points, and stores them with their names and distances.
 */
using System.Linq;
using LanraVia.Db;
using LanraVia.Geo;
using Xunit;

namespace LanraVia.Tests
{
    public class RouteExTests
    {
        [Fact]
        public void OffroadRoute_SumsTheLegsBetweenVisibleStations_AndSavesThemNumbered()
        {
            using var db = new TempDb();
            var vm = db.Vm;
            Units.Init(Units.eUnits.Metric);
            var route = new Route { Name = "Offroad", IdCat = vm.NewItemCategorieId(EnumsConsts.eDatatypes.Route), Flags = (int)EnumsConsts.eFlags.NaviOffroad };
            var rx = new RouteEx(route, vm);
            var a = new Coordinate(48.1372, 11.5756);
            var b = new Coordinate(48.3705, 10.8978);
            var c = new Coordinate(48.4011, 9.9876);
            rx.AddRouteWp(new RouteWaypoint { Coordinate = a, Name = "Munich" });
            rx.AddRouteWp(new RouteWaypoint { Coordinate = b });
            // A hidden point is no station and takes no part in the distance.
            rx.AddRouteWp(new RouteWaypoint { Coordinate = new Coordinate(50, 8), Flags = (int)EnumsConsts.eFlags.Hidden });
            rx.AddRouteWp(new RouteWaypoint { Coordinate = c });

            LanraVia.Navi.NaviStatus status = null;
            // The hidden point is left out, leaving three stations. Each has its Pos from 1 to 3,
            // the running sum of straight distances, and an Info that starts with its two-digit
            // number.
            rx.Calculate(s => status = s, false);
            Assert.True(status.ResultOk);

            double ab = Calculations.CalcDistanceMeter(a, b);
            double bc = Calculations.CalcDistanceMeter(b, c);
            var stations = rx.Navi.ResultDirectons;
            Assert.Equal(new[] { 1, 2, 3 }, stations.Select(s => s.Pos));
            Assert.Equal(new[] { 0, ab, ab + bc }, stations.Select(s => s.TotalMeters));
            Assert.Equal(new[] { "01", "02", "03" }, stations.Select(s => s.Info.Substring(0, 2)));
            Assert.Contains(Units.ToStringDist(ab + bc), route.Summary);

            rx.Save(false);
            Assert.NotEqual(0, route.Id);
            vm.Close();
            var saved = vm.GetRouteWaypoints(route).ToList();
            // After Close the saved points are read back. A named point keeps its name, the others
            // are named with their position in three digits, and the hidden point is not among
            // them.
            Assert.Equal(new[] { "Munich", "002", "003" }, saved.Select(p => p.Name));
            Assert.Equal(new[] { 1, 2, 3 }, saved.Select(p => p.Pos));
            Assert.Equal(ab + bc, saved[2].TotalMeters, 3);
            // The summary produced by Calculate is stored with the route.
            Assert.Equal(route.Summary, vm.GetRoute(route.Id).Summary);
        }
    }
}
