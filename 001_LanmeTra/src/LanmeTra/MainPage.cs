/*
 * Start screen of the app. OnCreate applies the theme, inflates the layout and wires each button
 * to start another activity or open the help page. OnResume rebuilds the title and refreshes the
 * GPS, tracklog, database and location-sharing labels from App.Settings and AllMyData each time
 * the page comes back into view. Back asks for confirmation before stopping the app, and the
 * overflow menu maps its item ids to the settings, about and activation pages.
 */
using System;
using System.Diagnostics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Content;
using Android.App;
using Android.Net;
using Android.Runtime;
using LanraVia.Localization;

namespace LanmeTra
{
    [Activity(MainLauncher = false)]
    public class MainPage : Activity
    {
        /// <summary>
        /// Item ids passed to menu.Add in OnCreateOptionsMenu and matched in OnOptionsItemSelected;
        /// each must be distinct within the menu.
        /// </summary>
        const int menu_main_settings = 1001;
        const int menu_main_releasenotes = 1002;
        const int menu_main_about = 1003;
        const int menu_main_activate = 1004;

        /// <summary>
        /// The bare activity title, captured once in OnCreate. OnResume builds the shown title from
        /// it, so the expiry text is not appended again on every resume.
        /// </summary>
        string appname;

        // ##################################################################################################
        protected override void OnCreate(Bundle bundle)
        {
            Debugger.Log(1, "MainPage", "----> OnCreate");
            base.OnCreate(bundle);
            // Read before anything changes Title, so it holds only the label the activity started
            // with.
            appname = this.Title;
            // The theme is set before SetContentView, so the views inflated from the layout take
            // the light or dark style.
            this.SetTheme(App.Settings.LightTheme ? Resource.Style.ThemeLight : Resource.Style.ThemeDark);
            Debugger.Log(1, "MainPage.OnCreate", "ok");

            // Set our view from the "main" layout resource
            this.SetContentView(Resource.Layout.main);

            // button QVM Map
            Button b = FindViewById<Button>(Resource.Id.main_button_map);
            b.Text = AppResources.MapPageTitle;
            // Each button starts its target activity by type; MainPage stays on the back stack
            // underneath it.
            b.Click += delegate { StartActivity(typeof(MapPage)); };

            // button GPS
            Button btn = FindViewById<Button>(Resource.Id.main_button_gps);
            // The GPS and RSS buttons keep the text from the layout; only the other buttons get
            // localized text here.
            btn.Click += delegate { StartActivity(typeof(GpsPage)); };

            // button list
            Button b_dblist = FindViewById<Button>(Resource.Id.main_button_list);
            b_dblist.Text = AppResources.DatabaseText;
            b_dblist.Click += delegate { StartActivity(typeof(DatabasePage)); };

            // button find
            Button b_find = FindViewById<Button>(Resource.Id.main_button_find);
            b_find.Text = AppResources.TextFind;
            b_find.Click += delegate { StartActivity(typeof(FindPage)); };


            // button RSS
            Button btnLive = FindViewById<Button>(Resource.Id.main_button_rss);
            btnLive.Click += delegate { StartActivity(typeof(LivePage)); };

            // button HELP
            Button btnHelp = FindViewById<Button>(Resource.Id.main_button_help);
            btnHelp.Text = AppResources.HelpPageTitle;
            btnHelp.Click += delegate 
            {
                // An ACTION_VIEW intent on an http URI lets the system choose an app, normally a
                // browser, to show the help page; no result is awaited.
                Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse("http://help.example"));
                StartActivity(intent);
            };
        }
            // ##################################################################################################
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        // ##################################################################################################
        protected override void OnStart()
        {
            base.OnStart();
        }

        // ##################################################################################################
        protected override void OnRestart()
        {
            base.OnRestart();
        }

        // ##################################################################################################
        protected override void OnResume()
        {
            base.OnResume();
            // Rebuilt on every resume so the activation status in the title is current after
            // returning from the activation page.
            this.Title = appname + App.UserActivation.TitleExpire;
            TextView txtGpsStatus = FindViewById<TextView>(Resource.Id.main_gps_status);
            // Green means on and red means off; the tracklog label below uses the same colors.
            txtGpsStatus.SetTextColor(App.Settings.GpsActive ? Color.Green : Color.Red);
            txtGpsStatus.Text = App.Settings.GpsActive ? AppResources.TextOn : AppResources.TextOff;

            TextView txtGpsTracklogStatus = FindViewById<TextView>(Resource.Id.main_gps_tracklog_status);
            txtGpsTracklogStatus.SetTextColor(App.Settings.TracklogActive ? Color.Green : Color.Red);
            txtGpsTracklogStatus.Text = App.Settings.TracklogActive ? AppResources.TextOn : AppResources.TextOff;


            TextView txtSelectedDb = this.FindViewById<TextView>(Resource.Id.main_selected_database);
            txtSelectedDb.SetTextColor(Color.Blue);
            // Shows AllMyData.ActiveDb, whereas DatabasePage titles its pages with
            // AllMyData.SelectedDb.
            txtSelectedDb.Text = AllMyData.ActiveDb.Name; /// name of selected database!!

            TextView txtSharePosition = FindViewById<TextView>(Resource.Id.main_share_status);
            txtSharePosition.SetTextColor(App.Settings.ShareMyLocation  ? Color.Orange : Color.Gray);
            // The interval is shown in whole minutes using integer division: 300 seconds gives "5
            // min", 90 gives "1 min" and 59 gives "0 min".
            txtSharePosition.Text = (App.Settings.ShareMyLocation ? AppResources.TextOn : AppResources.TextOff) +
                    string.Format(" {0} min", App.Settings.ShareIntervallSeconds / 60);
        }

        // ##################################################################################################
        protected override void OnPause()
        {
            base.OnPause();
        }

        // ##################################################################################################
        protected override void OnStop()
        {
            base.OnStop();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        // ##################################################################################################
        public override void OnBackPressed()
        {
            // Only a confirmed dialog stops the app and then finishes the page through the base
            // handler; declining leaves MainPage open. App.StopQvm runs before the activity
            // finishes.
            HelperAndroid.MessageBoxIfYes(AppResources.MessageCloseQvm, this, (s, ev) =>
                 {
                     App.StopQvm();
                     base.OnBackPressed();
                 });
        }

        //---------------------------------------------------------------------------------------------------
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Every item uses ShowAsAction.Never, so they appear only in the overflow menu and
            // never in the action bar.
            Android.Views.IMenuItem itm1 = menu.Add(0, menu_main_settings, 0, AppResources.MainSettingsPageTitle);
            itm1.SetShowAsAction(ShowAsAction.Never);

            Android.Views.IMenuItem itm3 = menu.Add(0, menu_main_about, 0, AppResources.AboutQvmPageTitle);
            itm3.SetShowAsAction(ShowAsAction.Never);

            Android.Views.IMenuItem itm4 = menu.Add(0, menu_main_activate, 0, AppResources.ActivateAppTitle);
            itm4.SetShowAsAction(ShowAsAction.Never);

            return base.OnCreateOptionsMenu(menu);
        }

        //---------------------------------------------------------------------------------------------------
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Each handled id starts its page and returns true to consume the click.
            switch (item.ItemId)
            {
                case menu_main_settings:
                    StartActivity(typeof(MainSettingsPage));
                    return true;
                case menu_main_about:
                    StartActivity(typeof(AboutUpdateInfo));
                    return true;
                case menu_main_activate:
                    StartActivity(typeof(ActivatePage));
                    return true; 
                default:
                    // Ids not handled here go to the base implementation.
                    return base.OnOptionsItemSelected(item);
            }
        }
    }
}
