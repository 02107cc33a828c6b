/*
 * Checks the settings page, the about page, the update check at start and the activation form
 * through Device command scripts, reading results from the printed screen, from App.Settings and
 * from the preferences file in the device folder. The update test edits a file in the online
 * services' data folder and writes the old contents back in a finally block, so later tests see
 * the file as before.
 */
using System;
using System.IO;
using Xunit;

namespace LanmeTra.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void Settings_ControlsStoreTheirValues_AndOtherPagesFollow()
        {
            using (var device = new Device())
            {
                device.Run("menu Settings", "wait 100", "check radioButtonTrackResolutionNoLimit on", "check rbDarkTheme on",
                    "check checkBoxUpdateAutoCheck off", "check radioButtonMobName1 on", "type editMobNumber 7", "type editMobFormat WP",
                    "pick spinnerCoords 3", "pick spinnerUnits 2", "check radioButtonMapScale4 on", "check radioButtonMarkScale05 on");
                // The label of the first mob naming option is built from the typed number 7 and
                // the format WP.
                Assert.Contains("RadioButton radioButtonMobName1 \"User (WP7)\" [x]", device.Run("screen"));

                // The key page opens with the stored key already filled in.
                string keyPage = device.Run("tap btnQmzKey", "wait 100", "screen");
                Assert.NotEmpty(App.Settings.QmzKey);
                Assert.Contains("txtNewDB \"" + App.Settings.QmzKey + "\"", keyPage);
                device.Run("type txtNewDB my-map-key", "tap cmdOk", "wait 100");
                Assert.Equal("my-map-key", App.Settings.QmzKey);

                // Each choice is stored as an Android shared-preferences XML entry: the dark theme
                // as LightThemeSetting false, full resolution as TracklogResolution 0, and
                // coordinate system index 3 as Coordinatesystem 3.
                string prefs = File.ReadAllText(Path.Combine(device.Folder, "data", "shared_prefs", "lanmetra.ini.xml"));
                foreach (string stored in new[] { "<int name=\"TracklogResolution\" value=\"0\" />", "<boolean name=\"LightThemeSetting\" value=\"false\" />",
                    "<boolean name=\"UpdateAutoCheck\" value=\"false\" />", "<int name=\"MobNameMode\" value=\"1\" />", "<int name=\"Coordinatesystem\" value=\"3\" />",
                    "<int name=\"Units\" value=\"273544\" />", "<float name=\"MapScaleFactorF\" value=\"4\" />", "<float name=\"MarkScaleFactorF\" value=\"0.5\" />" })
                    Assert.Contains(stored, prefs);

                // Reopening the page shows the stored values read back.
                string again = device.Run("back", "menu Settings", "wait 100", "screen");
                Assert.Contains("RadioButton radioButtonTrackResolutionNoLimit \"Full (every point)\" [x]", again);
                Assert.Contains("Spinner spinnerUnits sel=2", again);

                // units and coordinate system as the GPS page shows them
                string gps = device.Run("back", "tap main_button_gps", "wait 100", "check GpsActivateToggle on", "gps 48.13743 11.57549 500 10 90", "wait 200", "screen");
                // Coordinate system 3 prints UTM: zone 32U, then easting and northing.
                Assert.Contains("GpsLocationText \"32U 691602 5334783\"", gps);
                // Units index 2 gives feet and miles per hour: 500 m / 0.3048 is about 1,640 ft,
                // and 10 m/s × 3.6 / 1.609 is about 22 mph.
                Assert.Contains("GpsAltitudeText \"1,640ft\"", gps);
                Assert.Contains("GpsSpeedText \"22mp/h\"", gps);
            }
        }

        [Fact]
        public void About_ShowsVersionAndReleaseNotes_AndChecksForUpdate()
        {
            using (var device = new Device())
            {
                Assert.Contains("about_update_info \"LanmeTra 1.0.0.0\\n\\nMaps, GPS", device.Run("menu About", "wait 100", "screen"));
                Assert.Contains("about_update_info \"LanmeTra release notes\\n\\n1.0\\n- First release.\"", device.Run("tap btn_release_nodes", "screen"));
                // The update check runs in the background; the 300 ms wait lets it print its
                // result.
                Assert.Contains("about_update_info \"You are using the latest version.\"", device.Run("tap btn_update", "wait 300", "screen"));
            }
        }

        [Fact]
        public void Start_ChecksForUpdateWhenDue_ShowsTheNoticeWithItsLink()
        {
            // the update file names a newer version while this test runs
            string file = Path.Combine(OnlineServices.Server.DataFolder, "updates", "update.xml");
            string latest = File.ReadAllText(file);
            // Raising the major version in the served update file makes it newer than the running
            // 1.0.0.0.
            File.WriteAllText(file, latest.Replace("<Major>1</Major>", "<Major>9</Major>"));
            try
            {
                using (var device = new Device())
                {
                    // No command is given: the check runs by itself at start, and the update time
                    // it sets lies within the last minute.
                    string box = device.Until("screen: MessageBox");
                    Assert.InRange(DateTime.Now - App.Settings.UpdateLastCheck, TimeSpan.Zero, TimeSpan.FromMinutes(1));
                    Assert.Contains("MsgBoxTextView \"New version available: 9.0.0.0\\nhttp://files.example/software/LanmeTra.apk\\n\\nFirst release.", box);
                    // Tapping the notice text opens its download link with a VIEW intent.
                    Assert.Contains("intent: android.intent.action.VIEW http://files.example/software/LanmeTra.apk", device.Run("tap MsgBoxTextView"));
                    Assert.Contains("screen: MainPage", device.Run("tap MsgBoxBtnOk", "screen"));
                }
            }
            finally { File.WriteAllText(file, latest); }
        }

        [Fact]
        public void Activate_WrongEntryShowsTheErrors_AndTheTrialStays()
        {
            using (var device = new Device())
            {
                // Name, email and serial are each too short or in the wrong format; the key is not
                // among the listed errors.
                device.Run("menu Activate app", "wait 100", "type ActivateName Al", "type ActivateEmail al@example",
                    "type ActivateSerial 1234", "type ActivateKey ABC");
                Assert.Contains("dialog: Activation failed. / Name too short, EMail wrong format, Serial-no must have 15 digits only, e.g. 12345-23456-34567 [Ok]",
                    device.Run("tap ActivateBtnOk"));
                // With every field in a valid format, activation still fails for this key, now
                // without a detail line.
                device.Run("dialog Ok", "type ActivateName Alice", "type ActivateEmail alice@example.com", "type ActivateSerial 12345-23456-34567");
                Assert.Contains("dialog: Activation failed. [Ok]", device.Run("tap ActivateBtnOk"));
                // The user id stays unset, and the title still shows the trial.
                Assert.Equal("", App.Settings.UserId);
                Assert.Contains("screen: MainPage \"LanmeTra (Trial 10min)\"", device.Run("dialog Ok", "tap ActivateBtnCancel", "wait 100", "screen"));
            }
        }
    }
}
