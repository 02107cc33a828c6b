/*
 * These tests drive the app through a Device, which has its own folder and takes text commands
 * (taps, typing, menu and popup picks, tab switches, waits). They then check the text the Device
 * returns and the files the app writes under sdcard/QVM_Data. Each test makes a fresh Device in a
 * using block, so every test starts from the app's initial data, with one table per data type and
 * the database My Data. OpenTab, NewWaypoint and SelectFile hold command sequences that several
 * tests share. The Tour document has records of every kind, so the import test can check that each
 * tab takes only its own kind.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LanraVia.Db;
using Xunit;

namespace LanmeTra.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// One waypoint, route Ridge with three points (R3 sits at the waypoint's position) and
        /// track Ascent with two segments of 2 and 1 points. Importing it on the routes tab
        /// therefore brings in 1 route and skips 2 records, the waypoint and the track, which is
        /// the asserted progress text.
        /// </summary>
        const string Tour = @"<?xml version=""1.0"" encoding=""utf-8""?>
<gpx version=""1.1"" creator=""test"" xmlns=""http://www.topografix.com/GPX/1/1"">
  <wpt lat=""47.42"" lon=""10.98""><name>Summit</name></wpt>
  <rte><name>Ridge</name>
    <rtept lat=""47.40"" lon=""10.95""><name>R1</name></rtept>
    <rtept lat=""47.41"" lon=""10.96""><name>R2</name></rtept>
    <rtept lat=""47.42"" lon=""10.98""><name>R3</name></rtept>
  </rte>
  <trk><name>Ascent</name>
    <trkseg><trkpt lat=""47.30"" lon=""10.90""><ele>1000</ele></trkpt><trkpt lat=""47.301"" lon=""10.902""><ele>1010</ele></trkpt></trkseg>
    <trkseg><trkpt lat=""47.302"" lon=""10.904""><ele>1020</ele></trkpt></trkseg>
  </trk>
</gpx>";

        /// <summary>
        /// Export writes here, and the import tests put their files here. Tests that write into it
        /// create it first, because a fresh device may not have it yet.
        /// </summary>
        static string Gpx(Device device) => Path.Combine(device.Folder, "sdcard", "QVM_Data", "gpx");

        /// <summary>Opens the Databases page on My Data and shows the tab of one data type.</summary>
        static string OpenTab(Device device, int tab)
        {
            // Tab numbers as these tests use them: 1 tracks, 2 routes, 3 waypoints, 4 maps. Row 1
            // of lstDBs is My Data in a fresh device.
            return device.Run("tap main_button_list", "wait 200", "tap lstDBs 1", "tab " + tab, "wait 100");
        }

        /// <summary>Walks the open file selector to the file, row by row as FileSelector lists the folders.</summary>
        internal static void SelectFile(Device device, string file)
        {
            // The current folder is read from the screen dump: the quoted text after txtCurrdir.
            string current = device.Run("screen");
            current = Regex.Match(current, "txtCurrdir \"([^\"]*)\"").Groups[1].Value;
            // The path is split on '/', one selector step per part. Example: current /d/sdcard and
            // file /d/sdcard/QVM_Data/gpx/tour.gpx give "QVM_Data/gpx/tour.gpx", which takes three
            // steps.
            string rest = Path.GetRelativePath(current, file);
            foreach (string name in rest.Split('/'))
            {
                string target = Path.Combine(current, name);
                // A step is tried up to three times. After the third miss the loop moves on to the
                // next name anyway.
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    var dir = new DirectoryInfo(current);
                    // Rows the selector shows ahead of the folder's entries: none at the root, 1
                    // when the parent is the root, 2 deeper down. Example: /d/sdcard has parent
                    // /d, which is not the root, so its entries start at row 2.
                    int offset = dir.Parent == null ? 0 : dir.Parent.FullName == dir.Root.FullName ? 1 : 2;
                    // Rebuilds the selector's list from the disk: hidden entries are left out, and
                    // only folders and .gpx or .qmz files stay. The row index depends on
                    // GetFileSystemInfos returning them in the selector's order.
                    var names = dir.GetFileSystemInfos()
                        .Where(f => (f.Attributes & FileAttributes.Hidden) == 0)
                        .Where(f => (f.Attributes & FileAttributes.Directory) != 0 || f.Name.EndsWith(".gpx") || f.Name.EndsWith(".qmz"))
                        .Select(f => f.Name).ToList();
                    // If the name is not in the list, IndexOf gives -1 and the tap lands on row
                    // offset - 1.
                    string screen = device.Run("tap fileselect_files " + (offset + names.IndexOf(name)), "screen");
                    // A step counts as done when the selector shows the target folder, or when the
                    // target is a file and the OK button is on screen.
                    if (screen.Contains("txtCurrdir \"" + target + "\"") || (File.Exists(target) && screen.Contains("fileselect_ok \"OK\"\n")))
                        break;
                    // The folder changed in between (other programs write to /tmp): back into it.
                    if (!screen.Contains("txtCurrdir \"" + current + "\""))
                        device.Run("tap fileselect_files 1");
                }
                // The next part is resolved from the target even if this step never reached it.
                current = target;
            }
        }

        /// <summary>
        /// Covers the Databases page. A new database gets its own .qvmdb file, a rename to a name
        /// in use is refused, a rename renames the file, and set active reaches the main screen.
        /// Deleting the first database removes its file.
        /// </summary>
        [Fact]
        public void Databases_AddRenameSetActiveDelete()
        {
            using (var device = new Device())
            {
                string dbs = Path.Combine(device.Folder, "sdcard", "QVM_Data", "dbs");
                device.Run("tap main_button_list", "wait 200");
                Assert.Contains("menu: Home | Add database | Change db-path", device.Run("menu"));
                Assert.Contains("toast: New db created: Hiking", device.Run("menu Add database", "type txtNewDB Hiking", "tap cmdOk", "wait 100"));
                Assert.True(File.Exists(Path.Combine(dbs, "Hiking.qvmdb")));
                // A name in use is refused and the dialog stays.
                string same = device.Run("longtap lstDBs 3", "popup Rename", "type txtNewDB my data", "tap cmdOk", "screen");
                // The rename dialog is still open, so the next type and tap act on it.
                Assert.Contains("toast: File already exists: my data", same);
                Assert.Contains("toast: Hiking renamed to Alps", device.Run("type txtNewDB Alps", "tap cmdOk", "wait 100"));
                Assert.False(File.Exists(Path.Combine(dbs, "Hiking.qvmdb")));
                Assert.True(File.Exists(Path.Combine(dbs, "Alps.qvmdb")));

                // Row 3 is the database added above. The list marks the active one with * and
                // "(active)".
                string screen = device.Run("longtap lstDBs 3", "popup Set as active", "screen");
                Assert.Contains("[3]* Alps (active) | ", screen);
                Assert.Contains("[1] My Data | ", screen);
                Assert.Contains("main_selected_database \"Alps\"", device.Run("back", "wait 100", "screen"));

                device.Run("tap main_button_list", "wait 200");
                Assert.Contains("dialog: Delete database My Data with all its content? [Yes] [No]", device.Run("longtap lstDBs 1", "popup Delete database"));
                screen = device.Run("dialog Yes", "screen");
                Assert.Contains("toast: Db deleted: My Data", screen);
                // Only the text after "screen:" is checked, since the toast above still names My
                // Data.
                Assert.DoesNotContain("My Data", screen.Substring(screen.IndexOf("screen:")));
                Assert.False(File.Exists(Path.Combine(dbs, "My Data.qvmdb")));
            }
        }

        /// <summary>
        /// A new table starts empty at row 1. After a rename, a waypoint created in it is counted,
        /// and tapping the waypoint opens its info page. The typed coordinate comes back formatted.
        /// </summary>
        [Fact]
        public void Tables_AddRenameDelete_NewRecordOpensItsEditor()
        {
            using (var device = new Device())
            {
                OpenTab(device, 3);
                Assert.Contains("menu: Home | Add table | New waypoint | Paste | Select all | Import", device.Run("menu"));
                string screen = device.Run("menu Add table", "type txtNewDB Peaks", "tap cmdOk", "wait 100", "screen");
                Assert.Contains("[1] Peaks | 0 Waypoints", screen);

                device.Run("longtap listview1 1", "popup Rename", "type txtNewDB Tops", "tap cmdOk", "wait 100");
                // Tapping row 1 selects the table, so the new waypoint goes into Tops.
                device.Run("tap listview1 1", "menu New waypoint", "wait 100", "type TxtWptName Hut", "type TxtWptCoo N 47 24.000 E 010 58.000", "menu Save and exit", "wait 100");
                screen = device.Run("screen");
                Assert.Contains("[1]* Tops | 1 Waypoints", screen);
                Assert.Contains("[0] Hut", screen);
                Assert.Contains("screen: WpInfoPage \"LanmeTra (Trial 10min) - Hut\"", device.Run("tap listview2 0", "wait 100", "tab 0", "screen"));
                // Double spaces are folded so that the check does not depend on padding in the
                // coordinate text.
                Assert.Contains("TxtWptCoo \"N 47° 24.000' E 010° 58.000'\"", device.Run("screen").Replace("  ", " "));

                // A long tap on a table opens its popup, from which Delete table is picked and
                // confirmed.
                device.Run("back", "wait 100", "longtap listview1 1");
                screen = device.Run("popup Delete table", "dialog Yes", "wait 100", "screen");
                Assert.Contains("toast: Table deleted: Tops", screen);
                // As in the database test, the check skips the toast, which names the deleted
                // table.
                Assert.DoesNotContain("Tops |", screen.Substring(screen.IndexOf("screen:")));
            }
        }

        /// <summary>
        /// Fills the waypoint editor and leaves it with Save and exit. The waypoints tab must
        /// already be open.
        /// </summary>
        static void NewWaypoint(Device device, string name, string coordinate)
        {
            device.Run("menu New waypoint", "wait 100", "type TxtWptName " + name, "type TxtWptCoo " + coordinate, "menu Save and exit", "wait 100");
        }

        /// <summary>
        /// Clipboard and selection actions on waypoint records: copy keeps the sources, cut moves
        /// them, and paste after a cut finds nothing. Hide and Show in map act on the selection,
        /// and Delete with Select all clears the table.
        /// </summary>
        [Fact]
        public void Records_CopyPasteCutHideShowDelete()
        {
            using (var device = new Device())
            {
                OpenTab(device, 3);
                NewWaypoint(device, "Summit", "N 47 25.267 E 010 59.119");
                NewWaypoint(device, "Hut", "N 47 24.000 E 010 58.000");
                device.Run("menu Add table", "type txtNewDB Peaks", "tap cmdOk", "wait 100");

                // Selecting table 0 lists its records. A long tap starts the action mode and a tap
                // adds the second record.
                Assert.Contains("actionmode: 2 Waypoints selected", device.Run("tap listview1 0", "longtap listview2 0", "tap listview2 1", "screen"));
                // Copy keeps both in Waypoints, and pasting into Peaks (row 1) gives each table 2.
                device.Run("menu Copy", "tap listview1 1", "menu Paste", "wait 100");
                string screen = device.Run("screen");
                Assert.Contains("[0] Waypoints | 2 Waypoints", screen);
                Assert.Contains("[1]* Peaks | 2 Waypoints", screen);

                // Cut one from Peaks back into Waypoints: it moves.
                device.Run("longtap listview2 0", "menu Cut", "tap listview1 0", "menu Paste", "wait 100");
                // After the cut, Waypoints has 2 + 1 = 3 and Peaks 2 - 1 = 1.
                screen = device.Run("screen");
                Assert.Contains("[0]* Waypoints | 3 Waypoints", screen);
                Assert.Contains("[1] Peaks | 1 Waypoints", screen);
                // A second paste finds the clipboard emptied by the cut.
                Assert.Contains("[0]* Waypoints | 3 Waypoints", device.Run("menu Paste", "wait 100", "screen"));

                // Show in map makes the hidden marks visible and frames them on the map.
                device.Run("longtap listview2 0", "tap listview2 1", "menu Hide all", "back");
                // The same two records are selected again, since Hide all ended the earlier
                // selection through back.
                screen = device.Run("longtap listview2 0", "tap listview2 1", "menu Show in map", "wait 300", "screen");
                Assert.Contains("screen: MapPage", screen);
                Assert.Contains("Summit", screen.Substring(screen.IndexOf("screen: MapPage")));

                device.Run("back", "wait 100");
                // Select all takes all 3 waypoints of the table.
                Assert.Contains("dialog: Delete 3 Waypoints? [Yes] [No]", device.Run("menu Select all", "menu Delete"));
                Assert.Contains("[0]* Waypoints | 0 Waypoints", device.Run("dialog Yes", "wait 100", "screen"));
            }
        }

        /// <summary>
        /// Export writes one GPX file per selection, named after the table and the count. Sending
        /// one record by mail writes a file named after that record and fires a SEND intent.
        /// </summary>
        [Fact]
        public void ExportGpx_WritesTheSelectedRecordsAndMailsThem()
        {
            using (var device = new Device())
            {
                OpenTab(device, 3);
                NewWaypoint(device, "Summit", "N 47 25.267 E 010 59.119");
                NewWaypoint(device, "Hut", "N 47 24.000 E 010 58.000");

                string screen = device.Run("longtap listview2 0", "tap listview2 1", "menu Export GPX", "wait 300", "screen");
                // Single() throws unless exactly one .gpx exists, which holds because a fresh
                // device starts with no exported files.
                string file = Directory.GetFiles(Gpx(device), "*.gpx").Single();
                Assert.EndsWith("_Waypoints_2 Waypoints.gpx", file);
                // The doubled backslash matches the two characters backslash and n, which the
                // screen dump shows for the line break.
                Assert.Contains("ProgressInfoText \"2 Waypoints exported to \\n" + file + "\"", screen);
                string gpx = File.ReadAllText(file);
                Assert.Contains("<name>Summit</name>", gpx);
                Assert.Contains("<name>Hut</name>", gpx);

                // One record is mailed under its own name.
                device.Run("tap ProgressInfoBtnOk", "wait 100");
                // Row 1 is Hut, the second waypoint created.
                string mail = device.Run("longtap listview2 1", "menu Send eMail GPX", "wait 300");
                Assert.True(File.Exists(Path.Combine(Gpx(device), "Hut.gpx")));
                Assert.Contains("intent: android.intent.action.SEND", mail);
                Assert.Contains("Hut.gpx", mail);
            }
        }

        /// <summary>
        /// The same file is imported on the routes, tracks and waypoints tabs, and each takes only
        /// its kind. A second file with a shorter route and its own track must not share points
        /// with the first one's records.
        /// </summary>
        [Fact]
        public void ImportGpx_EachTabTakesItsKind()
        {
            using (var device = new Device())
            {
                Directory.CreateDirectory(Gpx(device));
                string file = Path.Combine(Gpx(device), "tour.gpx");
                File.WriteAllText(file, Tour);

                OpenTab(device, 2);
                device.Run("menu Import", "wait 100");
                SelectFile(device, file);
                string screen = device.Until("ProgressInfoBtnOk \"OK\"\n", "tap fileselect_ok");
                Assert.Contains("ProgressInfoText \"1 Routes imported from\\ntour.gpx\\n2 records of other types skipped\"", screen);
                // Ridge keeps its three route points, R1 to R3.
                Assert.Contains("[0] Ridge | Length 3.2km,  RWPs 3", device.Run("tap ProgressInfoBtnOk", "wait 100", "screen"));

                // The file selector opens where the last import was.
                device.Run("tab 1", "wait 100", "menu Import", "wait 100");
                // No SelectFile here: the selector opens in the gpx folder, whose parent is not
                // the root, so offset 2 plus index 0 of tour.gpx gives row 2.
                screen = device.Until("ProgressInfoBtnOk \"OK\"\n", "tap fileselect_files 2", "tap fileselect_ok");
                Assert.Contains("1 Tracks imported from", screen);
                Assert.Contains("[0] Ascent", device.Run("tap ProgressInfoBtnOk", "wait 100", "screen"));

                device.Run("tab 3", "wait 100", "menu Import", "wait 100");
                screen = device.Until("ProgressInfoBtnOk \"OK\"\n", "tap fileselect_files 2", "tap fileselect_ok");
                Assert.Contains("1 Waypoints imported from", screen);
                Assert.Contains("[0] Summit", device.Run("tap ProgressInfoBtnOk", "wait 100", "screen"));

                // A second file's route and track keep their own points, and the first ones theirs.
                string second = Path.Combine(Gpx(device), "tour2.gpx");
                // The second file renames the route and the track and drops R3, so Crest has only
                // R1 and R2 and its asserted length is 1.3km, shorter than Ridge's.
                File.WriteAllText(second, Tour.Replace("Ridge", "Crest").Replace("Ascent", "Descent").Replace("<rtept lat=\"47.42\" lon=\"10.98\"><name>R3</name></rtept>", ""));
                device.Run("tab 2", "wait 100", "menu Import", "wait 100");
                SelectFile(device, second);
                screen = device.Until("ProgressInfoBtnOk \"OK\"\n", "tap fileselect_ok");
                screen = device.Run("tap ProgressInfoBtnOk", "wait 100", "screen");
                // Ridge still has 3 points after Crest is imported.
                Assert.Contains("Ridge | Length 3.2km,  RWPs 3", screen);
                Assert.Contains("Crest | Length 1.3km,  RWPs 2", screen);
                device.Run("tab 1", "wait 100", "menu Import", "wait 100");
                SelectFile(device, second);
                device.Until("ProgressInfoBtnOk \"OK\"\n", "tap fileselect_ok");
                // Opens the track at row 1 and its segments tab.
                screen = device.Run("tap ProgressInfoBtnOk", "wait 100", "tap listview2 1", "wait 100", "tab 2", "wait 100", "screen");
                Assert.Contains("[1]+ One point", screen);
                // No row [2] means the track lists exactly two segments, so points of the first
                // file's track did not join it.
                Assert.DoesNotContain("[2]", screen);
            }
        }

        /// <summary>
        /// Waypoint editor: details, style and photo tabs are saved together and shown again when
        /// the record reopens. A coordinate that does not parse on a later save leaves the stored
        /// one, the altitude and the style unchanged.
        /// </summary>
        [Fact]
        public void WaypointEditor_DetailsStyleSketch_WrongCoordinateRefused()
        {
            using (var device = new Device())
            {
                OpenTab(device, 3);
                device.Run("menu New waypoint", "wait 100", "type TxtWptName Summit", "type TxtWptCoo N 47 25.267 E 010 59.119", "type TxtWptAlt 2962");
                // Style tab: color Blue from the popup, alpha slider to 50, name hidden, size L.
                device.Run("tab 1", "wait 100", "tap btnColor1", "popup Blue", "seek skbStyleAlpha 50", "check chkName off", "check rbL on");
                // The photo button fires an image capture intent, and the picture is stored under
                // the waypoint's name.
                string photo = device.Run("tab 2", "wait 100", "tap button2", "wait 100");
                Assert.Contains("intent: android.media.action.IMAGE_CAPTURE", photo);
                Assert.True(File.Exists(Path.Combine(device.Folder, "sdcard", "QVM_Data", "pictures", "Summit.jpg")));
                device.Run("menu Save and exit", "wait 100");

                string screen = device.Run("tap listview2 0", "wait 100", "screen");
                // The saved waypoint shows the photo as a bitmap.
                Assert.Contains("imageView1 img=bitmap", screen);
                screen = device.Run("tab 1", "wait 100", "screen");
                Assert.Contains("chkName \"Show name\" [ ]", screen);
                Assert.Contains("rbL \"L\" [x]", screen);
                // Alpha 127 shows as 51% transparency, and showing it changes nothing.
                Assert.Contains("skbStyleAlpha progress=51/100", screen);

                // A coordinate that does not parse keeps the stored one.
                device.Run("tab 0", "wait 100", "type TxtWptCoo N 47 x E 010", "menu Save and exit", "wait 100");
                screen = device.Run("tap listview2 0", "wait 100", "tab 0", "wait 100", "screen");
                Assert.Contains("TxtWptCoo \"N 47° 25.267' E 010° 59.119'\"", screen);
                // Altitude 2962 is shown with a thousands separator and the unit m.
                Assert.Contains("TxtWptAlt \"2,962m\"", screen);
                // The failed save kept the style as well.
                Assert.Contains("skbStyleAlpha progress=51/100", device.Run("tab 1", "wait 100", "screen"));
            }
        }

        /// <summary>
        /// Route point list: move down, reverse, delete, paste and recalculate. The point editor
        /// renames a point, and the saved route keeps 3 points.
        /// </summary>
        [Fact]
        public void RouteEditor_PointsMoveRevertDeletePaste_PointEditor()
        {
            using (var device = new Device())
            {
                Directory.CreateDirectory(Gpx(device));
                string file = Path.Combine(Gpx(device), "tour.gpx");
                File.WriteAllText(file, Tour);
                OpenTab(device, 3);
                NewWaypoint(device, "Hut", "N 47 24.000 E 010 58.000");
                // Hut is copied first, so that the route editor's Paste below has a point to
                // insert.
                device.Run("longtap listview2 0", "menu Copy", "tab 2", "wait 100", "menu Import", "wait 100");
                SelectFile(device, file);
                device.Until("ProgressInfoBtnOk \"OK\"\n", "tap fileselect_ok");
                // Opens route 0 (Ridge) and its points tab.
                device.Run("tap ProgressInfoBtnOk", "wait 100", "tap listview2 0", "wait 100", "tab 2", "wait 100");

                // Move down on R1 swaps it with R2, giving R2, R1, R3. The \*? in the regex allows
                // a selection mark.
                string screen = device.Run("tap lstRouteRwps 0", "popup Move down", "wait 200", "screen");
                Assert.Matches(@"\[0\]\*? R2 \|[^\n]*\n\s*\[1\]\*? R1 \|[^\n]*\n\s*\[2\]\*? R3 ", screen);
                // Reversing R2, R1, R3 gives R3, R1, R2.
                screen = device.Run("tap lstRouteRwps 0", "popup Reverse route", "wait 200", "screen");
                Assert.Matches(@"\[0\]\*? R3 \|[^\n]*\n\s*\[1\]\*? R1 \|[^\n]*\n\s*\[2\]\*? R2 ", screen);
                // Deletes row 0, R3, which leaves R1 and R2.
                screen = device.Run("tap lstRouteRwps 0", "popup Delete", "dialog Yes", "wait 200", "screen");
                Assert.DoesNotContain(" R3 |", screen.Substring(screen.IndexOf("screen:")));
                // After the paste and the recalculation, Hut is the third point.
                screen = device.Run("tap lstRouteRwps 0", "popup Paste", "tap lstRouteRwps 0", "popup Recalculate route", "wait 200", "screen");
                Assert.Matches(@"\[2\]\*? Hut \|", screen);

                // The point editor renames a point.
                device.Run("tap lstRouteRwps 1", "popup Info R2", "wait 100", "type name Col", "menu Save and exit", "wait 100");
                screen = device.Run("screen");
                Assert.Contains(" Col |", screen.Substring(screen.IndexOf("screen:")));

                Assert.Contains("dialog: Ridge [view] [Ok] [Cancel]", device.Run("tab 0", "wait 100", "tap buttonNaviOptions"));
                device.Run("dialog Cancel", "menu Save and exit", "wait 100");
                // The route now holds R1, Col and Hut, so it still counts 3 points.
                Assert.Contains("[0] Ridge | Length", device.Run("screen"));
                Assert.Contains("RWPs 3", device.Run("screen"));
            }
        }

        /// <summary>
        /// Imports the tour's track, checks its summary and a point row, shows it on the map and
        /// deletes it. Then it checks the tile cache of the map shown first: count, clear, and the
        /// cache-only option kept across saving.
        /// </summary>
        [Fact]
        public void TrackAndMapEditors_PointsCacheShowDelete()
        {
            using (var device = new Device())
            {
                Directory.CreateDirectory(Gpx(device));
                string file = Path.Combine(Gpx(device), "tour.gpx");
                File.WriteAllText(file, Tour);
                // The map is opened first so that tiles get cached for the map editor checks
                // below.
                device.Run("tap main_button_map", "wait 500", "back", "wait 100");
                OpenTab(device, 1);
                device.Run("menu Import", "wait 100");
                SelectFile(device, file);
                device.Until("ProgressInfoBtnOk \"OK\"\n", "tap fileselect_ok");
                device.Run("tap ProgressInfoBtnOk", "wait 100", "tap listview2 0", "wait 100");
                // The two segments give 2 + 1 = 3 points.
                Assert.Contains("textViewTrackDetails \"3 points, 0.19km", device.Run("tab 0", "wait 100", "screen"));
                string screen = device.Run("tab 2", "wait 100", "tap lstSegmentsPoints 0", "screen");
                // Row [0.1] is point 2 of segment 0: 47.301° is 47° 0.301 × 60 = 18.060', 10.902°
                // is 10° 54.120', at an elevation of 1,010m.
                Assert.Contains("[0.1] 2:  N 47° 18.060' E 010° 54.120'   1,010m", screen);
                Assert.Contains("[1]+ One point", screen);

                screen = device.Run("menu Show in map", "wait 200", "screen");
                // The map centers on that track point's coordinates.
                Assert.Contains("map: center 47.301,10.902", screen);
                device.Run("back", "wait 100", "menu Delete", "dialog Yes", "wait 100");
                Assert.Contains("[0]* Tracks | 0 Tracks", device.Run("screen"));

                // The map's tile cache from the map shown above.
                device.Run("tab 4", "wait 100", "tap listview2 0", "wait 100", "tab 1", "wait 100");
                // The pattern needs a tile count of at least 1, with no leading zero.
                Assert.Matches(" [1-9][0-9]* tiles", device.Run("tap cmdCacheInfo", "screen"));
                Assert.Contains(", 0 tiles.", device.Run("tap cmdCacheClear", "dialog Yes", "wait 100", "screen"));
                device.Run("check radio_cache_only on", "menu Save and exit", "wait 100");
                // Reopening the map record shows the cache-only option still set.
                Assert.Contains("radio_cache_only \"Cache only\" [x]", device.Run("tap listview2 0", "wait 100", "tab 1", "wait 100", "screen"));
            }
        }
    }
}
