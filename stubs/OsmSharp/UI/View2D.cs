// Stand-in for OsmSharp 4 OsmSharp.UI.Renderer.View2D (the visible part of the scene).
using OsmSharp.Math.Primitives;

namespace OsmSharp.UI.Renderer
{
    /// <summary>An unrotated rectangle of the scene (see WebMercator: y grows northward).
    /// LeftTop is the corner with the smallest x and y (south-west), RightBottom the one with
    /// the largest (north-east).</summary>
    public class View2D
    {
        private readonly double _minX, _minY, _maxX, _maxY;

        private View2D(double minX, double minY, double maxX, double maxY)
        {
            _minX = minX; _minY = minY; _maxX = maxX; _maxY = maxY;
        }

        /// <summary>The view of pixelsWidth × pixelsHeight pixels around a scene center at the
        /// given zoom factor (pixels per scene unit).</summary>
        public static View2D CreateFrom(double centerX, double centerY, double pixelsWidth, double pixelsHeight, double zoomFactor)
        {
            double w = pixelsWidth / zoomFactor / 2, h = pixelsHeight / zoomFactor / 2;
            return new View2D(centerX - w, centerY - h, centerX + w, centerY + h);
        }

        public PointF2D LeftTop
        {
            get { return new PointF2D(_minX, _minY); }
        }

        public PointF2D RightBottom
        {
            get { return new PointF2D(_maxX, _maxY); }
        }

        public double Width
        {
            get { return _maxX - _minX; }
        }

        public double Height
        {
            get { return _maxY - _minY; }
        }

        public BoxF2D OuterBox
        {
            get { return new BoxF2D(_minX, _minY, _maxX, _maxY); }
        }

        /// <summary>The pixel { x, y } of a scene point in a viewport of the given size;
        /// pixel y runs downward from the north edge.</summary>
        public double[] ToViewPort(double pixelsWidth, double pixelsHeight, double sceneX, double sceneY)
        {
            return new double[] {
                (sceneX - _minX) / Width * pixelsWidth,
                (_maxY - sceneY) / Height * pixelsHeight };
        }
    }
}
