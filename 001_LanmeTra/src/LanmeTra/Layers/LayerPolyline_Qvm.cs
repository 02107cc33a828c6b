// Stand-in for the maker's LayerPolyline_Qvm (OsmSharp 4 fork, missing from the repo): the lines of
// a track or route, each drawn over a wider outline, with the route's point markers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using OsmSharp.Android.UI;
using OsmSharp.Math.Geo;
using OsmSharp.Math.Geo.Projections;
using OsmSharp.UI.Renderer;
using OsmSharp.UI.Renderer.Primitives;

namespace OsmSharp.UI.Map.Layers {
	/// <summary>
	/// Holds polylines in geo coordinates (one per track segment). Get hands out, for each
	/// polyline that reaches into the view, its outline (outline width and color) and then the
	/// line itself (width and color), both through all its points in scene coordinates. The
	/// markers in RwpMarker belong to the layer; the caller adds them to and removes them from
	/// the map view.
	/// </summary>
	public class LayerPolyline_Qvm : Layer {
		private class Polyline {
			internal readonly List<double> Lat = new List<double>();
			internal readonly List<double> Lon = new List<double>();
			internal float Width;
			internal int Color;
			internal float OutlineWidth;
			internal int OutlineColor;
		}

		private const float DefaultWidth = 6F;
		private const int DefaultColor = unchecked((int)0xFFFF0000);

		private readonly object _sync = new object();
		private readonly List<Polyline> _lines = new List<Polyline>();
		private IProjection _projection = new WebMercator();

		public LayerPolyline_Qvm() {
			RwpMarker = new List<MapMarker>();
		}

		/// <summary>
		/// The markers of the route's points.
		/// </summary>
		public List<MapMarker> RwpMarker { get; private set; }

		/// <summary>
		/// True when the layer holds at least one polyline with points.
		/// </summary>
		public bool IsOk {
			get { lock (_sync) return _lines.Any(l => l.Lat.Count > 0); }
		}

		/// <summary>
		/// Adds a polyline through the points lat[i]/lon[i]. Points that are no position (NaN,
		/// beyond ±90/±180) are left out; nothing is added when no point is left or the arrays
		/// differ in length.
		/// </summary>
		public void AddPolyline(double[] lat, double[] lon, float width, int color, float outlineWidth, int outlineColor) {
			if (lat == null || lon == null || lat.Length != lon.Length) return;
			var line = new Polyline() { Width = width, Color = color, OutlineWidth = outlineWidth, OutlineColor = outlineColor };
			for (int i = 0; i < lat.Length; i++) {
				if (IsPosition(lat[i], lon[i])) {
					line.Lat.Add(lat[i]);
					line.Lon.Add(lon[i]);
				}
			}
			if (line.Lat.Count == 0) return;
			lock (_sync) _lines.Add(line);
			RaiseLayerChanged();
		}

		/// <summary>
		/// Appends a point to the last polyline.
		/// </summary>
		public void AddPointToPolyline(double lat, double lon) {
			AddPointToPolyline(lat, lon, -1);
		}

		/// <summary>
		/// Appends a point to polyline number idx; to the last one when there is no such
		/// polyline. Without any polyline a new one is started in the default style.
		/// </summary>
		public void AddPointToPolyline(double lat, double lon, int idx) {
			if (!IsPosition(lat, lon)) return;
			lock (_sync) {
				if (_lines.Count == 0)
					_lines.Add(new Polyline() { Width = DefaultWidth, Color = DefaultColor, OutlineWidth = DefaultWidth * 1.5F, OutlineColor = DefaultColor });
				var line = idx >= 0 && idx < _lines.Count ? _lines[idx] : _lines[_lines.Count - 1];
				line.Lat.Add(lat);
				line.Lon.Add(lon);
			}
			RaiseLayerChanged();
		}

		public override GeoCoordinateBox Envelope {
			get {
				lock (_sync) {
					if (!IsOk) return null;
					var lats = _lines.SelectMany(l => l.Lat).ToList();
					var lons = _lines.SelectMany(l => l.Lon).ToList();
					return new GeoCoordinateBox(new GeoCoordinate(lats.Min(), lons.Min()), new GeoCoordinate(lats.Max(), lons.Max()));
				}
			}
		}

		protected override void ViewChanged(Map map, float zoomFactor, GeoCoordinate center, View2D view, View2D extraView) {
			if (map != null) _projection = map.Projection;
		}

		protected override IEnumerable<Primitive2D> Get(float zoomFactor, View2D view) {
			var result = new List<Primitive2D>();
			lock (_sync) {
				foreach (var line in _lines) {
					int n = line.Lat.Count;
					if (n == 0) continue;
					var x = new double[n];
					var y = new double[n];
					for (int i = 0; i < n; i++) {
						var p = _projection.ToPixel(line.Lat[i], line.Lon[i]);
						x[i] = p[0]; y[i] = p[1];
					}
					if (view != null && !Reaches(view, x, y)) continue;
					if (line.OutlineWidth > 0)
						result.Add(new Line2D(x, y, line.OutlineColor, line.OutlineWidth));
					result.Add(new Line2D(x, y, line.Color, line.Width));
				}
			}
			return result;
		}

		public override void Close() {
			lock (_sync) _lines.Clear();
			base.Close();
		}

		/// <summary>
		/// "polyline: N lines, M points, K markers; each line: points from first lat,lon to last
		/// lat,lon, width, color".
		/// </summary>
		public override string ToString() {
			lock (_sync) {
				var parts = _lines.Select(l => string.Format(CultureInfo.InvariantCulture,
					"{0} points {1:0.#####},{2:0.#####} .. {3:0.#####},{4:0.#####} width {5} #{6:X8}",
					l.Lat.Count, l.Lat[0], l.Lon[0], l.Lat[l.Lat.Count - 1], l.Lon[l.Lon.Count - 1], l.Width, l.Color));
				return string.Format(CultureInfo.InvariantCulture, "polyline: {0} lines, {1} points, {2} markers{3}",
					_lines.Count, _lines.Sum(l => l.Lat.Count), RwpMarker.Count,
					_lines.Count > 0 ? "; " + string.Join("; ", parts) : "");
			}
		}

		private static bool IsPosition(double lat, double lon) {
			return !double.IsNaN(lat) && !double.IsNaN(lon) && lat >= -90 && lat <= 90 && lon >= -180 && lon <= 180;
		}

		/// <summary>
		/// Whether the box of the points overlaps the view.
		/// </summary>
		private static bool Reaches(View2D view, double[] x, double[] y) {
			var box = view.OuterBox;
			return x.Min() <= box.Max[0] && x.Max() >= box.Min[0] && y.Min() <= box.Max[1] && y.Max() >= box.Min[1];
		}
	}
}
