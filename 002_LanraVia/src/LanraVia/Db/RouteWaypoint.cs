/*
 * Stores one point of a route as a database row, combining a position with style, name and
 * navigation data. IdParent and Pos tie the point to its owner and its place in the sequence,
 * while IdCat is kept out of the table. Unlike the route rows, nothing here raises change
 * notifications.
 */
using System;

using LanraVia.Db.SQLite;


using LanraVia.Geo;

namespace LanraVia.Db
{

    public class RouteWaypoint : IMark, IMarkPoint, IMarkStyle
    {
        public Int32 Color1 { get; set; }

        public Int32 Color2 { get; set; }

        public Int32 Size1 { get; set; }

        public Int32 Size2 { get; set; }

        public String Symbol { get; set; }
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        [Ignore]
        public int IdCat { get; set; }

        [Indexed]
        public String Name { get; set; }

        public String Info { get; set; }

        [Ignore]
        public String Summary { get; set; }

        public String Source { get; set; }

        public Boolean Visible { get; set; }

        public int Flags { get; set; }


        public int Rating { get; set; }

        public int Layer { get; set; }

        public DateTime LastUsed { get; set; }

        [Ignore]
        public DateTime DatetimeLocal
        {
            get
            {
                // ToLocalTime converts from UTC; .NET treats a Datetime of unspecified kind as UTC
                // and returns one already local unchanged.
                return this.Datetime.ToLocalTime();
            }
        }

        [Ignore]
        public IMark Clone
        {
            get
            {
                // Besides Id and IdCat, IdParent is zeroed so the copy belongs to no owner until
                // it is attached again.
                RouteWaypoint result = (RouteWaypoint)base.MemberwiseClone();
                result.Id = 0;
                result.IdCat = 0;
                result.IdParent = 0;
                return result;
            }
        }

        [Ignore]
        public Boolean Selected { get; set; }



        [Indexed]
        public int Pos { get; set; }
        [Indexed]
        public int IdParent { get; set; }

        [Indexed]
        public double Lat { get; set; }

        [Indexed]
        public double Lon { get; set; }

        public double Alt { get; set; }

        public double Depth { get; set; }

        public double Course { get; set; }

        public double Speed { get; set; }

        public DateTime Datetime { get; set; }


        public double TotalMeters { get; set; }


        public double TotalSeconds { get; set; }

        [Ignore]
        public Coordinate Coordinate
        {

            get
            {
                // The two zero arguments are fixed; the setter reads back only the seven values
                // passed from here.
                return new Coordinate(this.Lat, this.Lon, this.Alt, this.Course, this.Speed, this.Datetime, 0, 0, this.Depth);
            }

            set
            {
                this.Lat = value.Latitude;
                this.Lon = value.Longitude;
                this.Alt = value.Altitude;
                this.Speed = value.Speed;
                this.Course = value.Course;
                this.Datetime = value.Datetime;
                this.Depth = value.Depth;
            }
        }







        public int Maneuver { get; set; }
    }
}
