/*
 * A point mark holding position, style and descriptive data, mapped to a database table through
 * the SQLite attributes. Members marked Ignore hold only in-memory state. Name, Info, Visible and
 * Selected raise PropertyChanged, and only when the value actually changes; all other setters are
 * silent. The Coordinate property packs and unpacks the position columns. Clone and ToRwp build
 * copies for reuse as a new mark or as a route point.
 */
using System;
using System.ComponentModel;
using LanraVia.Db.SQLite;

using LanraVia.Geo;
namespace LanraVia.Db
{
    public class Waypoint : IMark, IMarkPoint, IMarkStyle , INotifyPropertyChanged
    {
        #region DbProps

        [PrimaryKey, AutoIncrement] public int Id { get; set; } //IMark
        [Indexed ] public int IdCat { get; set; } //IMark
        [Indexed ] public string Name
        {
            get { return _name; }
            set
            {
                // String != compares content, so assigning an equal string raises no event.
                if (value != _name)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }
        public string Info
        {
            get { return _info; }
            set
            {
                if (value != _info)
                {
                    _info = value;
                    NotifyPropertyChanged("Info");
                }
            }
        }
        [Indexed] public bool Visible
        {
            get { return _visible; }
            set
            {
                if (value != _visible)
                {
                    _visible = value;
                    NotifyPropertyChanged("Visible");
                }
            }
        }

        public int Color1 { get; set; } //IMarkStyle
        public int Color2 { get; set; }
        public int Size1 { get; set; }
        public int Size2 { get; set; }
        public string Symbol { get; set; }

        [Ignore]public bool Selected
        {
            get
            {
                return _selecded;
            }
            set
            {
                if (value != _selecded)
                {
                    _selecded = value;
                    NotifyPropertyChanged("Selected");
                }
            }
        } //IMark

        [Ignore] public string Summary { get; set; } //IMark

        public string Source { get; set; } //IMark
        public int Flags { get; set; } //IMark
        public int Rating { get; set; } //IMark
        public int Layer { get; set; } //IMark
        [Indexed] public DateTime LastUsed { get; set; } //IMark

        /// <summary>
        /// ToLocalTime treats a Datetime of Unspecified kind as UTC and returns a Local one
        /// unchanged.
        /// </summary>
        [Ignore] public DateTime DatetimeLocal { get { DateTime local = Datetime; return local.ToLocalTime(); } } //IMark
        [Ignore] public IMark Clone
        {
            // MemberwiseClone is shallow: the copy shares the Sketch array and the PropertyChanged
            // subscribers. Id and IdCat are zeroed so the copy carries neither the original's key
            // nor its category.
            get { var o = (IMark) MemberwiseClone(); o.Id = o.IdCat = 0; return o; } //IMark
        }
        [Ignore] public int Pos { get; set; } //IMarkPoint
        [Ignore] public int IdParent { get; set; } //IMarkPoint
        public double Lat { get; set; }
        public double Lon { get; set; }
        public double Alt { get; set; }
        public double Depth { get; set; }
        public double Course { get; set; }
        public double Speed { get; set; }
        public DateTime Datetime { get; set; }
        public double TotalMeters { get; set; }
        public double TotalSeconds { get; set; }
        [Ignore] public Coordinate Coordinate
        {
            // A new Coordinate is built on each read, so changing the returned object does not
            // alter this waypoint; only assigning a whole Coordinate writes back.
            get { return new Coordinate(Lat , Lon , Alt , Course, Speed ,Datetime,0,0, Depth); }
            set
            {
                // Each of the seven position fields is copied from the assigned value, replacing
                // all of them together.
                Lat = value.Latitude;
                Lon  = value.Longitude;
                Alt = value.Altitude;
                Speed = value.Speed;
                Course = value.Course;
                Datetime = value.Datetime;
                Depth = value.Depth;
            }
        }
        public byte[] Sketch { get; set; }
        #endregion DbProps

        public bool MobSaveAutoIncrement { get; set; }

        public RouteWaypoint ToRwp
        {
            get
            {
                // Only name, info, position and style are carried over; Id, IdCat, Flags, Source,
                // Rating, Layer, Sketch and the totals stay at the RouteWaypoint's defaults.
                return new RouteWaypoint() {
                                               Name = this.Name ,
                                                 Info = this.Info ,
                                                 Coordinate = this.Coordinate,
                                                 Size1 = this.Size1 , Size2 = this.Size2,
                                                 Symbol = this.Symbol ,
                                                 Color1= this.Color1, Color2=this.Color2  };
            }
        }

        #region ImplIMark

        public EnumsConsts.eDatatypes Datatype { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        private string _name;
        private string _info;
        private bool _visible;

        private void NotifyPropertyChanged(String propertyName)
        {
            // The handler is read into a local first so that an unsubscribe between the null check
            // and the call cannot leave a null delegate to invoke.
            var temp = PropertyChanged;
            if (temp != null)
                temp(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool _selecded;
        #endregion ImplIMark
    }
}
