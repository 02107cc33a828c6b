/*
 * Swipeable GPS page with four tabs: GPS readout, track log, astro and weather. The static lasttab
 * remembers the chosen tab only for the life of the process and is not saved to settings. The page
 * reopens on that tab.
 */
using Android.OS;
using Android.App;
using LanraVia.Localization;
using Android.Views;
using Android.Content;

namespace LanmeTra
{
    [Activity(MainLauncher = false)]
    public class GpsPage : PivotControl
    {
        internal static int lasttab;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            LayoutId = Resource.Layout.SwipeViewLayout;
            PagerContainerId = Resource.Id.viewpager;
            IndicatorContainerId = Resource.Id.viewindicator;
            FragmentsPvi = new FragmentPvi[] { new GpsFragment(), new TracklogFragment(), new AstroFragment(), new WeatherFragment() };
            base.OnCreate(savedInstanceState);
            Title += App.UserActivation.TitleExpire + " - " + "GPS";

            // CurrentItem is set before the PageSelected handler is attached.
            Indicator.CurrentItem = lasttab;
            Indicator.PageSelected += delegate(object sender, CtlSwipeView.PageSelectedEventArgs args)
            {
                lasttab = args.Position;
            };
        }
    }
}
