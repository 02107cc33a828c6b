/*
 * Xunit tests for the geo library: rhumb-line course and distance, coordinate text in each
 * coordinate system, unit presets, and the sun and moon text from Astro. Units.Init and
 * Coordinatesystems.Init set static state that the following format and parse calls read, so each
 * test calls Init before asserting. Tests that compare formatted text set the invariant culture so
 * that numbers use a decimal point. The astro tests split the returned text into lines and take
 * the HH:MM times out of the sun and moon lines.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using LanraVia.Geo;
using Xunit;

namespace LanraVia.Tests
{
    public class CalculationsTests
    {
        static readonly Coordinate Munich = new Coordinate(48.1372, 11.5756);
        static readonly Coordinate Berlin = new Coordinate(52.5200, 13.4050);

        [Fact]
        public void MunichToBerlin_DistanceAndCourse()
        {
            // The great-circle distance is about 504 km, so a 4 km band either side allows for the
            // earth model used.
            Assert.InRange(Calculations.CalcDistanceMeter(Munich, Berlin), 502000, 506000);
            // Rhumb line about NNE one way, the exact reverse the other way.
            Assert.InRange(Calculations.CalcCourse(Munich, Berlin), 14, 16);
            // A reverse course of exactly 180 degrees more holds here because the forward course
            // is about 15 degrees, so the reverse is about 195 and needs no wrap past 360.
            Assert.Equal(Calculations.CalcCourse(Munich, Berlin) + 180, Calculations.CalcCourse(Berlin, Munich), 6);
            // A segment of no length is its point.
            int outside = 0;
            // Precision 0 rounds both values to whole meters before comparing.
            Assert.Equal(Calculations.CalcDistanceMeter(Berlin, Munich), Calculations.CalcDistancePointLine(Munich, Munich, Berlin, ref outside), 0);
        }

        /// <summary>
        /// Each target lies one degree from (48, 10) along a meridian or parallel, so the rhumb
        /// course must be exactly 0, 90, 180 or 270.
        /// </summary>
        [Theory]
        [InlineData(49.0, 10.0, 0.0)]
        [InlineData(48.0, 11.0, 90.0)]
        [InlineData(47.0, 10.0, 180.0)]
        [InlineData(48.0, 9.0, 270.0)]
        public void Course_CardinalDirections(double lat, double lon, double course)
        {
            var from = new Coordinate(48.0, 10.0);
            Assert.Equal(course, Calculations.CalcCourse(from, new Coordinate(lat, lon)), 6);
        }
    }

    public class CoordinatesystemsTests
    {
        [Theory]
        [InlineData(Units.eCoordinatesystem.DDDDD, 48.137154, 11.575382, 1e-5)]
        [InlineData(Units.eCoordinatesystem.DDMMM, 48.137154, 11.575382, 1e-5)]
        [InlineData(Units.eCoordinatesystem.DDMMSS, 48.137154, 11.575382, 2e-5)]
        [InlineData(Units.eCoordinatesystem.UTM, 48.137154, 11.575382, 2e-5)]
        [InlineData(Units.eCoordinatesystem.DDDDD, -22.906847, -43.172897, 1e-5)]
        [InlineData(Units.eCoordinatesystem.DDMMM, -22.906847, -43.172897, 1e-5)]
        [InlineData(Units.eCoordinatesystem.DDMMSS, -22.906847, -43.172897, 2e-5)]
        [InlineData(Units.eCoordinatesystem.UTM, -22.906847, -43.172897, 2e-5)]
        public void ToStringCoo_ParsesBack(Units.eCoordinatesystem system, double lat, double lon, double tolerance)
        {
            // Init fixes the format that ToStringCoo writes and TryParse reads, so it must come
            // first.
            Coordinatesystems.Init(system);
            string text = Coordinatesystems.ToStringCoo(new Coordinate(lat, lon));
            // TryParse fills the reference only on success, so a false result leaves it null and
            // the message shows the text that failed.
            Coordinate parsed = null;
            Assert.True(Coordinatesystems.TryParse(text, ref parsed), text);
            // The DDMMSS and UTM formats get the wider 2e-5 band because their text is rounded
            // more coarsely, in both the northern and southern test points.
            Assert.InRange(parsed.Latitude, lat - tolerance, lat + tolerance);
            Assert.InRange(parsed.Longitude, lon - tolerance, lon + tolerance);
        }

        [Theory]
        [InlineData("N 48° 61.000' E 011° 00.000'")] // minutes past 59
        [InlineData("N 48.1 N 11.5")]                 // two latitudes
        [InlineData("N 95.0 E 11.5")]                 // beyond the pole
        [InlineData("32U 50000 5334567")]             // easting outside a UTM zone
        [InlineData("Munich")]
        [InlineData("")]
        public void TryParse_RefusesWrongText(string text)
        {
            // The sentinel (1, 2) shows that a refused parse leaves the caller's coordinate
            // unchanged.
            var coo = new Coordinate(1, 2);
            Assert.False(Coordinatesystems.TryParse(text, ref coo));
            Assert.Equal(1, coo.Latitude);
            Assert.Equal(2, coo.Longitude);
        }
    }

    public class UnitsTests
    {
        [Theory]
        [InlineData(Units.eUnits.Metric, 1500, "1.5km", 50, "50km/h", 100, "100m")]
        [InlineData(Units.eUnits.Nautical, 9260, "5.0nm", 50, "27kt", 100, "328ft")]
        [InlineData(Units.eUnits.English, 32186.88, "20mi", 50, "31mp/h", 100, "328ft")]
        public void Init_SelectsTheUnitsOfThePreset(Units.eUnits preset, double meters, string dist, double kmh, string speed, double altMeters, string alt)
        {
            // The expected strings use "." as the decimal mark, which depends on this culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Units.Init(preset);
            // Worked values: 9260 m / 1852 = 5.0 nm; 32186.88 m / 1609.344 = 20 mi; 50 km/h /
            // 1.852 = 27 kt; 100 m / 0.3048 = 328 ft.
            Assert.Equal(dist, Units.ToStringDist(meters));
            Assert.Equal(speed, Units.ToStringSpeed(kmh));
            Assert.Equal(alt, Units.ToStringAlt(altMeters));
            // Altitude typed in display units converts back to meters.
            Assert.True(Units.ParseAlt(Units.ToStringAlt(altMeters, true), out double back));
            // The tolerance is one AltFactor either side of the original meters.
            Assert.InRange(back, altMeters - Units.AltFactor, altMeters + Units.AltFactor);
        }

        [Fact]
        public void Metric_SmallDistancesAndMeterSecondSpeed()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Units.Init(Units.eUnits.Metric);
            Assert.Equal("0.43km", Units.ToStringDist(430));
            Assert.Equal("250m", Units.ToStringDist(260, meter_below_1km: true));
            Assert.Equal("", Units.ToStringDist(0, empty_if_0: true));
            // 10 m/s × 3.6 = 36 km/h.
            Assert.Equal("36km/h", Units.ToStringSpeed(10, speed_is_metersecond: true));
        }
    }

    public class AstroTests
    {
        static (string rise, string set) Times(string line)
        {
            // Exactly two HH:MM matches are required, so a line with text in place of a time
            // fails, and the line itself is the message.
            var m = Regex.Matches(line, @"\d\d:\d\d").Select(x => x.Value).ToArray();
            Assert.True(m.Length == 2, line);
            return (m[0], m[1]);
        }

        /// <summary>
        /// Converts "HH:MM" into minutes after midnight so that times can be compared within a
        /// range.
        /// </summary>
        static double Minutes(string hhmm) => TimeSpan.Parse(hhmm, CultureInfo.InvariantCulture).TotalMinutes;

        // Lines: header, nautical twilight, sun, moon, moon phase.
        [Theory]
        [InlineData(48.1372, 11.5756, 2.0, "05:12", "21:17")]  // Munich, CEST
        [InlineData(48.1372, 11.5756, 0.0, "03:12", "19:17")]  // Munich, UTC
        [InlineData(-33.8688, 151.2093, 10.0, "07:00", "16:54")] // Sydney, winter
        public void Sun_RiseAndSet(double lat, double lon, double zone, string rise, string set)
        {
            var lines = Astro.CalcSunMoon(lat, lon, new DateTime(2024, 6, 21), zone).Split('\n');
            var sun = Times(lines[2]);
            Assert.InRange(Minutes(sun.rise), Minutes(rise) - 4, Minutes(rise) + 4);
            Assert.InRange(Minutes(sun.set), Minutes(set) - 4, Minutes(set) + 4);
        }

        [Fact]
        public void Moon_RisesInTheEveningOfTheJuneFullMoon()
        {
            var lines = Astro.CalcSunMoon(48.1372, 11.5756, new DateTime(2024, 6, 21), 2.0).Split('\n');
            var moon = Times(lines[3]);
            Assert.InRange(Minutes(moon.rise), Minutes("21:00"), Minutes("22:30"));
            Assert.InRange(Minutes(moon.set), Minutes("03:15"), Minutes("05:00"));
        }

        [Theory]
        [InlineData(6, "always above horizon")]
        [InlineData(12, "always below horizon")]
        public void Sun_PolarDayAndNight(int month, string expected)
        {
            // At 69.6° N, north of the Arctic Circle, the sun does not set in June and does not
            // rise in December.
            var lines = Astro.CalcSunMoon(69.6492, 18.9553, new DateTime(2024, month, 21), 1.0).Split('\n');
            Assert.EndsWith(expected, lines[2]);
        }
    }
}
