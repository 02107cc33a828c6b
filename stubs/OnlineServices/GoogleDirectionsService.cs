// Stand-in for the Google Directions API as the app asks it
// (http://maps.google.com/maps/api/directions/xml?origin=..&destination=..&waypoints=a|b&mode=walking):
// a plain router without a road map. Each leg between two asked points runs along a grid: first
// north or south, then east or west (the shorter of the two L shapes), so every leg has a start
// step and a turn. Distances, durations (50 km/h driving, 5 km/h walking), turn directions and
// polylines are computed from the points; the reply is the directions XML.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace OnlineServices
{
    public sealed class GoogleDirectionsService : IService
    {
        public bool Handles(Request request)
        {
            return request.Host.EndsWith("google.com") && request.Path.StartsWith("/maps/api/directions/");
        }

        public Response Handle(Request request)
        {
            var points = new List<double[]>();
            double[] origin = GridRouter.ParsePoint(request.Query("origin"));
            // Only "lat,lng" pairs are read here, so a place name or street address gives
            // INVALID_REQUEST, while the Directions API geocodes such text.
            double[] destination = GridRouter.ParsePoint(request.Query("destination"));
            if (origin == null || destination == null)
                return Response.Xml(new XElement("DirectionsResponse", new XElement("status", "INVALID_REQUEST")).ToString());
            points.Add(origin);
            string waypoints = request.Query("waypoints");
            if (!string.IsNullOrEmpty(waypoints))
                foreach (string wp in waypoints.Split('|'))
                {
                    double[] p = GridRouter.ParsePoint(wp);
                    // A waypoint carrying the optimize:true or via: prefix fails to parse and
                    // gives NOT_FOUND here, whereas the real API accepts both prefixes.
                    if (p == null)
                        return Response.Xml(new XElement("DirectionsResponse", new XElement("status", "NOT_FOUND")).ToString());
                    points.Add(p);
                }
            points.Add(destination);

            // Any mode but walking, bicycling and transit included, is routed as driving in this
            // stub, while the API routes those modes on their own.
            bool walking = request.Query("mode") == "walking";
            var route = new XElement("route", new XElement("summary", walking ? "Footpaths" : "Grid roads"));
            for (int i = 0; i + 1 < points.Count; i++)
            {
                List<GridRouter.Step> steps = GridRouter.Leg(points[i], points[i + 1], walking ? GridRouter.WalkingSpeed : GridRouter.DrivingSpeed);
                var leg = new XElement("leg");
                foreach (GridRouter.Step s in steps)
                {
                    var step = new XElement("step",
                        new XElement("travel_mode", walking ? "WALKING" : "DRIVING"),
                        Location("start_location", s.Points[0]),
                        Location("end_location", s.Points[s.Points.Count - 1]),
                        new XElement("polyline", new XElement("points", Encode(s.Points))),
                        Value("duration", s.Seconds, GridRouter.DurationText(s.Seconds)),
                        new XElement("html_instructions", s.Turn == null
                            ? "Head <b>" + s.Heading + "</b>"
                            : "Turn <b>" + s.Turn + "</b> heading <b>" + s.Heading + "</b>"),
                        Value("distance", s.Meters, GridRouter.DistanceText(s.Meters)));
                    if (s.Turn != null)
                        step.Add(new XElement("maneuver", "turn-" + s.Turn));
                    leg.Add(step);
                }
                int meters = steps.Sum(s => s.Meters), seconds = steps.Sum(s => s.Seconds);
                // Start and end addresses are the formatted coordinates, where the API gives a
                // street address for each end of the leg.
                leg.Add(Value("duration", seconds, GridRouter.DurationText(seconds)), Value("distance", meters, GridRouter.DistanceText(meters)),
                    Location("start_location", points[i]), Location("end_location", points[i + 1]),
                    new XElement("start_address", GridRouter.Format(points[i])), new XElement("end_address", GridRouter.Format(points[i + 1])));
                route.Add(leg);
            }
            // A fixed text, while the API puts the map data notice here.
            route.Add(new XElement("copyrights", "Stand-in"));
            // The route has no overview_polyline, bounds or waypoint_order, which the API's route
            // element includes.
            return Response.Xml(new XElement("DirectionsResponse", new XElement("status", "OK"), route).ToString());
        }

        static XElement Location(string name, double[] p)
        {
            return new XElement(name, new XElement("lat", p[0].ToString("0.0000000", CultureInfo.InvariantCulture)),
                new XElement("lng", p[1].ToString("0.0000000", CultureInfo.InvariantCulture)));
        }

        static XElement Value(string name, int value, string text)
        {
            return new XElement(name, new XElement("value", value), new XElement("text", text));
        }

        /// <summary>Google's encoded polyline: deltas of lat, lon in 1e-5 degrees.</summary>
        static string Encode(List<double[]> points)
        {
            var sb = new StringBuilder();
            long lastLat = 0, lastLon = 0;
            foreach (double[] p in points)
            {
                long lat = (long)Math.Round(p[0] * 1e5), lon = (long)Math.Round(p[1] * 1e5);
                EncodeValue(sb, lat - lastLat);
                EncodeValue(sb, lon - lastLon);
                lastLat = lat; lastLon = lon;
            }
            return sb.ToString();
        }

        static void EncodeValue(StringBuilder sb, long v)
        {
            v = v < 0 ? ~(v << 1) : v << 1;
            while (v >= 0x20)
            {
                sb.Append((char)((0x20 | (v & 0x1f)) + 63));
                v >>= 5;
            }
            sb.Append((char)(v + 63));
        }
    }

    /// <summary>
    /// The routing both directions stand-ins share: legs on a north-south / east-west grid.
    /// </summary>
    public static class GridRouter
    {
        public const double DrivingSpeed = 50 / 3.6, WalkingSpeed = 5 / 3.6; // m/s

        public sealed class Step
        {
            public List<double[]> Points = new List<double[]>();
            public int Meters;
            public int Seconds;
            public string Heading; // north, south, east, west
            public string Turn;    // null for the first step, else left or right
        }

        public static double[] ParsePoint(string text)
        {
            if (text == null) return null;
            string[] parts = text.Split(',');
            double lat, lon;
            if (parts.Length != 2 ||
                !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lat) ||
                !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lon) ||
                Math.Abs(lat) > 90 || Math.Abs(lon) > 180)
                return null;
            return new[] { lat, lon };
        }

        public static double Meters(double[] a, double[] b)
        {
            double r = 6371000, rad = Math.PI / 180;
            double dlat = (b[0] - a[0]) * rad, dlon = (b[1] - a[1]) * rad;
            double h = Math.Sin(dlat / 2) * Math.Sin(dlat / 2) +
                       Math.Cos(a[0] * rad) * Math.Cos(b[0] * rad) * Math.Sin(dlon / 2) * Math.Sin(dlon / 2);
            return 2 * r * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        /// <summary>
        /// The steps from a to b: along the meridian and then along the parallel, or the other way
        /// round, whichever is shorter (east-west runs are shorter nearer the poles); a straight
        /// step when a and b share a meridian or parallel.
        /// </summary>
        public static List<Step> Leg(double[] a, double[] b, double speed)
        {
            double[] c1 = { b[0], a[1] }, c2 = { a[0], b[1] };
            double l1 = Meters(a, c1) + Meters(c1, b), l2 = Meters(a, c2) + Meters(c2, b);
            double[] corner = l1 <= l2 ? c1 : c2;
            var steps = new List<Step>();
            foreach (double[][] run in new[] { new[] { a, corner }, new[] { corner, b } })
            {
                double m = Meters(run[0], run[1]);
                if (m < 1) continue;
                var step = new Step { Heading = Heading(run[0], run[1]) };
                int n = Math.Max(1, (int)Math.Ceiling(m / 100)); // a point at least every 100 m
                for (int i = 0; i <= n; i++)
                    step.Points.Add(new[] { run[0][0] + (run[1][0] - run[0][0]) * i / n, run[0][1] + (run[1][1] - run[0][1]) * i / n });
                step.Meters = (int)Math.Round(m);
                step.Seconds = (int)Math.Round(m / speed);
                if (steps.Count > 0)
                    step.Turn = TurnFrom(steps[steps.Count - 1].Heading, step.Heading);
                steps.Add(step);
            }
            if (steps.Count == 0) // the same point: a step of no length
                steps.Add(new Step { Heading = "north", Points = { a, b } });
            return steps;
        }

        static string Heading(double[] from, double[] to)
        {
            if (from[1] == to[1]) return to[0] > from[0] ? "north" : "south";
            double dlon = to[1] - from[1];
            if (dlon > 180) dlon -= 360; else if (dlon < -180) dlon += 360;
            return dlon > 0 ? "east" : "west";
        }

        static readonly string[] Compass = { "north", "east", "south", "west" };

        static string TurnFrom(string heading1, string heading2)
        {
            int d = (Array.IndexOf(Compass, heading2) - Array.IndexOf(Compass, heading1) + 4) % 4;
            return d == 1 ? "right" : "left";
        }

        public static string DistanceText(int meters)
        {
            return meters < 1000 ? meters + " m" : (meters / 1000.0).ToString("0.0", CultureInfo.InvariantCulture) + " km";
        }

        public static string DurationText(int seconds)
        {
            int min = (seconds + 30) / 60;
            // Units stay plural here ("1 mins", "1 hours 5 mins"), unlike the API's "1 min" and "1
            // hour".
            return min < 60 ? min + " mins" : (min / 60) + " hours " + (min % 60) + " mins";
        }

        public static string Format(double[] p)
        {
            return p[0].ToString("0.00000", CultureInfo.InvariantCulture) + "," + p[1].ToString("0.00000", CultureInfo.InvariantCulture);
        }
    }
}
