/*
 * Holds one route as a database row: display style (two colors, two sizes, a symbol), category,
 * name and descriptive fields, Flags for the travel mode, and a Navitrack byte blob. Name, Info,
 * Visible and Selected notify bound views on change, with Selected kept out of the stored row.
 * IsOffroad and IsOnroad read the travel mode from Flags.
 */
using System;


using LanraVia.Db.SQLite;



using System.ComponentModel;
using LanraVia.Geo;

namespace LanraVia.Db
{
    public class Route : IMark, IMarkStyle, INotifyPropertyChanged
    {
        private string _name;
        private string _info;
        private bool _visible;
        private bool _selecded;



        public int Color1 { get; set; }

        public int Color2 { get; set; }

        public int Size1 { get; set; }

        public int Size2 { get; set; }

        public string Symbol { get; set; }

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
                // Notifies only on a real change; strings compare by value, so an equal name
                // raises nothing.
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
        public bool Visible {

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
                // Shallow copy with Id and IdCat zeroed; the PropertyChanged delegate is copied as
                // well, so the original's handlers also receive the copy's notifications.
                IMark route = (IMark)base.MemberwiseClone();
                route.Id = 0;
                route.IdCat = 0;
                return route;
            }
        }

        public Boolean IsOffroad
        {
            // A route with no flags at all counts as offroad, e.g. Flags 0 gives IsOffroad true
            // and IsOnroad false.
            get { return this.Flags.IsFlagSet(EnumsConsts.eFlags.Rte_Is_Pedestrian) || (this.Flags == 0); }
        }

        public Boolean IsOnroad
        {
            // Any one of the four vehicle flags makes the route onroad; the two properties are
            // independent, so a route flagged both pedestrian and car reports true for both.
            get { return this.Flags.IsFlagSet(EnumsConsts.eFlags.Rte_Is_Car) || this.Flags.IsFlagSet(EnumsConsts.eFlags.Rte_Is_Bicyclist) || this.Flags.IsFlagSet(EnumsConsts.eFlags.Rte_Is_Mountainbike) || this.Flags.IsFlagSet(EnumsConsts.eFlags.Rte_Is_Recumbent); }
        }


        public event PropertyChangedEventHandler PropertyChanged;


        private void NotifyPropertyChanged(String propertyName)
        {

            // The event is null while nothing is subscribed, hence the check.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }

        public byte[] Navitrack { get; set; }
    }
}
