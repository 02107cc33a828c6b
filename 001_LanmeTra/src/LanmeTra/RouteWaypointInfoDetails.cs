/*
 * Edits a waypoint that belongs to a route. RWpInfoPage is a PivotControl activity with a details
 * tab and a style tab. Edit stores the mark in a static field before the activity starts, and
 * OnCreate passes it to InitMarksInfo. RWpInfoDetailsFragment copies the mark's fields into the
 * form on resume and copies them back on pause or save. SaveChanges refuses to store a mark
 * without a name.
 */
using System;
using LanraVia;
using LanraVia.Db;
using LanraVia.Geo;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using CtlSwipeView;
using LanraVia.Localization;

namespace LanmeTra
{
    [Activity(MainLauncher = false)]
    public class RWpInfoPage : PivotControl
    {
        /// <summary>
        /// Static, so the mark survives the hand-off to the activity's OnCreate; Edit must be
        /// called before the activity starts.
        /// </summary>
        internal static RouteWaypointEx ThismarkEx;
        /// <summary>
        /// Remembers the selected tab across openings of this page within the process.
        /// </summary>
        internal static int lasttab = 0;

        public static void Edit(IMarkEx markex)
        {
            ThismarkEx = (markex as RouteWaypointEx);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Runs before base.OnCreate so the mark and the title are ready when the fragments and
            // menu are built.
            InitMarksInfo(ThismarkEx);
            this.LayoutId = Resource.Layout.WpInfoLayout;
            this.PagerContainerId = Resource.Id.infopager;
            this.IndicatorContainerId = Resource.Id.indicator;
            this.FragmentsPvi = new FragmentPvi[] { new RWpInfoDetailsFragment(), new InfoStyleFragment() };

            base.OnCreate(savedInstanceState);

            this.Indicator.CurrentItem = RWpInfoPage.lasttab;

            this.Indicator.PageSelected += (object sender, PageSelectedEventArgs args) =>
            {
                RWpInfoPage.lasttab = args.Position;
            };
        }

        public override bool SaveChanges()
        {
            // A blank or whitespace-only name shows a message and returns false without storing
            // anything.
            if (string.IsNullOrWhiteSpace(ThismarkEx.Mark.Name))
            {
                HelperAndroid.MessageBox(AppResources.MessageDatabaseName, "", false);
                return false;
            }
            ThismarkEx.Save(false);
            MapPage.NeedMarksRecreate = true;
            return true;
        }
    }

    class RWpInfoDetailsFragment : FragmentPvi
    {
        private InfoHtml _infoHtml;

        public RWpInfoDetailsFragment()
        {
            this.Name = "Info";
            this.LayoutId = Resource.Layout.FragmentInfoGeneral;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // The checkBox stays visible but cannot be changed; checkBox2 is hidden entirely.
            this.View.FindViewById<CheckBox>(Resource.Id.checkBox).Enabled = false; //readonly
            this.View.FindViewById<CheckBox>(Resource.Id.checkBox2).Visibility = ViewStates.Gone;
        }

        private RouteWaypoint Thismark
        {
            get { return RWpInfoPage.ThismarkEx.Mark as RouteWaypoint; }
        }


        public override void OnResume()
        {
            base.OnResume();
            Mark2Form();
        }

        public override void OnPause()
        {
            base.OnPause();
            Save();
        }

        public override void Save()
        {
            base.Save();
            Form2Mark();
        }

        private void Mark2Form()
        {
            this.View.FindViewById<TextView>(Resource.Id.database).Text = DbHelper.GetDatabaseName(RWpInfoPage.ThismarkEx);
            this.View.FindViewById<CheckBox>(Resource.Id.enabled).Checked = HelperX.IsFlagSet(Thismark.Flags, (int)EnumsConsts.eFlags.Enabled);
            // The stored rating is twice the star count, so a stored 7 shows 3.5 stars and
            // Form2Mark turns 3.5 stars back into 7.
            this.View.FindViewById<RatingBar>(Resource.Id.ratingBar1).Rating = (float)this.Thismark.Rating / 2;

            this.View.FindViewById<EditText>(Resource.Id.name).Text = this.Thismark.Name;
            this.View.FindViewById<EditText>(Resource.Id.latlon).Text = Coordinatesystems.ToStringCoo(this.Thismark.Coordinate);

            // An altitude of 0 and dates up to the year 2000 leave their fields empty. The parses
            // in Form2Mark then fail and keep the stored values.
            if (this.Thismark.Coordinate.Altitude != 0)
                this.View.FindViewById<EditText>(Resource.Id.alt).Text = Units.ToStringAlt(this.Thismark.Coordinate.Altitude, false);
            var dt = this.Thismark.Datetime;
            if (dt.Year > 2000)
                this.View.FindViewById<EditText>(Resource.Id.datetime).Text = this.Thismark.DatetimeLocal.ToString();

            _infoHtml = new InfoHtml(this.View.FindViewById<EditText>(Resource.Id.info), this.Thismark.Info);
        }

        internal void Form2Mark()
        {
            // Save can run through the activity's menu for a tab whose view was never created; in
            // that case nothing is copied.
            if (this.View != null)
            {
                var flag = Thismark.Flags;
                var flag_old = HelperX.IsFlagSet(flag, (int)EnumsConsts.eFlags.Enabled);
                var flag_new = this.View.FindViewById<CheckBox>(Resource.Id.enabled).Checked;
                // Only a change of the enabled box touches the mark, switching its symbol and
                // setting both flags together.
                if (flag_old != flag_new)
                {
                    Thismark.Symbol = flag_new ? "g16a_circle" : "g16a_square";
                    HelperX.FlagSet(ref flag, (int)EnumsConsts.eFlags.Enabled, flag_new);
                    HelperX.FlagSet(ref flag, (int)EnumsConsts.eFlags.VisibleInRadar, flag_new);
                    Thismark.Flags = flag;
                }
                Thismark.Rating = (int)(this.View.FindViewById<RatingBar>(Resource.Id.ratingBar1).Rating * 2);
                Thismark.Name = this.View.FindViewById<EditText>(Resource.Id.name).Text;
                Thismark.Info = _infoHtml.Info;

                LanraVia.Geo.Coordinate coo0 = null;
                // Unparsable coordinate, altitude or date text leaves the previous value in place.
                if (Coordinatesystems.TryParse(this.View.FindViewById<EditText>(Resource.Id.latlon).Text, ref coo0))
                {
                    Thismark.Lat = coo0.Latitude;
                    Thismark.Lon = coo0.Longitude;
                }
                double dbl;
                if (Units.ParseAlt(this.View.FindViewById<EditText>(Resource.Id.alt).Text, out dbl))
                    Thismark.Alt = dbl;
                DateTime dt1;
                // The text was displayed in local time and is converted back to UTC for storage.
                if (DateTime.TryParse(this.View.FindViewById<EditText>(Resource.Id.datetime).Text, out dt1))
                    Thismark.Datetime = dt1.ToUniversalTime();
            }
        }
    }
}
