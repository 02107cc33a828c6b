/*
 * Drives the app through Device command scripts and checks the text it prints, to test navigation
 * to a waypoint and to a track. Until polls the printed output while routes are calculated in the
 * background. OpenDestination and NavigateToTower build the shared setup, and each test then feeds
 * GPS fixes and menu choices and looks for map markers, panel texts and spoken lines. The lengths
 * checked follow from the grid: near 48°N, 0.01° of latitude is about 1.11 km and 0.01° of
 * longitude about 0.74 km.
 */
using Xunit;

namespace LanmeTra.Tests
{
    /// <summary>
    /// Navigation from a waypoint's editor: route calculation with the options dialog, guidance on
    /// the map with speech, and the guidance panel's menu. The online routing stand-in routes on a
    /// north-south / east-west grid: from the start 48.1,11.5 to the tower 48.12,11.53 north for
    /// 2.2 km, then right (east) for 2.2 km.
    /// </summary>
    public class NaviTests
    {
        /// <summary>What the device printed until the text shows (background calculations).</summary>
        static string Until(Device device, string text, string first = "wait 100")
        {
            // The first command runs once and its output is kept, so passing an action such as
            // "dialog Ok" as first lets the polling capture what that action prints.
            string output = device.Run(first);
            // Polls at most 50 more times, each with a 100 ms wait and a screen dump, appending
            // all output; a text that never shows fails the assert below after the last round.
            for (int i = 0; i < 50 && !output.Contains(text); i++)
                output += device.Run("wait 100", "screen");
            Assert.Contains(text, output);
            // The whole accumulated output is returned, so callers may assert on lines printed
            // before the awaited text.
            return output;
        }

        /// <summary>GPS on at the start, a new waypoint "Tower" and its "Destination" menu: the options dialog.</summary>
        static void OpenDestination(Device device)
        {
            // The GPS position 48.1,11.5 is set before the waypoint is created, so it becomes the
            // route start; the last command opens the options dialog, whose route is calculated in
            // the background.
            device.Run("tap main_button_gps", "check GpsActivateToggle on", "gps 48.1 11.5", "back",
                "tap main_button_list", "tap lstDBs 1", "tab 3", "menu New waypoint",
                "type TxtWptName Tower", "type TxtWptCoo 48.12 11.53", "menu Destination");
        }

        /// <summary>Navigation to the tower along the route Google calculates.</summary>
        static void NavigateToTower(Device device)
        {
            OpenDestination(device);
            Until(device, "Length 4.5km");
            // Index 1 selects the second routing source, which starts a new calculation whose
            // summary begins with "Grid roads".
            device.Run("pick route_online_spinner 1");
            Until(device, "Grid roads, Length 4.5km");
            // Confirming the dialog starts guidance, and layoutNavi, the guidance panel on the
            // map, is what is awaited.
            Until(device, "layoutNavi", "dialog Ok");
        }

        [Fact]
        public void NavigateToAWaypoint_CalculatesWithTheChosenSource_AndShowsTheActiveRouteOnTheMap()
        {
            using (var device = new Device())
            {
                OpenDestination(device);
                // The default options: on-road, fastest, by car, from Bing.
                string dialog = Until(device, "Length 4.5km");
                Assert.Contains("dialog: Tower [view] [Ok] [Cancel]", dialog);
                Assert.Contains("rb_Onroad \"Onroad\" [x]", dialog);
                Assert.Contains("route_online_spinner sel=0 {*Bing Online | Google Online}", dialog);
                Assert.Contains("txt_summary \"Length 4.5km, duration 5m20s", dialog);

                device.Run("pick route_online_spinner 1");
                Assert.Contains("txt_summary \"Grid roads, Length 4.5km", Until(device, "Grid roads"));

                string map = Until(device, "layoutNavi", "dialog Ok");
                Assert.Contains("activity: MapPage", map);
                Assert.Contains("map: marker 'Start' at 48.1,11.5", map);
                Assert.Contains("map: marker 'Tower' at 48.12,11.53", map);
                Assert.Contains("points 48.1,11.5 .. 48.12,11.53 width 18", map);
                Assert.Contains("txtNaviDirection \"Head north\\nDest: 4.4km\"", map);
                // Zero means no active route, as the panel menu test shows after Stop navigation.
                Assert.NotEqual(0, App.Settings.ActiveRouteID);
            }
        }

        [Fact]
        public void Guidance_FollowsEachFix_SpeaksTheNextManeuver_AndNoticesALostRoute()
        {
            using (var device = new Device())
            {
                NavigateToTower(device);

                // The gps arguments are latitude, longitude, altitude, speed and course, as the
                // altitude and speed conversions in the settings test show: here 0.005° north of
                // the start, heading north at 36 m/s.
                string panel = device.Run("gps 48.105 11.5 0 36 0", "wait 200", "screen");
                Assert.Contains("speak: In 1.7 kilometer Turn right heading east", panel);
                // The turn at 48.12 is 0.015°, about 1.67 km, ahead; at 36 m/s that is about 46 s,
                // and 1.7 km plus the 2.2 km east leg gives 3.9 km to the destination.
                Assert.Contains("txtNaviDist \"1.7km  46s\"", panel);
                Assert.Contains("txtNaviDirection \"Turn right heading east\\nDest: 3.9km\"", panel);

                // Past the turn and heading 90° on the east leg: 0.02° of longitude to the tower
                // is about 1.48 km, shown as 1.5 km, and the next maneuver is the destination
                // itself.
                panel = device.Run("gps 48.12 11.51 0 36 90", "wait 200", "screen");
                Assert.Contains("speak: In 1.5 kilometer Destination", panel);
                Assert.Contains("txtNaviDirection \"Destination\"", panel);

                // 1 km south of the road.
                panel = device.Run("gps 48.11 11.52 0 36 90", "wait 200", "screen");
                // Auto recalculation is off in this test, so leaving the route is only announced,
                // and the panel shows the notice in place of the distance.
                Assert.Contains("speak: Route needs to be recalculated", panel);
                Assert.Contains("txtNaviDist \"Route needs to be recalculated\"", panel);
            }
        }

        [Fact]
        public void PanelMenu_RecalculatesListsStationsGoesBackAndStops_AndRecalculatesAutomaticallyWhenSet()
        {
            using (var device = new Device())
            {
                // Auto recalculation is switched on before navigating, so the off-route fix near
                // the end of this test is recalculated without a dialog.
                device.Run("menu Settings", "check checkBoxNaviAutoRecalc on", "back");
                NavigateToTower(device);
                // Recalculate takes the current fix as the new start: 1.7 km north to the turn
                // plus 2.2 km east gives 3.9 km.
                device.Run("gps 48.105 11.5 0 36 0", "tap layoutNavi", "popup Recalculate");
                Until(device, "Grid roads, Length 3.9km");
                string map = Until(device, "'Start' at 48.105,11.5", "dialog Ok");
                // rwp_2 is the turn point of the grid route, at the tower's latitude and the
                // start's longitude.
                Assert.Contains("map: marker 'rwp_2' at 48.12,11.5", map);

                string list = device.Run("tap layoutNavi", "popup List of directions", "screen");
                Assert.Contains("[0] Start | Head north | 0m", list);
                Assert.Contains("[1] Turn right heading east | 1.7km", list);
                Assert.Contains("[2] Tower | Destination | 3.9km", list);
                // Show in map for list entry 1 centres the map on that turn point.
                Assert.Contains("map: center 48.12,11.5", device.Run("tap wp_list 1", "popup Show in map", "screen"));

                // Go back asks first and then routes to the Start marker: 0.005° south of 48.11,
                // about 0.56 km.
                device.Run("gps 48.11 11.5 0 36 0", "tap layoutNavi", "popup Go back");
                Assert.Contains("dialog: Back to Start? [Yes] [No]", device.Run("screen"));
                device.Run("dialog Yes");
                Until(device, "Grid roads, Length 0.56km");
                Until(device, "speak: Now Head south", "dialog Ok");
                Assert.Contains("map: marker 'Start' at 48.105,11.5", device.Run("screen"));

                // 1.5 km west of the way back: recalculated from here without asking.
                Assert.Contains("speak: Recalculating route", device.Run("gps 48.11 11.48 0 36 270", "wait 100"));
                // The recalculated route starts at the off-route fix, so the Start marker moves
                // there.
                Assert.Contains("map: marker 'Start' at 48.11,11.48", Until(device, "'Start' at 48.11,11.48"));

                // Stop navigation asks first; after Yes the status bar container is hidden and the
                // active route id is reset to zero.
                device.Run("tap layoutNavi", "popup Stop navigation", "dialog Yes", "wait 100");
                Assert.Contains("map_statusbar_info_container (gone)", device.Run("screen"));
                Assert.Equal(0, App.Settings.ActiveRouteID);
            }
        }

        [Fact]
        public void NavigateToATrack_BackAlongTheTracklog_AndToASavedTracksEnd()
        {
            using (var device = new Device())
            {
                // A tracklog north from 48.1,11.5, 2.2 km a fix; no navigation yet.
                device.Run("tap main_button_gps", "check GpsActivateToggle on", "gps 48.1 11.5", "gps 48.12 11.5", "gps 48.14 11.5", "back",
                    "tap main_button_map", "wait 100", "tap statusbar_navi", "tap layoutNavi", "popup Go back");
                // Going back along a tracklog selects the off-road option, and the way covers the
                // logged fixes, 2 × 2.2 km.
                string dialog = Until(device, "Length 4.4km", "dialog Yes");
                Assert.Contains("rb_Offroad \"Offroad\" [x]", dialog);
                string map = Until(device, "txtNaviDist \"4.4km", "dialog Ok");
                // The way back is the tracklog reversed, from its last fix to its first.
                Assert.Contains("points 48.14,11.5 .. 48.1,11.5 width 18", map);
                device.Run("tap layoutNavi", "popup Stop navigation", "dialog Yes", "wait 100");

                // The tracklog saved, and from 48.1,11.52 to the saved track's end.
                device.Run("back", "tap main_button_gps", "tab 1", "tap tracklog_button_save", "dialog Yes", "wait 100", "gps 48.1 11.52", "menu Destination");
                // 4.7 km is the straight distance from 48.1,11.52 to the end at 48.14,11.5: about
                // 4.45 km north and 1.49 km west.
                Assert.Contains("rb_Offroad \"Offroad\" [x]", Until(device, "txt_summary \"Length 4.7km"));
                map = Until(device, "layoutNavi", "dialog Ok");
                Assert.Contains("points 48.1,11.52 .. 48.14,11.5 width 18", map);
            }
        }
    }
}
