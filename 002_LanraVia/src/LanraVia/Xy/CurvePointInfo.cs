/*
 * Holds one plotted curve point: screen and data positions, labels, an Ok flag and its coordinate.
 */
using LanraVia.Geo;

namespace LanraVia.Xy {
    public struct CurvePointInfo {
        public double UiX;
        public double UiY;
        public double X;
        public double Y;
        public string LabelX;
        public string LabelY;
        public bool Ok;

        public Coordinate Coordinate;
    }
}
