/*
 * Loads tile images for one map. A tile is read from the SQLite-backed ViewModel cache first, and
 * only when that gives nothing is it downloaded, from either a slippy-map URL or a WMS
 * bounding-box URL. The constructor settles every choice once: the URL with any {3} server
 * substituted, WMS or not, and whether the cache and the server are used. GetTile then follows
 * those flags on every call. _lastError keeps the message from the most recent failed download.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using LanraVia.Tiles;
using LanraVia.Db;

namespace LanraVia.Tiles
{
    public class WebTileManager : IDisposable, ITileLoader
	{
		private string _url;
        private bool _loadfromserver;
        private bool _readfromsql;
        private bool _writetosql;
        private ViewModel _sqlitecache;
        private WMSTile _wms;

        private string _name;

        private string _lastError;

        private MapItem _map;

        public MapItem MapInfo
        {
            get { return _map; }
        }

        private ReportProgress  _reportProgress;

        public ReportProgress ReportProgress
        {
            get { return _reportProgress; }
        }

		public WebTileManager(MapItem map, ViewModel sqlitecache, ReportProgress reportprogress)
		{
            _map = map;
            _url = map.Url;
            _name = map.Name;

            _reportProgress = reportprogress;

            // One entry from the comma-separated map.Params is picked at random and put in place
            // of {3}. This happens once per manager, so all of its tiles use the same choice.
            if (_url.Contains("{3}"))
            {
                String[] lstrs = map.Params.Split(new char[] { ',' });
                Random r = new Random();
                String s = lstrs[r.Next(lstrs.Length)];
                _url = _url.Replace("{3}", s);
            }

            if (_url.ToLower().Contains("service=wms"))
            {
                _wms = new WMSTile(_url);
            }
            else
            {
                _wms = null;
            }

            _sqlitecache = sqlitecache;

            // Without a cache, map.UseCache is ignored, so GetTile never touches a null cache.
            if (_sqlitecache == null)
            {
                _readfromsql = false;
                _writetosql = false;
            }
            else
            {
                // Reading from and writing to the cache are switched by the same setting.
                _readfromsql = map.UseCache;
                _writetosql = map.UseCache;
            }

            _loadfromserver = map.UseServer;
        }

        public void Dispose()
        {

        }

		public async Task<byte[]> GetTile(int x, int y, int zoom)
		{
			byte[] tilebytes = null;

			if (_readfromsql)
			{
				var xtile = _sqlitecache.GetMapTile(zoom, x, y);
				if (xtile != null)
				{
					tilebytes = xtile.Tile;
				}
			}

			// Returns null when the tile is not cached and server loading is off, when the
			// download fails, or when it gives no bytes.
			if ((tilebytes == null) && (_loadfromserver))
			{
                string url;
                if (_wms != null)
                {
                    url = _wms.GetUriString(x, y, zoom);
                }
                else
                {
                    // A tile URL takes {0} zoom, {1} x and {2} y.
                    url = string.Format(_url, zoom, x, y);
                }

                var response = await HelperWeb.DownloadAsyncResult(url,HelperWeb.eWhat.image);

                if (response.IsOk)
				{
                    // A successful response without bytes leaves _lastError as it was and stores
                    // nothing.
                    if (response.ResultAsBytes != null)
                    {
                        tilebytes = response.ResultAsBytes;
                        if (_writetosql)
                        {
                            // Only freshly downloaded bytes are written, so tiles read from the
                            // cache are never saved again.
                            _sqlitecache.SaveMapTile(zoom, x, y, tilebytes);
                        }
                        _lastError = string.Empty;
                    }
                }
                else
                {
                    _lastError = response.ErrorMessage;
                }
            }

            return tilebytes;
		}
	}
}
