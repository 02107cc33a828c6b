/*
 * Builds a WMS request URL for one tile by putting the tile's bounding box into a format string as
 * {0} west, {1} south, {2} east and {3} north, given in metres or in degrees.
 */
using System;
using System.Linq;

namespace LanraVia.Tiles
{
    public  class WMSTile
    {
        bool ismeter;
        string uriformat;

        public WMSTile(string _uriformat)
        {
            uriformat = _uriformat;
            // A format that contains EPSG:900913, in any letter case, gets Mercator metres; any
            // other format gets degrees.
            ismeter = uriformat.ToUpper().Contains("EPSG:900913");
        }

        public string GetUriString(int X, int Y, int Z)
        {
            WebTile tile = new WebTile(Z, X, Y);
            double n, s, w, e;
            string url;

            if (ismeter)
            {
                tile.GeoCornersMeter(out n, out s, out w, out e);
                // Metre values are formatted with "0", so they are rounded to whole numbers.
                url = string.Format(uriformat, w.ToString("0"), s.ToString("0"), e.ToString("0"), n.ToString("0"));
            }
            else
            {
                tile.GeoCornersDegree(out n, out s, out w, out e);
                url = string.Format(uriformat, LanraVia.Geo.Units.FormatDouble7US(w), LanraVia.Geo.Units.FormatDouble7US(s), LanraVia.Geo.Units.FormatDouble7US(e), LanraVia.Geo.Units.FormatDouble7US(n));
            }
            return url;
        }


    }




}
