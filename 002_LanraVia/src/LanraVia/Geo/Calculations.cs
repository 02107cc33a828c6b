/*
 * Static helpers for positions given in degrees. They cover spherical distance with a radius of
 * 6367000 m, rhumb-line course, angle differences, point-to-segment distance, destination points
 * and a filter that decides whether a new GPS fix should be logged. Most Coordinate overloads
 * unpack latitude and longitude and delegate to a double-based method that converts to radians
 * with DEG2RAD. The only shared state is the static lastpos, which TracklogResolutionNewPosition
 * reads and replaces across calls, so its answer depends on the sequence of positions it has
 * already seen.
 */
using LanraVia.Db;
using System;

namespace LanraVia.Geo
{
    public class Calculations
    {
        /// <summary>
        /// Last position accepted by TracklogResolutionNewPosition; it is static, so every caller
        /// in the process shares one filter history.
        /// </summary>
        private static Coordinate lastpos;

        /// <summary>
        /// EquatorialRadiusInKilometers = 6378;
        /// EquatorialRadiusInMiles = EquatorialRadiusInKilometers * KILOMETERS_PER_MILE;
        /// PolarRadiusInKilometers = 6356;
        /// PolarRadiusInMiles = PolarRadiusInKilometers * KILOMETERS_PER_MILE;
        /// </summary>
        /// 
        public const double EarthRadiusInKilometers = 6367;
        /// <summary>
        /// 6367000 m is the mean of the equatorial 6378 km and polar 6356 km radii listed above;
        /// CalcDistanceMeter multiplies central angles by it.
        /// </summary>
        public const double EarthRadiusInMeters = 6367000;

        // Pi = 3.1415926535897932385
        public const double DEG2RAD = 0.017453292519943295;
        /// <summary>
        /// DEG2RAD is π/180 and RAD2DEG is 180/π; the trigonometric methods multiply degree inputs
        /// by the first and radian results by the second.
        /// </summary>
        public const double RAD2DEG = 57.29577951308232;

        /* ellipsoid model: radius in meters*/
        public const double WGS84_RADIUS_METER = 6378137; // a

        /// <summary>
        /// Counts seconds from midnight 1970-01-01. The resulting DateTime has Unspecified kind, so
        /// the caller decides whether it means UTC; the int parameter limits the range to about ±68
        /// years around 1970.
        /// </summary>
        public static DateTime ConvertUnixtime(int unixtime)
        {
            DateTime dateTime = new DateTime(1970, 1, 1);
            return dateTime.AddSeconds(unixtime);

        }
        /// <summary>
        /// berechnete Distanz in Meter
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static double CalcDistanceMeter(Coordinate p1, Coordinate p2)
        {
            // If either point fails IsOk the result is 0 rather than an exception, so a 0 here can
            // also mean the distance is unknown.
            if (p1.IsOk && p2.IsOk)
                return CalcDistanceMeter(p1.Latitude, p1.Longitude, p2.Latitude, p2.Longitude);
            return 0;
        }

        /// <summary>
        /// Spherical law of cosines: central angle = acos(sin φ1·sin φ2 + cos φ1·cos φ2·cos Δλ),
        /// times the earth radius. Example: (0,0) to (1,0) gives an angle of 0.017453 rad, which is
        /// about 111125 m.
        /// </summary>
        private static double CalcDistanceMeter(double lat1, double lon1, double lat2, double lon2)
        {
            lat1 *= DEG2RAD;
            lat2 *= DEG2RAD;
            lon1 *= DEG2RAD;
            lon2 *= DEG2RAD;
            // Get the sine and cosine of the latitudes 
            double s1 = Math.Sin(lat1);
            double s2 = Math.Sin(lat2);
            double c1 = Math.Cos(lat1);
            double c2 = Math.Cos(lat2);

            // Get the cosine of the difference in longitudes 
            double tempCos = Math.Cos(lon1 - lon2);

            // Combine the results to get the central angle 
            double centralAngle = Math.Acos(s1 * s2 + c1 * c2 * tempCos);
            // For identical or nearly identical points, rounding can push the Acos argument
            // slightly above 1, and Acos then returns NaN; that case is reported as 0 m.
            if (double.IsNaN(centralAngle))
                return 0;
            // Convert the central angle to distance 
            return centralAngle * Calculations.EarthRadiusInMeters;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns>Angle in degrees, 0-360</returns>
        public static double CalcCourse(Coordinate p1, Coordinate p2)
        {
            return CalcCourse(p1.Latitude, p1.Longitude, p2.Latitude, p2.Longitude);
        }
        /// <summary>
        /// Rhumb-line (constant-heading) course. It takes atan2 of the longitude difference and the
        /// difference in Mercator latitude, ln(tan(φ/2+π/4)). Example: (0,0) to (0,1) gives y = 0
        /// and atan2(+,0) = 90°; (1,0) to (0,0) gives y &lt; 0 and dLon = 0, which is 180°.
        /// </summary>
        public static double CalcCourse(double lat1, double lon1, double lat2, double lon2)
        {

            lat1 *= DEG2RAD;
            lat2 *= DEG2RAD;
            lon1 *= DEG2RAD;
            lon2 *= DEG2RAD;
            var dLon = (lon2 - lon1);
            var y = Math.Log(Math.Tan(lat2 / 2 + Math.PI / 4) / Math.Tan(lat1 / 2 + Math.PI / 4));
            var _brngRad = Math.Atan2(dLon, y);
            var brngDEG = (_brngRad) * Calculations.RAD2DEG;

            // Atan2 returns -180..180 degrees, so negative values are shifted into 0..360; for
            // example -90 (west) becomes 270.
            if (brngDEG < 0)
                brngDEG = 360 + brngDEG;

            return brngDEG;
        }
        /// <summary>
        /// Smallest difference between two headings, 0..180 when both are in 0..360. Example: 350
        /// and 10 give |340|, which is folded to 20.
        /// </summary>
        public static double CalcAngleBetween(double ang1, double ang2)
        {
            double d = 0;

            d = Math.Abs(ang1 - ang2);
            if (d > 180)
                d = 360 - d;
            return d;
        }

        /// <summary>
        /// All four bounds are inclusive, and there is no handling of areas that cross the ±180
        /// meridian.
        /// </summary>
        public static bool IsPointInArea(Coordinate point, LocationArea area)
        {
            return point.Latitude <= area.North && point.Latitude >= area.South && point.Longitude >= area.West && point.Longitude <= area.East;
        }

        /// <summary>
        /// The helper works in x = longitude, y = latitude, and its ref outputs are bound
        /// crosswise. Its x foot lands in ply and its y foot in plx, so plx ends up holding the
        /// foot's latitude and ply its longitude. The helper's own degree-based distance is
        /// discarded; the result is the metre distance from the point to that foot.
        /// </summary>
        public static double CalcDistancePointLine(double llat1, double llon1, double llat2, double llon2,
                                                double lat, double lon,
                                              ref int outside)
        {
            double plx = 0, ply = 0;
            dist_point_to_line_Double(llon1, llat1, llon2, llat2, lon, lat, ref ply, ref plx, ref outside);
            return Geo.Calculations.CalcDistanceMeter(new Geo.Coordinate(lat, lon), new Geo.Coordinate(plx, ply));
        }
        public static double CalcDistancePointLine(Coordinate l1, Coordinate l2,
                                                   Coordinate p,
                                                   ref int outside)
        {
            return CalcDistancePointLine(l1.Latitude, l1.Longitude, l2.Latitude, l2.Longitude, p.Latitude, p.Longitude, ref outside);
        }

        /// <summary>
        /// Projects the point onto the infinite line through the segment. U is the position of the
        /// foot along the segment, with 0 at the first end and 1 at the second; the foot is
        /// returned in plx/ply and the planar distance is returned in input units.
        /// </summary>
        static double dist_point_to_line_Double(double lx1, double ly1, double lx2, double ly2, double px, double py, ref double plx, ref double ply, ref int outside)
        {
            double LineMag;
            double U;
            double dist;
            double Ix;
            double Iy;

            dist = 0;
            double dx = lx2 - lx1;
            double dy = ly2 - ly1;

            // A zero-length segment or a point on the first end returns 0 with the foot set to
            // the first end and outside unchanged.
            if (dx == 0 && dy == 0)
            {

                plx = lx1;
                ply = ly1;
                return dist;
            }

            LineMag = Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));

            double x = px - lx1;
            double y = py - ly1;
            if (x == 0 && y == 0)
            {

                plx = lx1;
                ply = ly1;
                return dist;
            }

            // Example: segment (0,0)-(2,0) and point (1,1) give U = (1·2 + 1·0)/4 = 0.5, foot
            // (1,0) and distance 1.
            U = ((x * dx) + (y * dy)) / (Math.Pow(LineMag, 2));

            // outside is -1 when the foot is at or before the first end, 1 at or beyond the second
            // and 0 strictly between. The foot itself is not clamped to the segment.
            if (U <= 0.0) { outside = -1; }
            else if (U >= 1.0) { outside = 1; }
            else outside = 0;

            Ix = U * dx + lx1;
            Iy = U * dy + ly1;

            plx = Ix;
            ply = Iy;

            dist = Math.Sqrt(Math.Pow(px - Ix, 2) + Math.Pow(py - Iy, 2));
            // A point lying exactly on the line reports 0.0001 instead of 0, which keeps it apart
            // from the early returns that report 0.
            if (dist == 0)
                dist = 0.0001;
            return dist;

        }






        /**
         * Returns the shortest distance from a line to a point the point lies on the inside side of the line
         */
        public static double DistToLineInside(double lx1, double ly1, double lx2, double ly2, double px, double py)
        {
            // double.MaxValue is the "no answer" result. It is returned for a zero-length segment,
            // for a point on the first end, and for any point whose projection falls at or outside
            // either end.
            double dist = double.MaxValue;

            double dx = lx2 - lx1;
            double dy = ly2 - ly1;

            if (dx == 0 && dy == 0)
                return dist;
            double x = px - lx1;
            double y = py - ly1;
            if (x == 0 && y == 0)
                return dist;

            double LineMag = System.Math.Sqrt(System.Math.Pow(dx, 2) + System.Math.Pow(dy, 2));
            double U = ((x * dx) + (y * dy)) / (System.Math.Pow(LineMag, 2));

            // Because the bounds are exclusive, a foot exactly on an endpoint (U of 0 or 1) also
            // counts as outside.
            if (U <= 0 || U >= 1)
                return dist;

            double Ix = U * dx + lx1;
            double Iy = U * dy + ly1;

            dist = System.Math.Sqrt(Math.Pow(px - Ix, 2) + System.Math.Pow(py - Iy, 2));
            return dist;

        }

        /// <summary>
        /// Ereignis ausgelöst ?
        /// </summary>
        /// <param name="newpos"></param>
        /// <param name="resolution_percent"></param>
        /// <returns></returns>
        /// 
        public static bool TracklogResolutionNewPosition(Coordinate newpos, int resolution_percent)
        {
            // Returns true when newpos should be added to the tracklog, and stores it as the new
            // lastpos in that case. Thresholds scale with resolution_percent: time 60 s, distance
            // 2000 m and heading change 30°, each times percent/100. Example: 50 gives 30 s, 1000
            // m and 15°; exceeding any one of them triggers logging.
            bool nachtrag = false;
            // A non-positive resolution accepts every position and leaves lastpos unchanged.
            if (resolution_percent <= 0)
                return true;

            if (!newpos.IsOk)
                return false;


            // The first valid position is always accepted and becomes the reference.
            if (lastpos == null)
            {
                lastpos = newpos;
                return true;
            }
            try
            {


                double faktor = (double)resolution_percent / 100.0;
                double zeitgrenze_sec = 60 * faktor;
                double dmin_m = 2000 * faktor;
                double wmin_deg = 30 * faktor;
                double vmin_kmh = 10;

                // Zeit 
                double dmin_s = (newpos.Datetime - lastpos.Datetime).TotalSeconds;
                if (dmin_s > zeitgrenze_sec)
                {
                    nachtrag = true;
                }

                // Winkel
                double wdeg = Math.Abs(newpos.Course - lastpos.Course);
                if (wdeg > wmin_deg)
                    nachtrag = true;

                // distanz
                double dist = Geo.Calculations.CalcDistanceMeter(newpos, lastpos);
                if (dist > dmin_m)
                    nachtrag = true;
                // Geschwindigkeit
                if (nachtrag && dmin_s > 0)
                {
                    double vdiff = Math.Abs(newpos.Speed - lastpos.Speed) / dmin_s;
                    if (vdiff > vmin_kmh)
                        nachtrag = false;
                }
            }
            catch (Exception) { }
            // lastpos only advances on an accepted position, so the time, distance and heading
            // thresholds accumulate from the last logged point, not from the last call.
            if (nachtrag)
                lastpos = newpos;

            return nachtrag;
        }
        /// <summary>
        /// This function clips the longitude to [-180,180] by intervals of 360 degrees
        /// </summary>
        /// <param name="lon"></param>
        /// <returns></returns>
        public static double LonClip180(double lon)
        {
            // Shifts by a single 360° step. For example, 190 becomes -170 and -200 becomes 160,
            // while inputs beyond ±540 remain outside the range.
            if (lon < -180)
                return lon + 360;
            else if (lon > 180)
                return lon - 360;
            else return lon;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="lon"></param>
        /// <param name="lat1"></param>
        /// <param name="lon1"></param>
        /// <param name="lat2"></param>
        /// <param name="lon2"></param>
        /// <returns>grad</returns>
        public static double CalcGreatCircleLatFromLon(double lon,
                                                    double lat1, double lon1,
                                                    double lat2, double lon2)
        {
            // Latitude, in degrees, at which the great circle through the two points crosses
            // longitude lon. It uses tan φ = (sin φ1·cos φ2·sin(λ−λ2) − sin φ2·cos φ1·sin(λ−λ1)) /
            // (cos φ1·cos φ2·sin(λ1−λ2)). When lon1 equals lon2 the denominator is 0, and double
            // division yields infinity or NaN, so the result is ±90 or NaN.
            lon *= DEG2RAD;
            lat1 *= DEG2RAD;
            lat2 *= DEG2RAD;
            lon1 *= DEG2RAD;
            lon2 *= DEG2RAD;

            try
            {
                double ret = Math.Atan(
                    (Math.Sin(lat1) * Math.Cos(lat2) * Math.Sin(lon - lon2) -
                     Math.Sin(lat2) * Math.Cos(lat1) * Math.Sin(lon - lon1))
                    /
                  (Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(lon1 - lon2)));
                return ret * RAD2DEG;
            }
            catch (Exception) { }
            return 0d;

        }


        /// <summary>
        /// wenn true ist die andere Methode CalcGreatCircleLatFromLon auszuführen
        /// </summary>
        /// <param name="lat1"></param>
        /// <param name="lon1"></param>
        /// <param name="lat2"></param>
        /// <param name="lon2"></param>
        /// <param name="d">im Schleifenbetrieb in km</param>
        /// <returns></returns>
        public static bool CalcGreatCircleNessesary(double lat1, double lon1,
                                                    double lat2, double lon2,
                                                    ref double d)
        {
            // d is in kilometres. When it is 0 it is computed and written back through ref, so
            // callers looping over the same pair pay for the distance once. It returns true for
            // distances above 500 km between non-polar points whose longitudes differ by more than
            // 1°.
            if (d == 0)
                d = CalcDistanceMeter(lat1, lon1, lat2, lon2) / 1000;
            return (d > 500 && Math.Abs(lat1) < 90 && Math.Abs(lat2) < 90 && Math.Abs(lon1 - lon2) > 1);
        }
        public static bool CalcGreatCircleNessesary(Coordinate coo1, Coordinate coo2, ref double d)
        {
            return CalcGreatCircleNessesary(coo1.Latitude, coo1.Longitude, coo2.Latitude, coo2.Longitude, ref d);
        }

        public static Coordinate CalcPointDistCourseRough(Coordinate center, double dist_meter, double course_deg)
        {
            /*
             Latitude: 1 deg = 110.54 km
             Longitude: 1 deg = 111.320*cos(latitude) km
             */

            // Calculate basic offsets
            double brngRad = course_deg * DEG2RAD;
            // Flat-earth approximation. The course is split into north and east metres, then
            // divided by 110540 m per degree of latitude and 111320·cos(lat) m per degree of
            // longitude. Example: 1000 m at course 90 from latitude 60 gives a longitude offset of
            // 1000/55660, about 0.018°.
            double latMeters = dist_meter * Math.Cos(brngRad);
            double lonMeters = dist_meter * Math.Sin(brngRad);

            // Calculate offsets in degrees
            double d = (lonMeters / (111320.0 * Math.Cos(center.Latitude * DEG2RAD)));
            double d2 = (latMeters / 110540.0);

            // Find new location via offsets
            return new Coordinate(center.Latitude + d2, center.Longitude + d);

        }

        /// <summary>
        /// https://gis.stackexchange.com/questions/5821/calculating-latitude-longitude-x-miles-away
        /// </summary>
        /// <param name="center"></param>
        /// <param name="dist_meter"></param>
        /// <param name="course_deg"></param>
        /// <returns></returns>
        public static Coordinate CalcPointDistCourse(Coordinate center, double dist_meter, double course_deg)
        {
            // Exact spherical destination point for a start, distance and initial bearing. The
            // radius here is WGS84_RADIUS_METER (6378137), not the 6367000 used by
            // CalcDistanceMeter, so measuring the result back gives about dist × 6367000/6378137.
            double brng = course_deg * DEG2RAD;
            double lat1 = center.Latitude * DEG2RAD;
            double lon1 = center.Longitude * DEG2RAD;
            double bearing = brng;
            double radius = WGS84_RADIUS_METER;
            double distance = dist_meter;
            double dist = distance / radius; // convert dist to angular distance in radians
            double lat2 = Math.Asin(
                                    Math.Sin(lat1) * Math.Cos(dist) +
                                    Math.Cos(lat1) * Math.Sin(dist) * Math.Cos(brng));

            // The longitude is returned without wrapping, so results past the antimeridian can
            // exceed 180; LonClip180 can bring them back into range.
            double lon2 = lon1 + Math.Atan2(Math.Sin(brng) * Math.Sin(dist) * Math.Cos(lat1), Math.Cos(dist) - Math.Sin(lat1) * Math.Sin(lat2));
            return new Coordinate(lat2 * RAD2DEG, lon2 * RAD2DEG);
        }

    }
}
