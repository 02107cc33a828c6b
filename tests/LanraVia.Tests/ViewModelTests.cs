/*
 * Tests that run ViewModel against a real SQLite file made by TempDb, with every table type
 * created. Each test makes a category for one datatype, saves items, then calls Close before
 * reading, so every read reopens the connection. Reads are compared with what was saved, including
 * order, counts, bounds and segment splits. Deletes are then checked through the returned row
 * counts and later lookups.
 */
using System.Linq;
using LanraVia.Db;
using LanraVia.Geo;
using Xunit;

namespace LanraVia.Tests
{
    /// <summary>ViewModel over DataModel in a real SQLite file.</summary>
    public class ViewModelTests
    {
        [Fact]
        public void Waypoints_AreStoredQueriedAndDeleted_AcrossCloseAndReopen()
        {
            using var db = new TempDb();
            var vm = db.Vm;
            // NewItemCategorieId returns the id of the waypoint category made with the tables; all
            // items below are saved into it.
            int cat = vm.NewItemCategorieId(EnumsConsts.eDatatypes.Waypoint);
            Assert.NotEqual(0, cat); // the default category was created with the tables

            var home = new Waypoint { Name = "Home", IdCat = cat, Lat = 48.1372, Lon = 11.5756, Alt = 520 };
            var hut = new Waypoint { Name = "Hut", IdCat = cat, Lat = 47.4211, Lon = 10.9853 };
            vm.SaveWaypoint(home);
            vm.SaveWaypoint(hut);
            // SaveWaypoint writes the new row id back onto the object, and a later insert gets a
            // larger id.
            Assert.True(home.Id > 0 && hut.Id > home.Id);

            // Close the connection as the idle timer does; the next access must reopen it.
            vm.Close();
            var read = vm.GetWaypoint(home.Id);
            Assert.Equal("Home", read.Name);
            // The third argument is the number of decimal places compared, so coordinates must
            // survive the round trip to six places.
            Assert.Equal(48.1372, read.Lat, 6);
            Assert.Equal(520, read.Alt, 6);
            Assert.Equal(new[] { "Home", "Hut" }, vm.GetWaypoints(cat).Select(w => w.Name).OrderBy(n => n));
            // The third argument is a raw SQL condition, and here it alone narrows the result to
            // the Hut row.
            Assert.Equal(new[] { "Hut" }, vm.GetWaypoints(0, null, " [name] = 'Hut' ").Select(w => w.Name));

            // An update keeps the row (same Id).
            read.Name = "Home 2";
            // Saving an item that already has an Id returns that same Id, so the waypoint count
            // stays at 2.
            Assert.Equal(home.Id, vm.SaveWaypoint(read));
            Assert.Equal(2, vm.CountWaypoints);

            // DeleteItem returns the number of rows removed and resets the object's Id to 0.
            Assert.Equal(1, vm.DeleteItem(read));
            Assert.Equal(0, read.Id);
            vm.Close();
            Assert.Null(vm.GetWaypoint(home.Id));
            Assert.Equal(1, vm.CountWaypoints);

            // A file opened with no table flags takes its datatypes from the stored categories.
            var again = db.Open(0);
            // All four flags hold because TempDb created the file with every datatype.
            Assert.True(again.HasWps && again.HasRoutes && again.HasTracks && again.HasMaps);
            Assert.Equal("Hut", again.GetWaypoints(cat).Single().Name);
            again.Close();
        }

        [Fact]
        public void Route_KeepsItsPointsInOrder_AndDeletingRemovesThem()
        {
            using var db = new TempDb();
            var vm = db.Vm;
            int cat = vm.NewItemCategorieId(EnumsConsts.eDatatypes.Route);
            // Callers take the returned id as the new route's Id (RouteEx.Save), and its points follow it.
            var first = new Route { Name = "First", IdCat = cat };
            // A second route with its own point shares the points table, so GetRouteWaypoints must
            // filter by parent id.
            first.Id = vm.SaveRoute(first);
            vm.SavePoint(new RouteWaypoint { IdParent = first.Id, Pos = 1, Name = "F1" });
            var route = new Route { Name = "Tour", IdCat = cat, Flags = 16 };
            route.Id = vm.SaveRoute(route);
            var coords = new[] { (48.0, 11.0), (48.5, 11.8), (47.6, 11.3) };
            // Saved in reverse so the order must come from Pos, not from insertion.
            for (int i = coords.Length - 1; i >= 0; i--)
                vm.SavePoint(new RouteWaypoint { IdParent = route.Id, Pos = i + 1, Name = "P" + (i + 1), Lat = coords[i].Item1, Lon = coords[i].Item2 });
            // A point with IdParent 0 is not stored, and SavePoint returns 0 for it.
            Assert.Equal(0, vm.SavePoint(new RouteWaypoint { IdParent = 0, Name = "orphan" }));

            vm.Close();
            Assert.Equal(new[] { "P1", "P2", "P3" }, vm.GetRouteWaypoints(route).Select(p => p.Name));
            Assert.Equal(new[] { "F1" }, vm.GetRouteWaypoints(first).Select(p => p.Name));
            Assert.Equal(3, vm.GetPointsCount(route));
            // GetNewPos is one past the highest Pos: three points at Pos 1 to 3 give 4.
            Assert.Equal(4, vm.GetNewPos(route));
            // The area bounds the route's points: latitudes 48.0, 48.5 and 47.6 give north 48.5
            // and south 47.6, and longitudes 11.0, 11.8 and 11.3 give west 11.0 and east 11.8.
            var area = vm.GetArea(route);
            Assert.Equal(48.5, area.North, 6);
            Assert.Equal(47.6, area.South, 6);
            Assert.Equal(11.0, area.West, 6);
            Assert.Equal(11.8, area.East, 6);

            Assert.Equal(4, vm.DeleteRoute(route.Id)); // three points and the route
            Assert.Null(vm.GetRoute(route.Id));
            Assert.Equal(0, vm.GetPointsCount(route));
        }

        [Fact]
        public void Track_PointsAreSplitIntoSegmentsAtFirstPoints()
        {
            using var db = new TempDb();
            var vm = db.Vm;
            int cat = vm.NewItemCategorieId(EnumsConsts.eDatatypes.Track);
            var first = new Track { Name = "First", IdCat = cat };
            first.Id = vm.SaveTrack(first);
            // The third argument marks the point as the first of a new segment.
            vm.AddTrackPoint(first, new Coordinate(47, 10), true);
            var track = new Track { Name = "Walk", IdCat = cat };
            track.Id = vm.SaveTrack(track);
            for (int i = 0; i < 5; i++)
                vm.AddTrackPoint(track, new Coordinate(48 + i * 0.001, 11), i == 0 || i == 3);

            vm.Close();
            var segments = vm.GetSegments(track, false);
            Assert.Equal(new[] { 3, 2 }, segments.Select(s => s.Count));
            // The second segment starts at point 3, whose latitude is 48 + 3 × 0.001.
            Assert.Equal(48.003, segments[1][0].Coordinate.Latitude, 6);
            // AddTrackPoint numbers positions from 1 in the order points were added.
            Assert.Equal(Enumerable.Range(1, 5), vm.GetTrackPoints(track).Select(p => p.Pos));
            Assert.Equal(47, vm.GetTrackPoints(first).Single().Coordinate.Latitude, 6);

            // A full save of the stored track writes its points again under the new Id.
            new TrackEx(track, vm).Save(true);
            Assert.Equal(new[] { 3, 2 }, vm.GetSegments(track, false).Select(s => s.Count));
            // Six rows are removed: five points and the track itself.
            Assert.Equal(6, vm.DeleteTrack(track.Id));
            Assert.Empty(vm.GetTrackPoints(track));
        }

        [Fact]
        public void Maps_AreSplitIntoMainMapsAndOverlaysByLayer()
        {
            using var db = new TempDb();
            var vm = db.Vm;
            int cat = vm.NewItemCategorieId(EnumsConsts.eDatatypes.Map);
            // Layer 0 makes this the main map, and it is the one with a Url, which is asserted to
            // be online; layer 2 puts the next map among the overlays.
            vm.SaveMap(new MapItem { Name = "Base", IdCat = cat, Layer = 0, Url = "https://tiles.example/{z}/{x}/{y}.png", MaxZoomLevel = 18 });
            vm.SaveMap(new MapItem { Name = "Hiking", IdCat = cat, Layer = 2, Visible = true });

            vm.Close();
            Assert.Equal(2, vm.CountMaps);
            var main = vm.MainMaps().Single();
            Assert.Equal("Base", main.Name);
            Assert.Equal(18, main.MaxZoomLevel);
            Assert.True(main.IsOnlineMap);
            Assert.Equal("Hiking", vm.Overlays().Single().Name);

            // Deleting the category removes its maps.
            vm.DeleteCategorie(cat);
            Assert.Equal(0, vm.CountMaps);
        }

        [Fact]
        public void VisibleItems_AreOnlyTheVisibleOnes()
        {
            using var db = new TempDb();
            var vm = db.Vm;
            int cat = vm.NewItemCategorieId(EnumsConsts.eDatatypes.Waypoint);
            vm.SaveWaypoint(new Waypoint { Name = "shown", IdCat = cat, Visible = true, Lat = 1, Lon = 1 });
            // This waypoint leaves Visible unset, so only the one set to true is returned.
            vm.SaveWaypoint(new Waypoint { Name = "hidden", IdCat = cat, Lat = 2, Lon = 2 });
            Assert.Equal("shown", vm.VisibleWaypoints().Single().Name);
        }
    }
}
