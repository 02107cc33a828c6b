/*
 * Launcher activity: on resume it initializes the app, stores its title as App.Name, runs the
 * update auto-check and starts MainPage. NoHistory keeps it off the back stack, so back from
 * MainPage does not return here.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;

using LanraVia.Localization;

using OsmSharp.Android.UI;

using OsmSharp.Math.Geo;
using OsmSharp.Collections.Tags;


namespace LanmeTra
{
	[Activity (Theme="@style/Theme.SplashQVM", MainLauncher = true, NoHistory = true)]			
	public class SplashActivity : Activity
	{
      protected override void OnResume()
      {
          base.OnResume();

          Point ps = new Point();
          this.WindowManager.DefaultDisplay.GetSize(ps);

          App.InitQvm();
          App.Name = this.Title;

          AboutUpdateInfo.AutoCheck();

          StartActivity(typeof(MainPage));
      }

	}
}
