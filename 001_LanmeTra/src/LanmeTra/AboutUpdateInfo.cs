/*
 * Shows a dialog-style about screen whose one text area switches between the about text, the
 * release notes and the result of an online update check, each rendered as HTML. The static
 * OnlineUpdater runs the check and stores the check time in App.Settings unless the check ended in
 * error. AutoCheck uses that stored time to check again only after more than two days, and shows a
 * message only when a newer version is reported.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Support.V4.App;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Widget;
using LanraVia.Localization;

namespace LanmeTra
{
    [Activity(ExcludeFromRecents = true, Theme = "@android:style/Theme.Holo.Light.Dialog")]
    public class AboutUpdateInfo : FragmentActivity
    {
        
        private TextView _txtInfo;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.AboutUpgradeInfo);
            Title = AppResources.AboutQvmPageTitle;
            _txtInfo = FindViewById<TextView>(Resource.Id.about_update_info);
            // Lets links inside the HTML passed to SetText respond to taps.
            _txtInfo.MovementMethod = LinkMovementMethod.Instance;

            btnReleasenotes = FindViewById<Button>(Resource.Id.btn_release_nodes);
            btnReleasenotes.Click += btnReleasenotes_Click;
            btnReleasenotes.Text = "Release notes";

            btnUpdate = FindViewById<Button>(Resource.Id.btn_update);
            btnUpdate.Click += btnUpdate_Click;
            btnUpdate.Text = "Check Update";
            btnUpdate.Visibility = ViewStates.Visible;

            ShowAbout();
        }

        private void SetText(string text)
        {
            _txtInfo.TextFormatted = Html.FromHtml(text);
        }

        #region Member

        private void ShowAbout()
        {
            // The asset text is used as a format string: {0} receives App.NameVersion and {1} the
            // memory info.
            var info = HelperAndroid.StringFromAssetFile("qvma_about.txt");
            SetText(String.Format(info, App.NameVersion, HelperAndroid.MemoryInfo(this)));
        }
        
        private async void btnUpdate_Click(object sender, EventArgs e)
        {
            // The checking message is shown first, so the text area shows something while the
            // awaited check runs.
            SetText(AppResources.TextCheckUpdate);

            OnlineUpdate info = await OnlineUpdater();

            if (info != null)
                SetText(info.Html);
            
        }

        private void btnReleasenotes_Click(object sender, EventArgs e)
        {
            // Html.FromHtml treats plain newlines as spaces, so each one is turned into a line
            // break tag to keep the file's lines apart.
            SetText(
                HelperAndroid.StringFromAssetFile("qvma_changes.txt").Replace("\n", "<br>"));
        }

        private Button btnReleasenotes;
        private Button btnUpdate;

        #endregion

        #region static helper

        public async static Task<OnlineUpdate> OnlineUpdater()
        {
            var info = new OnlineUpdate("http://files.example/software/updates/update.xml", App.Version, "DrasaZa Mobile Android");
            await info.CheckUpdate();

            // An errored check leaves the last check time unchanged, so AutoCheck tries again on
            // its next call.
            if(info.Result != OnlineUpdate.eResult.Error)
                App.Settings.UpdateLastCheck = DateTime.Now;

            return info;
        }

        /// <summary>
        /// auto check online for update. show only message if a newer version exists
        /// </summary>
        async public static void AutoCheck()
        {
            if (App.Settings.UpdateAutoCheck)
            {
                TimeSpan delta = DateTime.Now - App.Settings.UpdateLastCheck;
                // Example: a last check three days ago gives TotalDays 3, so the check runs; a
                // check one day ago skips it.
                if (delta.TotalDays > 2)
                {
                    OnlineUpdate info = await OnlineUpdater();

                    if (info.Result == OnlineUpdate.eResult.NewVersion)
                    {
                        HelperAndroid.MessageBox(info.Html);
                    }
                }
            }
        }
        #endregion
    }
}
