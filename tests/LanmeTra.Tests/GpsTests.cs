/*
 * Exercises the GPS page tab by tab: tab 0 holds the readout and the on/off switch, tab 1 the
 * tracklog, tab 2 the sun and moon times, and tab 3 the weather. Positions come from "gps" host
 * commands; in the readout test the numbers after latitude and longitude appear as altitude,
 * accuracy and course. Background downloads are awaited with ScreenWith, while other checks read
 * the screen right after the commands.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace LanmeTra.Tests
{
    /// <summary>The GPS page from MainPage's GPS button: readout, tracklog, sun and moon, weather.</summary>
    public class GpsTests
    {
        /// <summary>Opens the GPS page on the GPS tab and switches GPS on.</summary>
        static string GpsOn(Device device)
        {
            return device.Run("tap main_button_gps", "tab 0", "check GpsActivateToggle on");
        }

        /// <summary>The screen once it shows the text count times (background downloads).</summary>
        static string ScreenWith(Device device, string text, int count = 1)
        {
            // Counting through Regex.Escape matches texts like "[4] " or the bitmap tag literally;
            // a count above 1 waits for repeated items. There is no assertion here: the last
            // screen is returned after at most 50 rounds.
            string screen = device.Run("screen");
            for (int i = 0; i < 50 && Regex.Matches(screen, Regex.Escape(text)).Count < count; i++)
                screen = device.Run("wait 100", "screen");
            return screen;
        }

        [Fact]
        public void GpsOn_FixesShowReadoutAndSatellites_MainPageFollowsOnAndOff()
        {
            using (var device = new Device())
            {
                string screen = GpsOn(device) + device.Run("screen");
                Assert.Contains("GpsActivateToggle \"GPS on\" [x]", screen);
                Assert.Contains("GpsLocationText \"-\"", screen);

                screen = device.Run("gps 47.5 8.5 400 3 90", "gps 47.501 8.5 410 5 45", "screen");
                Assert.Contains("GpsStatusText \"Ok (2000ms/10m)\"", screen);
                // The dump shows the latest fix: 47.501° is 47° plus 0.001 × 60 = 0.060 minutes,
                // giving 30.060'.
                Assert.Contains("GpsLocationText \"N 47° 30.060' E 008° 30.000'\"", screen);
                Assert.Contains("GpsSpeedText \"18km/h\"", screen);
                Assert.Contains("GpsCourseText \"45°\"", screen);
                Assert.Contains("GpsAltitudeText \"410m\"", screen);
                Assert.Contains("GpsAccuracyText \"5m\"", screen);
                // Newlines inside a text appear escaped in the dump, so the pattern matches a
                // backslash and n between the Prn header and the 02 and 27 rows.
                Assert.Matches(@"GpsSatText ""Prn .*\\n02 .*\\n27 ", screen);
                // The main page's GPS status follows the switch, both here and after switching
                // off.
                Assert.Contains("main_gps_status \"On\"", device.Run("back", "screen"));

                screen = device.Run("tap main_button_gps", "check GpsActivateToggle off", "screen");
                Assert.Contains("GpsStatusText \"GPS is off\"", screen);
                Assert.Contains("GpsLocationText \"-\"", screen);
                Assert.Contains("main_gps_status \"Off\"", device.Run("back", "screen"));
            }
        }

        [Fact]
        public void Tracklog_RecordsFixesBySummaryDeletesAndSavesIntoActiveDatabase()
        {
            using (var device = new Device())
            {
                GpsOn(device);
                device.Run("gps 47.5 8.5", "tab 1");
                string screen = device.Run("screen");
                // The tracklog switch is already checked once GPS is on, and the first fix is
                // logged as one point.
                Assert.Contains("pvi_tracklog_switch \"Tracklog on\" [x]", screen);
                Assert.Contains("tracklog_textview_action \"One point at ", screen);

                // 2.2 km each: beyond the default resolution's 1000 m, so both are logged; 100 m is not
                screen = device.Run("gps 47.52 8.5", "gps 47.521 8.5", "gps 47.54 8.5", "screen");
                Assert.Contains("tracklog_textview_action \"3 points, 4.4km, ", screen);

                // Delete asks for confirmation first; Yes empties the log, so the summary turns to
                // "-" and Save is disabled.
                Assert.Contains("dialog: Clear the active tracklog? [Yes] [No]", device.Run("tap tracklog_button_delete"));
                screen = device.Run("dialog Yes", "screen");
                Assert.Contains("toast: Active Tracklog was deleted.", screen);
                Assert.Contains("tracklog_textview_action \"-\"", screen);
                Assert.Contains("tracklog_button_save \"Save\" (disabled)", screen);

                // switching off logs the closing point, switching on a new first point
                screen = device.Run("check pvi_tracklog_switch off", "check pvi_tracklog_switch on", "screen");
                // Both points lie at the last fix 47.54 8.5, hence 0.00km.
                Assert.Contains("tracklog_textview_action \"2 points, 0.00km, ", screen);
                Assert.Contains("main_gps_tracklog_status \"On\"", device.Run("back", "screen"));

                device.Run("tap main_button_gps", "tab 1");
                // Saving goes to the active database, named My Data in the dialog, and opens the
                // saved track's editor in that folder.
                Assert.Contains("dialog: Save the active tracklog to database My Data? [Yes] [No]", device.Run("tap tracklog_button_save"));
                screen = device.Run("dialog Yes", "screen");
                Assert.Contains("activity: TrackInfoPage", screen);
                Assert.Contains("markInfoFolder \"My Data\"", screen);
                Assert.Contains("textViewTrackDetails \"2 points, 0.00km, ", screen);
            }
        }

        [Fact]
        public void Astro_SunAndMoonTimesAtTheCursorOrTheFix()
        {
            using (var device = new Device())
            {
                // The cursor at Marienplatz and the fix at 47.5 8.5 are far apart, so each astro
                // radio shows which place it uses.
                device.Run("tap main_button_map", "maptap 48.137 11.575", "back");
                GpsOn(device);
                device.Run("gps 47.5 8.5", "tab 2");
                string screen = device.Run("check astro_1 on", "screen");
                // astro_1 uses the cursor: 0.137 × 60 = 08.220 minutes.
                Assert.Contains("satelliteaccuracy \"N 48° 08.220' E 011° 34.500'\"", screen);
                // Only the layout of the times is checked, as hh:mm pairs, since the values change
                // with the day.
                Assert.Matches(@"astrotxtinfos "".*\\nTwilight:  \d\d:\d\d  \d\d:\d\d\\nSun:  \d\d:\d\d  \d\d:\d\d\\nMoon: ", screen);

                screen = device.Run("check astro_2 on", "screen");
                Assert.Contains("satelliteaccuracy \"N 47° 30.000' E 008° 30.000'\"", screen);
                Assert.Matches(@"\\nSun:  \d\d:\d\d  \d\d:\d\d\\n", screen);
            }
        }

        [Fact]
        public void Weather_FiveDayForecastForTheFixWithItsIcons()
        {
            using (var device = new Device())
            {
                GpsOn(device);
                device.Run("gps 47.37 8.54", "tab 3");
                // Waits for row [4], the fifth forecast day, which comes from the background
                // download.
                string screen = ScreenWith(device, "[4] ");
                // The forecast is for the fix: 0.37 × 60 = 22.200 and 0.54 × 60 = 32.400 minutes.
                Assert.Contains("textweather \"N 47° 22.200' E 008° 32.400'\"", screen);
                Assert.Matches(@"\[0\] Today, \w+\\n-?\d+/-?\d+°C, \d+hPa, \d+%\\n", screen);
                Assert.DoesNotContain("[5] ", screen);
                // The icons arrive after the text rows, so this wait counts five bitmaps.
                screen = ScreenWith(device, "<weatherlistitemimage bitmap 50x50>", 5);
                Assert.Equal(5, Regex.Matches(screen, "<weatherlistitemimage bitmap 50x50>").Count);
            }
        }
    }
}
