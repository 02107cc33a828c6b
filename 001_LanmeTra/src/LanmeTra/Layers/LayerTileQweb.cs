// Stand-in for the maker's LayerTileQweb (OsmSharp 4 fork, missing from the repo): the tiles of an
// online tile map (MapItem.Url with {0}=zoom, {1}=x, {2}=y, or a WMS url) for the visible area.
using System;
using System.Threading.Tasks;

using LanraVia.Db;
using LanraVia.Tiles;

namespace OsmSharp.UI.Map.Layers {
	/// <summary>
	/// Tiles come through a LanraVia WebTileManager: from the map's cache database first when the
	/// map uses one, else from the server, and a downloaded tile is saved to the cache. The server
	/// is asked only while netOk() says the network may be used; otherwise only the cache is read,
	/// and "no internet" is reported when tiles of the view are missing. While tiles download,
	/// "Loading tiles (n)" is reported, and null (clear) when done.
	/// </summary>
	public class LayerTileQweb : LayerTileBase {
		private static readonly TimeSpan Retry = TimeSpan.FromSeconds(20);

		private readonly ViewModel _cache;
		private readonly Func<bool> _netOk;
		private bool _netAllowed = true;

		/// <param name="map">the online map</param>
		/// <param name="cache">the map's tile cache database, null for none</param>
		/// <param name="netOk">whether tiles may be downloaded now (network and wifi setting)</param>
		/// <param name="reportProgress">gets the progress and status messages</param>
		/// <param name="tilesCacheSize">how many tile images are kept in memory</param>
		public LayerTileQweb(MapItem map, ViewModel cache, Func<bool> netOk, ReportProgress reportProgress, int tilesCacheSize)
			: base(map, new WebTileManager(map, cache, reportProgress), tilesCacheSize) {
			_cache = cache;
			_netOk = netOk;
		}

		protected override TimeSpan MissingRetry {
			get { return Retry; }
		}

		protected override string Kind {
			get { return _netAllowed ? "web tiles" : "web tiles (offline)"; }
		}

		protected override void BeforeView() {
			bool allowed;
			try {
				allowed = _netOk == null || _netOk();
			}
			catch (Exception) {
				allowed = false;
			}
			// the network came back: ask again for what was missing
			if (allowed && !_netAllowed) ForgetMissing();
			_netAllowed = allowed;
		}

		protected override async Task<byte[]> LoadTile(int z, int x, int y) {
			if (_netAllowed) return await base.LoadTile(z, x, y);
			// offline: the cache only
			var map = MapInfo;
			if (_cache == null || map == null || !map.UseCache) return null;
			var tile = _cache.GetMapTile(z, x, y);
			return tile != null ? tile.Tile : null;
		}

		protected override void FetchStateChanged(int pending, int missing) {
			if (pending > 0)
				Report(_netAllowed ? string.Format("Loading tiles ({0})", pending) : null);
			else if (!_netAllowed && missing > 0 && MapInfo != null && MapInfo.UseServer)
				Report("no internet");
			else
				Report(null);
		}
	}
}
