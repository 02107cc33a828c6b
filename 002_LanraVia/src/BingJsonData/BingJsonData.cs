/*
 * Holds a route reply as nested plain types with no behaviour of their own. RootObject carries the
 * call's status and a list of ResourceSet. Each ResourceSet lists Resource objects, and each
 * Resource is one route with totals, its RouteLeg list and an optional RoutePath. Each leg holds
 * its ItineraryItem steps, and each step carries an Instruction, a ManeuverPoint, Detail and Hint
 * entries. Property names keep the casing they are written with, lower camel case in most types
 * and Pascal case in Generalization, Line and RoutePath.
 */
using System.Collections.Generic;

namespace BingJsonData
{
    public class ActualEnd
    {
        public string type { get; set; }
        public List<double> coordinates { get; set; }
    }

    public class ActualStart
    {
        public string type { get; set; }
        public List<double> coordinates { get; set; }
    }

    public class Detail
    {
        public int compassDegrees { get; set; }
        public List<int> endPathIndices { get; set; }
        public List<string> locationCodes { get; set; }
        public string maneuverType { get; set; }
        public string mode { get; set; }
        public List<string> names { get; set; }
        public string roadType { get; set; }
        public List<int> startPathIndices { get; set; }
    }

    public class ManeuverPoint
    {
        public string type { get; set; }
        public List<double> coordinates { get; set; }
    }

    public class Hint
    {
        /// <summary>
        /// Typed as object, so whatever value arrives for the hint type is kept without conversion
        /// to a fixed type.
        /// </summary>
        public object hintType { get; set; }
        public string text { get; set; }
    }

    public class Generalization
    {
        public int[] PathIndices { get; set; }
        public double LatLongTolerance { get; set; }
    }

    public class Line
    {
        public string Type { get; set; }
        /// <summary>
        /// Jagged array: each inner array holds the values of one point, so Coordinates.Length is
        /// the number of points in the path.
        /// </summary>
        public double[][] Coordinates { get; set; }
    }

    public class RoutePath
    {
        public Line Line { get; set; }
        public Generalization[] Generalizations { get; set; }
    }

    public class ResourceSet
    {
        public int estimatedTotal { get; set; }
        public List<Resource> resources { get; set; }
    }

    public class Instruction
    {
        public string maneuverType { get; set; }
        public string text { get; set; }
    }

    public class ItineraryItem
    {
        public Instruction instruction { get; set; }
        /// <summary>
        /// coordinates holds latitude, then longitude.
        /// </summary>
        public ManeuverPoint maneuverPoint { get; set; }
        /// <summary>
        /// Distance to the next item, in the resource's distanceUnit.
        /// </summary>
        public double travelDistance { get; set; }
        /// <summary>
        /// Seconds to the next item.
        /// </summary>
        public double travelDuration { get; set; }
        public List<Detail> details { get; set; }
        public List<Hint> hints { get; set; }
    }

    public class RouteLeg
    {
        public ActualEnd actualEnd { get; set; }
        public ActualStart actualStart { get; set; }
        public List<ItineraryItem> itineraryItems { get; set; }
        public double travelDistance { get; set; }
        public double travelDuration { get; set; }
    }

    public class Resource
    {
        /// <summary>
        /// "Kilometer" or "Mile"; all travelDistance values are in this unit.
        /// </summary>
        public string distanceUnit { get; set; }
        /// <summary>
        /// Names the unit of the travelDuration values on the resource, its legs and its items, the
        /// same way distanceUnit does for distances.
        /// </summary>
        public string durationUnit { get; set; }
        /// <summary>
        /// One leg per span between two waypoints.
        /// </summary>
        public List<RouteLeg> routeLegs { get; set; }
        /// <summary>
        /// Only filled when the request asks for routePathOutput=Points.
        /// </summary>
        public RoutePath routePath { get; set; }
        public double travelDistance { get; set; }
        public double travelDuration { get; set; }
    }

    public class RootObject
    {
        /// <summary>
        /// The result nests two levels deep, sets then resources. A reader has to go through
        /// resourceSets and then resources to reach a single route. The status fields beside this
        /// list describe the call as a whole.
        /// </summary>
        public List<ResourceSet> resourceSets { get; set; }
        public int statusCode { get; set; }
        public string statusDescription { get; set; }
        public List<string> errorDetails { get; set; }
    }
}
