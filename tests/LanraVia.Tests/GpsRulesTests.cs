/*
 * Tests the tracklog filter in Calculations and CurrentLocation, which sums the distance travelled
 * and saves trackpoints into a temporary database. Fix builds fixes along the 8°E meridian from
 * metres north and seconds after T0, so distances and time gaps can be read straight off each
 * assertion. The filter keeps its last kept point in a private static, which each test clears by
 * reflection first, because xUnit runs the tests of one class one after the other in one process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LanraVia.Db;
using LanraVia.Geo;
using Xunit;

namespace LanraVia.Tests
{
    /// <summary>The tracklog resolution, the distance travelled and a lost fix.</summary>
    public class GpsRulesTests
    {
        /// <summary>Settings kept in memory.</summary>
        sealed class MemorySettings : AppSettings
        {
            /// <summary>
            /// Values are kept boxed by key; reading one back as a different type from the one
            /// stored throws on the unboxing cast in Get.
            /// </summary>
            readonly Dictionary<string, object> _values = new Dictionary<string, object>();
            T Get<T>(string key, T d) { return _values.TryGetValue(key, out object v) ? (T)v : d; }
            public override void AddOrUpdateValue(string key, string value) { _values[key] = value; }
            public override void AddOrUpdateValue(string key, int value) { _values[key] = value; }
            public override void AddOrUpdateValue(string key, bool value) { _values[key] = value; }
            public override void AddOrUpdateValue(string key, float value) { _values[key] = value; }
            public override void AddOrUpdateValue(string key, double value) { _values[key] = value; }
            public override void AddOrUpdateValue(string key, DateTime value) { _values[key] = value; }
            public override void AddOrUpdateValue(string key, Coordinate value) { _values[key] = value; }
            public override string GetValueOrDefault(string key, string d) { return Get(key, d); }
            public override int GetValueOrDefault(string key, int d) { return Get(key, d); }
            public override bool GetValueOrDefault(string key, bool d) { return Get(key, d); }
            public override float GetValueOrDefault(string key, float d) { return Get(key, d); }
            public override double GetValueOrDefault(string key, double d) { return Get(key, d); }
            public override DateTime GetValueOrDefault(string key, DateTime d) { return Get(key, d); }
            public override Coordinate GetValueOrDefault(string key, Coordinate d) { return Get(key, d); }
        }

        static readonly DateTime T0 = new DateTime(2024, 6, 1, 10, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// One degree along a great circle of the sphere Calculations uses, so metres /
        /// MetresPerDegree is a latitude offset.
        /// </summary>
        static readonly double MetresPerDegree = Calculations.EarthRadiusInMeters * Math.PI / 180;

        /// <summary>A fix north of 47°N 8°E: metres north, seconds after T0.</summary>
        static Coordinate Fix(double metresNorth, double seconds, double course = 0, double speed = 20)
        {
            return new Coordinate(47 + metresNorth / MetresPerDegree, 8, 400, course, speed, T0.AddSeconds(seconds), 5);
        }

        /// <summary>The resolution keeps its last logged position in a static; each test starts without one.</summary>
        static void ForgetLastLoggedPosition()
        {
            // If the field is renamed, GetField returns null and this line throws.
            typeof(Calculations).GetField("lastpos", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void Resolution_KeepsTheFirstPointAndPointsBeyondDistanceCourseOrTime_DropsTheRest()
        {
            ForgetLastLoggedPosition();
            // at 50 %: 1000 m, 15° or 30 s from the last kept point
            Assert.True(Calculations.TracklogResolutionNewPosition(Fix(0, 0), 50));
            Assert.False(Calculations.TracklogResolutionNewPosition(Fix(500, 5), 50));
            // measured from the last kept point, not from the dropped one
            Assert.False(Calculations.TracklogResolutionNewPosition(Fix(900, 9), 50));
            // 1100 m from the fix at 0 m crosses the 1000 m limit.
            Assert.True(Calculations.TracklogResolutionNewPosition(Fix(1100, 11), 50));
            // Course 10° is less than 15° from the kept 0°, and the fix is only 50 m and 1 s away:
            // dropped.
            Assert.False(Calculations.TracklogResolutionNewPosition(Fix(1150, 12, course: 10), 50));
            // A change of 20° from the kept course 0° exceeds 15°.
            Assert.True(Calculations.TracklogResolutionNewPosition(Fix(1200, 13, course: 20), 50));
            // 27 s after the fix kept at 13 s is under 30 s.
            Assert.False(Calculations.TracklogResolutionNewPosition(Fix(1250, 40, course: 20), 50));
            // 31 s after it: kept on time alone.
            Assert.True(Calculations.TracklogResolutionNewPosition(Fix(1300, 44, course: 20), 50));
            // A fix at 0,0 is dropped although 200 s have passed.
            Assert.False(Calculations.TracklogResolutionNewPosition(new Coordinate(0, 0, 0, 0, 20, T0.AddSeconds(200)), 50));
        }

        [Fact]
        public void Resolution_ScalesItsLimits_FullKeepsEveryPoint_AndSpeedJumpsAreDropped()
        {
            ForgetLastLoggedPosition();
            Assert.True(Calculations.TracklogResolutionNewPosition(Fix(0, 0), 75));
            // 1200 m is within 75 % (1500 m) but beyond 50 % (1000 m)
            Assert.False(Calculations.TracklogResolutionNewPosition(Fix(1200, 10), 75));
            // full resolution keeps a point next to the last one and leaves the last kept point alone
            Assert.True(Calculations.TracklogResolutionNewPosition(Fix(1210, 11), 0));
            // Still measured from the fix at 0 m, so 1200 m exceeds the 1000 m limit at 50 %.
            Assert.True(Calculations.TracklogResolutionNewPosition(Fix(1200, 12), 50));

            // 20 to 60 km/h within 2 s is more than 10 km/h a second: a bad fix
            Assert.False(Calculations.TracklogResolutionNewPosition(Fix(3000, 14, speed: 60), 50));
            // Measured from the fix kept at 12 s with 20 km/h: 40 km/h over 8 s is 5 km/h a
            // second, and 1900 m exceeds 1000 m.
            Assert.True(Calculations.TracklogResolutionNewPosition(Fix(3100, 20, speed: 60), 50));
        }

        [Fact]
        public void CurrentLocation_SumsTheDistanceAndLogsByResolution_ALostFixCountsNothingUntilTheNextGoodOne()
        {
            ForgetLastLoggedPosition();
            using var db = new TempDb();
            var settings = new MemorySettings { GpsActive = true, TracklogResolution = 50 };
            // Viewmodel gives the location the database into which it saves trackpoints.
            var location = new CurrentLocation(settings) { Viewmodel = db.Vm };
            int saved = 0, moved = 0;
            var statuses = new List<CurrentLocation.eStatus>();
            location.OnNewTrackpointSaved += () => saved++;
            location.OnNewLocation += c => moved++;
            location.OnNewStatus += s => statuses.Add(s);

            location.Status = CurrentLocation.eStatus.Valid;
            location.Location = Fix(0, 0);
            location.Location = Fix(300, 10);
            location.Location = Fix(2000, 20);
            // 300 + 1700 m are summed over the good fixes, but only 0 m and 2000 m are saved; the
            // 300 m fix is within all three limits.
            Assert.Equal(2000, location.DistanceTravelledMeter, 0);
            Assert.Equal(2, saved);

            location.Status = CurrentLocation.eStatus.Lost;
            // A repeated status is not raised again: the list below holds only one Lost.
            location.Status = CurrentLocation.eStatus.Lost;
            Assert.False(location.IsOk);
            location.Location = Fix(4000, 30);
            location.Location = Fix(6000, 40);
            Assert.Equal(2000, location.DistanceTravelledMeter, 0);
            Assert.Equal(2, saved);
            // Each fix raises OnNewLocation, lost or not: three good fixes and two lost ones.
            Assert.Equal(5, moved);

            // the way while lost is added in one step at the next good fix
            location.Status = CurrentLocation.eStatus.Valid;
            location.Location = Fix(8000, 50);
            // The fixes at 4000 and 6000 m added nothing, so the whole 6000 m from 2000 m is added
            // here.
            Assert.Equal(8000, location.DistanceTravelledMeter, 0);
            Assert.Equal(3, saved);
            Assert.Equal(new[] { CurrentLocation.eStatus.Valid, CurrentLocation.eStatus.Lost, CurrentLocation.eStatus.Valid }, statuses);

            Track track = db.Vm.GetOnlineTrack();
            // The tracklog is kept as the online track, named with the prefix Me_.
            Assert.StartsWith("Me_", track.Name);
            // Saved points as metres north of 47°: the fixes at 0, 2000 and 8000 m.
            Assert.Equal(new[] { 0.0, 2000, 8000 }, db.Vm.GetTrackPoints(track).Select(p => Math.Round((p.Coordinate.Latitude - 47) * MetresPerDegree)));
        }
    }
}
