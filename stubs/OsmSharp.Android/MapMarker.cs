// Stand-in for OsmSharp.Android.UI.MapMarker (OsmSharp 4, maker's fork): a labelled symbol at a position on the map view.
using System;
using OsmSharp.Math.Geo;

namespace OsmSharp.Android.UI
{
    /// <summary>A marker: a position, an optional symbol and label, and a FrameLayout as its
    /// view (its visibility is the marker's). Clicks on the view reach AddClick handlers with the
    /// marker as sender.</summary>
    public class MapMarker
    {
        private const int SizePixels = 40;
        private Action _dragDone;
        private Action<double, double> _dragMoving;

        public MapMarker(global::Android.Content.Context context, GeoCoordinate location)
            : this(context, location, null, null)
        {
        }

        public MapMarker(global::Android.Content.Context context, GeoCoordinate location, global::Android.Graphics.Bitmap image)
            : this(context, location, image, null)
        {
        }

        public MapMarker(global::Android.Content.Context context, GeoCoordinate location, global::Android.Graphics.Bitmap image, string label)
        {
            Location = location;
            Image = image;
            LabelText = label;
            View = new global::Android.Widget.FrameLayout(context);
        }

        public object Tag { get; set; }

        public GeoCoordinate Location { get; set; }

        public global::Android.Graphics.Bitmap Image { get; private set; }

        public string LabelText { get; set; }

        /// <summary>The course in degrees the symbol points to.</summary>
        public double CourseRotation { get; set; }

        /// <summary>The angle the symbol is drawn at: the course, turned with the map tilt.</summary>
        public double Rotation { get; private set; }

        public global::Android.Widget.FrameLayout View { get; private set; }

        internal MapView MapView { get; set; }

        internal bool IsDragging { get; private set; }

        /// <summary>Takes the marker off its map view.</summary>
        public void Dispose()
        {
            MapView?.RemoveMarker(this);
        }

        public void UpdateRotation()
        {
            double tilt = MapView?.MapTilt?.Value ?? 0;
            Rotation = ((CourseRotation + tilt) % 360 + 360) % 360;
        }

        public void AddClick(EventHandler handler)
        {
            View.Click += (s, e) => handler(this, e);
        }

        /// <summary>Starts moving the marker; done runs when it is dropped.</summary>
        public void StartDrag(Action done)
        {
            StartDrag(done, null);
        }

        /// <summary>Starts moving the marker; moving runs with each new position, done when it is
        /// dropped.</summary>
        public void StartDrag(Action done, Action<double, double> moving)
        {
            _dragDone = done;
            _dragMoving = moving;
            IsDragging = true;
        }

        public void CancelDrag()
        {
            IsDragging = false;
            _dragDone = null;
            _dragMoving = null;
        }

        /// <summary>Moves a dragged marker to the position and drops it there.</summary>
        internal void DragTo(GeoCoordinate location)
        {
            Location = location;
            var moving = _dragMoving;
            var done = _dragDone;
            moving?.Invoke(location.Latitude, location.Longitude);
            CancelDrag();
            done?.Invoke();
        }

        /// <summary>True when both markers are on the same map view and their symbols overlap.</summary>
        public bool IsIntersecting(MapMarker other)
        {
            if (other == this || MapView == null || other.MapView != MapView || MapView.CurrentView == null) return false;
            var p = MapView.Map.Projection;
            var view = MapView.CurrentView;
            var a = view.ToViewPort(MapView.CurrentWidth, MapView.CurrentHeight, p.LongitudeToX(Location.Longitude), p.LatitudeToY(Location.Latitude));
            var b = view.ToViewPort(MapView.CurrentWidth, MapView.CurrentHeight, p.LongitudeToX(other.Location.Longitude), p.LatitudeToY(other.Location.Latitude));
            return System.Math.Abs(a[0] - b[0]) < SizePixels && System.Math.Abs(a[1] - b[1]) < SizePixels;
        }
    }
}
