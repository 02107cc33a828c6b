// Stand-in for OsmSharp.Android.UI.MapView (OsmSharp 4, maker's fork): keeps center, zoom, layers and markers and asks each layer what it would draw.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using OsmSharp.Math.Geo;
using OsmSharp.UI;
using OsmSharp.UI.Map.Layers;
using OsmSharp.UI.Renderer;
using OsmSharp.UI.Renderer.Primitives;
using OsmSharp.Units.Angle;

namespace OsmSharp.Android.UI
{
    /// <summary>The map on screen. There is no screen here, so the view is a fixed
    /// CurrentWidth × CurrentHeight pixels. Every change of map, center, zoom or layer content
    /// tells each visible layer about the new view and keeps what each would draw in Drawn.</summary>
    public class MapView : global::Android.Widget.FrameLayout, IMapView, global::Android.StandIn.IHostMapView
    {
        private readonly List<MapMarker> _markers = new List<MapMarker>();
        private readonly object _renderLock = new object();
        private OsmSharp.UI.Map.Map _map;
        private GeoCoordinate _center = new GeoCoordinate(0, 0);
        private float _zoom = 10;
        private bool _paused;
        private bool _rendering, _dirty;

        public MapView(global::Android.Content.Context context, MapViewSurface surface)
            : base(context)
        {
            MapMaxZoomLevel = 20;
            MapMinZoomLevel = 0;
            MapTilt = 0;
            Markers = new ReadOnlyCollection<MapMarker>(_markers);
            Drawn = new List<KeyValuePair<Layer, List<Primitive2D>>>();
        }

#pragma warning disable 67 // raised only by pan and pinch gestures, which the host has none of
        public event MapViewDelegates.MapTouchedDelegate MapTouched;
#pragma warning restore 67
        public event MapViewDelegates.MapMoveDelegate MapMove;
        public event MapViewEvents.MapTapEventDelegate MapTapEvent;

        public OsmSharp.UI.Map.Map Map
        {
            get { return _map; }
            set
            {
                if (_map != null) _map.Changed -= Render;
                _map = value;
                if (_map != null) _map.Changed += Render;
                Render();
            }
        }

        public float MapMaxZoomLevel { get; set; }

        public float MapMinZoomLevel { get; set; }

        public float MapZoom
        {
            get { return _zoom; }
            set
            {
                _zoom = System.Math.Max(MapMinZoomLevel, System.Math.Min(MapMaxZoomLevel, value));
                Moved();
            }
        }

        public Degree MapTilt { get; set; }

        public bool MapAllowTilt { get; set; }

        public GeoCoordinate MapCenter
        {
            get { return _center; }
            set
            {
                _center = value;
                Moved();
            }
        }

        public int CurrentWidth
        {
            get { return 480; }
        }

        public int CurrentHeight
        {
            get { return 800; }
        }

        /// <summary>The visible part of the scene; null while there is no map.</summary>
        public View2D CurrentView
        {
            get
            {
                if (_map == null) return null;
                var p = _map.Projection;
                return View2D.CreateFrom(p.LongitudeToX(_center.Longitude), p.LatitudeToY(_center.Latitude),
                    CurrentWidth, CurrentHeight, p.ToZoomFactor(_zoom));
            }
        }

        /// <summary>What each visible layer drew at the last render, in layer order.</summary>
        public IList<KeyValuePair<Layer, List<Primitive2D>>> Drawn { get; private set; }

        public IList<MapMarker> Markers { get; private set; }

        public void AddMarker(MapMarker marker)
        {
            lock (_markers) _markers.Add(marker);
            marker.MapView = this;
        }

        public bool RemoveMarker(MapMarker marker)
        {
            lock (_markers) return _markers.Remove(marker);
        }

        public void ClearMarkers()
        {
            lock (_markers) _markers.Clear();
        }

        /// <summary>Centers on the markers and zooms so that they fit, with percentage of their
        /// extent added as margin.</summary>
        public void ZoomToMarkers(List<MapMarker> markers, double percentage)
        {
            if (_map == null || markers == null || markers.Count == 0) return;
            var p = _map.Projection;
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (var m in markers)
            {
                double x = p.LongitudeToX(m.Location.Longitude), y = p.LatitudeToY(m.Location.Latitude);
                minX = System.Math.Min(minX, x); maxX = System.Math.Max(maxX, x);
                minY = System.Math.Min(minY, y); maxY = System.Math.Max(maxY, y);
            }
            _center = p.ToGeoCoordinates((minX + maxX) / 2, (minY + maxY) / 2);
            double f = 1 + percentage / 100;
            double w = (maxX - minX) * f, h = (maxY - minY) * f;
            if (w > 0 || h > 0)
            {
                double factor = System.Math.Min(w > 0 ? CurrentWidth / w : double.MaxValue, h > 0 ? CurrentHeight / h : double.MaxValue);
                _zoom = (float)System.Math.Max(MapMinZoomLevel, System.Math.Min(MapMaxZoomLevel, p.ToZoomLevel(factor)));
            }
            Moved();
        }

        /// <summary>A tap on the map at a position (what the host's maptap does). While a marker
        /// is being dragged, the tap is where it is dropped; otherwise MapTapEvent is raised.</summary>
        public bool Tap(double latitude, double longitude)
        {
            var at = new GeoCoordinate(latitude, longitude);
            MapMarker dragged = null;
            lock (_markers)
                foreach (var m in _markers)
                    if (m.IsDragging) dragged = m;
            if (dragged != null)
                dragged.DragTo(at);
            else if (MapTapEvent != null)
                MapTapEvent(at);
            else
                return false;
            return true;
        }

        /// <summary>A tap on the visible marker with that label (what the host's marker does).</summary>
        public bool TapMarker(string label)
        {
            MapMarker marker;
            lock (_markers)
                marker = _markers.LastOrDefault(m => m.LabelText == label && m.View.Visibility == global::Android.Views.ViewStates.Visible)
                    ?? _markers.LastOrDefault(m => m.LabelText != null && m.LabelText.Trim() == label.Trim());
            if (marker == null) return false;
            marker.View.PerformClick();
            return true;
        }

        /// <summary>Center, zoom, each layer with what it drew, the markers and the lines (what the host's screen shows).</summary>
        public string Describe()
        {
            var inv = CultureInfo.InvariantCulture;
            var sb = new StringBuilder();
            sb.AppendLine(string.Format(inv, "center {0:0.#####},{1:0.#####} zoom {2:0.##}", _center.Latitude, _center.Longitude, _zoom));
            if (_map != null)
                foreach (var layer in _map.Layers())
                {
                    var drawn = Drawn.FirstOrDefault(d => d.Key == layer).Value;
                    sb.AppendLine("layer " + layer + (layer.IsVisible ? "" : " (hidden)") +
                        (drawn != null && drawn.OfType<Line2D>().Any() ? "; drawn " + drawn.OfType<Line2D>().Count() + " lines" : ""));
                }
            lock (_markers)
                foreach (var m in _markers)
                    sb.AppendLine(string.Format(inv, "marker '{0}' at {1:0.#####},{2:0.#####}{3}{4}", m.LabelText, m.Location.Latitude, m.Location.Longitude,
                        m.View.Visibility == global::Android.Views.ViewStates.Visible ? "" : " (hidden)", m.IsDragging ? " (dragging)" : ""));
            return sb.ToString();
        }

        public void Pause()
        {
            _paused = true;
            _map?.ViewChangedCancel();
        }

        public void Resume()
        {
            _paused = false;
            Render();
        }

        public void Close()
        {
            Pause();
            if (_map != null) _map.Changed -= Render;
        }

        private void Moved()
        {
            MapMove?.Invoke(this, _zoom, MapTilt, _center);
            Render();
        }

        /// <summary>Asks the layers again; a change reported while rendering runs one more round.</summary>
        private void Render()
        {
            lock (_renderLock)
            {
                if (_rendering)
                {
                    _dirty = true;
                    return;
                }
                _rendering = true;
                try
                {
                    do
                    {
                        _dirty = false;
                        if (_map == null || _paused) return;
                        var zoomFactor = (float)_map.Projection.ToZoomFactor(_zoom);
                        Drawn = _map.Render(zoomFactor, _center, CurrentView);
                    } while (_dirty);
                }
                finally
                {
                    _rendering = false;
                }
            }
        }
    }

    /// <summary>The drawing surface of a map view; only its scale factor is kept.</summary>
    public class MapViewSurface
    {
        public MapViewSurface(global::Android.Content.Context context)
        {
            MapScaleFactor = 1;
        }

        public float MapScaleFactor { get; set; }
    }

    public static class MapViewEvents
    {
        public delegate void MapTapEventDelegate(GeoCoordinate coordinate);
    }

    /// <summary>Sets up the native renderer; nothing to set up here.</summary>
    public static class Native
    {
        public static void Initialize()
        {
        }
    }
}

namespace OsmSharp.Android.UI.Log
{
    /// <summary>Passes OsmSharp log lines to the .NET trace.</summary>
    public class LogTraceListener : OsmSharp.Logging.TraceListener
    {
        public override void Write(string message)
        {
            System.Diagnostics.Trace.Write(message);
        }

        public override void WriteLine(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }
    }
}
