// Stand-in for the common part of the maker's tile layers LayerTileQweb and LayerTileQmz (OsmSharp 4
// fork, missing from the repo): slippy-map tiles for the visible area, fetched through a LanraVia
// ITileLoader in the background and handed out as images with their z/x/y.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using OsmSharp.Math.Geo;
using OsmSharp.Math.Geo.Projections;
using OsmSharp.UI.Renderer;
using OsmSharp.UI.Renderer.Images;
using OsmSharp.UI.Renderer.Primitives;

using LanraVia.Db;
using LanraVia.Tiles;

namespace OsmSharp.UI.Map.Layers {
	/// <summary>
	/// A map tile image with its tile number.
	/// </summary>
	public class TileImage2D : Image2D {
		public TileImage2D(int z, int x, int y, double left, double top, double bottom, double right, INativeImage image)
			: base(left, top, bottom, right, image) {
			Z = z; X = x; Y = y;
		}

		public int Z { get; private set; }
		public int X { get; private set; }
		public int Y { get; private set; }

		/// <summary>"z/x/y"</summary>
		public override string ToString() {
			return LayerTileBase.TileName(Z, X, Y);
		}
	}

	/// <summary>
	/// On each view change the tiles covering the view at the view's zoom level (rounded, and held
	/// to the map's zoom range) are worked out; those not yet in memory are fetched from the loader
	/// in the background, at most a few at a time. Each tile that arrives makes the layer report a
	/// change, so the map view asks again and Get hands out the tiles of the view that are in
	/// memory. Tiles stay in memory up to tilesCacheSize (more if the view needs more); a tile the
	/// loader has not got is asked for again only after MissingRetry.
	/// </summary>
	public abstract class LayerTileBase : Layer {
		private const int MaxParallel = 4;
		private const int MaxTilesInView = 256;
		private const int MaxZoom = 20;
		private const int MaxFetchedRecord = 1000;
		private const double MaxLatitude = 85.05112878;

		private readonly object _sync = new object();
		private readonly ITileLoader _loader;
		private readonly MapItem _map;
		private readonly int _tilesCacheSize;
		private readonly SemaphoreSlim _throttle = new SemaphoreSlim(MaxParallel);
		private readonly NativeImageCacheBase _nativeImageCache = NativeImageCacheFactory.Create();

		// tiles in memory, the last used at the end
		private readonly Dictionary<string, TileImage2D> _tiles = new Dictionary<string, TileImage2D>();
		private readonly LinkedList<string> _used = new LinkedList<string>();
		// tiles the loader had not got, with the time asked
		private readonly Dictionary<string, DateTime> _missing = new Dictionary<string, DateTime>();
		private readonly HashSet<string> _pending = new HashSet<string>();
		private readonly List<string> _fetched = new List<string>();
		private List<int[]> _inView = new List<int[]>();
		private HashSet<string> _wanted = new HashSet<string>();
		private IProjection _projection = new WebMercator();
		private int _zoom = -1;
		private bool _closed;
		private string _lastReport;

		protected LayerTileBase(MapItem map, ITileLoader loader, int tilesCacheSize) {
			_map = map ?? (loader != null ? loader.MapInfo : null);
			_loader = loader;
			_tilesCacheSize = tilesCacheSize > 0 ? tilesCacheSize : 80;
		}

		public MapItem MapInfo {
			get { return _map; }
		}

		/// <summary>
		/// The tiles covering the last view, "z/x/y", west to east, north to south.
		/// </summary>
		public IList<string> Tiles {
			get { lock (_sync) return _inView.Select(t => TileName(t[0], t[1], t[2])).ToList(); }
		}

		/// <summary>
		/// The message of the last failed fetch, null when none failed.
		/// </summary>
		public string LastError { get; private set; }

		/// <summary>
		/// How long a tile the loader had not got is left alone.
		/// </summary>
		protected abstract TimeSpan MissingRetry { get; }

		/// <summary>
		/// Short description for ToString, e.g. "web tiles".
		/// </summary>
		protected abstract string Kind { get; }

		/// <summary>
		/// Fetches one tile; null when there is none. Runs on a worker thread.
		/// </summary>
		protected virtual Task<byte[]> LoadTile(int z, int x, int y) {
			return _loader.GetTile(x, y, z);
		}

		/// <summary>
		/// Called on each view change before the tiles are worked out.
		/// </summary>
		protected virtual void BeforeView() {
		}

		/// <summary>
		/// Called when the last pending fetch has ended or a new round starts: with the number
		/// of pending fetches and the number of tiles of the view still missing.
		/// </summary>
		protected virtual void FetchStateChanged(int pending, int missing) {
		}

		/// <summary>
		/// Sends a message through the loader's progress reporter, only when it differs from the
		/// last one sent; null clears it.
		/// </summary>
		protected void Report(string message) {
			ReportProgress report = _loader != null ? _loader.ReportProgress : null;
			lock (_sync) {
				if (message == _lastReport) return;
				_lastReport = message;
			}
			try {
				if (report != null) report(message);
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Forgets which tiles were missing, so they are asked for again.
		/// </summary>
		protected void ForgetMissing() {
			lock (_sync) _missing.Clear();
		}

		protected override void ViewChanged(Map map, float zoomFactor, GeoCoordinate center, View2D view, View2D extraView) {
			if (_closed || view == null || map == null) return;
			BeforeView();
			var projection = map.Projection;
			int z = TileZoomFor(projection.ToZoomLevel(zoomFactor));

			var inView = new List<int[]>();
			if (z >= 0) {
				var box = view.OuterBox;
				var a = projection.ToGeoCoordinates(box.Min[0], box.Min[1]);
				var b = projection.ToGeoCoordinates(box.Max[0], box.Max[1]);
				double north = System.Math.Max(a.Latitude, b.Latitude), south = System.Math.Min(a.Latitude, b.Latitude);
				double west = System.Math.Min(a.Longitude, b.Longitude), east = System.Math.Max(a.Longitude, b.Longitude);
				int n = 1 << z;
				int x1 = TileX(west, n), x2 = TileX(east, n);
				int y1 = TileY(north, n), y2 = TileY(south, n);
				for (int y = y1; y <= y2; y++)
					for (int x = x1; x <= x2 && inView.Count < MaxTilesInView; x++)
						if (OnMap(z, x, y))
							inView.Add(new int[] { z, x, y });
			}

			var start = new List<int[]>();
			int missing = 0, pending;
			lock (_sync) {
				_projection = projection;
				_zoom = z;
				_inView = inView;
				_wanted = new HashSet<string>(inView.Select(t => TileName(t[0], t[1], t[2])));
				DateTime now = DateTime.UtcNow;
				foreach (var t in inView) {
					string name = TileName(t[0], t[1], t[2]);
					if (_tiles.ContainsKey(name) || _pending.Contains(name)) continue;
					DateTime asked;
					if (_missing.TryGetValue(name, out asked) && now - asked < MissingRetry) {
						missing++;
						continue;
					}
					_missing.Remove(name);
					_pending.Add(name);
					start.Add(t);
				}
				pending = _pending.Count;
				TrimCache();
			}
			if (start.Count > 0 || pending == 0)
				FetchStateChanged(pending, missing);
			foreach (var t in start)
				Fetch(t[0], t[1], t[2]);
		}

		protected override void ViewChangedCancel() {
			// fetches not yet started are dropped; a later view change asks for them again
			lock (_sync) _wanted = new HashSet<string>();
		}

		protected override IEnumerable<Primitive2D> Get(float zoomFactor, View2D view) {
			var result = new List<Primitive2D>();
			lock (_sync) {
				foreach (var t in _inView) {
					TileImage2D tile;
					string name = TileName(t[0], t[1], t[2]);
					if (_tiles.TryGetValue(name, out tile)) {
						result.Add(tile);
						_used.Remove(name);
						_used.AddLast(name);
					}
				}
			}
			return result;
		}

		public override void Close() {
			lock (_sync) {
				if (_closed) return;
				_closed = true;
				_wanted = new HashSet<string>();
				_inView = new List<int[]>();
				foreach (var tile in _tiles.Values) tile.Dispose();
				_tiles.Clear();
				_used.Clear();
			}
			try {
				if (_loader != null) _loader.Dispose();
			}
			catch (Exception) { }
			base.Close();
		}

		public override string ToString() {
			lock (_sync) {
				string name = _map != null ? _map.Name : null;
				int shown = _inView.Count(t => _tiles.ContainsKey(TileName(t[0], t[1], t[2])));
				return string.Format(CultureInfo.InvariantCulture, "{0} '{1}' z{2}: {3}/{4} tiles [{5}], {6} pending, {7} fetched",
					Kind, name, _zoom, shown, _inView.Count,
					string.Join(" ", _inView.Select(t => TileName(t[0], t[1], t[2]))),
					_pending.Count, _fetched.Count);
			}
		}

		internal static string TileName(int z, int x, int y) {
			return string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}", z, x, y);
		}

		/// <summary>
		/// The tile zoom level for a view zoom level: rounded, not above the map's maximum (the
		/// tiles of the maximum level are stretched); -1 below the map's minimum.
		/// </summary>
		private int TileZoomFor(double zoomLevel) {
			if (double.IsNaN(zoomLevel) || double.IsInfinity(zoomLevel)) return -1;
			int z = (int)System.Math.Floor(zoomLevel + 0.5);
			z = System.Math.Max(0, System.Math.Min(MaxZoom, z));
			if (_map != null) {
				if (_map.MaxZoomLevel > 0 && z > _map.MaxZoomLevel) z = _map.MaxZoomLevel;
				if (_map.MinZoomLevel > 0 && z < _map.MinZoomLevel) return -1;
			}
			return z;
		}

		private static int TileX(double lon, int n) {
			int x = (int)System.Math.Floor((lon + 180.0) / 360.0 * n);
			return System.Math.Max(0, System.Math.Min(n - 1, x));
		}

		private static int TileY(double lat, int n) {
			lat = System.Math.Max(-MaxLatitude, System.Math.Min(MaxLatitude, lat));
			double phi = lat * System.Math.PI / 180.0;
			double y = (1 - System.Math.Log(System.Math.Tan(phi) + 1 / System.Math.Cos(phi)) / System.Math.PI) / 2 * n;
			return System.Math.Max(0, System.Math.Min(n - 1, (int)System.Math.Floor(y)));
		}

		/// <summary>
		/// False for a tile wholly outside the map's area; a map without an area covers all.
		/// </summary>
		private bool OnMap(int z, int x, int y) {
			if (_map == null || _map.IsGlobal) return true;
			if (!(_map.AreaNorth > _map.AreaSouth && _map.AreaEast > _map.AreaWest)) return true;
			double north, south, west, east;
			new WebTile(z, x, y).GeoCornersDegree(out north, out south, out west, out east);
			return south < _map.AreaNorth && north > _map.AreaSouth && west < _map.AreaEast && east > _map.AreaWest;
		}

		private void Fetch(int z, int x, int y) {
			string name = TileName(z, x, y);
			Task.Run(async () => {
				bool changed = false;
				int pending, missing;
				await _throttle.WaitAsync();
				try {
					bool wanted;
					lock (_sync) wanted = !_closed && _wanted.Contains(name);
					if (wanted) {
						byte[] data = null;
						try {
							data = await LoadTile(z, x, y);
						}
						catch (Exception ex) {
							LastError = ex.Message;
							Report(ex.Message);
						}
						lock (_sync) {
							if (data != null && data.Length > 0 && !_closed) {
								double north, south, west, east;
								new WebTile(z, x, y).GeoCornersDegree(out north, out south, out west, out east);
								var leftTop = _projection.ToPixel(north, west);
								var rightBottom = _projection.ToPixel(south, east);
								var tile = new TileImage2D(z, x, y, leftTop[0], leftTop[1], rightBottom[1], rightBottom[0],
									_nativeImageCache.Obtain(data));
								TileImage2D old;
								if (_tiles.TryGetValue(name, out old)) old.Dispose();
								_tiles[name] = tile;
								_used.Remove(name);
								_used.AddLast(name);
								_fetched.Add(name);
								if (_fetched.Count > MaxFetchedRecord) _fetched.RemoveAt(0);
								changed = _wanted.Contains(name);
							}
							else
								_missing[name] = DateTime.UtcNow;
						}
					}
				}
				finally {
					_throttle.Release();
					lock (_sync) {
						_pending.Remove(name);
						pending = _pending.Count;
						missing = _inView.Count(t => _missing.ContainsKey(TileName(t[0], t[1], t[2])));
					}
				}
				if (pending == 0) FetchStateChanged(pending, missing);
				if (changed) RaiseLayerChanged();
			});
		}

		/// <summary>
		/// Drops the least used tiles that are not in the view beyond the cache size.
		/// </summary>
		private void TrimCache() {
			int keep = System.Math.Max(_tilesCacheSize, _inView.Count);
			var node = _used.First;
			while (_tiles.Count > keep && node != null) {
				var next = node.Next;
				if (!_wanted.Contains(node.Value)) {
					TileImage2D tile;
					if (_tiles.TryGetValue(node.Value, out tile)) {
						tile.Dispose();
						_tiles.Remove(node.Value);
					}
					_used.Remove(node);
				}
				node = next;
			}
		}
	}
}
