using System;
using System.Globalization;
using System.Text.RegularExpressions;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace LanraVia.Geo
{
    /// <summary>
    /// Formats and parses WGS84 positions in the coordinate system chosen by Init. DDDDD, DDMMM,
    /// DDMMSS and UTM are supported; French, Metergrid and MGRS fall back to DDDDD.
    /// Examples: "N 48.12345° E 11.54321°", "N 48° 07.407' E 011° 32.593'",
    /// "N 48° 07' 24.4" E 011° 32' 35.6"", "32U 691234 5334567".
    /// </summary>
    public static class Coordinatesystems
    {
        static Units.eCoordinatesystem _current = Units.eCoordinatesystem.DDMMM;

        static readonly CultureInfo ci = CultureInfo.InvariantCulture;

        /// <summary>
        /// UTM band letters from 80°S in 8° steps (X covers 72°N..84°N). I and O are not used.
        /// </summary>
        const string UtmBands = "CDEFGHJKLMNPQRSTUVWXX";

        public static void Init(Units.eCoordinatesystem system)
        {
            _current = system;
        }

        #region ToString

        /// <summary>
        /// The position in the current system; "-" for null or no position (0, 0).
        /// </summary>
        public static string ToStringCoo(this Coordinate coo)
        {
            if (!Coordinate.IsCoordinateOk(coo))
            {
                return "-";
            }
            return ToStringCoo(coo, _current);
        }

        static string ToStringCoo(Coordinate coo, Units.eCoordinatesystem system)
        {
            if (coo == null)
            {
                return "-";
            }
            double lat = coo.Latitude;
            double lon = coo.Longitude;
            switch (system)
            {
                case Units.eCoordinatesystem.DDMMM:
                    return LatLetter(lat) + " " + FormatDM(lat, 2) + " " + LonLetter(lon) + " " + FormatDM(lon, 3);
                case Units.eCoordinatesystem.DDMMSS:
                    return LatLetter(lat) + " " + FormatDMS(lat, 2) + " " + LonLetter(lon) + " " + FormatDMS(lon, 3);
                case Units.eCoordinatesystem.UTM:
                    if (lat >= -80 && lat <= 84)
                    {
                        return ToStringUtm(lat, lon);
                    }
                    // UTM does not cover the poles.
                    return ToStringDeg(lat, lon);
                default:
                    return ToStringDeg(lat, lon);
            }
        }

        static string LatLetter(double lat)
        {
            return lat < 0 ? Units.LetterS : Units.LetterN;
        }

        static string LonLetter(double lon)
        {
            return lon < 0 ? Units.LetterW : Units.LetterO;
        }

        static string ToStringDeg(double lat, double lon)
        {
            return LatLetter(lat) + " " + Math.Abs(lat).ToString("F5", ci) + Units.Degree + " " +
                   LonLetter(lon) + " " + Math.Abs(lon).ToString("F5", ci) + Units.Degree;
        }

        /// <summary>
        /// "48° 07.407'" with the degrees padded to deg_digits. Rounding is done on the
        /// thousandths of minutes so 59.9999' never shows as 60.000'.
        /// </summary>
        static string FormatDM(double v, int deg_digits)
        {
            long thousandths = (long)Math.Round(Math.Abs(v) * 60000.0);
            long deg = thousandths / 60000;
            double min = (thousandths % 60000) / 1000.0;
            return deg.ToString(new string('0', deg_digits), ci) + Units.Degree + " " + min.ToString("00.000", ci) + "'";
        }

        /// <summary>
        /// "48° 07' 24.4"" with the degrees padded to deg_digits, rounded on tenths of seconds.
        /// </summary>
        static string FormatDMS(double v, int deg_digits)
        {
            long tenths = (long)Math.Round(Math.Abs(v) * 36000.0);
            long deg = tenths / 36000;
            long min = (tenths % 36000) / 600;
            double sec = (tenths % 600) / 10.0;
            return deg.ToString(new string('0', deg_digits), ci) + Units.Degree + " " + min.ToString("00", ci) + "' " + sec.ToString("00.0", ci) + "\"";
        }

        #endregion

        #region UTM

        static readonly CoordinateTransformationFactory _ctf = new CoordinateTransformationFactory();

        static int UtmZone(double lat, double lon)
        {
            double l = lon;
            while (l < -180) l += 360;
            while (l >= 180) l -= 360;
            int zone = (int)Math.Floor((l + 180.0) / 6.0) + 1;
            if (zone > 60) zone = 60;
            // Norway and Svalbard exceptions.
            if (lat >= 56 && lat < 64 && l >= 3 && l < 12)
            {
                zone = 32;
            }
            if (lat >= 72 && lat <= 84)
            {
                if (l >= 0 && l < 9) zone = 31;
                else if (l >= 9 && l < 21) zone = 33;
                else if (l >= 21 && l < 33) zone = 35;
                else if (l >= 33 && l < 42) zone = 37;
            }
            return zone;
        }

        static char UtmBand(double lat)
        {
            int idx = (int)Math.Floor((lat + 80.0) / 8.0);
            if (idx < 0) idx = 0;
            if (idx >= UtmBands.Length) idx = UtmBands.Length - 1;
            return UtmBands[idx];
        }

        static ICoordinateTransformation UtmTransformation(int zone, bool north, bool toUtm)
        {
            var utm = ProjectedCoordinateSystem.WGS84_UTM(zone, north);
            if (toUtm)
            {
                return _ctf.CreateFromCoordinateSystems(GeographicCoordinateSystem.WGS84, utm);
            }
            return _ctf.CreateFromCoordinateSystems(utm, GeographicCoordinateSystem.WGS84);
        }

        static string ToStringUtm(double lat, double lon)
        {
            int zone = UtmZone(lat, lon);
            bool north = lat >= 0;
            var trans = UtmTransformation(zone, north, true);
            double x = lon;
            double y = lat;
            trans.MathTransform.Transform(ref x, ref y);
            return zone.ToString(ci) + UtmBand(lat) + " " +
                   Math.Round(x).ToString("0", ci) + " " + Math.Round(y).ToString("0", ci);
        }

        // "32U 691234 5334567", also "32 U 691234.5 5334567.2" and "32U 691234E 5334567N".
        static readonly Regex _utm = new Regex(
            @"^(\d{1,2})\s*([C-HJ-NP-Xc-hj-np-x])\s+(\d+(?:[.,]\d+)?)\s*(?:m\s*)?(?:E\s*)?[\s,;]\s*(\d+(?:[.,]\d+)?)\s*(?:m\s*)?(?:N)?$",
            RegexOptions.IgnoreCase);

        static bool TryParseUtm(string text, out double lat, out double lon)
        {
            lat = 0;
            lon = 0;
            var m = _utm.Match(text);
            if (!m.Success)
            {
                return false;
            }
            int zone = int.Parse(m.Groups[1].Value, ci);
            char band = char.ToUpperInvariant(m.Groups[2].Value[0]);
            double easting, northing;
            if (zone < 1 || zone > 60 ||
                !double.TryParse(m.Groups[3].Value.Replace(',', '.'), NumberStyles.Float, ci, out easting) ||
                !double.TryParse(m.Groups[4].Value.Replace(',', '.'), NumberStyles.Float, ci, out northing))
            {
                return false;
            }
            if (easting < 100000 || easting > 900000 || northing < 0 || northing > 10000000)
            {
                return false;
            }
            bool north = band >= 'N';
            try
            {
                var trans = UtmTransformation(zone, north, false);
                double x = easting;
                double y = northing;
                trans.MathTransform.Transform(ref x, ref y);
                if (double.IsNaN(x) || double.IsNaN(y))
                {
                    return false;
                }
                lon = x;
                lat = y;
                return lat >= -90 && lat <= 90 && lon >= -180 && lon <= 180;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Parse

        /// <summary>
        /// Reads a position written by ToStringCoo in any of the supported systems, or plain
        /// signed decimals such as "48.1, -11.5". coo is created when null; on false it is left
        /// unchanged.
        /// </summary>
        public static bool TryParse(string text, ref Coordinate coo)
        {
            double lat, lon;
            if (!TryParse(text, out lat, out lon))
            {
                return false;
            }
            if (coo == null)
            {
                coo = new Coordinate(lat, lon);
            }
            else
            {
                coo.Latitude = lat;
                coo.Longitude = lon;
            }
            return true;
        }

        static bool TryParse(string text, out double lat, out double lon)
        {
            lat = 0;
            lon = 0;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            string s = text.Trim();

            if (TryParseUtm(s, out lat, out lon))
            {
                return true;
            }
            return TryParseLatLon(s, out lat, out lon);
        }

        /// <summary>
        /// One number of degrees, minutes or seconds.
        /// </summary>
        const string Num = @"\d+(?:\.\d+)?";

        // One axis: optional hemisphere letter before or after, optional sign, then degrees with
        // optional minutes and seconds. Degree, minute and second marks may be left out.
        static readonly Regex _axis = new Regex(
            @"^\s*(?<h1>[NSEOW])?\s*(?<sign>[-+])?\s*(?<d>" + Num + @")\s*(?:°|º)?" +
            @"(?:\s*(?<m>" + Num + @")\s*(?:'|′|’|´|`)?" +
            @"(?:\s*(?<s>" + Num + @")\s*(?:""|″|''|”)?)?)?" +
            @"\s*(?<h2>[NSEOW])?\s*$",
            RegexOptions.IgnoreCase);

        static bool TryParseLatLon(string s, out double lat, out double lon)
        {
            lat = 0;
            lon = 0;
            // The east letter may be localised (German "O" for Ost).
            string t = s.Replace("O", "E");
            if (!string.IsNullOrEmpty(Units.LetterO))
            {
                t = t.Replace(Units.LetterO, "E");
            }

            // A decimal comma is accepted only when no point is used at all and the two values
            // are separated by blanks, e.g. "48,123 11,456".
            if (t.IndexOf('.') < 0 && Regex.IsMatch(t, @"^\D*\d+,\d+\D+\d+,\d+\D*$"))
            {
                t = t.Replace(',', '.');
            }

            string a, b;
            if (!SplitAxes(t, out a, out b))
            {
                return false;
            }

            double v1, v2;
            char h1, h2;
            if (!TryParseAxis(a, out v1, out h1) || !TryParseAxis(b, out v2, out h2))
            {
                return false;
            }

            // Without letters the order is lat, lon. Letters may swap it ("E 11 N 48").
            bool firstIsLon = h1 == 'E' || h1 == 'W';
            bool secondIsLat = h2 == 'N' || h2 == 'S';
            if (firstIsLon != secondIsLat && h1 != '\0' && h2 != '\0')
            {
                return false;
            }
            if ((h1 == 'N' || h1 == 'S') && (h2 == 'N' || h2 == 'S'))
            {
                return false;
            }
            if ((h1 == 'E' || h1 == 'W') && (h2 == 'E' || h2 == 'W'))
            {
                return false;
            }
            if (firstIsLon || secondIsLat)
            {
                lat = v2;
                lon = v1;
            }
            else
            {
                lat = v1;
                lon = v2;
            }
            if (Math.Abs(lat) > 90 || Math.Abs(lon) > 180)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Splits at a ',' or ';' if there is one, else before the second hemisphere letter,
        /// else at the middle blank of the number groups.
        /// </summary>
        static bool SplitAxes(string t, out string a, out string b)
        {
            a = null;
            b = null;
            int sep = t.IndexOfAny(new[] { ',', ';', '/' });
            if (sep >= 0)
            {
                a = t.Substring(0, sep);
                b = t.Substring(sep + 1);
                return b.IndexOfAny(new[] { ',', ';', '/' }) < 0;
            }

            // Letters: "N 48° 07.407' E 011° 32.593'" or "48.1N 11.5E".
            var letters = Regex.Matches(t, @"[NSEW]", RegexOptions.IgnoreCase);
            if (letters.Count == 2)
            {
                int p1 = letters[0].Index;
                int p2 = letters[1].Index;
                bool leading = t.Substring(0, p1).Trim().Length == 0;
                int cut = leading ? p2 : p1 + 1;
                a = t.Substring(0, cut);
                b = t.Substring(cut);
                return true;
            }
            if (letters.Count != 0)
            {
                return false;
            }

            // Only numbers and marks: split into two halves with equal count of numbers.
            var nums = Regex.Matches(t, Num);
            if (nums.Count == 0 || nums.Count % 2 != 0 || nums.Count > 6)
            {
                return false;
            }
            int second = nums[nums.Count / 2].Index;
            // A sign belongs to the number it stands before.
            while (second > 0 && (t[second - 1] == '-' || t[second - 1] == '+'))
            {
                second--;
            }
            a = t.Substring(0, second);
            b = t.Substring(second);
            return true;
        }

        static bool TryParseAxis(string s, out double value, out char hemisphere)
        {
            value = 0;
            hemisphere = '\0';
            var m = _axis.Match(s);
            if (!m.Success)
            {
                return false;
            }
            if (m.Groups["h1"].Success && m.Groups["h2"].Success)
            {
                return false;
            }
            if (m.Groups["h1"].Success)
            {
                hemisphere = char.ToUpperInvariant(m.Groups["h1"].Value[0]);
            }
            else if (m.Groups["h2"].Success)
            {
                hemisphere = char.ToUpperInvariant(m.Groups["h2"].Value[0]);
            }
            if (hemisphere == 'O')
            {
                hemisphere = 'E';
            }

            double d = double.Parse(m.Groups["d"].Value, ci);
            double min = 0;
            double sec = 0;
            if (m.Groups["m"].Success)
            {
                // With minutes the degrees must be whole and the minutes below 60.
                if (d != Math.Floor(d))
                {
                    return false;
                }
                min = double.Parse(m.Groups["m"].Value, ci);
                if (min >= 60)
                {
                    return false;
                }
            }
            if (m.Groups["s"].Success)
            {
                if (min != Math.Floor(min))
                {
                    return false;
                }
                sec = double.Parse(m.Groups["s"].Value, ci);
                if (sec >= 60)
                {
                    return false;
                }
            }
            value = d + min / 60.0 + sec / 3600.0;

            // A sign and a hemisphere letter together ("N -48") are taken as a typing error.
            bool negative = m.Groups["sign"].Success && m.Groups["sign"].Value == "-";
            if (m.Groups["sign"].Success && hemisphere != '\0')
            {
                return false;
            }
            if (hemisphere == 'S' || hemisphere == 'W')
            {
                negative = true;
            }
            if (negative)
            {
                value = -value;
            }
            return true;
        }

        #endregion
    }
}
