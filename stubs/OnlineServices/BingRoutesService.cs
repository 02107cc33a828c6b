// Stand-in for the Bing Maps REST Routes API as the app asks it
// (https://dev.virtualearth.net/REST/V1/Routes/Driving|Walking?wp.0=lat,lon&wp.1=..&routePathOutput=Points
// &distanceUnit=km&output=json&key=..): the legs between the asked waypoints come from the grid
// router of the Google stand-in (GridRouter), as JSON with itinerary items (depart, turns, arrive),
// distances in km or miles, durations in seconds and the route path with the items' path indices.
// The key is taken as sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace OnlineServices
{
    public sealed class BingRoutesService : IService
    {
        public bool Handles(Request request)
        {
            return request.Host == "dev.virtualearth.net" && request.Path.StartsWith("/REST/V1/Routes", StringComparison.OrdinalIgnoreCase);
        }

        public Response Handle(Request request)
        {
            var points = new List<double[]>();
            for (int i = 0; request.Query("wp." + i) != null; i++)
            {
                double[] p = GridRouter.ParsePoint(request.Query("wp." + i));
                if (p == null)
                    return Error("The waypoint wp." + i + " is not a location.");
                points.Add(p);
            }
            if (points.Count < 2)
                return Error("At least two waypoints are required.");

            bool walking = request.Path.EndsWith("/Walking", StringComparison.OrdinalIgnoreCase);
            bool miles = string.Equals(request.Query("distanceUnit"), "mi", StringComparison.OrdinalIgnoreCase);
            double unit = miles ? 1609.344 : 1000;
            var path = new List<double[]>();
            var legs = new List<object>();
            double totalUnits = 0, totalSeconds = 0;
            for (int l = 0; l + 1 < points.Count; l++)
            {
                List<GridRouter.Step> steps = GridRouter.Leg(points[l], points[l + 1], walking ? GridRouter.WalkingSpeed : GridRouter.DrivingSpeed);
                var items = new List<object>();
                double legUnits = 0, legSeconds = 0;
                for (int s = 0; s < steps.Count; s++)
                {
                    GridRouter.Step step = steps[s];
                    int start = Math.Max(0, path.Count - 1);
                    foreach (double[] p in path.Count > 0 ? step.Points.Skip(1) : step.Points)
                        path.Add(p);
                    string maneuver = s > 0 ? (step.Turn == "right" ? "TurnRight" : "TurnLeft") : l == 0 ? "DepartStart" : "DepartIntermediateStop";
                    string text = s > 0 ? "Turn " + step.Turn + " heading " + step.Heading : "Depart heading " + step.Heading;
                    items.Add(Item(maneuver, text, step.Points[0], step.Meters / unit, step.Seconds, start, path.Count - 1));
                    legUnits += step.Meters / unit;
                    legSeconds += step.Seconds;
                }
                bool last = l + 2 == points.Count;
                items.Add(Item(last ? "ArriveFinish" : "ArriveIntermediate", last ? "Arrive at your destination" : "Arrive at stop " + (l + 1),
                    points[l + 1], 0, 0, path.Count - 1, path.Count - 1));
                legs.Add(new Dictionary<string, object>
                {
                    ["actualStart"] = PointOf(points[l]),
                    ["actualEnd"] = PointOf(points[l + 1]),
                    ["itineraryItems"] = items,
                    ["travelDistance"] = legUnits,
                    ["travelDuration"] = legSeconds,
                });
                totalUnits += legUnits;
                totalSeconds += legSeconds;
            }

            // The route always carries its path, whatever routePathOutput asks for. It also never
            // includes travelDurationTraffic, which the real service returns beside
            // travelDuration.
            var route = new Dictionary<string, object>
            {
                ["distanceUnit"] = miles ? "Mile" : "Kilometer",
                ["durationUnit"] = "Second",
                ["routeLegs"] = legs,
                ["routePath"] = new Dictionary<string, object>
                {
                    ["line"] = new Dictionary<string, object> { ["type"] = "LineString", ["coordinates"] = path },
                    ["generalizations"] = new object[0],
                },
                ["travelDistance"] = totalUnits,
                ["travelDuration"] = totalSeconds,
            };
            return Reply(200, "OK", null, new[] { new Dictionary<string, object> { ["estimatedTotal"] = 1, ["resources"] = new[] { route } } });
        }

        static Dictionary<string, object> Item(string maneuver, string text, double[] at, double distance, double seconds, int fromIndex, int toIndex)
        {
            return new Dictionary<string, object>
            {
                ["instruction"] = new Dictionary<string, object> { ["maneuverType"] = maneuver, ["text"] = text },
                ["maneuverPoint"] = PointOf(at),
                ["travelDistance"] = distance,
                ["travelDuration"] = seconds,
                ["details"] = new[] { new Dictionary<string, object>
                {
                    ["maneuverType"] = maneuver,
                    ["startPathIndices"] = new[] { fromIndex },
                    ["endPathIndices"] = new[] { toIndex },
                } },
            };
        }

        static Dictionary<string, object> PointOf(double[] p)
        {
            return new Dictionary<string, object> { ["type"] = "Point", ["coordinates"] = p };
        }

        static Response Error(string detail)
        {
            return Reply(400, "Bad Request", new[] { detail }, new object[0]);
        }

        static Response Reply(int status, string description, string[] errors, object resourceSets)
        {
            var root = new Dictionary<string, object>
            {
                ["authenticationResultCode"] = "ValidCredentials",
                ["statusCode"] = status,
                ["statusDescription"] = description,
                ["resourceSets"] = resourceSets,
            };
            if (errors != null)
                root["errorDetails"] = errors;
            var response = Response.Json(JsonSerializer.Serialize(root));
            response.Status = status;
            return response;
        }
    }
}
