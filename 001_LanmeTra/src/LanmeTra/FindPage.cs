/*
 * Hosts a swipeable search page with three fragments (address, database, online) and sends the
 * shared result-menu commands to whichever tab is showing. OnCreate sets the layout ids and
 * fragment list before calling the base, then tracks the selected tab in lasttab and saves it to
 * settings. The static Results array is indexed by that tab position. OnOptionsItemSelected and
 * Busy both reach the current tab's entry through lasttab.
 */
using System;
using Android.OS;
using Android.App;
using LanraVia.Localization;
using Android.Views;
using Android.Graphics;
using Android.Content;

namespace LanmeTra
{
    [Activity(MainLauncher = false)]
    public class FindPage : PivotControl
    {
        /// <summary>
        /// Rebuilt empty on every OnCreate, so entries filled for an earlier instance are dropped.
        /// The entry at lasttab must be set before a result menu item is chosen or Busy runs.
        /// </summary>
        internal static ProcessResults[] Results; // for each fragment
        /// <summary>
        /// Stays 0 until a PageSelected event arrives.
        /// </summary>
        int lasttab;
        IMenuItem mi2, mi3, mi4;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Results = new ProcessResults[4];
            LayoutId = Resource.Layout.SwipeViewLayout;
            PagerContainerId = Resource.Id.viewpager;
            IndicatorContainerId = Resource.Id.viewindicator;
            FragmentsPvi = new FragmentPvi[] { new FindAddressFragment(), new FindDbFragment(), new FindOnlineFragment() };
            // The layout ids and the fragment list are assigned before base.OnCreate, so they are
            // in place when it runs.
            base.OnCreate(savedInstanceState);
            Title += App.UserActivation.TitleExpire + " - " + AppResources.TextFind;

            // Saving the position to settings lets the next FindPage reopen on the same tab
            // through the CurrentItem assignment below.
            Indicator.PageSelected += delegate(object sender, CtlSwipeView.PageSelectedEventArgs args)
            {
                lasttab = args.Position;
                App.Settings.FindSearchTab = args.Position;
            };

            Indicator.CurrentItem = App.Settings.FindSearchTab;

        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // mi3 and mi4 are kept in fields because Busy enables and disables them. Busy
            // therefore needs this menu to have been built first.
            mi2 = menu.Add(0, ProcessResults.menu_result_info, 0, "Info and Save");
            mi2.SetShowAsAction(ShowAsAction.Always);
            mi2.SetIcon(HelperAndroid.StyleId(Theme, Resource.Attribute.info));
            mi3 = menu.Add(0, ProcessResults.menu_result_show, 0, AppResources.AppBarShowInMap);
            mi3.SetShowAsAction(ShowAsAction.Always);
            mi3.SetIcon(HelperAndroid.StyleId(Theme, Resource.Attribute.showmap));
            mi4 = menu.Add(0, ProcessResults.menu_result_navi, 0, AppResources.NaviTextDest);
            mi4.SetShowAsAction(ShowAsAction.Always);
            mi4.SetIcon(HelperAndroid.StyleId(Theme, Resource.Attribute.tonavi));

            IMenuItem mi7 = menu.Add(0, ProcessResults.menu_result_showall, 0, String.Format(AppResources.MenuShowAllMap, ""));
            mi7.SetShowAsAction(ShowAsAction.Never);
            IMenuItem mi6 = menu.Add(0, ProcessResults.menu_find_options, 0, AppResources.FindOptions);
            mi6.SetShowAsAction(ShowAsAction.Never);
            return base.OnCreateOptionsMenu(menu);
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Item ids menu_result_info to menu_result_showall are passed to the results of the
            // current tab; the base still handles them afterwards.
            if (item.ItemId < 10000) Results[lasttab].OnOptionsItemSelected(item.ItemId);
            return base.OnOptionsItemSelected(item);
        }
        internal void Busy(bool busy)
        {
            // Marshalled to the UI thread so Busy can be called from a background task. While
            // busy, map and navigation are disabled and the current tab's results are told to show
            // the same state.
            RunOnUiThread(() =>
            {
                mi3.SetEnabled(!busy);
                mi4.SetEnabled(!busy);
                SetProgressBarIndeterminateVisibility(busy);
                Results[lasttab].Busy(busy);
            });

        }

    }

}
