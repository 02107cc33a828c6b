/*
 * Runs the "Live" activity with two swipe pages: one for sharing the own position and one for the
 * positions others share. ShareFragment binds its input fields straight to App.Settings and sends
 * the current location on demand, keeping the record id the server returns. SharedFragment keeps
 * an in-memory list of shared waypoints from AllMyData.SharedLocations, fetches new shares for a
 * key, and updates known ones. All results come back through callbacks that are moved onto the UI
 * thread before they touch views. Stored changes set MapPage.NeedMarksRecreate so the map redraws
 * its marks.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

using System;
using static LanraVia.WeatherOnline;
using LanraVia.Live;
using System.Collections.Generic;
using LanraVia.Db;
using LanraVia.Live.Azure;
using LanraVia.Geo;
using LanraVia.Localization;


namespace LanmeTra
{
    /// <summary>
    /// Abteilung "Live"
    /// </summary>
    [Activity(MainLauncher = false)]
    public class LivePage : PivotControl {
		/// <summary>
		/// Static so the last open tab survives the activity being closed and opened again within
		/// the same process.
		/// </summary>
		internal static int lasttab = 0;

		public LivePage() {
		}

		protected override void OnCreate (Bundle savedInstanceState)
		{
            LayoutId = Resource.Layout.LivePage;
            PagerContainerId = Resource.Id.pager_container;
            IndicatorContainerId = Resource.Id.viewpagerindicator_container;
            // Layout ids and the two pages are assigned before base.OnCreate; Indicator is only
            // used after that call.
            FragmentsPvi = new FragmentPvi[] {new ShareFragment(), new SharedFragment()};

			base.OnCreate (savedInstanceState);

			this.Title += App.UserActivation.TitleExpire + " - Live";

            // The saved tab is restored before the handler is attached, so the restore itself does
            // not go through it.
            Indicator.CurrentItem = lasttab;
            Indicator.PageSelected += (object sender, CtlSwipeView.PageSelectedEventArgs args) => {
                lasttab = args.Position;
            };

		}

		class LiveFragment : FragmentPvi {
			public LiveFragment () {
				Name = "Live";
				LayoutId = Resource.Layout.Fragment ;
			}
		}
		class SendFragment : FragmentPvi {
			public SendFragment () {
                Name = AppResources.TextSend;
                LayoutId = Resource.Layout.home;
			}
		}
	}

    /// <summary>
    /// Abbil. "Senden"
    /// </summary>
    class ShareFragment : FragmentPvi {
        public ShareFragment () {
            Name = AppResources.TextShare;
            LayoutId = Resource.Layout.ShareFragment;
        }

        public override void OnActivityCreated (Bundle savedInstanceState)
        {
            base.OnActivityCreated (savedInstanceState);

            Android.Widget.Switch txtonoff = this.View.FindViewById<Android.Widget.Switch> (Resource.Id.shareonoff);
            txtonoff.Text = AppResources.ShareMyLocation;
            txtonoff.Checked = App.Settings.ShareMyLocation;
            txtonoff.CheckedChange += (sender, args) => {
                App.Settings.ShareMyLocation = txtonoff.Checked;
            };
            EditText txtinterval = this.View.FindViewById<EditText> (Resource.Id.sharetxtintervall);
            // The interval is stored in seconds and edited in whole minutes; 300 shows as "5", and
            // 90 shows as "1" because integer division drops the rest.
            txtinterval.Text = (App.Settings.ShareIntervallSeconds / 60).ToString ();
            txtinterval.TextChanged += (sender, args) => {
                int val = 0;
                // Written on every keystroke; text that does not parse, such as an empty field,
                // leaves the stored interval unchanged, while "5" stores 300.
                if (int.TryParse (txtinterval.Text, out val)) App.Settings.ShareIntervallSeconds = val * 60;
            };
            EditText txtname = this.View.FindViewById<EditText> (Resource.Id.sharetxtname);
            txtname.Text = App.Settings.ShareMyID;
            txtname.TextChanged += (sender, args) => {
                // Blank input is ignored, so clearing the field keeps the last non-blank name
                // stored.
                if (!string.IsNullOrWhiteSpace (txtname.Text)) App.Settings.ShareMyID = txtname.Text;
            };
            EditText txtshared = this.View.FindViewById<EditText> (Resource.Id.sharetxtshared);
            txtshared.Text = App.Settings.SharedKeys;
            txtshared.TextChanged += (sender, args) => {
                // Only text that passes the key-list check is stored, so partial input typed
                // between two valid lists is not saved.
                if (HelperAzure.IsProperKeyList (txtshared.Text)) App.Settings.SharedKeys = txtshared.Text;
            };
            this.View.FindViewById<TextView> (Resource.Id.shareintervall).Text = AppResources.ShareIntervall;
            this.View.FindViewById<TextView> (Resource.Id.sharemyname).Text = AppResources.ShareMyName;
            this.View.FindViewById<TextView> (Resource.Id.sharewithkeys).Text = AppResources.ShareWithKeys;

            var btn = this.View.FindViewById<Button> (Resource.Id.sharebutton1);
            btn.Click += ShareNow_Click;
            btn.Text = AppResources.ShareNow;

        }

        public override void OnResume ()
        {
            base.OnResume ();
            Update ();
        }

        void Update ()
        {
            // Shows the status of the last share call together with the record id used for
            // sharing.
            this.View.FindViewById<TextView> (Resource.Id.shareinfo).Text = App.GpsHelper.MyLocation.ShareClient.LastResult.Status + "\n" + App.Settings.ShareMyUID;
        }
        private async void ShareNow_Click (object sender, EventArgs e)
        {
            // The keys sent are taken from the text field as it stands, not from the stored
            // setting, so text that failed the key-list check is still sent.
            var result = await App.GpsHelper.MyLocation.ShareClient.ShareMyLocation (App.Settings.ShareMyUID, App.GpsHelper.MyLocation.Location, App.Settings.ShareMyID, this.View.FindViewById<EditText> (Resource.Id.sharetxtshared).Text, OnShareResult, null);
        }

        void OnShareResult (AzureResult result)
        {
            // When the server returns a new record id, it replaces ShareMyUID, so later shares
            // pass that id.
            if (result.NewRecordId != null) {
                App.Settings.ShareMyUID = result.NewRecordId;
            }
            // The callback can run after the fragment has left its activity or lost its view; both
            // null checks skip the refresh then.
            this.Activity?.RunOnUiThread (() => { if (this.View != null) Update (); });
        }

    }
    /// <summary>
    /// Gibt die letzte Koordinaten der Freunde
    /// </summary>
    class SharedFragment : FragmentPvi {
        public SharedFragment () {
            Name = AppResources.TextShared;
            LayoutId = Resource.Layout.SharedFragment;
        }

        /// <summary>
        /// Created on the first button click and then shared by the update and the get handlers.
        /// </summary>
        AzureRestClient _sharedClient;
        ListView lstShared;
        SharedLocationsAdapter adpShared;
        List<Waypoint> sharedwps;
        TextView txtSharedResult;

        public override void OnActivityCreated (Bundle savedInstanceState)
        {
            base.OnActivityCreated (savedInstanceState);
            this.View.FindViewById<TextView> (Resource.Id.sharedtxtHint1).Text = AppResources.SharedHint1;
            this.View.FindViewById<TextView> (Resource.Id.sharedtxtFollow).Text = AppResources.SharedFollow;

            var btn = this.View.FindViewById<Button> (Resource.Id.sharedButtonUpdate);
            btn.Click += SharedUpdate_Click;
            btn.Text = AppResources.TextUpdate;
            btn = this.View.FindViewById<Button> (Resource.Id.sharedbutton1);
            btn.Click += SharedGet_Click;
            btn.Text = AppResources.SharedGet;
            EditText txtkey = this.View.FindViewById<EditText> (Resource.Id.sharedTxtKey);
            txtkey.Text = App.Settings.ShareMyKey;
            txtkey.TextChanged += (sender, args) => {
                if (LanraVia.Live.Azure.HelperAzure.IsProperKey (txtkey.Text)) App.Settings.ShareMyKey = txtkey.Text;
            };

            txtSharedResult = this.View.FindViewById<TextView> (Resource.Id.sharedtxtresult);
            lstShared = this.View.FindViewById<ListView> (Resource.Id.sharedlist);

            // Rows are not selectable; the only row action is the visibility button in the
            // adapter.
            lstShared.ChoiceMode = ChoiceMode.None;
        }

        public override void OnResume ()
        {
            base.OnResume ();
            Update ();
        }

        void Update ()
        {
            // The list is loaded from storage only once; later calls rebuild the adapter over the
            // same list; the get handler and a saved update replace it.
            if (sharedwps == null) sharedwps = new List<Waypoint> (AllMyData.SharedLocations.SharedWaypoints ());
            adpShared = new SharedLocationsAdapter (Activity, sharedwps);
            lstShared.Adapter = adpShared;
        }

        async void SharedUpdate_Click (object sender, EventArgs e)
        {
            if (this._sharedClient == null) this._sharedClient = new AzureRestClient ();
            // Walks the stored waypoints one at a time, awaiting each request before starting the
            // next, and shows which one is being checked.
            foreach (var wp in AllMyData.SharedLocations.SharedWaypoints ()) {
                // Each callback captures the waypoint of its own iteration, so a successful result
                // saves that waypoint.
                Action<AzureResult> hndl = (result) => {
                    this.Activity?.RunOnUiThread (() => { 
                        txtSharedResult.Text = result.Status;
                        // Only a result that is both Ok and Done saves anything.
                        if (result.Ok && result.Done) {
                            AllMyData.SharedLocations.SaveWaypoint (wp);
                            // The list shows its own copies, so it is read again with the saved update.
                            sharedwps = null;
                            Update ();
                            MapPage.NeedMarksRecreate = true;
                        }
                    });
                };
                txtSharedResult.Text = "Checking "+ wp.Name + "...";
                await _sharedClient.UpdateLocation (wp, hndl);
            }
            txtSharedResult.Text = "Done";
        }

        async void SharedGet_Click (object sender, EventArgs e)
        {
            string key = this.View.FindViewById<EditText> (Resource.Id.sharedTxtKey).Text;
            // An invalid key shows a hint and sends no request.
            if (!LanraVia.Live.Azure.HelperAzure.IsProperKey (key)) {
                HelperAndroid.ShowToast (AppResources.ShareKeyHint, this.Activity);
                return;
            }
            Action<AzureResult> hndl = (result) => {
                 this.Activity?.RunOnUiThread (() => { 
                    txtSharedResult.Text = result.Status;
                     if(result.Ok && result.Done) {
                    // The list is read fresh from storage before merging, so matching is done
                    // against the saved waypoints, not against older in-memory copies.
                    this.sharedwps = new List<Waypoint> (AllMyData.SharedLocations.SharedWaypoints ());
                    foreach (var record in result.Locations) {
                        bool newone = true;
                        // A waypoint's Source joins the record id and the key, for example "17,"
                        // followed by the key, so the same record reached through two keys gives
                        // two different waypoints.
                        string uid = record.Id + "," + key;
                        for (int i = 0; i < this.sharedwps.Count; i++) {
                            if (this.sharedwps [i].Source == uid) {
                                // A known record updates its waypoint in place and saves it, then
                                // the search stops at the first match.
                                HelperAzure.UpdateWpFromRecord (sharedwps [i], record);

                                AllMyData.SharedLocations.SaveWaypoint (this.sharedwps [i]);
                                MapPage.NeedMarksRecreate = true;
                                newone = false;
                                break;
                            }
                        }
                        // Records with no match are built as new waypoints in the shared category
                        // and added to the in-memory list; unlike matches, they are not saved
                        // here.
                        if (newone) {
                            Waypoint wp = HelperAzure.RecordToWp (record, key, AllMyData.SharedLocations.GetOrCreateCategorieId (AppResources.TextShared, LanraVia.Db.EnumsConsts.eDatatypes.Route));

                            this.sharedwps.Add (wp);
                        }
                    }
                    // sharedwps is not null at this point, so Update binds this merged list
                    // instead of reading storage again.
                    this.Update ();
                    }
                });
            };
            if (_sharedClient == null) _sharedClient = new AzureRestClient ();
            txtSharedResult.Text = "Checking new shares...";
            await _sharedClient.GetAllShared (key, false, hndl);
        }

    }
}
