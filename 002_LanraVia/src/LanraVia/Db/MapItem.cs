/*
 * Describes a map source stored as a database row and derives everything else from its fields. Url
 * and Flags decide whether tiles come from a server, from a cache or offline, and the four area
 * bounds with the zoom levels give the covered area or mark the map as global. Name, Info, Visible
 * and Selected raise change notifications so bound views refresh, while Selected and the other
 * Ignore-marked members stay out of the table.
 */
using System;


using LanraVia.Db.SQLite;



using System.ComponentModel;
using LanraVia.Geo;

namespace LanraVia.Db
{
    public class MapItem : IMark, INotifyPropertyChanged
    {
        private string _name;
        private string _info;
        private bool _visible;
        private bool _selecded;



        [AutoIncrement]
        [PrimaryKey]
        public int Id { get; set; }

        [Indexed]
        public int IdCat { get; set; }

        [Indexed]
        public string Name
        {
            get { return _name; }
            set
            {
                // Notifies only on a real change, so repeated assignments cause no redundant
                // refresh; string != compares by value, so an equal string stays silent.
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

        [Indexed]
        public bool Visible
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

        /// <summary>
        /// Selection is view state: it notifies like the others but is marked Ignore and kept out
        /// of the stored row.
        /// </summary>
        [Ignore]
        public bool Selected
        {
            get { return _selecded; }
            set
            {
                if (value != _selecded)
                {
                    _selecded = value;
                    NotifyPropertyChanged("Selected");
                }
            }
        }

        [Ignore]
        public string Summary { get; set; }


        public string Source { get; set; }

        public int Flags { get; set; }

        public int Rating { get; set; }

        public int Layer { get; set; }

        public DateTime Datetime { get; set; }

        public DateTime LastUsed { get; set; }

        [Ignore]
        public DateTime DatetimeLocal { get { return new DateTime(); } }

        [Ignore]
        public IMark Clone
        {
            get
            {
                // MemberwiseClone makes a shallow copy that includes the PropertyChanged delegate,
                // so handlers on the original also hear the copy's changes; Id and IdCat are
                // zeroed so the copy carries neither the original's key nor its category.
                IMark route = (IMark)base.MemberwiseClone();
                route.Id = 0;
                route.IdCat = 0;
                return route;
            }
        }

        public string Url { get; set; }
        public string Params { get; set; }

        [Ignore]
        public string Cachefile { get; set; }

        [Ignore]
        public String ImageExt { get; set; }


        public int MinZoomLevel { get; set; }

        public int MaxZoomLevel { get; set; }

        public double AreaNorth { get; set; }

        public double AreaSouth { get; set; }

        public double AreaWest { get; set; }

        public double AreaEast { get; set; }

        /// <summary>
        /// Area mit Ausdehnung in Prozent
        /// </summary>
        public LocationArea Area(double expand_percent = 0)
        {
            // A global map, one with all zoom levels and bounds at zero, gets a near-full-world
            // box, and expand_percent has no effect.
            if (IsGlobal) return new LocationArea(89.9999, -179.9999, -89.9999, 179.9999);
            double expand_lat, expand_lon;
            // The margin is a percentage of each span added on every side, e.g. North 50, South
            // 40, West 10, East 20 at 10 percent adds 1 degree each way, giving 51, 9, 39, 21
            // (north, west, south, east); nothing clamps the result.
            expand_lat = (this.AreaNorth - this.AreaSouth) * expand_percent / 100;
            expand_lon = (this.AreaEast - this.AreaWest) * expand_percent / 100;

            return new LocationArea(this.AreaNorth + expand_lat, this.AreaWest - expand_lon, this.AreaSouth - expand_lat, this.AreaEast + expand_lon);
        }

        public Boolean IsMicrosoft
        {
            get
            {
                return this.Source != null && this.Source.StartsWith("microsoftmap_style_");
            }
        }

        public Boolean IsGlobal
        {
            get
            {
                return this.MinZoomLevel == 0 && this.MaxZoomLevel == 0 && this.AreaNorth == 0.0d && this.AreaEast == 0.0d && this.AreaSouth == 0.0d && this.AreaWest == 0.0d;
            }
        }

        public Boolean IsOfflineMap
        {
            get
            {
                return !this.IsOnlineMap;
            }
        }

        public Boolean IsOnlineMap
        {
            // ToLower makes the prefix test case-insensitive, so http and https URLs both count; a
            // null Url makes the map offline.
            get { return this.Url != null && this.Url.ToLower().StartsWith("http"); }
        }

        public Boolean UseServerAuto
        {
            get { return this.IsOnlineMap && this.Flags.IsFlagSet(EnumsConsts.eFlags.Use_Internet_Auto); }
        }

        public Boolean UseServer
        {
            get
            {
                return this.IsOnlineMap && this.Flags.IsFlagNotSet((int)EnumsConsts.eFlags.Except_Server);
            }
        }

        public Boolean UseCache
        {
            get
            {
                // Caching needs an online map with neither Except_Cache nor Use_Internet_Auto set,
                // so auto mode (UseServerAuto) and the cache never apply together.
                return this.IsOnlineMap && this.Flags.IsFlagNotSet((int)EnumsConsts.eFlags.Except_Cache) &&
                    this.Flags.IsFlagNotSet(EnumsConsts.eFlags.Use_Internet_Auto);
            }
        }

        [Ignore]
        public Boolean Crypted_1
        {
            get { return this.Flags.IsFlagSet((int)EnumsConsts.eFlagsMap.Crypted_1); }

            set
            {
                // Flags is copied to a local because a property cannot be passed by ref; FlagSet
                // updates the Crypted_1 bit from value and the result is written back.
                int flags = this.Flags;
                HelperX.FlagSet(ref flags, (int)EnumsConsts.eFlagsMap.Crypted_1, value);
                this.Flags = flags;
            }
        }

        public override string ToString()
        {
            // Returns Name, which is null for an unnamed item.
            return this.Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }
    }
}
