/*
 * Drives the find page of a fresh Device through text commands and checks the hit rows in the
 * screen dump. Each test first sets a search origin, either the map cursor through
 * CursorAtMarienplatz or a GPS fix. It then picks a tab, a radio filter and spinners, types a text
 * and taps find. It polls with ScreenWith for a summary such as "2 hits within 50km" and reads the
 * names with Hits. Waypoints and tracks are written and counted directly in AllMyData.ActiveDb,
 * the database the running app uses.
 */
using System.Text.RegularExpressions;
using LanraVia.Db;
using Xunit;

namespace LanmeTra.Tests
{
    /// <summary>The find page from MainPage's find button: addresses, own databases, POIs and tours, acting on a hit.</summary>
    public class FindTests
    {
        /// <summary>Sets the map cursor at Marienplatz, back on the main page.</summary>
        static void CursorAtMarienplatz(Device device)
        {
            // The radius searches below measure from this cursor, so it must be set before the
            // find page opens; back returns to the main page, where main_button_find is tapped.
            device.Run("tap main_button_map", "maptap 48.137 11.575", "back", "wait 100");
        }

        /// <summary>The screen once it shows the text (background searches and downloads).</summary>
        static string ScreenWith(Device device, string text)
        {
            // Unlike Device.Until this does not assert: after at most 50 rounds of wait 100 it
            // returns the last screen anyway, and the caller's assertions report what is missing.
            string screen = device.Run("screen");
            for (int i = 0; i < 50 && !screen.Contains(text); i++)
                screen = device.Run("wait 100", "screen");
            return screen;
        }

        /// <summary>The names of the hit rows in their order.</summary>
        static string[] Hits(string screen)
        {
            // A hit row starts with an index under group 0, such as [0.3], then an optional
            // distance and direction prefix when the search has an origin, then the name, taken
            // lazily up to " |" or the line end. "[0.0] 0.09km ENE,  Ratskeller | restaurant"
            // yields "Ratskeller"; a worldwide row without the prefix yields its plain name.
            var rows = Regex.Matches(screen, @"\[0\.\d+\] (?:\S+km [A-Z]+,  )?([^|\n]+?)(?: \||\r?$)", RegexOptions.Multiline);
            var names = new string[rows.Count];
            // Names keep the screen order, so Assert.Equal on the result checks the sorting as
            // well as the set.
            for (int i = 0; i < rows.Count; i++) names[i] = rows[i].Groups[1].Value;
            return names;
        }

        [Fact]
        public void AddressAroundTheCursor_HitsInTheRadiusSortedByDistance()
        {
            using (var device = new Device())
            {
                CursorAtMarienplatz(device);
                // Tab 0 searches addresses and Radio1 searches around the cursor; the expected
                // names are listed in ascending distance.
                device.Run("tap main_button_find", "tab 0", "check TabFind_Radio1 on", "type EditText_Find München", "tap TabFind_Button_Find");
                string screen = ScreenWith(device, "hits within 50km");
                Assert.Equal(new[] { "Marienplatz", "Frauenkirche", "Viktualienmarkt", "München Hauptbahnhof", "Englischer Garten",
                    "Olympiaturm", "Schloss Nymphenburg", "Flughafen München" }, Hits(screen));
                // Marienplatz is 0.06km NE of the cursor at 48.137,11.575, which puts it first.
                Assert.Contains("0.06km NE,  Marienplatz", screen);

                // Worldwide the text alone decides.
                device.Run("check TabFind_Radio0 on", "type EditText_Find Wien", "tap TabFind_Button_Find");
                Assert.Equal(new[] { "Wien", "Stephansdom" }, Hits(ScreenWith(device, "2 hits")));
            }
        }

        [Fact]
        public void OwnDatabases_ByTextOrFilter_FavouritesByRating()
        {
            using (var device = new Device())
            {
                // The waypoints go straight into the active database while the app runs;
                // SaveWaypoint needs the category id from NewItemCategorieId.
                ViewModel db = AllMyData.ActiveDb;
                int cat = db.NewItemCategorieId(EnumsConsts.eDatatypes.Waypoint);
                // Each waypoint differs in a field that one filter reads: Cafe Rot has Rating 2,
                // Home has Flags 2048, and Cafe Blau has Rating 5 and "river" in its Info.
                db.SaveWaypoint(new Waypoint { Name = "Cafe Rot", IdCat = cat, Lat = 48.1, Lon = 11.5, Rating = 2 });
                db.SaveWaypoint(new Waypoint { Name = "Home", IdCat = cat, Lat = 48.2, Lon = 11.6, Flags = 2048 });
                db.SaveWaypoint(new Waypoint { Name = "Cafe Blau", IdCat = cat, Lat = 48.3, Lon = 11.7, Rating = 5, Info = "by the river" });

                // Tab 1 searches own databases; with a blank text, the text filter shows a toast
                // instead of searching.
                device.Run("tap main_button_find", "tab 1", "check TabFind_Radio0 on", "type EditText_Find  ");
                Assert.Contains("toast: Please enter a search text", device.Run("tap TabFind_Button_Find"));
                device.Run("type EditText_Find river", "tap TabFind_Button_Find");
                // "river" occurs only in Cafe Blau's Info, so the text search reads Info as well
                // as the name.
                Assert.Equal(new[] { "Cafe Blau" }, Hits(ScreenWith(device, "1 hit")));

                // The other filters run with an empty text.
                device.Run("check TabFind_Radio2 on", "type EditText_Find ", "tap TabFind_Button_Find");
                // Radio2 returns the rated waypoints, Rating 5 before Rating 2; Home has no rating
                // and stays out.
                Assert.Equal(new[] { "Cafe Blau", "Cafe Rot" }, Hits(ScreenWith(device, "2 hits")));
                device.Run("check TabFind_Radio1 on", "tap TabFind_Button_Find");
                // Radio1 returns only the waypoint with Flags 2048.
                Assert.Equal(new[] { "Home" }, Hits(ScreenWith(device, "1 hit")));
            }
        }

        [Fact]
        public void PoisAndToursAroundTheGpsFix_ByCategory()
        {
            using (var device = new Device())
            {
                device.Run("tap main_button_gps", "check GpsActivateToggle on", "gps 48.137 11.575");
                // Backs out until the dump names MainPage, at most three times, because the main
                // page's find button is needed next.
                for (int i = 0; i < 3 && !device.Run("screen").Contains("screen: MainPage"); i++) device.Run("back", "wait 100");
                // Tab 2 searches POIs and tours, and Radio2 uses the GPS fix as the origin.
                device.Run("tap main_button_find", "tab 2", "check TabFind_Radio2 on", "pick TabFind_Spinner_Server 0", "pick TabFind_Spinner_Categories 9",
                    "type EditText_Find ", "tap TabFind_Button_Find");
                string screen = ScreenWith(device, "2 hits within 50km");
                Assert.Equal(new[] { "Ratskeller", "Hofbräuhaus" }, Hits(screen));
                // Ratskeller lies 0.09km ENE of the fix and comes first; Hits drops the category
                // text after " |".
                Assert.Contains("0.09km ENE,  Ratskeller | restaurant", screen);
                // Navigating to a hit starts from the fix.
                Assert.Contains("dialog: Hofbräuhaus", device.Run("tap listfindresults 0.1", "menu Destination", "wait 200"));
                device.Run("dialog Cancel");

                device.Run("pick TabFind_Spinner_Server 1", "pick TabFind_Spinner_Categories 2", "tap TabFind_Button_Find");
                screen = ScreenWith(device, "1 hit within 50km");
                // Server 1 lists tours, and the screen also shows the tour's length and point
                // count.
                Assert.Equal(new[] { "Isarweg Muenchen" }, Hits(screen));
                Assert.Contains("TrackLength: 4.2km / #6", screen);
            }
        }

        [Fact]
        public void ATourDownloadsOnceIntoTheEditor_ShowAllAndOptions()
        {
            using (var device = new Device())
            {
                CursorAtMarienplatz(device);
                device.Run("tap main_button_find", "tab 2", "check TabFind_Radio1 on", "pick TabFind_Spinner_Server 1", "pick TabFind_Spinner_Categories 0",
                    "type EditText_Find Isar", "tap TabFind_Button_Find");
                ScreenWith(device, "1 hit");
                // With no row selected, the menu only shows a toast.
                Assert.Contains("toast: Please select one item first", device.Run("menu Info and Save", "wait 100"));

                // The first open downloads the tour, shown by the ProgressInfo activity, and then
                // opens its editor.
                Assert.Contains("activity: ProgressInfo", device.Run("tap listfindresults 0.0", "menu Info and Save", "wait 300"));
                ScreenWith(device, "screen: TrackInfoPage");
                Assert.Contains("6 points, 4.2km", device.Run("tab 2", "screen"));
                device.Run("menu Save and exit", "wait 100");
                Assert.Single(AllMyData.ActiveDb.GetTracks(0, null, null));

                // Found again, the saved track is used: no second download, no second record.
                device.Run("tap TabFind_Button_Find");
                ScreenWith(device, "1 hit");
                string output = device.Run("tap listfindresults 0.0", "menu Info and Save", "wait 200");
                // The saved track is reused: no ProgressInfo appears, and the track count stays at
                // one.
                Assert.DoesNotContain("ProgressInfo", output);
                Assert.Contains("6 points, 4.2km", device.Run("tab 2", "screen"));
                device.Run("back", "wait 100");
                Assert.Single(AllMyData.ActiveDb.GetTracks(0, null, null));

                device.Run("menu Show in map", "wait 200");
                // The map summary shows the point count and the first and last points of the tour.
                Assert.Contains("6 points 48.1299,11.5834 .. 48.098,11.554", ScreenWith(device, "screen: MapPage"));
                device.Run("back", "wait 100");

                // Options: a radius of 2 km leaves the tours that start within it.
                device.Run("menu Search options", "wait 100", "type numberFindRadius 2", "dialog Ok", "type EditText_Find ", "tap TabFind_Button_Find");
                // The empty text keeps the search around the cursor, now limited to the 2km set in
                // the options.
                Assert.Equal(new[] { "Isarweg Muenchen", "Englischer Garten Runde" }, Hits(ScreenWith(device, "2 hits within 2km")));

                device.Run("pick TabFind_Spinner_Server 0", "pick TabFind_Spinner_Categories 9", "tap TabFind_Button_Find");
                ScreenWith(device, "2 hits within 2km");
                // The confirm dialog states how many hits go on the map.
                Assert.Contains("dialog: Show all in map 2 ?", device.Run("menu Show all in map", "wait 100"));
                device.Run("dialog Yes", "wait 200");
                string screen = ScreenWith(device, "screen: MapPage");
                Assert.Contains("marker 'Ratskeller' at 48.1373,11.5761", screen);
                Assert.Contains("marker 'Hofbräuhaus' at 48.1376,11.58", screen);
            }
        }
    }
}
