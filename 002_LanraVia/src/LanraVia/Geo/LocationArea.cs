/*
 * Axis-aligned latitude/longitude bounding box, in degrees. A box is built empty and grown with
 * Join, or set directly from a centre and radius, four explicit edges or an "N;W;S;E" string. The
 * empty state is encoded by sentinel edges (North = MinValue, South = MaxValue and so on), so the
 * first joined point sets all four edges at once, and IsValid detects a box that never received a
 * point. Sizes, the centre and containment tests read the four public fields directly.
 */
using System;
using System.Collections.Generic;
using LanraVia.Geo;
using LanraVia.Db;
namespace LanraVia.Geo
{
    /// <summary>
    /// Area in degrees Longitude Latitude
    /// </summary>
    public class LocationArea
    {
        /// <summary>
        /// Valid means non-null with all four sentinels replaced; a box filled from an empty list
        /// or a malformed string fails this test.
        /// </summary>
        public static bool IsValid(LocationArea area)
        {
            return (area != null && area.North != double.MinValue && area.South != double.MaxValue && area.West != double.MaxValue && area.East != double.MinValue);
        }



        /// <summary>
        /// Fields start at the opposite extremes so that any real coordinate compares larger than
        /// North/East and smaller than South/West.
        /// </summary>
        public double North = double.MinValue;
        public double South = double.MaxValue;
        public double West = double.MaxValue;
        public double East = double.MinValue;

        public LocationArea()
        {
            North = double.MinValue; ;
            South = double.MaxValue;
            West = double.MaxValue;
            East = double.MinValue;
        }

        /// <summary>
        /// Corners come from destination points at courses -45 (NW) and 135 (SE), so radius_meter
        /// is the half-diagonal. Example: 1000 m puts each edge about 707 m from the centre.
        /// </summary>
        public LocationArea(Coordinate center, double radius_meter)
        {
            Coordinate nw = Calculations.CalcPointDistCourse(center, radius_meter, -45);
            Coordinate se = Calculations.CalcPointDistCourse(center, radius_meter, 135);
            this.North = nw.Latitude;
            this.South = se.Latitude;
            this.West = nw.Longitude;
            this.East = se.Longitude;
        }
        public LocationArea(double north, double west, double south, double east)
        {
            this.North = north;
            this.South = south;
            this.West = west;
            this.East = east;
        }


        /// <summary>
        /// Expects exactly four ';'-separated values in N, W, S, E order, the same order
        /// ToStringNWSE writes; any other count leaves the sentinels in place.
        /// </summary>
        public LocationArea(string n_w_s_e)
        {
            string[] sp = n_w_s_e.Split(';');
            if (sp.Length == 4)
            {
                North = Units.StringToDouble(sp[0]);
                West = Units.StringToDouble(sp[1]); 
                South = Units.StringToDouble(sp[2]); 
                East = Units.StringToDouble(sp[3]);
            }
        }
        public string ToStringNWSE { get { return Units.FormatDouble5US(North) + ";" + Units.FormatDouble5US(West) + ";" + Units.FormatDouble5US(South) + ";" + Units.FormatDouble5US(East); } }
        public LocationArea(CoordinateList coolist)
        {
            if (coolist == null || coolist.Count == 0)
                return;
            foreach (Coordinate coo in coolist)
                Join(coo);
        }

        public LocationArea(List<IMarkPoint> pointlist)
        {
            if (pointlist == null || pointlist.Count == 0)
                return;
            foreach (IMarkPoint imp in pointlist)
                Join(imp.Lat, imp.Lon);
        }

        public void Join(double lat, double lon)
        {
            // Points with latitude or longitude exactly 0 are skipped, so positions on the equator
            // or prime meridian never widen the box.
            if (lat == 0 || lon == 0)
                return;
            if (lat > this.North)
                this.North = lat;
            if (lat < this.South)
                this.South = lat;
            if (lon > this.East)
                this.East = lon;
            if (lon < this.West)
                this.West = lon;
        }
        public void Join(Coordinate coo)
        {
            Join(coo.Latitude, coo.Longitude);
        }
        /// <summary>
        /// An invalid or null area is ignored; otherwise each edge takes the outer of the two
        /// values.
        /// </summary>
        public void Join(LocationArea area)
        {
            if (LocationArea.IsValid(area))
            {
                if (area.North > North)
                    North = area.North;
                if (area.South < South)
                    South = area.South;
                if (area.East > East)
                    East = area.East;
                if (area.West < West)
                    West = area.West;
            }
        }
        /// <summary>
        /// Grows every edge outward by the same number of degrees; a negative value shrinks the
        /// box.
        /// </summary>
        public void ExpandDegree(double degree)
        {
            North += degree;
            South -= degree;
            West -= degree;
            East += degree;
        }

        public Coordinate Northeast { get { return new Coordinate(North, East); } }
        public Coordinate Northwest { get { return new Coordinate(North, West); } }
        public Coordinate Southeast { get { return new Coordinate(South, East); } }
        public Coordinate Southwest { get { return new Coordinate(South, West); } }

        public Coordinate Center
        {
            get
            {
                return new Coordinate((North + South) / 2, (East + West) / 2);
            }
        }

        public double WidthInDegrees
        {
            get
            {
                return East - West;
            }
        }

        public double HeightInDegrees
        {
            get
            {
                return North - South;
            }
        }
        /// <summary>
        /// Great-circle distance between the west and east edges at the centre latitude, so it
        /// shrinks toward the poles for a fixed WidthInDegrees.
        /// </summary>
        public double WidthInMeter
        {
            get
            {
                double lat = this.Center.Latitude;
                return Calculations.CalcDistanceMeter(new Coordinate(lat, West), new Coordinate(lat, East));
            }
        }
        public double HeightInMeter
        {
            get
            {
                double lon = this.Center.Longitude;
                return Calculations.CalcDistanceMeter(new Coordinate(North, lon), new Coordinate(South, lon));
            }
        }

        /// <summary>
        /// The delta, in degrees, widens every edge for the test. The Coordinate overload also
        /// requires IsOk, while the double overload does not check validity.
        /// </summary>
        public bool IsPointIn(Coordinate coo, double delta = 0)
        {
            return (coo.IsOk && IsPointIn(coo.Latitude, coo.Longitude, delta));
        }

        public bool IsPointIn(double Latitude, double Longitude, double delta = 0)
        {
            return (Longitude >= West - delta && Longitude <= East + delta &&
                    Latitude >= South - delta && Latitude <= North + delta);
        }


    }
}
