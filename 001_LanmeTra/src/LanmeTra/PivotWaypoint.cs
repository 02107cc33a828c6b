/*
 * An activity edits one waypoint through swipeable tabs: details, style, and then either a
 * shared-location page (when the shared flag is set) or a sketch page. Edit must store the mark in
 * the static ThismarkEx before the activity starts. The static lasttab remembers the chosen tab
 * across openings. SaveChanges refuses a blank name, advances the MOB name counter when requested,
 * saves, and makes the map rebuild its markers.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using LanraVia;
using LanraVia.Geo;
using LanraVia.Localization;
using Android.Locations;
using LanraVia.Db;

namespace LanmeTra
{
    [Activity(MainLauncher = false)]
    public class WpInfoPage : PivotControl
    {
        const int FlagShared = (int)EnumsConsts.eFlags.SharedLocation;

        internal static WaypointEx ThismarkEx; 
	
		internal static int lasttab = 0;

		public static void Edit(IMarkEx markex)
		{
			ThismarkEx = markex as WaypointEx;
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			InitMarksInfo(ThismarkEx);
			LayoutId = Resource.Layout.PutWptMain;
			PagerContainerId = Resource.Id.pagernew;
			IndicatorContainerId = Resource.Id.pagenewindicator;
			// The tab set is fixed here, before base.OnCreate, which builds the pager from
			// FragmentsPvi.
			if (HelperX.IsFlagSet(ThismarkEx.Mark.Flags, FlagShared))
			    FragmentsPvi = new FragmentPvi[]
			    {
				    new WpInfoDetailsFragment (),
				    new InfoStyleFragment (),
				    new WpInfoSharedFragment ()
				};
			else
			    FragmentsPvi = new FragmentPvi[]
			    {
				    new WpInfoDetailsFragment (),
				    new InfoStyleFragment (),
				    new InfoSketchFragment ()
				};
			base.OnCreate(savedInstanceState);
			Indicator.CurrentItem = lasttab;
			Indicator.PageSelected += (sender, args) => { lasttab = args.Position; };
		}

		public override bool SaveChanges()
		{
			if (string.IsNullOrWhiteSpace(ThismarkEx.Mark.Name)) { HelperAndroid.MessageBox(AppResources.MessageDatabaseName, "", false); return false; } // name missing
			if ((ThismarkEx.Mark as Waypoint).MobSaveAutoIncrement) App.Settings.MobNameNextNumber++;
			ThismarkEx.Save(false);
			MapPage.NeedMarksRecreate = true;
			return true;
		}

	}
}
