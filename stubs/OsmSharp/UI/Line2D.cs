// Stand-in for OsmSharp 4 OsmSharp.UI.Renderer.Primitives.Line2D (a line a layer hands out to draw).
using System.Globalization;

namespace OsmSharp.UI.Renderer.Primitives
{
    /// <summary>A line through scene points, drawn with a color (ARGB) and a width in pixels.</summary>
    public class Line2D : Primitive2D
    {
        public Line2D(double[] x, double[] y, int color, double width)
        {
            X = x; Y = y;
            Color = color;
            Width = width;
        }

        public double[] X { get; private set; }
        public double[] Y { get; private set; }
        public int Color { get; private set; }
        public double Width { get; private set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "line {0} points, width {1}, color #{2:X8}",
                X == null ? 0 : X.Length, Width, Color);
        }
    }
}
