using Android.App;
using Android.Content;
using Android.Text;
using Android.Widget;
using Android.OS;
using CtlSwipeView;
using LanraVia;
using LanraVia.Db;
using LanraVia.Localization;

namespace LanmeTra
{
	[Activity(MainLauncher = false)]
    public class RouteInfoPage : PivotControl
    {
		internal  static RouteEx  ThismarkEx;
		internal  static RouteWaypoint Initrwp; // edit single routewaypoint on long click
		/// <summary>
		/// Static, so the last tab chosen carries over to the next opening of this page.
		/// </summary>
		internal static int lasttab  = 0;

        public static void Edit(IMarkEx markex, RouteWaypoint initrwp)
        {
			// this is a static page for internal use only
            ThismarkEx = markex as RouteEx;
			Initrwp = initrwp;
		}

        protected override void  OnCreate(Bundle savedInstanceState)
        {
            InitMarksInfo(ThismarkEx);
			LayoutId = Resource.Layout.CtlPivotFrame;
			PagerContainerId = Resource.Id.PagerMapInfo;
			IndicatorContainerId = Resource.Id.IndicatorMapInfo;
			FragmentsPvi =  new FragmentPvi[]
			                  {
			                  		new RouteInfoDetailsFragment(),					// Name  		Info
									new InfoStyleFragment(),  						// --- LineStyle + FillStyle
									new RouteInfoRwpsFragment() 					// --- routepoints
			                  };
			base.OnCreate(savedInstanceState);
			// The tab is restored after base.OnCreate, which creates the Indicator.
			Indicator.CurrentItem = lasttab;
			Indicator.PageSelected += (sender, args) => {lasttab = args.Position; };
        }

        public override bool SaveChanges()
        {
            if (string.IsNullOrWhiteSpace(ThismarkEx.Mark.Name))
            {
                HelperAndroid.MessageBox(AppResources.MessageDatabaseName, "", false);
                return false;
            }
			// Id 0 marks a route that has not been saved yet, so the full save is forced to create
			// it.
			if (ThismarkEx.Mark.Id == 0)  // is this a new route then make sure it gets created including tracks
				ThismarkEx.NeedFullsave = true;
			ThismarkEx.Save(false); //NO REMARK
			// Only the marks layer is flagged for rebuild, not the maps.
			MapPage.NeedMarksRecreate = true;
			return true;
        }
        
    }
}
