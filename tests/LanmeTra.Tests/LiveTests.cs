/*
 * Tests the Live page. The share tab uploads a name and position under a key and shows the
 * returned id on the last line of shareinfo. The shared tab fetches the locations uploaded under a
 * key as rows, markers and waypoint editors. A device reads back its own uploads, so one Device
 * plays both sides, and background work is awaited through ScreenWith with a regex.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace LanmeTra.Tests
{
    /// <summary>The Live page from MainPage's rss button: share my location, follow shared locations.</summary>
    public class LiveTests
    {
        /// <summary>
        /// Group 1 is the 36 uppercase hex digits and dashes that end the shareinfo text after an
        /// escaped newline.
        /// </summary>
        const string SharedId = @"shareinfo "".*\\n([0-9A-F-]{36})""";

        /// <summary>The screen once it matches the pattern (the upload or query runs in the background).</summary>
        static string ScreenWith(Device device, string pattern)
        {
            string screen = device.Run("screen");
            for (int i = 0; i < 50 && !Regex.IsMatch(screen, pattern); i++)
                screen = device.Run("wait 100", "screen");
            return screen;
        }

        /// <summary>Live page, share tab: my name and the key I share with, then Share now.</summary>
        static string ShareNow(Device device, string name, string key)
        {
            // Returns only once an id appears, so a caller can query the key right after.
            device.Run("tap main_button_rss", "tab 0", "type sharetxtname " + name, "type sharetxtshared " + key, "tap sharebutton1");
            return ScreenWith(device, SharedId);
        }

        [Fact]
        public void ShareNow_KeepsTheNewId_NextUploadsUseIt_GpsTabUploadsToo()
        {
            using (var device = new Device())
            {
                device.Run("tap main_button_gps", "tab 0", "check GpsActivateToggle on", "gps 47.5 8.5 400 3 90", "tap GpsShareButton");
                // Before the Live page is set up, the GPS tab's share button only reports that it
                // must be configured.
                Assert.Contains("GpsReportText \"Please configure first on the Live-Share-Page.\"", ScreenWith(device, "GpsReportText \"P"));

                string screen = device.Run("back", "tap main_button_rss", "tab 0", "type sharetxtname Carla", "type sharetxtshared bad-key", "tap sharebutton1", "wait 300", "screen");
                // A malformed key is refused on the page, and shareinfo holds the message alone,
                // with no id.
                Assert.Contains("shareinfo \"Please enter a valid key\\n\"", screen);

                device.Run("type sharetxtshared q8w3e-5r7t2-z9", "tap sharebutton1");
                string id = Regex.Match(ScreenWith(device, SharedId), SharedId).Groups[1].Value;
                Assert.NotEqual("", id);

                screen = device.Run("tap sharebutton1", "wait 500", "screen");
                // Sharing again keeps the id: the pattern requires the same id after the first
                // line, which is kept as shared.
                string shared = Regex.Match(screen, @"shareinfo ""([^\\]*)\\n" + id + "\"").Groups[1].Value;
                Assert.NotEqual("", shared);

                // The GPS tab's upload goes to the kept id, a second later.
                device.Run("back", "wait 1100", "tap main_button_gps", "tab 0", "tap GpsShareButton");
                // The report must start with slash-separated numbers and must not equal the
                // earlier shareinfo line; the 1100 ms wait before it gives the new upload time to
                // differ.
                string uploaded = @"GpsReportText ""(?!" + Regex.Escape(shared) + @""")\d+/\d+/\d+ ";
                Assert.Matches(uploaded, ScreenWith(device, uploaded));

                device.Run("back", "tap main_button_rss", "tab 0", "check shareonoff on", "type sharetxtintervall 5", "back");
                Assert.Contains("main_share_status \"On 5 min\"", device.Run("screen"));
                screen = device.Run("tap main_button_rss", "tab 0", "screen");
                // Name, key and id are still there after leaving and reopening the page.
                Assert.Contains("sharetxtname \"Carla\"", screen);
                Assert.Contains("sharetxtshared \"q8w3e-5r7t2-z9\"", screen);
                Assert.Contains("\\n" + id + "\"", screen);
            }
        }

        [Fact]
        public void Shared_GetMakesWaypoints_UpdateFollowsThePeriodicUpload_OnMapAndInEditor()
        {
            using (var device = new Device())
            {
                // The same key is used both to upload and to query, so Bert's own upload comes
                // back.
                const string key = "m4n8b-2v6c9-x3";
                device.Run("tap main_button_gps", "tab 0", "check GpsActivateToggle on", "gps 47.5 10.5", "back");
                ShareNow(device, "Bert", key);

                Assert.Contains("toast: Please enter a valid key", device.Run("tab 1", "type sharedTxtKey short", "tap sharedbutton1"));
                device.Run("type sharedTxtKey " + key, "tap sharedbutton1");
                string screen = ScreenWith(device, "1 shared location");
                // A location fetched for the first time is marked (new).
                Assert.Contains("[0] (new) Bert |", screen);
                screen = device.Run("tap sharedlistitemvisible 0", "screen");
                // After the tap the row has lost (new); its text is kept so the update can be
                // detected by its change.
                string row = Regex.Match(screen, @"\[0\] Bert \|[^\n]*").Value;
                Assert.EndsWith("| <sharedlistitemvisible icon_o>", row);

                // Sharing on: the next fix is uploaded by the periodic upload, more than the
                // second after the first upload that a waypoint's time is ahead of its record.
                device.Run("tab 0", "check shareonoff on", "back", "wait 1000", "tap main_button_gps", "tab 0", "gps 47.6 10.7", "back", "tap main_button_rss", "tab 1");
                // Update until the upload has arrived and the row shows the newer time.
                for (int i = 0; i < 20 && screen.Contains(row); i++)
                {
                    device.Run("wait 100", "tap sharedButtonUpdate");
                    // Each round waits for the update's "Done"; the loop ends once the remembered
                    // row is gone, after at most 20 rounds.
                    screen = ScreenWith(device, "sharedtxtresult \"Done\"");
                }
                Assert.DoesNotContain(row, screen);

                screen = device.Run("back", "tap main_button_map", "wait 300", "screen");
                // The label starts with Bert and runs up to the quote, and the marker command
                // needs the whole label.
                string label = Regex.Match(screen, @"marker '(Bert [^']*)' at 47.6,10.7").Groups[1].Value;
                // Passing the screen as the message means a missing marker prints the dump.
                Assert.True(label != "", screen);

                screen = device.Run("marker " + label, "popup Info Bert", "tab 2", "screen");
                Assert.Contains("key \"" + key + "\\nLast position: ", screen);
                Assert.Contains("getupdate \"Get updates\" [ ]", screen);
                device.Run("check getupdate on", "tap update");
                // Nothing has been uploaded since, so the update reports no new data.
                screen = ScreenWith(device, "No new data for Bert");
                Assert.Contains("getupdate \"Get updates\" [x]", screen);
            }
        }
    }
}
