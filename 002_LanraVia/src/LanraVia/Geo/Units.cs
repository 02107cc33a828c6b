/*
 * Turns metric values (metres, km/h, degrees) into display strings in units the user picks. It
 * also formats durations, ages, dates, byte sizes and numbers with a fixed culture. Init turns
 * eUnits flags into shared static factor and label pairs. Every distance, speed, altitude and area
 * formatter reads these pairs, so a call to Init changes the output of all later callers. Until
 * Init runs, the fields give km, km/h, m, km^2 and whole-degree courses. Composite helpers such as
 * ToStringDistCourse and ToStringCoordinateForSend chain the single-value formatters, while
 * ParseAlt and StringToDouble convert text back to numbers.
 */
using LanraVia.Localization;
using System;
using System.Globalization;
using System.Linq;

namespace LanraVia.Geo
{
    /// <summary>
    /// All members are static, so one Init choice applies to every caller in the process, and
    /// nothing here guards against concurrent Init calls.
    /// </summary>
    public class Units 
    {

        // DATA            /////////////////////////////////////////////////////////////
        public const double MILE2KM          = 1.609344;
        public const double MS2KMH           = 3.6;
        public const double SEAMILE2KM       = 1.852;
        public const double FEET2METER       = 0.3048;



        public static string Degree = "°";
        public static string LetterN = "N";
        public static string LetterS = "S";
        /// <summary>
        /// Uses the upper-cased first character of a localized resource, so the east letter follows
        /// the app language while N, S and W stay fixed. The resource must be non-empty, or
        /// Substring throws while the type initializes.
        /// </summary>
        public static string LetterO = AppResources.CoordinatesEast.Substring(0,1).ToUpper();
        public static string LetterW = "W";


        // FUELD ////////////////////////////////////////
       

        private static int course_decimals = 0;

        /// <summary>
        /// Each quantity keeps a factor and a label. The factor is the size of one display unit in
        /// the base unit its formatter works in: km for distance, km/h for speed, m for altitude
        /// and km² for area. Formatters divide by the factor and append the label.
        /// </summary>
        private static double area_fact = 1f;
        private static string area_capt;
        private static string area_text = "km^2";

        private static double dist_fact = 1f;
        private static string dist_capt;
        private static string dist_text = "km";

        private static double speed_fact = 1f;
        private static string speed_capt;
        private static string speed_text = "km/h";

        private static double alt_fact = 1f;
        private static string alt_capt;
        /// <summary>
        /// Is FEET2METER while altitude is metric and 1 while it is in feet, the reverse of
        /// alt_fact. It is only read back through AltFactor1.
        /// </summary>
        private static double alt_fact_1 = 1f;
        private static string alt_text = "m";

        private static string course_text;
        private static string course_capt;

        /// <summary>
        /// A fixed en-US culture gives '.' as the decimal separator, whatever the device culture.
        /// </summary>
        static System.Globalization.CultureInfo ci_us = new System.Globalization.CultureInfo("en-US");

        // Angabe der bevorzugten Einheiten
        public static void Init(eUnits current_units)
        {

            // Groups are tested in a fixed order, so if several flags of one group are set, the
            // last matching block wins. A group with no flag set keeps whatever an earlier Init or
            // the field initializer left.
            if (HelperX.IsFlagSet((int)current_units, (int)eUnits.DistKilometer))
            {
                dist_text = "km";
                dist_fact = 1;
            }
            if (HelperX.IsFlagSet((int)current_units, (int)eUnits.DistMeter))
            {
                dist_text = "m";
                // 0.001 km per metre makes ToStringDist print the metre count: 850 m gives 850 /
                // 0.001 / 1000 = 850, labelled "m".
                dist_fact = 0.001f;
            }
            if (HelperX.IsFlagSet((int)current_units, (int)eUnits.DistMiles))
            {
                dist_text = "mi";
                dist_fact = MILE2KM;
            }
            if (HelperX.IsFlagSet((int)current_units, (int)eUnits.DistNauticmiles))
            {
                dist_text = "nm";
                dist_fact = SEAMILE2KM;
            }
            if (HelperX.IsFlagSet((int)current_units, (int)eUnits.SpeedKilometerHour))
            {
                speed_text = "km/h";
                speed_fact = 1;
            }
            if (HelperX.IsFlagSet((int)current_units, (int)eUnits.SpeedMeterSecond))
            {
                speed_text = "m/s";
                // One m/s is 3.6 km/h, so a 36 km/h input prints as 10 m/s.
                speed_fact = 3.6f;
            }
            if (HelperX.IsFlagSet((int)current_units, (int)eUnits.SpeedMilesHour))
            {
                speed_text = "mp/h";
                speed_fact = MILE2KM;
            }
            if (HelperX.IsFlagSet((int)current_units, (int)eUnits.SpeedKnots))
            {
                speed_text = "kt";
                speed_fact = SEAMILE2KM;
            }
            if (HelperX.IsFlagSet((int)current_units, (int)eUnits.AltMeter))
            {
                alt_text = "m";
                alt_fact = 1;
                // Only alt_fact drives ToStringAlt and ParseAlt; alt_fact_1 is just exposed.
                alt_fact_1 = FEET2METER;
            }
            if (HelperX.IsFlagSet((int)current_units, (int)eUnits.AltFeet))
            {
                alt_text = "ft";
                alt_fact = FEET2METER;
                alt_fact_1 = 1;
            }
            // CourseGeo and CourseMag are never read here; only the rounding flags affect course
            // output.
            if (HelperX.IsFlagSet((int)current_units, (int)eUnits.CourseRound0))
            {
                course_decimals = 0;
            }
            if (HelperX.IsFlagSet((int)current_units, (int)eUnits.CourseRound1))
            {
                course_decimals = 1;
            }
            if (HelperX.IsFlagSet((int)current_units, (int)eUnits.AreaSquareKilometer))
            {
                area_text = "km^2";
                area_fact = 1;
            }
            if (HelperX.IsFlagSet((int)current_units, (int)eUnits.AreaSquareMeter))
            {
                area_text = "m^2";
                // One square metre is 0.000001 km², so a value of 0.5 divided by this factor
                // prints as "500,000m^2".
                area_fact = 0.000001;
            }
            if (HelperX.IsFlagSet((int)current_units, (int)eUnits.AreaAr))
            {
                area_text = "ar";
                area_fact = 0.0001;
            }
            if (HelperX.IsFlagSet((int)current_units, (int)eUnits.AreaHectar))
            {
                area_text = "ha";
                area_fact = 0.01;
            }
        }
        /// <summary>
        /// These read-only views of the Init state let callers convert or label values themselves.
        /// </summary>
        public static string DistText
        {
            get
            {
                return dist_text;
            }
        }
        public static string SpeedText
        {
            get
            {
                return speed_text;
            }
        }
        public static string AltText
        {
            get
            {
                return alt_text;
            }
        }
        public static string AreaText
        {
            get
            {
                return area_text;
            }
        }
        public static double DistFactor
        {
            get
            {
                return dist_fact;
            }
        }
        public static double SpeedFactor
        {
            get
            {
                return speed_fact;
            }
        }
        public static double AltFactor
        {
            get
            {
                return alt_fact;
            }
        }
        public static double AltFactor1
        {
            get
            {
                return alt_fact_1;
            }
        }
        public static double AreaFactor
        {
            get
            {
                return area_fact;
            }
        }

        /// <summary>
        /// Distanz ansagbar machen.
        /// </summary>
        public static string ToStringDistSpeech(double s_meter, bool short_units = false)
        {
            // Always metric, whatever Init chose. With short_units the unit follows the number
            // directly; otherwise a leading space separates them.
            string UNIT1 = short_units ? "m" : " meter";
            string UNIT2 = short_units ? "km" : " kilometer";

            double s_km = s_meter / 1000;

            // Zero yields a bare "0" with no unit.
            if (s_meter == 0)
            {
                return "0";
            }
            else if (s_meter < 100)
            {
                // Convert.ToInt32 rounds to the nearest integer, with halves going to even. So 47
                // m gives 4.7 → 5 → "50 meter", and 45 m gives 4.5 → 4 → "40 meter".
                return (Convert.ToInt32((s_meter / 10)) * 10) + UNIT1;
            }
            else if (s_meter < 500)
            {
                // 320 m gives 6.4 → 6 → "300 meter".
                return (Convert.ToInt32((s_meter / 50)) * 50) + UNIT1;
            }
            else if (s_meter < 1000)
            {
                return (Convert.ToInt32((s_meter / 100)) * 100) + UNIT1;
            }
            else if (s_meter < 10000)
            {
                // 2345 m gives "2.3 kilometer", using the current culture's decimal separator.
                return (s_km.ToString("0.0")) + UNIT2;
            }
            else
            {
                return (s_km.ToString("0")) + UNIT2;
            }
        }

        /// <summary>
        /// Distanz zu üblichen Einheiten umrechnen.
        /// </summary>
        public static string ToStringDist(double s_meter, bool no_unit = false, bool meter_below_1km = false, bool empty_if_0 = false, bool dont_round_meter = false)
        {
            string erg = null;
            // The value in the display unit: 5000 m in miles mode is 5000 / 1.609344 / 1000 ≈ 3.1.
            var km = s_meter / dist_fact / 1000;

            // Without empty_if_0, zero falls through to the below-1 branch and yields "0.00" plus
            // the unit, or "0m".
            if (km == 0)
            {
                if (empty_if_0)
                {
                    return "";
                }
            }

            // The threshold applies in display units. In miles mode, 1500 m is about 0.93 mi and
            // takes this branch.
            if (km < 1)
            {
                // This branch always returns raw metres with an "m" suffix and ignores dist_text
                // and no_unit.
                if (meter_below_1km)
                {
                    if (dont_round_meter)
                    {
                        s_meter = Convert.ToInt32(s_meter);
                    }
                    else
                    {
                        if (s_meter < 100)
                        {
                            // The rounding step grows with size and always rounds down: 87 → 80,
                            // 260 → 250, 740 → 700.
                            s_meter = Math.Floor(s_meter / 10) * 10;
                        }
                        else if (s_meter < 300)
                        {
                            s_meter = Math.Floor(s_meter / 50) * 50;
                        }
                        else
                        {
                            s_meter = Math.Floor(s_meter / 100) * 100;
                        }
                    }
                    return s_meter.ToString() + "m";
                }
                else
                {
                    // Two decimals below one unit: 450 m in km mode gives "0.45".
                    erg = (km).ToString("0.00");
                }
            }
            else if (km < 10)
            {
                erg = km.ToString("0.0");
            }
            else
            {
                erg = km.ToString("0");
            }
            // The label is appended with no space, e.g. "3.1mi".
            if (!no_unit)
            {
                erg += dist_text;
            }

            return erg;
        }

        /// <summary>
        /// Formats an altitude change and, when a distance is given, appends its gradient as a
        /// whole percent.
        /// </summary>
        public static string ToStringAltChange(double alt_change_m, double dist_m, bool only_if_not_zero)
        {
            string erg = null;
            // When only_if_not_zero is set and the change is 0, the method returns null, not an
            // empty string.
            if (!only_if_not_zero || alt_change_m != 0)
            {
                erg = ToStringAlt(alt_change_m);
                if (dist_m != 0)
                {
                    // The gradient is floored, then made positive: -50 m over 1300 m gives -3.85 →
                    // -4 → "(4%)".
                    var p = Math.Abs(Math.Floor(alt_change_m / dist_m * 100));
                    erg = erg + " (" + p + "%)";
                }
            }
            return erg;
        }

        /// <summary>
        /// Strecke und Richtung: "1,1 km NO"
        /// </summary>
        public static string ToStringDistCourseRose(double s_meter, double course)
        {
            // Joins ToStringDist and the compass-rose letters with one space.
            return ToStringDist(s_meter) + " " + ToStringCourseWindrose(course);
        }
        /// <summary>
        /// Strecke und Richtung: "1,1 km 342° NO"
        /// </summary>
        public static string ToStringDistCourse(double s_meter, double course)
        {
            // The degree text and the rose letters are concatenated with no separator, e.g. "1.1km
            // 342°NNW".
            return ToStringDist(s_meter) + " " + ToStringCourse(course) + ToStringCourseWindrose(course);
        }
        /// <summary>
        /// Strecke und Richtung 2 Zeilen: 1,1 km<br />342° NO
        /// </summary>
        public static string ToStringDistCourse2(double s_meter, double course)
        {
            // Same as ToStringDistCourse, but a newline separates distance and course.
            return ToStringDist(s_meter) + "\n" + ToStringCourse(course) + ToStringCourseWindrose(course);
        }

        /// <summary>
        /// Geschwindigkeit zu üblichen Einheiten umrechnen
        /// </summary>
        public static string ToStringSpeed(double s_kmh, bool no_unit = false, bool speed_is_metersecond = false)
        {
            // NaN is treated as zero, so the output is "0" plus the unit.
            if (double.IsNaN(s_kmh))
            {
                s_kmh = 0;
            }
            string erg = null;
            var mps = default(double);

            if (speed_is_metersecond)
            {
                // With speed_is_metersecond, the input is m/s and is scaled to km/h first. 10 m/s
                // in knots mode gives 10 × 3.6 / 1.852 ≈ 19.4, printed "19".
                mps = s_kmh * Units.MS2KMH / speed_fact;
            }
            else
            {
                mps = s_kmh / speed_fact;
            }
            // The branch is chosen on the input value, not on the converted one, so the number of
            // decimals follows the input scale.
            if (s_kmh == 0)
            {
                erg = "0";
            }
            else if (s_kmh < 10)
            {
                erg = mps.ToString("0.0");
            }
            else
            {
                // "#,#" rounds to a whole number with group separators: 1234.6 becomes "1,235"
                // under en-US.
                erg = mps.ToString("#,#");
            }

            if (!no_unit)
            {
                erg += speed_text;
            }

            return erg;
        }

        /// <summary>
        /// Richtung in Grad
        /// </summary>
        public static string ToStringCourse(double s_degree)
        {
            if (double.IsNaN(s_degree))
            {
                s_degree = 0;
            }
            // Rounding happens before HelperX.Fix360 receives the value by reference. With
            // course_decimals 0, 341.6 becomes 342.
            s_degree = Math.Round(s_degree, course_decimals);
            HelperX.Fix360(ref s_degree);
            // The degree sign follows the number directly, e.g. "342°".
            return s_degree.ToString() + "" + Degree;
        }

        /// <summary>
        /// Richtung in Windrosenbezeichnung
        /// </summary>
        /// <returns></returns>
        public static string ToStringCourseWindrose(double sp)
        {
            if (double.IsNaN(sp))
            {
                return "";
            }
            // Sixteen sectors of 22.5°, each centred on its compass point with edges at ±11.25°.
            // So 40° falls below 56.25 and gives "NO" in a language whose east word starts with O.
            HelperX.Fix360(ref sp);

            if (sp < 11.25)
            {
                return  LetterN;
            }
            else if (sp < 33.75)
            {
                return  LetterN + LetterN + LetterO;
            }
            else if (sp < 56.25)
            {
                return  LetterN + LetterO;
            }
            else if (sp < 78.75)
            {
                return  LetterO + LetterN + LetterO;
            }
            else if (sp < 101.25)
            {
                return  LetterO;
            }
            else if (sp < 123.75)
            {
                return  LetterO + LetterS + LetterO;
            }
            else if (sp < 146.25)
            {
                return  LetterS + LetterO;
            }
            else if (sp < 168.75)
            {
                return  LetterS + LetterS + LetterO;
            }
            else if (sp < 191.25)
            {
                return  LetterS;
            }
            else if (sp < 213.75)
            {
                return  LetterS + LetterS + LetterW;
            }
            else if (sp < 236.25)
            {
                return  LetterS + LetterW;
            }
            else if (sp < 258.75)
            {
                return  LetterW + LetterS + LetterW;
            }
            else if (sp < 281.25)
            {
                return  LetterW;
            }
            else if (sp < 303.75)
            {
                return  LetterW + LetterN + LetterW;
            }
            else if (sp < 326.25)
            {
                return  LetterN + LetterW;
            }
            else if (sp < 348.75)
            {
                return  LetterN + LetterN + LetterW;
            }
            else if (sp >= 348.75)
            {
                return  LetterN;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Builds a one-line position message. Without a valid fix, it sends only name, a no-GPS
        /// text and the message.
        /// </summary>
        public static string ToStringCoordinateForSend(Coordinate coo, string name, string message)
        {
            if (!coo.IsOk)
            {
                // The placeholders reorder the array to name, no-GPS text, message. Trim removes
                // the outer spaces left when name or message is empty.
                return string.Format("{1} {0} {2}", new[] { AppResources.TextNoGpsPosition, name, message }).Trim();
            }
            else
            {
                // Output order is name, UTC time, coordinates, altitude, speed, course, message. A
                // string[] fills the params object[] directly through array covariance.
                return string.Format("{5} {0} {1} {2} {3} {4} {6}", new[]
                                 {
                                     HelperX.DateToString(coo.Datetime) + " utc",
                                     Coordinatesystems.ToStringCoo(coo),
                                     ToStringAlt(coo.Altitude),
                                     ToStringSpeed(coo.Speed),
                                     ToStringCourse(coo.Course),
                                     name, message
                                 }).Trim();
            }
        }

        public static string ToStringCoordinateBing(Coordinate coo)
        {
            // Both values use five decimals with a '.' separator, so the comma between latitude
            // and longitude stays unambiguous in any culture.
            return string.Format("http://maps.live.com/?where1={0},{1}", new[] { FormatDouble5US(coo.Latitude), FormatDouble5US(coo.Longitude) });
        }

        /// <summary>
        /// Höhe zu üblichen Einheiten umrechnen
        /// </summary>
        public static string ToStringAlt(double s_meter, bool no_unit = false)
        {
            if (double.IsNaN(s_meter))
            {
                s_meter = 0;
            }
            string erg = null;

            // Divides by metres per display unit: 1234.5 m in feet mode is 1234.5 / 0.3048 ≈ 4050,
            // printed "4,050".
            erg = (s_meter / alt_fact).ToString("#,#");

            // "#,#" gives an empty string for anything that rounds to 0, so "0" is substituted.
            if (string.IsNullOrEmpty(erg))
            {
                erg = "0";
            }
            if (!no_unit)
            {
                erg += alt_text;
            }

            return erg;
        }

        public static bool ParseAlt(string alt_string, out double alt_meter)
        {
            double result = 0;
            // HelperX.Filter_09 preprocesses the text before double.TryParse reads it with the
            // current culture.
            string val2 = HelperX.Filter_09(alt_string);
            if (double.TryParse(val2, out result))
            {
                // Multiplying by alt_fact reverses ToStringAlt: "1000" in feet mode gives 304.8 m.
                alt_meter = result * alt_fact;
                return true;
            }
            alt_meter = 0;
            return false;
        }

        /// <summary>
        /// Fläche
        /// </summary>
        public static string ToStringArea(double s_squaremeter, bool no_unit = false)
        {
            string erg = null;
            // Zero gives an empty string, not "0".
            if (s_squaremeter == 0)
            {
                return "";
            }

            // The value is divided by km² per display unit: an input of 0.25 in hectare mode gives
            // 0.25 / 0.01 = 25, printed "25ha".
            erg = (s_squaremeter / area_fact).ToString("#,#");

            if (string.IsNullOrEmpty(erg))
            {
                erg = "0";
            }

            if (!no_unit)
            {
                erg += area_text;
            }

            return erg;
        }

        /// <summary>
        /// Zeitspanne auf vernünftige 2 Einheiten formatieren.
        /// Eine Stunde. Zwei Minuten. Drei Sekunden.
        /// </summary>
        public static string ToStringDuration(TimeSpan t)
        {
            // Thresholds are strictly greater than 1. Backslashes escape the unit letters in the
            // custom TimeSpan format, so 3725 s gives "1h2m" and 90000 s gives "1d-1h0m".
            if (t.TotalDays > 1)
            {
                return t.ToString("d\\d\\-h\\hm\\m");
            }
            if (t.TotalHours > 1)
            {
                return t.ToString("h\\hm\\m");
            }
            if (t.TotalMinutes > 1)
            {
                return t.ToString("m\\ms\\s");
            }
            return t.ToString("s\\s");
        }
        public static string ToStringDuration(double seconds)
        {
            // The cast truncates fractional seconds, so 59.9 s becomes "59s".
            return ToStringDuration(new TimeSpan(0, 0, (int)seconds));
        }

        /// <summary>
        /// Datum kurz formatieren. Zum Beispiel: 26.03.
        /// </summary>
        public static string ToStringDateShort(DateTime date_localtime)
        {
            // Elapsed time is measured in 24-hour spans from now, not in calendar days. A future
            // date has a negative span and gets the clock-time format.
            double tageher = (DateTime.Now - date_localtime).TotalDays;
            if (tageher < 1)
            {
                return date_localtime.ToString("HH:mm");
            }
            else if (tageher < 2)
            {
                return AppResources.TextYesterday;
            }
            else if (tageher < 31)
            {
                return date_localtime.ToString("dd.MM");
            }
            else
            {
                return date_localtime.ToString("dd.MM.yy");
            }
        }

        /// <summary>
        /// Filled once from the resource on first use and then reused.
        /// </summary>
        static string[] time_phrases = null;

        /// <summary>
        /// für Datum angeben, wie lange her. z.B. in 5 Sekunden, vor 2 Minuten, vor einem Tag, vor 5 Tagen, vor 3 Monaten, vor 5 Jahren
        /// </summary>
        public static string ToStringAge(DateTime date_utc)
        {
            if (time_phrases == null)
            {
                // Index 0 must be a composite format taking a count as {0} and a unit word as {1}.
                // Indexes 2 to 6 supply the unit words below, so the resource needs at least seven
                // '|'-separated parts.
                time_phrases = AppResources.TimePhrases.Split('|');
            }

            // date_utc is compared against current UTC, so it must already be in UTC for the age
            // to be right.
            var tutc = DateTime.Now.ToUniversalTime();

            double dh = 0;
            double btage = 0;

            var age = tutc - date_utc;
            btage = age.TotalDays;

            if (btage < 1)
            {
                dh = btage * 24;
                // Above 2 hours the age shows in hours (5.4 h gives "5"). Otherwise it shows in
                // minutes, so 1.5 h gives "90".
                if (dh > 2)
                {
                    return string.Format(time_phrases[0], new[] { dh.ToString("0"), time_phrases[3] });
                }
                else
                {
                    return string.Format(time_phrases[0], new[] { (dh * 60).ToString("0"), time_phrases[2] });
                }
            }
            else if (btage < 2)
            {
                return AppResources.TextYesterday;
            }
            else if (btage < 7)
            {
                // Whole days from 2 up to 7.
                return string.Format(time_phrases[0], new[] { btage.ToString("0"), time_phrases[4] });
            }
            else if (btage < 40)
            {
                // Weeks up to 40 days: 20 days gives 2.86, printed "3".
                return string.Format(time_phrases[0], new[] { (btage / 7).ToString("0"), time_phrases[5] });
            }
            else
            {
                // Months of 30.5 days: 100 days gives 3.28, printed "3".
                return string.Format(time_phrases[0], new[] { (btage / 30.5).ToString("0"), time_phrases[6] });
            }
        }
        /// <summary>
        /// Auto lets FormatSizeMem pick the largest binary unit that the size reaches.
        /// </summary>
        public enum eSizeUnit
        {
            Auto,
            Bytes,
            Kilobytes,
            Megabytes,
            Gigabytes
        }

        /// <summary>
        /// Grösse formatieren
        /// </summary>
        public static string FormatSizeMem(long size_in_bytes, eSizeUnit unit = eSizeUnit.Auto)
        {
            if (unit == eSizeUnit.Auto)
            {
                // Thresholds are powers of 1024. A size of 1536 reaches only the 1024 step and
                // becomes Kilobytes.
                if (size_in_bytes >= (1024 * 1024 * 1024))
                {
                    unit = eSizeUnit.Gigabytes;
                }
                else if (size_in_bytes >= (1024 * 1024))
                {
                    unit = eSizeUnit.Megabytes;
                }
                else if (size_in_bytes >= 1024)
                {
                    unit = eSizeUnit.Kilobytes;
                }
                else
                {
                    unit = eSizeUnit.Bytes;
                }
            }

            double size_double = size_in_bytes;
            switch (unit)
            {
                case eSizeUnit.Gigabytes:
                    {
                        // 1073741824 is 1024 × 1024 × 1024, matching the Gigabytes threshold
                        // above.
                        double val = size_double/1073741824;
                        return val.ToString("0.0 Gb");
                    }
                case eSizeUnit.Megabytes:
                    {
                        double val = size_double/1048576;
                        return val.ToString("0.0 Mb");
                    }
                case eSizeUnit.Kilobytes:
                    {
                        double val = size_double/1024;
                        // 1536 bytes gives 1.5, printed "1.5 Kb". An explicitly chosen unit can
                        // print "0.0" for small sizes.
                        return val.ToString("0.0 Kb");
                    }
                case eSizeUnit.Bytes:
                    // "#,#" prints nothing for zero, so zero gets a literal "0 byte". Negative
                    // sizes land here under Auto.
                    if (size_double != 0)
                    {
                        return size_double.ToString("#,# byte");
                    }
                    else
                    {
                        return "0 byte";
                    }
                // Reached only for values outside the enum's named members.
                default:
                    return "";
            }
        }

        public static string NowToString()
        {
            // Local time as year, month, day, 24-hour time, so strings sort lexically in time
            // order.
            return System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
        }

        public static string DateToString(DateTime _date)
        {
            return _date.ToString("yyyyMMdd_HHmmss");
        }

        public static string FormatDouble5US(double d)
        {
            // Fixed five decimals with '.' in every culture, e.g. 8.1234567 gives "8.12346".
            return d.ToString("F5", ci_us);
        }

        public static string FormatDouble7US(double d)
        {
            return d.ToString("F7", ci_us);
        }

        public static string FormatDouble1US(double d)
        {
            return d.ToString("F1", ci_us);
        }

        public static string FormatDouble5(double d)
        {
            // Uses the current culture, so the separator may be a comma.
            return d.ToString("F5");
        }

        public static double StringToDouble (string val)
        {
            double erg = 0;
            try
            {
                // NumberStyles.Any with en-US reads a comma as a group separator, so "1,5" yields
                // 15. On failure, TryParse leaves erg at 0.
                double.TryParse(val, System.Globalization.NumberStyles.Any, ci_us, out erg);
            }
            catch (Exception)
            {
            }
            return erg;
        }

        /// <summary>
        /// Bit flags, with one flag per group chosen for Init. The presets combine one flag from
        /// each group.
        /// </summary>
        [Flags()]
        public enum eUnits
        {
            DistKilometer = 2,
            DistMeter = 4,
            DistMiles = 8,
            DistNauticmiles = 16,
            SpeedKilometerHour = 32,
            SpeedMeterSecond = 64,
            SpeedMilesHour = 128,
            SpeedKnots = 256,
            AltMeter = 512,
            AltFeet = 1024,
            CourseGeo = 2048,
            CourseMag = 4096,
            CourseRound0 = 8192,
            /// <summary>
            /// 2^24 is a bit of its own, clear of every other flag here.
            /// </summary>
            CourseRound1 = 16777216,
            AreaSquareKilometer = 32768,
            AreaSquareMeter = 65536,
            AreaAr = 131072,
            AreaHectar = 262144,
            /// <summary>
            /// All three presets use hectares for area and geographic, whole-degree courses.
            /// </summary>
            Metric = DistKilometer + SpeedKilometerHour + AltMeter + CourseGeo + CourseRound0 + AreaHectar,
            Nautical = DistNauticmiles + SpeedKnots + AltFeet + CourseGeo + CourseRound0 + AreaHectar,
            English = DistMiles + SpeedMilesHour + AltFeet + CourseGeo + CourseRound0 + AreaHectar,
            /// <summary>
            /// These aliases carry the same values as the presets, so they are interchangeable in
            /// Init.
            /// </summary>
            Meter = Metric,
            Feet = Nautical,
            Miles = English
        }

        public enum eLatLon
        {
            eLat,
            eLon,
            eLatLon,
            eRechts,
            eHoch
        }

        public enum eCoordinatesystem
        {
            DDDDD,
            DDMMM,
            DDMMSS,
            UTM,
            French,
            Metergrid,
            MGRS,
            /// <summary>
            /// The WGS84 names share values with the first four members, so comparisons and switch
            /// cases treat each pair as one.
            /// </summary>
            WGS84Deg = DDDDD,
            WGS84DDec = DDMMM,
            WGS84DMSec = DDMMSS,
            WGS84UTM = UTM
        }

        
    }

}
