/*
 * Holds one tile address (zoom, column, row) with value equality, and turns it into the tile's
 * geographic bounds on the square Web Mercator grid. GeoCornersMeter first takes the degree bounds
 * from GeoCornersDegree and then projects them, so both methods share one source for the corners.
 */
using System;
using System.Linq;
using LanraVia.Db;

namespace LanraVia.Tiles
{
	public class WebTile
	{
		public int X;
        public int Y;
        public int Z;

        public WebTile(int z, int x, int y)
        {
            Z = z;
            X = x;
            Y = y;
        }

		public override int GetHashCode()
		{
			// Tiles that are equal have the same three values, so they always hash alike, and
			// List.Contains and dictionaries can find them.
			return X.GetHashCode() ^ Y.GetHashCode () ^ Z.GetHashCode ();
		}

		public override bool Equals(object obj)
		{
			return (obj is WebTile) && ((obj as WebTile).Z == Z) && ((obj as WebTile).X == X) && ((obj as WebTile).Y == Y);
		}

        public override string ToString()
        {
            return string.Format("{0}x-{1}y@{2}z",X,Y,Z);
        }

        public bool Valid
		{
			get {
				// Negative indices are always invalid. Only a zoom above 0 sets an upper bound of
				// 2^Z: at Z=2, X=3 is valid and X=4 is not.
				bool ret = (X >= 0) && (Y >= 0);
				if (ret && (Z > 0))
				{
					double dmax = Math.Pow (2, Z);
					ret = (X< dmax) && (Y<dmax); 
				}
				return ret;
			}
		}


        // http://en.wikipedia.org/wiki/Tile_Map_Service
        public void GeoCornersDegree(out double north,out double south,out double west,out double east)
        {
            // Row Y maps to latitude through atan(sinh(n)). At Z=1, X=0, Y=0 this gives west -180,
            // east 0, north about 85.05 and south 0, because n goes from π to 0.
            double n = Math.PI - ((2.0 * Math.PI * Y) / Math.Pow(2.0, Z));

            west = ((X / Math.Pow(2.0, Z) * 360.0) - 180.0);
            north = (180.0 / Math.PI * Math.Atan(Math.Sinh(n)));

            n = Math.PI - ((2.0 * Math.PI * (Y + 1)) / Math.Pow(2.0, Z));

            east = (((X + 1) / Math.Pow(2.0, Z) * 360.0) - 180.0);
            south = (180.0 / Math.PI * Math.Atan(Math.Sinh(n)));
        }

        //http://gis.stackexchange.com/questions/95046/how-to-get-lat-long-from-wms-getmap-request-by-bounding-box

        public void GeoCornersMeter(out double north,out double south,out double west,out double east)
        {
            GeoCornersDegree(out north, out south, out west, out east);
            // Latitude becomes R·ln(tan(45° + lat/2)) and longitude becomes R·lon in radians, with
            // R from Geo.Calculations.
            north = MercatorY(north);
            south = MercatorY(south);
            west = MercatorX(west);
            east = MercatorX(east);
        }

        private double MercatorX(double lon)
	    {
            double r_major = Geo.Calculations.WGS84_RADIUS_METER;	
            double x = r_major * Geo.Calculations.DEG2RAD * lon;
		    return x;
	    }
	
	    private double MercatorY(double lat)
	    {
            double y = Geo.Calculations.WGS84_RADIUS_METER * Math.Log(Math.Tan(Geo.Calculations.DEG2RAD * (45.0 + lat / 2.0)));		
            return y;
	    }

    }
    
}
