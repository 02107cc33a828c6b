/*
 * Checks the update check against an update file fetched over the network. Also checks the field
 * checks of an activation string whose fields are separated by #.
 */
using System;
using LanmeTra;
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
            // Versions are compared part by part. An equal or higher version means no update,
            // while one lower part means an update; for example, 2.3.1199.9 trails 2.3.1200.0 in
            // the third part.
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
            // An update file that cannot be fetched ends in Error.
            Assert.Equal(OnlineUpdate.eResult.Error, missing.Result);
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
            // The platform is a static setting, so each test sets it before building the
            // Activation.
            PlatformDependand.OS_Platform = PlatformDependand.OS.Android;
            string ended = null;
            // The fields are name, email, serial, device id and key. Each bad field adds its
            // message, joined by ", ". A device id in the string that differs from the one passed
            // in is reported on a new line after Trial version.
            var activation = new Activation(userid, "dev1", msg => ended = msg);
            Assert.Equal(error, activation.Error);
            Assert.False(activation.Ok);
            // Even with errors the trial goes on: the title shows the trial time and the end
            // callback is not called.
            Assert.Equal(" (Trial 10min)", activation.TitleExpire);
            Assert.Null(ended);
        }

        [Fact]
        public void Activation_RightFieldsWithAWrongKey_AreRefusedWithoutError()
        {
            PlatformDependand.OS_Platform = PlatformDependand.OS.Android;
            var activation = new Activation("Alice#alice@example.com#12345-23456-34567#dev1#ABCDE-12345", "dev1", msg => { });
            // Fields that pass every check leave Error empty even though the key is refused, and
            // UserId keeps the string as given.
            Assert.True(string.IsNullOrEmpty(activation.Error));
            Assert.False(activation.Ok);
            Assert.Equal("Alice#alice@example.com#12345-23456-34567#dev1#ABCDE-12345", activation.UserId);
        }
    }
}
