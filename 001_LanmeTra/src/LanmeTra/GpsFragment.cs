/*
 * Shows a live GPS readout: status, fix time, position, speed, course, altitude, accuracy and
 * satellite table. It also has a switch that turns GPS on or off and a button that uploads the
 * current location. OnResume subscribes to the location and status events of
 * App.GpsHelper.MyLocation and requests satellite text, and OnPause undoes both. Every event
 * simply calls Update, which redraws all fields from MyLocation. An upload result stores any new
 * record id in settings.
 */
using System;
using Android.OS;
using Android.Widget;
using LanraVia;
using LanraVia.Geo;
using System.Diagnostics;
using Android.Locations;
using Android.Hardware;
using Android.App;
using Android.Views;

namespace LanmeTra
{
	class GpsFragment : FragmentPvi
	{
		TextView txtGpsSat, txtGpsTime, txtGpsLocation, txtGpsSpeed, txtGpsCourse, txtGpsAltitude, txtGpsAccuracy, txtGpsStatus, txtGpsReport;
		Button btnGpsShare;
		object lockUpdate = new object();

		public GpsFragment() : base()
		{
			this.Name = "GPS";
			this.LayoutId = Resource.Layout.GpsFragment;
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			// Set up references to the widgets within the VU
			View.FindViewById<TextView>(Resource.Id.GpsSatExplText).Text = "Last upload\nof my location";

			txtGpsSat = View.FindViewById<TextView>(Resource.Id.GpsSatText);
			txtGpsTime = View.FindViewById<TextView>(Resource.Id.GpsTimeText);

			// Activate
			View.FindViewById<Switch>(Resource.Id.GpsActivateToggle).Text = LanraVia.Localization.AppResources.AppBarGpsActivate;
			// The share button is looked up again below into btnGpsShare, which Update enables
			// only when a valid fix exists.
			View.FindViewById<Button>(Resource.Id.GpsShareButton).Text = "Upload now";
			View.FindViewById<Button>(Resource.Id.GpsShareButton).Click += GpsReport_Click;
			// Checked is set before the CheckedChange handler is attached, so loading the saved
			// state does not trigger the handler.
			View.FindViewById<Switch>(Resource.Id.GpsActivateToggle).Checked = App.Settings.GpsActive;
			View.FindViewById<Switch>(Resource.Id.GpsActivateToggle).CheckedChange += Gps_CheckedChange;

			txtGpsStatus = View.FindViewById<TextView>(Resource.Id.GpsStatusText);
			txtGpsReport = View.FindViewById<TextView>(Resource.Id.GpsReportText);

			txtGpsLocation = View.FindViewById<TextView>(Resource.Id.GpsLocationText);
			txtGpsSpeed = View.FindViewById<TextView>(Resource.Id.GpsSpeedText);
			txtGpsCourse = View.FindViewById<TextView>(Resource.Id.GpsCourseText);
			txtGpsAltitude = View.FindViewById<TextView>(Resource.Id.GpsAltitudeText);
			txtGpsAccuracy = View.FindViewById<TextView>(Resource.Id.GpsAccuracyText);

			btnGpsShare = View.FindViewById<Button>(Resource.Id.GpsShareButton);
		}

		/// <summary>
		/// The upload result arrives through the am callback rather than the awaited value, and
		/// OnShareResult handles it.
		/// </summary>
		async void GpsReport_Click(object sender, EventArgs e)
		{
			Action<LanraVia.Live.Azure.AzureResult> am = (result) => { OnShareResult(result); };
			await App.GpsHelper.MyLocation.ShareClient.ShareMyLocation(App.Settings.ShareMyUID, App.GpsHelper.MyLocation.Location, am);
		}

		private void OnShareResult(LanraVia.Live.Azure.AzureResult result)
		{
			// A null NewRecordId keeps the existing id, so later uploads reuse the record created
			// first.
			if (result.NewRecordId != null) App.Settings.ShareMyUID = result.NewRecordId;
			// The text is written on the UI thread because the callback is not tied to it.
			Activity.RunOnUiThread(() => View.FindViewById<TextView>(Resource.Id.GpsReportText).Text = result.Status);
		}

		public override void OnPause()
		{
			base.OnPause();
			// Satellite reporting is stopped and the handlers are removed so Update no longer
			// touches the views while the fragment is paused.
			SatStatus(false);
			App.GpsHelper.MyLocation.OnNewLocation -= LocationHelper_OnNewLocation;
			App.GpsHelper.MyLocation.OnNewStatus -= LocationHelper_OnNewStatus;
		}

		public override void OnResume()
		{
			base.OnResume();
			App.GpsHelper.MyLocation.OnNewLocation += LocationHelper_OnNewLocation;
			App.GpsHelper.MyLocation.OnNewStatus += LocationHelper_OnNewStatus;
			// Update runs before satellite status is requested so the fields show the current
			// state right away.
			Update();
			SatStatus(true);
		}

		void Gps_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			// The handler reads the switch itself instead of the event args. It acts only when the
			// value differs from the saved setting.
			bool n = View.FindViewById<Switch>(Resource.Id.GpsActivateToggle).Checked;
			if (App.Settings.GpsActive != n)
			{
				App.Settings.GpsActive = n;
				// Setting GpsHelper.GpsActive starts or stops the location manager. If the GPS
				// provider is disabled, the manager stays off and SatStatus then does nothing.
				App.GpsHelper.GpsActive = n;
				SatStatus(n);
				Update();
			}
		}

		private void SatStatus(bool active)
		{
			Action<string> action;
			// The callback fires from GPS status events, so it writes the satellite table and fix
			// time on the UI thread.
			action = (string satstatus) => { Activity.RunOnUiThread(() => { txtGpsSat.Text = satstatus; txtGpsTime.Text = App.GpsHelper.MyLocation.Location.Datetime.ToLocalTime().ToString(); }); };
			App.GpsHelper.RequestSatStatus(active, action);
		}

		void LocationHelper_OnNewStatus(CurrentLocation.eStatus newstatus)
		{
			Update();
		}

		void LocationHelper_OnNewLocation(Coordinate newlocation)
		{
			Update();
		}

		private void Update()
		{
			string status;
			// The status text shows the current update interval. For example, with status Valid
			// and the values set in UpdateIntervall, the text is "Valid (2000ms/10m)".
			if (App.Settings.GpsActive) status = App.GpsHelper.MyLocation.Status.ToString() + " (" + App.GpsHelper.MIN_TIME_BW_UPDATES_MS + "ms/" + App.GpsHelper.MIN_DISTANCE_CHANGE_FOR_UPDATES + "m)";
			else status = "GPS is off";
			txtGpsStatus.Text = status;
			txtGpsReport.Text = App.GpsHelper.MyLocation.ShareClient.LastResult.Status;

			if (App.GpsHelper.MyLocation.IsOk)
			{
				Coordinate coo = App.GpsHelper.MyLocation.Location;
				txtGpsTime.Text = coo.Datetime.ToLocalTime().ToString();
				txtGpsLocation.Text = Coordinatesystems.ToStringCoo(coo);
				txtGpsSpeed.Text = Units.ToStringSpeed(coo.Speed, false, false);
				txtGpsCourse.Text = Units.ToStringCourse(coo.Course);
				txtGpsAltitude.Text = Units.ToStringAlt(coo.Altitude, false);
				// "0m" rounds to whole metres, so an accuracy of 12.6 shows as "13m".
				txtGpsAccuracy.Text = coo.HorizontalAccuracy.ToString("0m");
				btnGpsShare.Enabled = true;
			}
			else
			{
				// The chained assignment blanks every reading with "-", including time and
				// satellites. Disabling the button prevents an upload without a usable fix.
				txtGpsTime.Text =
				txtGpsSat.Text = txtGpsLocation.Text = txtGpsSpeed.Text = txtGpsCourse.Text = txtGpsAltitude.Text = txtGpsAccuracy.Text = "-";
				btnGpsShare.Enabled = false;
			}
		}
	}
}
