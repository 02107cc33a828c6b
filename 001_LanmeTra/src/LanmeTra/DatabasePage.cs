/*
 * Shows the database screens as swipeable pages. OnCreate sets the layout, pager and indicator ids
 * and the five page fragments, then calls the base OnCreate. After that it subscribes to the page
 * indicator so the title follows the current page.
 */
using LanraVia.Localization;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Views.InputMethods;
using Android.Database;

using OsmSharp.Geo.Geometries;
using LanraVia;
using LanraVia.Db;


using OsmSharp.UI.Map;
using CtlSwipeView;

namespace LanmeTra
{
    [Activity(MainLauncher = false)]
  public class DatabasePage : PivotControl
  {
    // -------------------------------------------------------------------------------------
    protected override void OnCreate(Bundle savedInstanceState)
    {
        this.Title += App.UserActivation.TitleExpire + " - " + AppResources.DatabaseText;

        this.LayoutId = Resource.Layout.databases;
        this.PagerContainerId = Resource.Id.pagerroutes;
        this.IndicatorContainerId = Resource.Id.indicatorroutes;

        FragmentsPvi = new FragmentPvi[] 
        { 
            new DbListFragment(), 
            new TrMarksFragment(),
            new RtMarksFragment(),
            new WpMarksFragment(),
            new MapMarksFragment()
        };
        
        // The ids and FragmentsPvi are assigned before this call, and Indicator is only used after
        // it.
        base.OnCreate(savedInstanceState);

        Indicator.PageSelected += Indicator_changed;
    }

    void Indicator_changed(object sender, PageSelectedEventArgs args)
    {
        // Page 0, the database list, shows the generic database title; every other page shows the
        // name of AllMyData.SelectedDb. The whole title is replaced, so the expiry text added in
        // OnCreate is dropped once the page changes.
        this.Title = (args.Position == 0) ? AppResources.DatabaseText : AllMyData.SelectedDb.Name;
    }


  }

}
