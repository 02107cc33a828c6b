// Stand-in for OsmSharp 4 OsmSharp.Math.Primitives (PointF2D, BoxF2D).
namespace OsmSharp.Math.Primitives
{
    /// <summary>A 2D point; [0] is x, [1] is y.</summary>
    public class PointF2D
    {
        private readonly double[] _values;

        public PointF2D(double x, double y)
        {
            _values = new double[] { x, y };
        }

        public double this[int idx]
        {
            get { return _values[idx]; }
        }
    }

    /// <summary>An axis-aligned box given by its smallest and largest corner.</summary>
    public class BoxF2D
    {
        public BoxF2D(double x1, double y1, double x2, double y2)
        {
            Min = new PointF2D(System.Math.Min(x1, x2), System.Math.Min(y1, y2));
            Max = new PointF2D(System.Math.Max(x1, x2), System.Math.Max(y1, y2));
        }

        public PointF2D Min { get; private set; }

        public PointF2D Max { get; private set; }
    }
}
