/*
 * Checks which map tiles are listed for an area, around points and along a polyline, against tile
 * numbers worked out here. It also covers reading a tile through the cache with and without the
 * server, and editing route points with undo. Tile lists are compared as sorted "x/y" strings, so
 * order does not matter but a duplicate would show.
 */
using System;
using System.IO;
using System.Linq;
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Tiles;
using Xunit;

namespace LanraVia.Tests
{
    public class MapRulesTests
    {
        /// <summary>
        /// Runs Network.Use() once, before the first test of this class.
        /// </summary>
        static MapRulesTests()
        {
            Network.Use();
        }

        // the usual slippy-map numbering, worked out here on its own
        static int TileX(double lon, int z) { return (int)Math.Floor((lon + 180) / 360 * (1 << z)); }
        /// <summary>
        /// The row is floor((1 - ln(tan φ + sec φ) / π) / 2 * 2^z). It grows southward, so a larger
        /// latitude gives a smaller y.
        /// </summary>
        static int TileY(double lat, int z)
        {
            double phi = lat * Math.PI / 180;
            return (int)Math.Floor((1 - Math.Log(Math.Tan(phi) + 1 / Math.Cos(phi)) / Math.PI) / 2 * (1 << z));
        }

        // ---- tile lists

        [Theory]
        [InlineData(10)]
        [InlineData(13)]
        public void TileListArea_HoldsEveryTileOfTheAreaOnce(int z)
        {
            var area = new LocationArea(48.20, 11.50, 48.10, 11.65);
            var tiles = WebTiles.TileListArea(area, z);
            // Every column from the west to the east edge is paired with every row from the north
            // edge (smaller y) to the south edge, both ends included. For example, lon 11.50 at z
            // 10 is column floor(191.5 / 360 * 1024) = floor(544.71) = 544.
            var expected = from x in Enumerable.Range(TileX(11.50, z), TileX(11.65, z) - TileX(11.50, z) + 1)
                           from y in Enumerable.Range(TileY(48.20, z), TileY(48.10, z) - TileY(48.20, z) + 1)
                           select x + "/" + y;
            Assert.Equal(expected.OrderBy(s => s), tiles.Select(t => t.X + "/" + t.Y).OrderBy(s => s));
            Assert.All(tiles, t => Assert.Equal(z, t.Z));
        }

        [Fact]
        public void TileListArea_StopsJustOverTheLimit_SoTheFillerCanRefuse()
        {
            var area = new LocationArea(48.20, 11.50, 48.10, 11.65);
            Assert.True(WebTiles.TileListArea(area, 16).Count > 100);
            // With a limit of 100, the list stops at 101 entries, one past the limit.
            Assert.Equal(101, WebTiles.TileListArea(area, 16, 0, 100).Count);
        }

        [Fact]
        public void TileListPoints_BlockAroundEachPoint_SharedTilesOnce()
        {
            var points = new Segment();
            points.Add(new Trackpoint { Lat = 48.1374, Lon = 11.5755 });
            points.Add(new Trackpoint { Lat = 48.1376, Lon = 11.5757 });   // same tile at z12
            // Radius 1 gives the 3 x 3 block around the shared tile. The second point lies in the
            // same tile, so it adds nothing.
            var tiles = WebTiles.TileListPoints(points, 12, 1);
            int cx = TileX(11.5755, 12), cy = TileY(48.1374, 12);
            Assert.Equal(9, tiles.Count);
            Assert.All(tiles, t => Assert.True(Math.Abs(t.X - cx) <= 1 && Math.Abs(t.Y - cy) <= 1));

            points.Add(new Trackpoint { Lat = 48.1374, Lon = 11.5755 + 3 * 360.0 / 4096 });   // three tiles east
            // The new point's block covers columns cx+2 to cx+4, which do not overlap cx-1 to
            // cx+1. That adds nine tiles: 9 + 9 = 18.
            Assert.Equal(18, WebTiles.TileListPoints(points, 12, 1).Count);
        }

        [Fact]
        public void TileListPolyline_TakesTheTilesBetweenFarApartPoints()
        {
            var line = new Segment();
            line.Add(new Trackpoint { Lat = 48.1374, Lon = 11.50 });
            line.Add(new Trackpoint { Lat = 48.1374, Lon = 11.50 + 4 * 360.0 / 4096 });
            // The ends are four tile widths apart, so radius 0 still yields all five columns from
            // one end to the other on a single row.
            var tiles = WebTiles.TileListPolyline(line, 12, 0);
            Assert.Equal(Enumerable.Range(TileX(11.50, 12), 5), tiles.Select(t => t.X).OrderBy(x => x));
            Assert.All(tiles, t => Assert.Equal(TileY(48.1374, 12), t.Y));
        }

        // ---- tiles through the cache

        [Fact]
        public void WebTileManager_DownloadsOnceIntoTheCache_AndReadsTheCacheWithoutServer()
        {
            using var db = new TempDb(EnumsConsts.eDatatypes.MapCache);
            var online = new MapItem { Name = "osm", Url = "https://tile.openstreetmap.org/{0}/{1}/{2}.png" };
            var cacheOnly = new MapItem { Name = "osm", Url = online.Url, Flags = (int)EnumsConsts.eFlags.Except_Server };

            // With Except_Server and an empty cache, the manager returns null and stores nothing.
            // Note that GetTile takes x, y, z while GetMapTile takes z, x, y.
            Assert.Null(new WebTileManager(cacheOnly, db.Vm, null).GetTile(8700, 5680, 14).Result);
            Assert.Null(db.Vm.GetMapTile(14, 8700, 5680));

            byte[] downloaded = new WebTileManager(online, db.Vm, null).GetTile(8700, 5680, 14).Result;
            Assert.True(HelperX.IsImage(downloaded));
            Assert.Equal(downloaded, db.Vm.GetMapTile(14, 8700, 5680).Tile);
            Assert.Equal(downloaded, new WebTileManager(cacheOnly, db.Vm, null).GetTile(8700, 5680, 14).Result);

            // no tile there: nothing comes back and nothing is stored
            Assert.Null(new WebTileManager(online, db.Vm, null).GetTile(20, 0, 4).Result);
            Assert.Null(db.Vm.GetMapTile(4, 20, 0));
        }

        // ---- route points edited on the map

        [Fact]
        public void RoutePoints_InsertMoveDelete_AndUndoStepsBack()
        {
            using var db = new TempDb();
            var route = new Route { Name = "r", IdCat = db.Vm.NewItemCategorieId(EnumsConsts.eDatatypes.Route), Flags = (int)EnumsConsts.eFlags.NaviOffroad };
            var rx = new RouteEx(route, db.Vm);
            rx.AddRouteWp(new RouteWaypoint { Coordinate = new Coordinate(48.14, 11.56) });
            rx.AddRouteWp(new RouteWaypoint { Coordinate = new Coordinate(48.15, 11.59) });
            rx.Save(true);
            // Pos starts at 1, so this one string checks numbering, order and coordinates
            // together.
            Func<string> points = () => string.Join(" ", rx.RWPs.Select(p => p.Pos + ":" + p.Lat + "," + p.Lon));
            Assert.Equal("1:48.14,11.56 2:48.15,11.59", points());

            // Inserting at index 1 renumbers the later points, and the database holds three points
            // without another Save.
            rx.InsertRouteWp(new RouteWaypoint { Coordinate = new Coordinate(48.13, 11.58) }, 1);
            Assert.Equal("1:48.14,11.56 2:48.13,11.58 3:48.15,11.59", points());
            Assert.Equal(3, db.Vm.GetRouteWaypoints(route).Count());

            Assert.True(rx.MoveRouteWp(rx.RWPs[2], new Coordinate(48.16, 11.60)));
            Assert.Equal("1:48.14,11.56 2:48.13,11.58 3:48.16,11.6", points());
            Assert.True(rx.DeleteRouteWp(rx.RWPs[0]));
            Assert.Equal("1:48.13,11.58 2:48.16,11.6", points());

            // Each UndoLast reverts the latest remaining edit: first the delete, then the move,
            // then the insert. The database ends up back at the two saved points.
            rx.UndoLast();
            Assert.Equal("1:48.14,11.56 2:48.13,11.58 3:48.16,11.6", points());
            rx.UndoLast();
            Assert.Equal("1:48.14,11.56 2:48.13,11.58 3:48.15,11.59", points());
            rx.UndoLast();
            Assert.Equal("1:48.14,11.56 2:48.15,11.59", points());
            Assert.Equal(new[] { 48.14, 48.15 }, db.Vm.GetRouteWaypoints(route).OrderBy(p => p.Pos).Select(p => p.Lat));
        }
    }
}
