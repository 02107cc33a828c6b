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
        /// <summary>
        /// The names list and the path index lists go together with the route path's line
        /// coordinates.
        /// </summary>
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
        /// One entry per point, each holding its own array of coordinate numbers.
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
        /// <summary>
        /// Resource is a type that is not defined among these classes.
        /// </summary>
        public List<Resource> resources { get; set; }
    }
}
