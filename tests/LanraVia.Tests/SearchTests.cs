/*
 * Checks that a database search by name gives each hit its distance from the given center, so hits
 * can be ranked by that distance.
 */
using System.Collections.Generic;
using System.Linq;
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Portal;
using Xunit;

namespace LanraVia.Tests
{
    public class SearchTests
    {
        [Fact]
        public void DatabaseSearch_GivesEachHitItsDistanceFromTheCenter_SoHitsSortByDistance()
        {
            using var db = new TempDb();
            var vm = db.Vm;
            int cat = vm.NewItemCategorieId(EnumsConsts.eDatatypes.Waypoint);
            vm.SaveWaypoint(new Waypoint { Name = "Berg Hamburg", IdCat = cat, Lat = 53.5511, Lon = 9.9937 });
            vm.SaveWaypoint(new Waypoint { Name = "Berg Augsburg", IdCat = cat, Lat = 48.3705, Lon = 10.8978 });
            vm.SaveWaypoint(new Waypoint { Name = "Tal Dachau", IdCat = cat, Lat = 48.2599, Lon = 11.4342 });
            vm.SaveWaypoint(new Waypoint { Name = "BERG Nuremberg", IdCat = cat, Lat = 49.4521, Lon = 11.0767 });
            var munich = new Coordinate(48.1372, 11.5756);

            var search = new MultiSearch(10);
            // The flags limit the search to waypoint names, and the center is the point each
            // distance is measured from.
            search.AddDatabaseSearch(new List<ViewModel> { vm }, "berg", null, munich, (int)(eSearchWhat.Waypoint | eSearchWhat.Name));
            var results = search.AsyncSearchAllJobs().Result;

            Assert.True(results.Done && results.NoError, results.ErrorMessage);
            // Each distance must match CalcDistanceMeter from the center to three decimals.
            Assert.All(results.Marks, m => Assert.Equal(m.Vector.Distance, Calculations.CalcDistanceMeter(munich, ((Waypoint)m.Mark).Coordinate), 3));
            // From the center, the hits lie roughly 57 km, 150 km and 610 km away, which gives the
            // expected order.
            var byDistance = results.Marks.OrderBy(m => m.Vector.Distance).Select(m => m.Mark.Name);
            // The name filter ignores case and drops "Tal Dachau".
            Assert.Equal(new[] { "Berg Augsburg", "BERG Nuremberg", "Berg Hamburg" }, byDistance);
        }
    }
}
