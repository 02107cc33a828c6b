/*
 * Shows the shared-location details of the waypoint in WpInfoPage.ThismarkEx and lets the user
 * fetch a fresh position. The update button calls AzureRestClient.UpdateLocation with a callback
 * that reports the status and, on success, redraws the form. The getupdate check box is stored as
 * the mark's ReadOnly flag when the fragment pauses or saves.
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
using LanraVia.Localization;
using LanraVia.Live;
using LanraVia.Live.Azure;

namespace LanmeTra
{
    class WpInfoSharedFragment : FragmentPvi
    {
        public WpInfoSharedFragment()
        {
            this.Name = AppResources.TextShared;
            this.LayoutId = Resource.Layout.FragmentInfoShared;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            this.View.FindViewById<Button>(Resource.Id.update).Click += UpdateSharedWp_Click;
        }

        async void UpdateSharedWp_Click(object sender, EventArgs e)
        {
            // The callback may run off the UI thread, so it posts its work to the activity. It
            // does nothing if the fragment has lost its activity or its view while the request
            // ran.
            var action = new Action<AzureResult>(result => 
                this.Activity?.RunOnUiThread(() =>
                    {
                        if (this.View == null)
                            return;
                        this.View.FindViewById<TextView>(Resource.Id.key).Text = result.Status;
                        // The form is reloaded only when the result is both Ok and Done; otherwise
                        // the status text stays on screen.
                        if (result.Ok && result.Done)
                            Mark2Form();
                    }
                    )
                );

            var azureapi = new AzureRestClient();
            await azureapi.UpdateLocation(WpInfoPage.ThismarkEx.Mark as Waypoint, action);
        }

        private Waypoint Thismark
        {
            get { return WpInfoPage.ThismarkEx.Mark as Waypoint; }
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
            this.View.FindViewById<CheckBox>(Resource.Id.getupdate).Checked = HelperX.IsFlagSet(Thismark.Flags, (int)EnumsConsts.eFlags.ReadOnly);
            // Lists the key from the mark's source, the time and age of the last position, and the
            // info text on separate lines.
            this.View.FindViewById<TextView>(Resource.Id.key).Text = HelperAzure.GetKey(Thismark.Source) + "\n" + string.Format(AppResources.TextLastPosition, this.Thismark.DatetimeLocal, Units.ToStringAge(this.Thismark.DatetimeLocal)) + "\n" + this.Thismark.Info;
        }

        internal void Form2Mark()
        {
            // Without a view there is no check box to read, so the flags stay unchanged.
            if (this.View != null)
            {
                var flag = Thismark.Flags;
                HelperX.FlagSet(ref flag, (int)EnumsConsts.eFlags.ReadOnly, this.View.FindViewById<CheckBox>(Resource.Id.getupdate).Checked);
                Thismark.Flags = flag;
            }
        }
    }
}
