/*
 * Gives the base fragment the compass layout resource and localized name; the compass view adds no
 * behaviour of its own.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using LanraVia.Geo;
using LanraVia.Localization;

namespace LanmeTra
{
    class CompassFragment : FragmentPvi
    {
        public CompassFragment()
        {
            this.LayoutId = Resource.Layout.pvi_compass;
            this.Name = AppResources.TextCompass;
        }
    }
}
