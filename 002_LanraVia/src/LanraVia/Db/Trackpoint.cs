/*
 * Stores one recorded track point as a database row: position, motion, time, sensor readings and
 * flags, placed by IdParent and Pos. Coordinate converts to and from the shared Coordinate type,
 * and ListInfo formats the point as one tab-separated line for a list.
 */
using System;


using LanraVia.Db.SQLite;


using LanraVia.Geo;



namespace LanraVia.Db
{
    public class Trackpoint : IMarkPoint
    {

        [AutoIncrement]
        [PrimaryKey]
        public int Id { get; set; }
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
                // passed here.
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

        public String Info { get; set; }

        /// <summary>
        /// Unlike the other row types, Flags is typed as the eFlags enum rather than int.
        /// </summary>
        public EnumsConsts.eFlags Flags { get; set; }


        public Boolean Fp { get; set; }


        public Boolean Passed { get; set; }


        public ushort HeartBeatsPerMinute { get; set; }


        public ushort StepsPerMinute { get; set; }


        public float Temperature { get; set; }


        public float Pressure { get; set; }

        [Ignore]
        public Trackpoint Clone
        {
            get
            {
                // Only Id and IdParent are zeroed; the copy keeps its Pos and every reading.
                Trackpoint result = (Trackpoint)base.MemberwiseClone();
                result.Id = 0;
                result.IdParent = 0;
                return result;
            }
        }

        [Ignore]
        public String ListInfo
        {
            get
            {
                // Six tab-separated columns: position, with " --" appended when Fp is set (Pos 7
                // gives "7 --"), local time, speed, course, altitude and coordinate text.
                String result = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}",
                    this.Pos.ToString() + (this.Fp ? " --" : ""),
                    this.Datetime.ToLocalTime().ToString(),
                    Units.ToStringSpeed(this.Speed, false, false),
                    Units.ToStringCourse(this.Course),
                    Units.ToStringAlt(this.Alt, false),
                    Coordinatesystems.ToStringCoo(this.Coordinate));
                return result;
            }
        }
    }
}
