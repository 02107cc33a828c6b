/*
 * Builds three parts of the Live and details screens: a fragment that shows sun and moon data for
 * a chosen point, and two list adapters. The astro fragment lets the user pick either the map
 * cursor or the own GPS position, stores that choice in App.Settings.AstroCenter, and restores it
 * on the next start. The weather adapter shows one row per forecast and loads each forecast's icon
 * over the web on first display, keeping the bytes on the forecast. The shared-locations adapter
 * lists waypoints; its visibility button saves the waypoint and sets MapPage.NeedMarksRecreate so
 * the map rebuilds its marks.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Views;
using Android.Widget;
using LanraVia;
using LanraVia.Geo;
using static LanraVia.WeatherOnline;
using LanraVia.Live.Azure;
using LanraVia.Db;
using LanraVia.Localization;

namespace LanmeTra
{
    /// <summary>
    /// Darstellung des Sonnenstandes
    /// </summary>
    class AstroFragment : FragmentPvi
    {
        private TextView txtAstroLocation;
        private TextView txtAstroInfos;

        public AstroFragment()
        {
            Name = "Astro";
            LayoutId = Resource.Layout.Details;
        }

        public override void OnActivityCreated (Bundle savedInstanceState)
        {
            base.OnActivityCreated (savedInstanceState);

            txtAstroInfos = this.View.FindViewById<TextView> (Resource.Id.astrotxtinfos);
            this.txtAstroLocation = this.View.FindViewById<TextView> (Resource.Id.satelliteaccuracy);


            RadioButton rbFocus = View.FindViewById<RadioButton> (Resource.Id.astro_1);
            rbFocus.Text = AppResources.FindAreaCursor;
            // CheckedChange fires on both check and uncheck, so only the button that becomes
            // checked stores the choice and refreshes the two text fields.
            rbFocus.CheckedChange += (s, e) => {
                if ((s as RadioButton).Checked) {
                    App.Settings.AstroCenter = (int)eAstroCenter.FocusCenter;
                    Coordinate coordinate = App.Settings.CursorLocation;
                    // When no cursor position is set, a hint is shown and the old sun and moon
                    // text is cleared, so no stale data stays on screen.
                    if (coordinate.IsOk) {
                        this.txtAstroLocation.Text = (Coordinatesystems.ToStringCoo (coordinate));
                        // The last argument is the local offset from UTC in hours, taken at the
                        // moment of the click; for example, a device at UTC+2 passes 2.0 with
                        // today's date.
                        this.txtAstroInfos.Text = (Astro.CalcSunMoon (coordinate.Latitude, coordinate.Longitude, System.DateTime.Today, (DateTime.Now - DateTime.UtcNow).TotalHours));
                    } else {
                        this.txtAstroLocation.Text = (AppResources.MessageSetCursor);
                        this.txtAstroInfos.Text = ("");
                    }
                }
            };
            RadioButton rbClient = View.FindViewById<RadioButton> (Resource.Id.astro_2);
            rbClient.Text = AppResources.FindAreaLocation;
            rbClient.CheckedChange += (s, e) => {
                if ((s as RadioButton).Checked) {
                    App.Settings.AstroCenter = (int)eAstroCenter.MyPostion;
                    // Same flow as the cursor button, but the point is the last position from the
                    // GPS helper, with a no-GPS hint when it is not valid.
                    Coordinate coordinate = App.GpsHelper.MyLocation.Location;
                    if (coordinate.IsOk) {
                        this.txtAstroLocation.Text = (Coordinatesystems.ToStringCoo (coordinate));
                        this.txtAstroInfos.Text = (Astro.CalcSunMoon (coordinate.Latitude, coordinate.Longitude, System.DateTime.Today, (DateTime.Now - DateTime.UtcNow).TotalHours));
                    } else {
                        this.txtAstroLocation.Text = (AppResources.TextNoGpsPosition);
                        this.txtAstroInfos.Text = ("");
                    }
                }
            };
            // Stored FocusCenter selects the map cursor and any other value selects the own position.
            // Setting Checked here fires the handlers above, so they must be attached first; that
            // is what fills both text fields.
            if (App.Settings.AstroCenter == (int)eAstroCenter.FocusCenter)
                rbFocus.Checked = true;
            else
                rbClient.Checked = true;
        }



    }

    /// <summary>
    /// Wetter Vorhersage
    /// </summary>
    public class WeatherListAdapter : BaseAdapter {
        protected Activity context;
        Weather weather;

		public WeatherListAdapter (Activity context, Weather weather) : base () {
			this.context = context;
			this.weather = weather;
		}

		/// <summary>
		/// Rows are built straight from the forecast list in GetView, so no item object is handed
		/// out here.
		/// </summary>
		public override Java.Lang.Object GetItem (int position) {
			return null;
		}

		public override long GetItemId (int position) {
			return position;
		}

		public override int Count {
			// One row per forecast; the forecast list must already exist when the adapter is
			// bound.
			get { return this.weather.forecasts.Count; }
		}

		public override View GetView (int position, View convertView, ViewGroup parent) {
			Weather.Forecast item = weather.forecasts [position];

			View view = convertView;
			// A recycled row is reused as it is, and only its text and icon are overwritten.
			if (view == null) {
				view = LayoutInflater.From(context).Inflate(Resource.Layout.weatherlistitem, parent, false);
			}

			view.FindViewById<TextView>(Resource.Id.weatherlistitemtext).Text = item.ToString();
            ImageButton btnImage = view.FindViewById<ImageButton> (Resource.Id.weatherlistitemimage);
            // The constructor does all the work at once, so creating the object is enough to fill
            // or start filling the icon.
            ImageDownloader task = new ImageDownloader (btnImage, item);

			return view;
		}


		class ImageDownloader {
			public ImageDownloader(ImageButton icon, Weather.Forecast forecast) {
				// On success the bytes are kept on the forecast, so binding the same row again
				// draws from memory; a failed download leaves the icon null and the next bind
				// tries again.
				Action<HelperWeb.DownloadResult> response = (result) => {
                    if (result.IsOk) {
                        forecast.icon = result.ResultAsBytes;

                        // The download callback may arrive off the UI thread, so setting the
                        // drawable is posted to the button's own thread.
                        icon.Post (() => {
                            icon.SetImageDrawable (HelperAndroid.DrawableFromBytes (forecast.icon));
                        });
                    }
				};

                if (forecast.icon != null)
                    icon.SetImageDrawable (HelperAndroid.DrawableFromBytes (forecast.icon));
                else
                    HelperWeb.DownloadAsync (forecast.iconname, HelperWeb.eWhat.bytes, response);
			}
		}
    }

    /// <summary>
    /// Liste der geteilten Positionen
    /// </summary>
    public class SharedLocationsAdapter : BaseAdapter<Waypoint> {
        protected Activity context;
        protected IList<Waypoint> locations;
        int visbuttontrueid;
        int visbuttonfalseid;

        public SharedLocationsAdapter (Activity context, List<Waypoint> locations) : base () {
            this.context = context;
            this.locations = locations;
            // The theme's button images for visible and hidden are resolved once here rather than
            // on every row.
            visbuttontrueid = HelperAndroid.StyleId (context.Theme, Resource.Attribute.visbuttontrue);
            visbuttonfalseid = HelperAndroid.StyleId (context.Theme, Resource.Attribute.visbuttonfalse);
        }

        public override Waypoint this [int position] {
            get {
                // An empty list yields null instead of an index error; positions past the end are
                // not checked.
                if (Count <= 0)
                    return null;
                return locations [position];
            }
        }

        public override long GetItemId (int position) {
            return position;
        }

        public override int Count {
            get { return locations.Count; }
        }

        public override View GetView (int position, View convertView, ViewGroup parent) {
            Waypoint item = this [position];

            View view = convertView;
            if (view == null) {
                view = LayoutInflater.From (context).Inflate (Resource.Layout.sharedlistitem, parent, false);
            }

            // A waypoint with Id 0 is shown with a "(new) " prefix.
            view.FindViewById<TextView> (Resource.Id.sharedlistitemname).Text = (item.Id == 0 ? "(new) " : "") + item.Name;
            view.FindViewById<TextView> (Resource.Id.sharedlistiteminfo).Text = item.DatetimeLocal.ToString () + "  " + item.Info;
            ImageButton btnVisible = view.FindViewById<ImageButton> (Resource.Id.sharedlistitemvisible);
            btnVisible.SetImageResource (item.Visible ? visbuttontrueid : visbuttonfalseid);
            // Tag is null only on a freshly inflated row, so the click handler is attached once
            // per view; the tag is then refreshed with the current position on every bind, so a
            // recycled button toggles the right waypoint.
            if (btnVisible.Tag == null)
                btnVisible.Click += vis_Click;
            btnVisible.Tag = position;
            return view;
        }

        /// <summary>
        /// Flips visibility, saves it at once, asks the map to rebuild its marks, and redraws the
        /// list so the button image matches.
        /// </summary>
        void vis_Click (object sender, EventArgs e) {
            ImageButton btn = (ImageButton)sender;
            int position = (int)btn.Tag;
            Waypoint wp = this [position];
            wp.Visible = !wp.Visible;
            AllMyData.SharedLocations.SaveMark (wp);
            MapPage.NeedMarksRecreate = true;
            this.NotifyDataSetChanged ();
        }
    }
}
