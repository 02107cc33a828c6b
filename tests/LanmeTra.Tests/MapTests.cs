/*
 * Tests the map page through a fresh Device per test, reading the "map:" lines of the dump for
 * layers, markers and centre. GpsFix and WaypointAtCursor wait on background work with
 * Device.Until before returning to the caller's page. CachedTile opens the tile cache file in the
 * device folder directly to prove that tiles were stored.
 */
using System.IO;
using LanraVia.Db;
using Xunit;

namespace LanmeTra.Tests
{
    public class MapTests
    {
        /// <summary>GPS switched on and a first fix, back on the main page.</summary>
        static void GpsFix(Device device, string latLon)
        {
            // Asserts that GPS status is Ok after switching on and one fix; back then returns to
            // the main page, where callers tap main_button_map.
            device.Until("GpsStatusText \"Ok", "tap main_button_gps", "check GpsActivateToggle on", "gps " + latLon);
            device.Run("back");
        }

        /// <summary>A waypoint saved at the map cursor, named by the address lookup.</summary>
        static void WaypointAtCursor(Device device, string latLon)
        {
            // Waits for the address lookup to fill txt_Location; the expected text names
            // Marienplatz, so callers tap at 48.1375 11.5755.
            device.Until("txt_Location \"Marienplatz", "maptap " + latLon);
            // The editor takes its name from that lookup, and Save and exit stores the waypoint.
            device.Run("tap btnWaypoint", "wait 300", "menu Save and exit", "wait 300");
        }

        static byte[] CachedTile(Device device, int z, int x, int y)
        {
            string file = Path.Combine(device.Folder, "sdcard", "QVM_Data", "maps", "OpenStreetMap_cache.qvmdb");
            var cache = new ViewModel(new LanraVia.Db.SQLite.Connection(file), file, "check", EnumsConsts.eDatatypes.MapCache);
            // Returns null when no tile row exists; Close runs in finally, whether the read
            // returns or throws.
            try { return cache.GetMapTile(z, x, y)?.Tile; }
            finally { cache.Close(); }
        }

        [Fact]
        public void MapShowsWebTilesPositionTracklog_AndZoomsToAShownMark()
        {
            using (var device = new Device())
            {
                GpsFix(device, "48.101 11.502");
                string screen = device.Until("0 pending, 8 fetched", "tap main_button_map");
                // At z2 the view covers eight tiles, x 1..2 by y 0..3 in z/x/y form, and all are
                // fetched.
                Assert.Contains("map: layer web tiles 'OpenStreetMap' z2: 8/8 tiles [2/1/0 2/2/0 2/1/1 2/2/1 2/1/2 2/2/2 2/1/3 2/2/3], 0 pending, 8 fetched", screen);
                Assert.Contains("map: layer polyline: 1 lines, 1 points, 0 markers; 1 points 48.101,11.502", screen);
                Assert.Contains("map: marker '' at 48.101,11.502", screen);
                // Fetched tiles land in the cache; 2/2/1 is one of the eight.
                Assert.NotNull(CachedTile(device, 2, 2, 1));

                // a mark not on the map, shown from its editor
                device.Run("maptap 40 20", "tap map_button_savemypos", "wait 300", "type TxtWptName Spot", "check chkWptVisible off");
                // Spot was saved from the position 48.101 11.502, not from the cursor at 40 20,
                // and marked hidden; Show in map still centres on it and draws it.
                screen = device.Run("menu Show in map", "wait 500", "screen");
                Assert.Contains("map: center 48.101,11.502", screen);
                Assert.Contains("map: marker 'Spot' at 48.101,11.502", screen);
            }
        }

        [Fact]
        public void MapContentChoosesTheMainMap_HidesAndRemovesMarks()
        {
            using (var device = new Device())
            {
                device.Run("tap main_button_map", "wait 300");
                WaypointAtCursor(device, "48.1375 11.5755");
                device.Run("tap map_button_options", "wait 300");
                Assert.Contains("spinnerMainMaps sel=1 {- None - | *OpenStreetMap}", device.Run("screen"));
                // Spinner item 0 is "- None -"; MapChildVisible 1.0 toggles the saved waypoint,
                // which then shows as hidden.
                device.Run("pick spinnerMainMaps 0", "tap lstMapContent 1", "tap MapChildVisible 1.0");
                string screen = device.Run("back", "wait 300", "screen");
                Assert.DoesNotContain("web tiles", screen);
                // A hidden mark stays in the dump, marked (hidden), rather than being dropped.
                Assert.Contains("map: marker 'Marienplatz, München' at 48.1375,11.5755 (hidden)", screen);

                // the list shows what was on the map when the page opened: no map now
                device.Run("tap map_button_options", "wait 300", "pick spinnerMainMaps 1", "tap lstMapContent 0", "tap MapChildRemove 0.0");
                // Yes confirms the removal; the main map returns and the mark is gone.
                screen = device.Run("dialog Yes", "back", "wait 300", "screen");
                Assert.Contains("map: layer web tiles 'OpenStreetMap'", screen);
                Assert.DoesNotContain("marker 'Marienplatz", screen);
            }
        }

        [Fact]
        public void CacheFillerLoadsTheTilesAroundMarksIntoTheCache_AndRefusesTooMany()
        {
            using (var device = new Device())
            {
                device.Run("tap main_button_map", "wait 300");
                WaypointAtCursor(device, "48.1375 11.5755");
                device.Run("tap map_button_options", "wait 300", "tap btnMainMapFill", "wait 200",
                    "check rb1 on", "type valueZmin 10", "type valueZmax 12", "type valueR 0");
                // Zoom 10 to 12 with radius 0 loads one tile per zoom, three in all.
                Assert.Contains("txtTiles \"3 tiles to load\"", device.Run("screen"));
                device.Until("txtTiles \"Done\"", "tap btOk");
                // The tiles nest: 1089 = 2 × 544 + 1 and 710 = 2 × 355, then 2179 = 2 × 1089 + 1
                // and 1421 = 2 × 710 + 1, each being the child tile that holds the mark.
                Assert.NotNull(CachedTile(device, 10, 544, 355));
                Assert.NotNull(CachedTile(device, 11, 1089, 710));
                Assert.NotNull(CachedTile(device, 12, 2179, 1421));

                string screen = device.Run("check rb0 on", "type valueZmax 18", "screen");
                // Up to zoom 18 the count passes the 5000 limit, and Start is disabled.
                Assert.Contains("Too many tiles (more than 5000)", screen);
                Assert.Contains("btOk \"Start\" (disabled)", screen);
            }
        }

        [Fact]
        public void MapTapSetsTheCursor_WithAddressDistanceCourse_AndItsWaypointEditor()
        {
            using (var device = new Device())
            {
                GpsFix(device, "48.138 11.576");
                string screen = device.Until("txt_Location \"Marienplatz", "tap main_button_map", "wait 300", "maptap 48.1375 11.5755");
                Assert.Contains("map: marker '' at 48.1375,11.5755", screen);
                Assert.Contains("txt_Location \"Marienplatz, Altstadt, 80331 München, Bayern, Deutschland\\nN 48° 08.250' E 011° 34.530'\"", screen);
                // Measured from the fix 48.138 11.576, 0.0005° south is about 56 m and 0.0005°
                // west about 37 m at this latitude: about 67 m, shown as 0.07km, at a bearing near
                // 214°.
                Assert.Contains("txt_locationDistance \"Distance: 0.07km 214°\"", screen);
                screen = device.Run("tap btnWaypoint", "wait 300", "screen");
                Assert.Contains("screen: WpInfoPage", screen);
                // The editor uses a short form of the address as the name.
                Assert.Contains("TxtWptName \"Marienplatz, München\"", screen);
                Assert.Contains("TxtWptCoo \"N 48° 08.250' E 011° 34.530'\"", screen);
            }
        }

        [Fact]
        public void SaveMyPositionNeedsAFix_AndNumbersByTheSettings()
        {
            using (var device = new Device())
            {
                Assert.Contains("toast: No GPS position", device.Run("tap main_button_map", "wait 300", "tap map_button_savemypos"));
                // This settings choice numbers the saved positions, giving 001 and then 002.
                device.Run("back", "menu Settings", "wait 300", "check radioButtonMobName1 on", "back");
                GpsFix(device, "48.137 11.575");
                string screen = device.Run("tap main_button_map", "wait 300", "tap map_button_savemypos", "wait 300", "screen");
                Assert.Contains("lblWptDbName \"GpsOnlineLogs\"", screen);
                Assert.Contains("TxtWptName \"001\"", screen);
                Assert.Contains("map: marker '001' at 48.137,11.575", device.Run("menu Save and exit", "wait 300", "screen"));
                // the redrawn tracklog is the one that grows with the next fix, drawn once
                screen = device.Run("gps 48.138 11.576", "wait 300", "screen");
                // There is a single polyline layer: the tracklog is redrawn in place, now holding
                // both fixes.
                Assert.Single(System.Text.RegularExpressions.Regex.Matches(screen, "layer polyline"));
                Assert.Contains("layer polyline: 1 lines, 2 points", screen);
                Assert.Contains("TxtWptName \"002\"", device.Run("tap map_button_savemypos", "wait 300", "screen"));
            }
        }

        [Fact]
        public void MyPositionCentresAndFollowsTheFixes()
        {
            using (var device = new Device())
            {
                Assert.Contains("toast: GPS is off", device.Run("tap main_button_map", "wait 300", "tap map_button_mypos"));
                device.Run("back");
                GpsFix(device, "48.137 11.575");
                string screen = device.Run("tap main_button_map", "wait 300", "tap map_button_mypos", "screen");
                Assert.Contains("map: center 48.137,11.575", screen);
                // The icon shows the following mode, in which the next fix moves the centre too.
                Assert.Contains("map_button_mypos img=icon_target_tracking", screen);
                screen = device.Run("gps 48.14 11.58", "wait 300", "screen");
                Assert.Contains("map: center 48.14,11.58", screen);
                Assert.Contains("map: marker '' at 48.14,11.58", screen);
            }
        }

        [Fact]
        public void WaypointMarkerMenu_MovesAndHides()
        {
            using (var device = new Device())
            {
                device.Run("tap main_button_map", "wait 300");
                WaypointAtCursor(device, "48.1375 11.5755");
                Assert.Contains("popup: Info Marienplatz, München | Hide | Navigation Destination | Move",
                    device.Run("marker Marienplatz, München", "screen"));
                device.Run("popup Move", "maptap 48.2 11.6", "wait 200");
                string screen = device.Run("marker Marienplatz, München", "popup Info Marienplatz, München", "wait 300", "screen");
                // 0.2 × 60 = 12.000 and 0.6 × 60 = 36.000 minutes, so the move was stored.
                Assert.Contains("TxtWptCoo \"N 48° 12.000' E 011° 36.000'\"", screen);
                screen = device.Run("back", "wait 300", "marker Marienplatz, München", "popup Hide", "wait 200", "screen");
                // Hide takes the marker out of the dump entirely.
                Assert.DoesNotContain("marker 'Marienplatz", screen);
            }
        }

        [Fact]
        public void RouteLineAndPointMenus_InsertUndoMoveDelete()
        {
            using (var device = new Device())
            {
                device.Run("tap main_button_map", "wait 300", "tap btnRoutemode", "wait 300", "check rb_Offroad on", "dialog Ok",
                    "maptap 48.14 11.56", "wait 300", "maptap 48.15 11.59", "wait 300",
                    "tap btnWaypoint", "wait 300", "menu Show in map", "wait 500");
                // 48.145 11.575 is the midpoint of the two route points, so the tap lands on the
                // line and opens the line menu.
                Assert.Contains("popup: Info Cursor Route | Hide | Insert as route point | Recalculate route",
                    device.Run("maptap 48.145 11.575", "wait 200", "screen"));
                // The inserted point goes between the two ends, which keep their coordinates.
                string screen = device.Until("map: layer polyline: 1 lines, 3 points, 3 markers; 3 points 48.14,11.56 .. 48.15,11.59",
                    "popup Insert as route point", "maptap 48.13 11.58");
                Assert.Contains("map: marker '002' at 48.13,11.58", screen);

                device.Until("map: layer polyline: 1 lines, 2 points, 2 markers; 2 points 48.14,11.56 .. 48.15,11.59",
                    "maptap 48.135 11.57", "wait 200", "popup Undo");
                // Marker 002 is now the last point, moved from 48.15,11.59 to 48.16,11.6.
                device.Until("map: layer polyline: 1 lines, 2 points, 2 markers; 2 points 48.14,11.56 .. 48.16,11.6",
                    "marker 002", "popup Move", "maptap 48.16 11.6");
                device.Until("map: layer polyline: 1 lines, 1 points, 1 markers; 1 points 48.16,11.6",
                    "marker 001", "popup Delete", "dialog Yes");
            }
        }

        [Fact]
        public void CursorRouteFromMapTaps_UndoAndSave()
        {
            using (var device = new Device())
            {
                device.Run("tap main_button_map", "wait 300", "tap btnRoutemode", "wait 300");
                device.Run("check rb_Offroad on", "dialog Ok", "maptap 48.14 11.56", "wait 300", "maptap 48.15 11.59", "wait 300", "maptap 48.17 11.55");
                // With no commands, Until just waits for the third point.
                string screen = device.Until("map: layer polyline: 1 lines, 3 points, 3 markers");
                // The first leg is about 2.5km, and 48.15,11.59 to 48.17,11.55 adds about 3.7km.
                Assert.Contains("txt_locationDistance \"Length 6.2km,  RWPs 3\"", screen);
                // Undo drops the last tap: 48.14,11.56 to 48.15,11.59 is about 1.1 km north and
                // 2.2 km east, about 2.5km.
                screen = device.Until("txt_locationDistance \"Length 2.5km,  RWPs 2\"", "tap btnRouteUndo");
                Assert.DoesNotContain("marker '003'", screen);
                screen = device.Run("tap btnWaypoint", "wait 300", "screen");
                // In route mode, btnWaypoint opens the route editor instead of a waypoint editor.
                Assert.Contains("screen: RouteInfoPage", screen);
                Assert.Contains("textname \"Cursor Route\"", screen);
                Assert.Contains("Length 2.5km,  RWPs 2", screen);
            }
        }

        [Fact]
        public void QuickSearchFindsTheMarkAndPlacesNearby_AndMovesTheCursorToIt()
        {
            using (var device = new Device())
            {
                device.Run("tap main_button_map", "wait 300");
                WaypointAtCursor(device, "48.1375 11.5755");
                // The tap at 10 10 moves the cursor away, so the later centre shows that the hit
                // moved it back; the lower-case text still finds both rows.
                string found = device.Until(" hits within ", "maptap 10 10", "wait 300", "tap statusbar_findinfo", "wait 200", "type txtFind marienplatz", "tap btnFind");
                Assert.Contains("[0.0] Marienplatz, München", found);
                // [0.0] is the saved waypoint and [0.1] the address hit of the same name.
                Assert.Contains("[0.1] Marienplatz\n", found);
                string screen = device.Run("tap listfindresults 0.0", "wait 200", "screen");
                // Tapping the hit centres the map and places the cursor marker on it.
                Assert.Contains("map: center 48.1375,11.5755", screen);
                Assert.Contains("map: marker '' at 48.1375,11.5755", screen);
            }
        }
    }
}
