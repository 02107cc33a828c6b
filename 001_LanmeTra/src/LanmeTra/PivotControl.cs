/*
 * Base activity for editing one mark across swipeable tabs. A subclass sets LayoutId,
 * PagerContainerId, IndicatorContainerId and FragmentsPvi before calling base.OnCreate, which
 * connects the fragments to a ViewPager and a tab indicator. InitMarksInfo supplies the mark,
 * extends the title and turns on the menu actions. The save, show and navigate actions first call
 * Save on every fragment, so form contents reach the mark, and then call the SaveChanges override
 * before acting.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using CtlSwipeView;
using OsmSharp.Tools.Math.Geo;
using OsmSharp.UI.Map;
using LanraVia;
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Localization;
using Android.Content.Res;
using Android.Content.PM;

namespace LanmeTra
{
    public class PivotControl : FragmentActivity
    {
        /// <summary>
        /// Item ids for the options menu; OnOptionsItemSelected dispatches on them.
        /// </summary>
        private const int menu_save = 1020;
        private const int menu_show = 1021;
        private const int menu_navi = 1022;
        private const int menu_delete = 1023;

        internal TabPageIndicator Indicator;
        internal FragmentAdapterPvi Adapter;
        private ViewPager _pager;
        /// <summary>
        /// The mark being edited. Fragments read it through their activity, so it must be set by
        /// InitMarksInfo before they are created.
        /// </summary>
        internal IMarkEx _thismarkex;

        /// <summary>
        /// The four mark actions are added to the menu only after InitMarksInfo has run.
        /// </summary>
        bool markbuttons;

        public int LayoutId { private get; set; }
        public int PagerContainerId { private get; set; }
        public int IndicatorContainerId { private get; set; }
        internal FragmentPvi[] FragmentsPvi { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The theme is set before base.OnCreate so that it applies to the views created
            // afterwards.
            this.SetTheme(App.Settings.LightTheme ? Resource.Style.Theme_Qvm_light_NoActionBar : Resource.Style.Theme_Qvm_dark_NoActionBar);

            base.OnCreate(savedInstanceState);

            // The window feature is requested before SetContentView, as Android requires.
            this.RequestWindowFeature(WindowFeatures.IndeterminateProgress);
            this.Window.SetSoftInputMode(SoftInput.AdjustPan | SoftInput.StateHidden);

            if (this.ActionBar != null)
            {
                this.ActionBar.SetHomeButtonEnabled(true);
                this.ActionBar.SetDisplayHomeAsUpEnabled(true);
            }

            // The layout and container ids come from the subclass; if they are unset, the
            // FindViewById calls below return no view.
            this.SetContentView(LayoutId);
            Adapter = new FragmentAdapterPvi(this.SupportFragmentManager);
            Adapter.FragmentsPvi = FragmentsPvi;
            this._pager = this.FindViewById<ViewPager>(PagerContainerId);
            this._pager.Adapter = this.Adapter;
            this.Indicator = this.FindViewById<TabPageIndicator>(IndicatorContainerId);
            this.Indicator.SetViewPager(this._pager);
            this.Indicator.PageSelected += (object sender, PageSelectedEventArgs args) =>
            {
                var expire = App.UserActivation.TitleExpire;

                // Tells the newly shown fragment that it became the current page.
                var item0 = (FragmentPvi)this.Adapter.GetItem(args.Position);
                item0.OnActivated();
            };
        }

        protected override void OnResume()
        {
            base.OnResume();
            this.SetProgressBarIndeterminateVisibility(false);
        }

        public virtual bool SaveChanges()
        { return false; }

        internal void InitMarksInfo(IMarkEx thismarkex)
        {
            this._thismarkex = thismarkex;
            this.markbuttons = true;

            // Id 0 marks a mark that has not been stored yet, so the title shows the new-item text
            // instead of a name.
            if (_thismarkex.Mark.Id == 0)
                this.Title += App.UserActivation.TitleExpire + " - " + AppResources.AppBarNewText;
            else
                this.Title += App.UserActivation.TitleExpire + " - " + _thismarkex.Mark.Name;
            
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (markbuttons)
            {
                var item_1 = menu.Add(0, menu_save, 0, AppResources.SaveAndExit);
                item_1.SetShowAsAction(ShowAsAction.Always);
                item_1.SetIcon(HelperAndroid.StyleId(this.Theme, 2130772000));

                var item5 = menu.Add(0, menu_delete, 0, AppResources.AppBarDeleteButtonText);
                item5.SetShowAsAction(ShowAsAction.Always);
                item5.SetIcon(HelperAndroid.StyleId(this.Theme, 2130772004));

                var item2 = menu.Add(0, menu_show, 0, AppResources.AppBarShowInMap);
                item2.SetShowAsAction(ShowAsAction.Always);
                item2.SetIcon(HelperAndroid.StyleId(this.Theme, 2130772005));

                var item3 = menu.Add(0, menu_navi, 0, AppResources.NaviTextDest);
                item3.SetShowAsAction(ShowAsAction.Always);
                item3.SetIcon(HelperAndroid.StyleId(this.Theme, 2130772006));
            }

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Saving every fragment first copies all tabs, including ones not on screen, into
                // the mark before SaveChanges and Finish.
                case menu_save:
                    foreach (var item1 in FragmentsPvi)
                        item1.Save();
                    this.SaveChanges();
                    this.Finish();
                    return true;
                case menu_show:
                    foreach (var item1 in FragmentsPvi)
                        item1.Save();
                    if (item.ItemId == menu_show)
                        _thismarkex.Mark.Visible = true;
                    this.SaveChanges();
                    // After saving, the map opens on the area computed for this mark; the mark was
                    // made visible first.
                    var area = _thismarkex.Viewmodel.GetArea(_thismarkex.Mark);
                    MapPage.Show(this.BaseContext, area, true);
                    return true;
                case menu_delete:
                    // Only stored marks (Id above 0) can be deleted; for a new mark the action
                    // does nothing.
                    if (_thismarkex.Mark.Id > 0)
                    {
                        var title = string.Format(AppResources.MessageDeleteItems, _thismarkex.Mark.Name);
                        HelperAndroid.MessageBoxIfYes(title, this, (s, ev) =>
                            {
                                // A route waypoint is removed through its parent route and the map
                                // rebuilds its marks. Any other mark type is deleted through its
                                // view model and the map checks for deletions.
                                if (_thismarkex.Datatype == EnumsConsts.eDatatypes.RWp)
                                {
                                    ((_thismarkex) as RouteWaypointEx).ParentRoute.DeleteRouteWp((RouteWaypoint)(_thismarkex.Mark));
                                    MapPage.NeedMarksRecreate = true;
                                }
                                else
                                {
                                    MapPage.NeedDeleteCheck = true;
                                    _thismarkex.Viewmodel.DeleteItem(_thismarkex.Mark);
                                }
                                this.Finish();
                            });
                    }
                    return true;
                case menu_navi:
                    foreach (var item1 in FragmentsPvi)
                        item1.Save();
                    this.SaveChanges();

                    // Starts navigation with a route built from this mark, its view model and the
                    // saved navigation options.
                    NaviStarter.Goto(this, new RouteEx(_thismarkex.Mark, _thismarkex.Viewmodel, App.Settings.NaviOptions), true);
                    return true;
                // The Up button closes the page without the explicit save of the menu actions.
                case global::Android.Resource.Id.Home:
                    this.Finish(); return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
