/*
 * Shows the state of the active GPS tracklog and lets the user switch logging on or off, delete
 * the track or save it into the active database. OnActivityCreated fills in the labels and wires
 * the buttons once. OnResume and OnPause attach and detach the switch and new-trackpoint handlers,
 * so refreshes happen only while the fragment is visible. Every path ends in Update, which reads
 * the current online track and rewrites the name, summary and button states from it.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using LanraVia.Geo;
using LanraVia.Db;
using LanraVia.Localization;

namespace LanmeTra
{
    class TracklogFragment : FragmentPvi
    {
        public TracklogFragment()
        {
            this.LayoutId = Resource.Layout.pvi_tracklog;
            this.Name = "Tracklog";
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
			base.OnActivityCreated(savedInstanceState);

			var swi = this.View.FindViewById<Switch>(Resource.Id.pvi_tracklog_switch);
			swi.Text = AppResources.AppBarTracklogActivate;

			this.View.FindViewById<TextView>(Resource.Id.tracklog_textview_action).Text = AppResources.TextTrackSummary + "  ";
			this.View.FindViewById<Button>(Resource.Id.tracklog_button_delete).Click += TracklogDelete_Click;
			this.View.FindViewById<Button>(Resource.Id.tracklog_button_delete).Text = AppResources.AppBarDeleteButtonText;
			this.View.FindViewById<Button>(Resource.Id.tracklog_button_save).Click += TracklogSave_Click;
			this.View.FindViewById<Button>(Resource.Id.tracklog_button_save).Text = AppResources.AppBarSaveText;
			// The switch is set here, before OnResume attaches Tracklog_CheckedChange, so
			// restoring it from settings does not trigger the handler.
			swi.Checked = App.Settings.TracklogActive;
        }

        void Tracklog_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
			var swi = this.View.FindViewById<Switch>(Resource.Id.pvi_tracklog_switch);
			bool ischecked = swi.Checked;
			// Acts only when the switch differs from the saved setting, so a change event that
			// repeats the current state does nothing.
			if (App.Settings.TracklogActive != ischecked)
            {
                App.GpsHelper.MyLocation.TracklogActive = ischecked;

                this.Update();
            }
            
        }

		void TracklogDelete_Click(object sender, System.EventArgs e)
		{
			HelperAndroid.MessageBoxIfYes(AppResources.MessageClearActivelog, this.Activity,
				(s, ev) => {
					// Runs only after the user confirms; the toast and refresh happen only when at
					// least one track was removed.
					if (AllMyData.GpsOnlineLogs.DeleteOnlineTrack() > 0)
					{
						HelperAndroid.ShowToast("Active Tracklog was deleted.", this.Activity);
						Update();
					}
				});

		}

		void TracklogSave_Click(object sender, System.EventArgs e)
		{
			HelperAndroid.MessageBoxIfYes(string.Format(AppResources.MessageSaveActivelog, AllMyData.ActiveDb.Name), this.Activity,
				(s, ev) =>
				{
					// Builds a copy of the online track; a null copy means there is nothing to
					// save, and nothing further happens.
					var imark = new TrackEx(AllMyData.GpsOnlineLogs.GetOnlineTrack(), AllMyData.GpsOnlineLogs).Clone;
					if (imark != null)
					{
						imark.Viewmodel = AllMyData.ActiveDb;
						// EditMark returns the activity type used to edit the mark, or null, in
						// which case no screen is opened.
						var type = MarkInfo.EditMark(imark);
						if (type != null)
							this.StartActivity(new Intent(this.Activity, type));
					}
				});

		}

        public override void OnPause()
        {
            base.OnPause();
            this.View.FindViewById<Switch>(Resource.Id.pvi_tracklog_switch).CheckedChange -= Tracklog_CheckedChange;
            App.GpsHelper.MyLocation.OnNewTrackpointSaved -= LocationHelper_OnNewTrackpointSaved;
        }

        public override void OnResume()
        {
            base.OnResume();
            this.View.FindViewById<Switch>(Resource.Id.pvi_tracklog_switch).CheckedChange += Tracklog_CheckedChange;
            App.GpsHelper.MyLocation.OnNewTrackpointSaved += LocationHelper_OnNewTrackpointSaved;
            this.Update();
        }

        void LocationHelper_OnNewTrackpointSaved()
        {
            this.Update();
        }

        void Update()
        {
			// With no online track, the labels show a dash and both buttons are disabled, so
			// delete and save cannot act on a missing track.
			var online_track = AllMyData.GpsOnlineLogs.GetOnlineTrack(App.Settings.ShareMyID, false);
			if (online_track != null)
			{
				this.View.FindViewById<TextView>(Resource.Id.tracklog_textview_name).Text = online_track.Name;
				this.View.FindViewById<TextView>(Resource.Id.tracklog_textview_action).Text = AllMyData.GpsOnlineLogs.GetSummary(online_track);
				this.View.FindViewById<Button>(Resource.Id.tracklog_button_save).Enabled = true;
				this.View.FindViewById<Button>(Resource.Id.tracklog_button_delete).Enabled = true;
			}
			else
			{
				this.View.FindViewById<TextView>(Resource.Id.tracklog_textview_name).Text = "-";
				this.View.FindViewById<TextView>(Resource.Id.tracklog_textview_action).Text = "-";
				this.View.FindViewById<Button>(Resource.Id.tracklog_button_save).Enabled = false;
				this.View.FindViewById<Button>(Resource.Id.tracklog_button_delete).Enabled = false;
			}
        }
    }
}
