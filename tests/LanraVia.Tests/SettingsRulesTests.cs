using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using LanmeTra;
using LanraVia.Geo;
using LanraVia.Helper;
using Xunit;

namespace LanraVia.Tests
{
    public class SettingsRulesTests
    {
        const string UpdateXml = "http://files.example/software/updates/update.xml";

        static SettingsRulesTests()
        {
            Network.Use();
        }

        // ---- version comparison against the update file (Android 1.0.0.0, Desktop 2.3.1200.0)

        [Theory]
        [InlineData("DrasaZa Mobile Android", "0.9.9.9", OnlineUpdate.eResult.HasUpdate)]
        [InlineData("DrasaZa Mobile Android", "1.0.0.0", OnlineUpdate.eResult.NoUpdate)]
        [InlineData("DrasaZa Mobile Android", "1.0.0.1", OnlineUpdate.eResult.NoUpdate)]
        [InlineData("DrasaZa Desktop", "2.3.1199.9", OnlineUpdate.eResult.HasUpdate)]
        [InlineData("DrasaZa Desktop", "2.4.0.0", OnlineUpdate.eResult.NoUpdate)]
        [InlineData("DrasaZa Desktop", "2.3.1200.300", OnlineUpdate.eResult.NoUpdate)]
        public void CheckUpdate_ComparesEachPartOfTheVersion(string app, string version, OnlineUpdate.eResult expected)
        {
            var update = new OnlineUpdate(UpdateXml, version, app);
            update.CheckUpdate().Wait();
            Assert.Equal(expected, update.Result);
        }

        [Fact]
        public void CheckUpdate_NewVersionShowsVersionLinkCommentAndReadme_ElseSaysLatest()
        {
            var update = new OnlineUpdate(UpdateXml, "0.9.0.0", "DrasaZa Mobile Android");
            update.CheckUpdate().Wait();
            Assert.Equal(OnlineUpdate.eResult.NewVersion, update.Result);
            Assert.StartsWith("New version available: 1.0.0.0<br>", update.Html);
            Assert.Contains("<a href=\"http://files.example/software/LanmeTra.apk\">", update.Html);
            Assert.Contains("First release.", update.Html);
            Assert.Contains("LanmeTra 1.0.0.0<br>- Maps, GPS", update.Html);

            var current = new OnlineUpdate(UpdateXml, "1.0.0.0", "DrasaZa Mobile Android");
            current.CheckUpdate().Wait();
            Assert.Equal("You are using the latest version.", current.Html);

            var missing = new OnlineUpdate("http://files.example/software/updates/none.xml", "1.0.0.0", "DrasaZa Mobile Android");
            missing.CheckUpdate().Wait();
            Assert.Equal(OnlineUpdate.eResult.Error, missing.Result);
        }

        // ---- the values the settings page stores and what reads them

        sealed class MemorySettings : AppSettings
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            T Get<T>(string key, T def) { object v; return Values.TryGetValue(key, out v) ? (T)v : def; }
            public override void AddOrUpdateValue(string key, string value) { Values[key] = value; }
            public override void AddOrUpdateValue(string key, int value) { Values[key] = value; }
            public override void AddOrUpdateValue(string key, bool value) { Values[key] = value; }
            public override void AddOrUpdateValue(string key, float value) { Values[key] = value; }
            public override void AddOrUpdateValue(string key, double value) { Values[key] = value; }
            public override void AddOrUpdateValue(string key, DateTime value) { Values[key] = value; }
            public override void AddOrUpdateValue(string key, Coordinate value) { Values[key] = value; }
            public override string GetValueOrDefault(string key, string def) { return Get(key, def); }
            public override int GetValueOrDefault(string key, int def) { return Get(key, def); }
            public override bool GetValueOrDefault(string key, bool def) { return Get(key, def); }
            public override float GetValueOrDefault(string key, float def) { return Get(key, def); }
            public override double GetValueOrDefault(string key, double def) { return Get(key, def); }
            public override DateTime GetValueOrDefault(string key, DateTime def) { return Get(key, def); }
            public override Coordinate GetValueOrDefault(string key, Coordinate def) { return Get(key, def); }
        }

        [Fact]
        public void EveryControlOfTheSettingsPage_StoresItsOwnValue()
        {
            var s = new MemorySettings();
            // each control set away from its default, as the page writes it
            s.TracklogResolution = 0; s.NoPowerSave = false; s.AllowGpsBackground = false; s.AutoCenterLocation = false;
            s.NaviAutoRecalc = true; s.NaviVoice = false; s.UpdateAutoCheck = false; s.LightTheme = false;
            s.InfoInRecordlist = false; s.TileDownloadNeedWifi = false; s.MobNameMode = 1; s.MobNameNextNumber = 7;
            s.MobNameFormat = "WP"; s.Coordinatesystem = Units.eCoordinatesystem.WGS84UTM; s.Units = Units.eUnits.Feet;
            s.MapSettingCompass = true; s.MapSettingHeadingUp = true; s.MapSettingColormodeDark = true; s.MapSettingPitch60 = true;
            s.MapDisplayLandmarks = true; s.MapDisplayTraffic = true; s.StatusBarVisible = false; s.MapSettingsCursorAddress = false;
            s.MapScaleFactorF = 4f; s.MarkScaleFactorF = 0.5f; s.QmzKey = "my-key";
            Assert.Equal(26, s.Values.Count);

            var r = new MemorySettings();
            foreach (var kv in s.Values) r.Values[kv.Key] = kv.Value;
            Assert.Equal(0, r.TracklogResolution);
            Assert.False(r.NoPowerSave || r.AllowGpsBackground || r.AutoCenterLocation || r.NaviVoice || r.UpdateAutoCheck
                || r.LightTheme || r.InfoInRecordlist || r.TileDownloadNeedWifi || r.StatusBarVisible || r.MapSettingsCursorAddress);
            Assert.True(r.NaviAutoRecalc && r.MapSettingCompass && r.MapSettingHeadingUp && r.MapSettingColormodeDark
                && r.MapSettingPitch60 && r.MapDisplayLandmarks && r.MapDisplayTraffic);
            Assert.Equal(1, r.MobNameMode);
            Assert.Equal("WP7", HelperX.NewWpName(r.MobNameNextNumber, r.MobNameFormat));
            Assert.Equal(Units.eCoordinatesystem.UTM, r.Coordinatesystem);
            Assert.Equal(Units.eUnits.Nautical, r.Units);
            Assert.Equal(4f, r.MapScaleFactorF);
            Assert.Equal(0.5f, r.MarkScaleFactorF);
            Assert.Equal("my-key", r.QmzKey);
        }

        [Theory]
        [InlineData(Units.eUnits.Meter, Units.eUnits.Miles, "km", "km/h", "m")]
        [InlineData(Units.eUnits.Feet, Units.eUnits.Meter, "nm", "kt", "ft")]
        [InlineData(Units.eUnits.Miles, Units.eUnits.Feet, "mi", "mp/h", "ft")]
        public void UnitsSpinner_EachChoiceReplacesTheUnitsBefore(Units.eUnits chosen, Units.eUnits before, string dist, string speed, string alt)
        {
            Units.Init(before);
            Units.Init(chosen);
            Assert.Equal(new[] { dist, speed, alt, "ha" }, new[] { Units.DistText, Units.SpeedText, Units.AltText, Units.AreaText });
            Units.Init(Units.eUnits.Metric);
        }

        [Theory]
        [InlineData(Units.eCoordinatesystem.WGS84Deg, "N 48.13743° E 11.57549°")]
        [InlineData(Units.eCoordinatesystem.WGS84DDec, "N 48° 08.246' E 011° 34.529'")]
        [InlineData(Units.eCoordinatesystem.WGS84DMSec, "N 48° 08' 14.7\" E 011° 34' 31.8\"")]
        [InlineData(Units.eCoordinatesystem.WGS84UTM, "32U 691602 5334783")]
        public void CoordinateSpinner_EachChoiceFormatsPositionsItsWay(Units.eCoordinatesystem chosen, string expected)
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Coordinatesystems.Init(chosen);
            Assert.Equal(expected, new Coordinate(48.13743, 11.57549).ToStringCoo());
            Coordinatesystems.Init(Units.eCoordinatesystem.DDMMM);
        }

        // ---- activation: each wrong field is named; no entry here holds a valid key

        [Theory]
        [InlineData("Al#al@example.com#12345-23456-34567#dev1#KEY", "Name too short")]
        [InlineData("Alice#alice@example#12345-23456-34567#dev1#KEY", "EMail wrong format")]
        [InlineData("Alice#alice@example.com#12345-2345#dev1#KEY", "Serial-no must have 15 digits only, e.g. 12345-23456-34567")]
        [InlineData("Alice#alice@example.com#12345-23456-34567#dev2#KEY", "Trial version\nDeviceId mismatch, now: dev1, saved: dev2")]
        [InlineData("", "Trial version")]
        [InlineData("Al#alice#1#dev1#KEY", "Name too short, EMail wrong format, Serial-no must have 15 digits only, e.g. 12345-23456-34567")]
        public void Activation_NamesEachWrongField_AndTheTrialGoesOn(string userid, string error)
        {
            PlatformDependand.OS_Platform = PlatformDependand.OS.Android;
            string ended = null;
            var activation = new Activation(userid, "dev1", msg => ended = msg);
            Assert.Equal(error, activation.Error);
            Assert.False(activation.Ok);
            Assert.Equal(" (Trial 10min)", activation.TitleExpire);
            Assert.Null(ended);
        }

        [Fact]
        public void Activation_RightFieldsWithAWrongKey_AreRefusedWithoutError()
        {
            PlatformDependand.OS_Platform = PlatformDependand.OS.Android;
            var activation = new Activation("Alice#alice@example.com#12345-23456-34567#dev1#ABCDE-12345", "dev1", msg => { });
            Assert.True(string.IsNullOrEmpty(activation.Error));
            Assert.False(activation.Ok);
            Assert.Equal("Alice#alice@example.com#12345-23456-34567#dev1#ABCDE-12345", activation.UserId);
        }
    }
}
