/*
 * Checks the main page's status texts at first start, its menu and help items, that the chosen
 * database stays active across a restart of the host, and that Back asks before closing the app.
 */
using Xunit;

namespace LanmeTra.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartScreen_ShowsTrialAndStatusFromSettingsAndDatabases()
        {
            using (var device = new Device())
            {
                string screen = device.Run("screen");
                Assert.Contains("screen: MainPage \"LanmeTra (Trial 10min)\"", screen);
                Assert.Contains("main_gps_status \"Off\"", screen);
                Assert.Contains("main_selected_database \"My Data\"", screen);
                Assert.Contains("main_share_status \"Off 1 min\"", screen);
                // First start creates the default database file in the device's sdcard folder.
                Assert.True(System.IO.File.Exists(System.IO.Path.Combine(device.Folder, "sdcard", "QVM_Data", "dbs", "My Data.qvmdb")));
                Assert.Contains("menu: Settings | About | Activate app", device.Run("menu"));
                Assert.Contains("intent: android.intent.action.VIEW http://help.example", device.Run("tap main_button_help"));

                // A restart on the same device keeps the last used database active.
                device.Run("tap main_button_list", "wait 200", "menu Add database", "type txtNewDB Alps", "tap cmdOk", "wait 100", "longtap lstDBs 3", "popup Set as active", "back", "wait 100");
                // Stopping and starting the host on the same Device keeps its folder, so the
                // stored choice of the active database is read again.
                device.Host.Stop();
                device.Host.Start(typeof(LanmeTra.MainPage).Assembly);
                Assert.Contains("main_selected_database \"Alps\"", device.Run("screen"));
            }
        }

        [Fact]
        public void Back_AsksAndYesEndsTheProgram()
        {
            using (var device = new Device())
            {
                Assert.Contains("dialog: Close the app? [Yes] [No]", device.Run("back"));
                Assert.Contains("screen: MainPage", device.Run("dialog No", "screen"));
                device.Run("back");
                // Yes ends the program, leaving no activity.
                Assert.Contains("activity: none", device.Run("dialog Yes", "wait 100"));
            }
        }
    }
}
