/*
 * Holds one track's header as a database row: style, category, name, flags, rating, layer and
 * timestamps. Name, Info, Visible and Selected notify bound views on change; Selected is marked
 * Ignore and kept out of the table.
 */
using System;


using LanraVia.Db.SQLite;



using System.ComponentModel;
using LanraVia.Geo;

namespace LanraVia.Db
{
    public class Track : IMark, IMarkStyle, INotifyPropertyChanged
    {
        private string _name;
        private string _info;
        private bool _visible;
        /// <summary>
        /// Backing stores that each setter compares against before it raises a change.
        /// </summary>
        private bool _selecded;

        public int Color1 { get; set; }

        public int Color2 { get; set; }

        public int Size1 { get; set; }

        public int Size2 { get; set; }

        public string Symbol { get; set; }

        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public int IdCat { get; set; }


        [Indexed]
        public string Name
        {
            get { return _name; }
            set
            {
                // Skips both the write and the event when the value is unchanged; string
                // comparison is by value.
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
        /// Selection is view state only and is not stored.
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
                // Shallow copy: Id and IdCat are reset to zero, reference members such as strings
                // are shared, and the PropertyChanged delegate is copied, so the original's
                // handlers also see the copy's changes.
                IMark route = (IMark)base.MemberwiseClone();
                route.Id = 0;
                route.IdCat = 0;
                return route;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {

            // Null when nothing is subscribed; the check prevents a NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }
    }
}
