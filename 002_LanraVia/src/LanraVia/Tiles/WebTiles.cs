/*
 * Tile arithmetic for a Web Mercator grid of 256-pixel tiles. Latitude and longitude become global
 * pixel coordinates, then tile indices, and the reverse also works. On that conversion rest the
 * tile lists for points, polylines and areas, their counts, and the download helpers that fill the
 * ViewModel cache. A tile returned by FromPixelToTileXY has zoom 0, so callers build new WebTiles
 * with the zoom they want.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OsmSharp.Math.Geo;
using OsmSharp.Math.Geo.Simple;

using LanraVia.Db;

using LanraVia.Geo;


namespace LanraVia.Tiles
{
	public class WebTiles
	{
		/// <summary>
		/// Every pixel-to-tile and tile-to-pixel step divides or multiplies by this size.
		/// </summary>
		static Size TileSize = new Size (256, 256);

        internal struct Point
        {
			internal int X;
            internal int Y;

            internal Point(int x, int y)
            {
			X = x; Y = y;
            }
        }

        internal struct Size
        {
            internal int Width;
            internal int Height;

            internal Size(int width, int height)
            {
                Width = width;
                Height = height;
            }
        }

        internal struct PointLatLng
        {
            internal double Lat;
            internal double Lon;

            internal PointLatLng(double lat, double lon)
            {
                Lat = lat;
                Lon = lon;
            }
        }


		#region "Area Details"

		const double WGS84_Axis = 6378137.0;
		const double WGS84_Flat = 0.003352810664775663;	

		/// <summary>
		/// Latitudes are clipped to ±85.05112878°, the range where the Mercator map is square.
		/// </summary>
		const double MinLatitude = -85.05112878;
		const double MaxLatitude = 85.05112878;
		const double MinLongitude = -180.0;
		const double MaxLongitude = 180.0;

		/// <summary>
		/// Metres per pixel: cos(lat)·2π·6378137 divided by the map width in pixels. At zoom 0 on
		/// the equator that is 40075016.7 / 256, about 156543 m per pixel.
		/// </summary>
		public static double GetGroundResolution(int zoom, double latitude)
		{
			double x = Math.Cos ((latitude * Math.PI) / 180.0);
			double y = 2 * Math.PI * WGS84_Axis;
			double c = GetTileMatrixSizePixel (zoom).Width;
			return x * y / c;
		}

		// aproximate width in meters of a tile.
		public static double GetTileWidthMeter(int zoom, double latitude)
		{
			double v = GetGroundResolution (zoom, latitude);
			return v * TileSize.Width;
		}

		#endregion

		public void GetLevels (int mode)
		{
		}

        public async Task<bool> DownloadTiles(List<WebTile> tiles, string url, ViewModel sqlitecache,bool only_new_tiles = true)
        {
            // Tiles are handled one at a time, because each download is awaited before the next
            // begins.
            foreach (WebTile tile in tiles)
            {
                // Each iteration has its own foreach variable, so the callback saves under the
                // coordinates of the tile it was created for.
                Action<HelperWeb.DownloadResult> download_ok = delegate (HelperWeb.DownloadResult response)
                {
                    if (response.IsOk)
                    {
                        sqlitecache.SaveMapTile(tile.Z, tile.X, tile.Y, response.ResultAsBytes);
                    }
                };

                var check_tile = sqlitecache.GetMapTile(tile.Z, tile.X, tile.Y);

                // A tile is fetched when it is not cached, when the cached row has Id 0, or
                // whenever only_new_tiles is false.
                if ((check_tile == null) || (check_tile.Id == 0) || (!only_new_tiles))
                {
                    var requrl = string.Format(url, tile.Z, tile.X, tile.Y);
                    await HelperWeb.DownloadAsync(requrl, HelperWeb.eWhat.image, download_ok);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns null when the tile was skipped or downloaded without error. Otherwise it returns
        /// the server's error message or the message of any exception thrown during lookup or
        /// download. A WMSTile, when given, replaces url.
        /// </summary>
        public static async Task<string> DownloadTile(WebTile tile, string url, ViewModel sqlitecache, bool only_new_tiles = true, WMSTile _wms = null)
        {
            string error = null;
            Action<HelperWeb.DownloadResult> download_ok = delegate (HelperWeb.DownloadResult response)
            {
                if (response.IsOk)
                {
                    sqlitecache.SaveMapTile(tile.Z, tile.X, tile.Y, response.ResultAsBytes);
                    return;
                }
                error = response.ErrorMessage;
            };

            try
            {
                var check_tile = sqlitecache.GetMapTile(tile.Z, tile.X, tile.Y);

                if ((check_tile == null) || (check_tile.Id == 0) || (!only_new_tiles))
                {
                    string requrl;
                    if (_wms != null)
                    {
                        requrl = _wms.GetUriString(tile.X, tile.Y, tile.Z);
                    } else
                    {
                        requrl = string.Format(url, tile.Z, tile.X, tile.Y);

                    }
                    await HelperWeb.DownloadAsync(requrl, HelperWeb.eWhat.image, download_ok);
                }
            } catch (Exception ex)
            {
                error = ex.Message;
            }
            return error;
        }

        public static List<WebTile> TileListPolyline(LanraVia.Geo.Segment segment, int level_current, int tileswidth)
        {
            // The spacing limit is 0.7 of a tile width, measured at the latitude of the first
            // point only.
            double dist = GetTileWidthMeter(level_current, segment[0].Lat);
            segment.SubDivideMaxDist(dist * 0.7);

            return TileListPoints(segment, level_current, tileswidth);
        }

        /// <summary>
        /// Collects, for every point, the tile that holds it and a square of neighbours around it,
        /// without duplicates. With tileswidth 1 this is a 3×3 block, 9 tiles per point. Neighbour
        /// indices are not limited to the grid, so near an edge they can be negative or at least
        /// 2^zoom.
        /// </summary>
        public static List<WebTile> TileListPoints(LanraVia.Geo.Segment points, int level_current, int tileswidth)
            {
            List<WebTile> ret = new List<WebTile>();
            foreach (IMarkPoint ilatlon in points)
            {
                WebTile drd = FromLatLngToTile(ilatlon.Lat, ilatlon.Lon, level_current);
                for (int l1 = -tileswidth; l1 <= tileswidth; l1++)
                {
                    for (int l2 = -tileswidth; l2 <= tileswidth; l2++)
                    {
                        // A new tile is built because drd carries zoom 0.
                        WebTile ntl = new WebTile(level_current, drd.X + l1, drd.Y + l2);
                        if (!ret.Contains(ntl))
                        {
                            ret.Add(ntl);
                        }
                    }
                }
            }
            return ret;
            }

        /// <summary>
        /// The corner tiles come from North/West and South/East. Example at zoom 1 with N 10, W
        /// -10, S -10, E 10: the pixels are (242,242) and (270,270), which gives tiles 0..1 on both
        /// axes, 4 tiles in all.
        /// </summary>
        public static List<WebTile> TileListArea(LanraVia.Geo.LocationArea area, int zoom, int padding = 0,int limit = int.MaxValue)
        {
            List<WebTile> ret = new List<WebTile>();
            WebTile tlv = FromPixelToTileXY(FromLatLngToPixel(area.North, area.West, zoom));
            WebTile drv = FromPixelToTileXY(FromLatLngToPixel(area.South, area.East, zoom));

            // The limit is checked before each step while Count ≤ limit, so the list can hold up
            // to limit + 1 tiles.
            for (int tilex = tlv.X - padding; tilex <= (drv.X + padding) && (ret.Count <= limit); tilex++)
            {
                for (int tiley = tlv.Y - padding; tiley <= (drv.Y + padding) && (ret.Count <= limit); tiley++)
                {
                    WebTile tv = new WebTile(zoom, tilex, tiley);
                    // Negative indices from padding are dropped, but indices past the grid's upper
                    // edge are kept.
                    if (!ret.Contains(tv) && tv.X >= 0 && tv.Y >= 0)
                        ret.Add(tv);
                }
            }

            ret.TrimExcess();
            return ret;
        }


        /// <summary>
        /// Counts the whole padded rectangle, including the negative indices that TileListArea
        /// drops, and ignores limit.
        /// </summary>
        public static int TileListAreaCount(LanraVia.Geo.LocationArea area, int zoom, int padding = 0, int limit = int.MaxValue)
        {
            List<WebTile> ret = new List<WebTile>();
            WebTile tlv = FromPixelToTileXY(FromLatLngToPixel(area.North, area.West, zoom));
            WebTile drv = FromPixelToTileXY(FromLatLngToPixel(area.South, area.East, zoom));
            // Width times height of the padded span, both ends included.
            return (drv.X + padding - (tlv.X - padding) + 1) * (drv.Y + padding - (tlv.Y - padding) + 1);
        }


        public void FillCache()
		{
		}


        internal static WebTile FromLatLngToTile(double lat, double lon, int zoom)
        {
            Point pxy = FromLatLngToPixel(lat, lon, zoom);
            return FromPixelToTileXY(pxy);
        }

        internal static Point FromLatLngToPixel(double lat, double lon, int zoom)
        {
			// Clipping keeps sinLatitude away from ±1, so the logarithm stays finite.
			lat = HelperX.ClipD (lat, MinLatitude, MaxLatitude);
			lon = HelperX.ClipD (lon, MinLongitude, MaxLongitude);

			double x = (lon + 180.0) / 360;
			double sinLatitude = Math.Sin(lat * Math.PI / 180.0);
			double y = 0.5 - Math.Log((1 + sinLatitude) / (1 - sinLatitude)) / (4 * Math.PI);

			Size tilematrixsizepixel = GetTileMatrixSizePixel(zoom);
			int mapSizeX = tilematrixsizepixel.Width;
			int mapSizeY = tilematrixsizepixel.Height;
			// Adding 0.5 and truncating rounds to the nearest pixel, clipped to the map. At zoom
			// 0, lat 0 and lon 0 give (128,128), and lon 180 gives 256.5, which is clipped to 255.
			return new Point(
				(int) HelperX.ClipD(x * mapSizeX + 0.5, 0, mapSizeX - 1),
				(int) HelperX.ClipD(y * mapSizeY + 0.5, 0, mapSizeY - 1));

        }

        internal static PointLatLng FromPixelToLatLng(int x, int y, int zoom)
        {
			PointLatLng ret = new PointLatLng();
			Size tilematrixsizepixel = GetTileMatrixSizePixel(zoom);
			double mapSizeX = tilematrixsizepixel.Width;
			double mapSizeY = tilematrixsizepixel.Height;

            // The pixel is clipped, then centred so the map middle is 0: at zoom 0, pixel 128
            // gives xx = yy = 0, and so lat 0 and lon 0.
            double xx = HelperX.ClipD(x, 0, mapSizeX - 1) / mapSizeX - 0.5;
            double yy = 0.5 - HelperX.ClipD(y, 0, mapSizeY - 1) / mapSizeY;

			ret.Lat = 90 - 360 * Math.Atan(Math.Exp(-yy * 2 * Math.PI)) / Math.PI;
			ret.Lon =  360 * xx;
            return ret;
        }

        internal static Point FromLatLngToPixel(PointLatLng p, int zoom) { return FromLatLngToPixel(p.Lat, p.Lon, zoom); }
        internal static PointLatLng FromPixelToLatLng(Point p, int zoom) { return FromPixelToLatLng(p.X, p.Y, zoom); }

        internal static WebTile FromPixelToTileXY(Point p)
        {
            // Pixels from FromLatLngToPixel are never negative, so integer division here acts as
            // floor: pixel 270 is in tile 1.
            return new WebTile(0, p.X / TileSize.Width, p.Y / TileSize.Height);
        }

        // returns the upper-left corner of the tile in pixel coordinates
        internal static Point FromTileXYToPixel(Point p)
        {
            // Gives the tile's upper-left corner in pixels, the reverse of FromPixelToTileXY.
            return new Point(p.X * TileSize.Width, p.Y * TileSize.Height);
        }

        internal static Size GetTileMatrixMinXY(int zoom)
        {
			return new Size (0, 0);
        }

        internal static Size GetTileMatrixMaxXY(int zoom)
        {
			// The grid has 2^zoom tiles per side: zoom 3 gives indices 0..7.
			int m = 1 << zoom;
			return new Size (m - 1, m - 1);
        }

		internal static Size GetTileMatrixSizeXY(int zoom)
		{
			Size tilematrixminxy = GetTileMatrixMinXY(zoom);
			Size tilematrixmaxxy = GetTileMatrixMaxXY(zoom);
			return new Size(
				tilematrixmaxxy.Width - tilematrixminxy.Width + 1, 
				tilematrixmaxxy.Height - tilematrixminxy.Height + 1);
		}

        internal static int GetTileMatrixItemCount(int zoom)
        {
            Size sz = GetTileMatrixSizeXY(zoom);
            return sz.Width * sz.Height;
        }

        internal static Size GetTileMatrixSizePixel(int zoom)
        {
            Size r = GetTileMatrixSizeXY(zoom);
			// The size is 256·2^zoom pixels. From zoom 23 on, the product is larger than
			// int.MaxValue.
			return new Size(r.Width * TileSize.Width, r.Height * TileSize.Height);
        }

        internal static int GetAreaTileListCount(PointLatLng topleft, PointLatLng bottomright, int zoom, int padding = 0)
        {
            WebTile tlv = FromPixelToTileXY(FromLatLngToPixel(topleft, zoom));
            WebTile drv = FromPixelToTileXY(FromLatLngToPixel(bottomright, zoom));
            // Uses the same padded-rectangle formula as TileListAreaCount. For tiles 0..1 with
            // padding 1, that is 4 × 4 = 16.
            return (drv.X + padding - (tlv.X - padding) + 1) * (drv.Y + padding - (tlv.Y - padding) + 1);
        }

    }
}
