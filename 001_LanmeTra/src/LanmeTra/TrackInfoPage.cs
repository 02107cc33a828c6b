/*
 * Activity that edits one track in three swipeable tabs: details, line and fill style, and track
 * points. The track is handed over through the static Edit before the activity starts. The last
 * selected tab is kept in a static field so the next opening returns to it. SaveChanges rejects a
 * blank name; otherwise it saves the track and flags the map page to rebuild its marks.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Android.Text;
using CtlSwipeView;
using LanraVia;
using LanraVia.Db;
using LanraVia.Localization;

namespace LanmeTra
{
	[Activity(MainLauncher = false)]
    public class TrackInfoPage : PivotControl
    {
    	internal static TrackEx ThismarkEx;
		/// <summary>
		/// Static, so it outlives this activity instance but not the process; it is updated on
		/// every page change.
		/// </summary>
		internal static int lasttab = 0;
		
		public static void Edit(IMarkEx markex)
        {
            ThismarkEx = markex as TrackEx;
		}

        protected override void  OnCreate(Bundle savedInstanceState)
        {
            InitMarksInfo(ThismarkEx);
			LayoutId = Resource.Layout.CtlPivotFrame;
			PagerContainerId = Resource.Id.PagerMapInfo;
			IndicatorContainerId = Resource.Id.IndicatorMapInfo;
			FragmentsPvi =  new FragmentPvi[]
			                  {
			                  		new TrackInfoDetailsFragment(),					// Name  		Info
									new InfoStyleFragment(),  						// --- LineStyle + FillStyle
									new TrackInfoPointsFragment() 					// --- Trackpoints
			                  };
			base.OnCreate(savedInstanceState);
			// Restores the tab chosen last time; for example, leaving on the points tab makes the
			// next opening start at index 2.
			Indicator.CurrentItem = lasttab;
			Indicator.PageSelected += (sender, args) => {lasttab = args.Position; };
        }

        public override bool SaveChanges()
        {
            // A whitespace-only name counts as blank: nothing is saved and false is returned.
            if (string.IsNullOrWhiteSpace(ThismarkEx.Mark.Name))
            {
                HelperAndroid.MessageBox(AppResources.MessageDatabaseName, "", false);
                return false;
            }
			ThismarkEx.Save(false); //NO REMARK
			MapPage.NeedMarksRecreate = true;
			return true;
        }
	}
}
