/*
 * Footer fragment for the map page that shows the cursor position and its distance and course from
 * the GPS location. Its buttons create a waypoint at the cursor, navigate to it, or build a cursor
 * route point by point. OnResume subscribes to cursor and location events and OnPause detaches
 * them. The Routemode property is the switch: turning it on creates a fresh RouteEx, routes its
 * result text to the footer and opens the navi options chooser; turning it off removes the route
 * from the map. While route mode is on, the waypoint and car buttons act on the route and the
 * distance display is suppressed.
 */
using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;

using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Navi;
using LanraVia.Localization;

namespace LanmeTra
{
	internal class CursorInfoFragment : Fragment
	{
		private const int requestid_navi = 1001;
		private const int requestid_route = 1002;
		
		private TextView txtLocation;
		private TextView txtDist;
		private ImageButton btnRoutemode;
		private ImageButton btnRouteUndo;
		
		bool _routemode;
		/// <summary>
		/// Replaced with a new route each time Routemode turns on; undo, save and navigation all
		/// act on it.
		/// </summary>
		internal LanraVia.Db.RouteEx CursorRoute;
		
		/// <summary>
		/// create
		/// </summary>
		/// <param name="bundle">Bundle.</param>
		public override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			// Keeps this fragment instance, with its route state, across activity recreation such
			// as rotation.
			RetainInstance = true;
		}
		
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			if (container == null) return null; // no visible container it seems
			View v = inflater.Inflate(Resource.Layout.fragment_cursorinfo, container, false);
			
			txtLocation = v.FindViewById<TextView>(Resource.Id.txt_Location);
			txtDist = v.FindViewById<TextView>(Resource.Id.txt_locationDistance);
			
			// Tapping the footer centers the map on the cursor.
			v.FindViewById<LinearLayout>(Resource.Id.pageFooterMain).Click += (sender, e) => {
				MapPage.MapPageInstance.CenterCursor();
			};
			v.FindViewById<ImageButton>(Resource.Id.btnWaypoint).Click += (sender, e) => {
				// In route mode the waypoint button saves the cursor route; otherwise it opens a
				// new waypoint at the cursor for editing.
				if (Routemode) {
					SaveCursorRoute();
				} else {
					MarkInfo.EditMark(new WaypointEx(MapPage.Cursor.ToWaypoint, AllMyData.ActiveDb));
					Activity.StartActivity(typeof(WpInfoPage));
				}
			};
			v.FindViewById<ImageButton>(Resource.Id.btnRoute).Click += (sender, e) => {
				if (Routemode) {
					// car button when routinng => route
					Routemode = false;
					NaviStarter.Goto(Activity, CursorRoute, true);
				} else {
				// car button when not routing= quick route to cursor
					NaviStarter.Goto(Activity, new LanraVia.Db.RouteEx(MapPage.Cursor.ToWaypoint, AllMyData.ActiveDb, App.Settings.NaviOptions), true);
				}
			};
			btnRouteUndo = v.FindViewById<ImageButton>(Resource.Id.btnRouteUndo);
			btnRouteUndo.Click += RouteUndo_Click;
			
			btnRoutemode = v.FindViewById<ImageButton>(Resource.Id.btnRoutemode);
			btnRoutemode.Click += Routemode_Click;
			// The view may be rebuilt while route mode stays on, so the button state is restored
			// from _routemode.
			btnRoutemode.SetImageResource(_routemode ? Resource.Drawable.layer2 : Resource.Drawable.layer1);
			btnRouteUndo.Visibility = _routemode ? ViewStates.Visible : ViewStates.Gone;
			return v;
		}
		
		public override void OnPause()
		{
			base.OnPause();
			MapPage.Cursor.OnCursorChanged -= Cursor_OnCursorChanged;
			App.GpsHelper.MyLocation.OnNewLocation -= LocationHelper_OnNewLocation;
		}
		
		public override void OnResume()
		{
			base.OnResume();
			// Fills the texts once before subscribing, so the footer is current without waiting
			// for an event.
			Cursor_OnCursorChanged();
			MapPage.Cursor.OnCursorChanged += Cursor_OnCursorChanged;
			App.GpsHelper.MyLocation.OnNewLocation += LocationHelper_OnNewLocation;
		}
		
		// when cursor has cahnged /
		void Cursor_OnCursorChanged ()
		{
			txtLocation.Text = MapPage.Cursor.LocationText;
			UpdateLocation();
		}
		
		// new location setting
		void LocationHelper_OnNewLocation (Coordinate newlocation)
		{
			UpdateLocation();
		}
		
		void UpdateLocation()
		{
			// In route mode txtDist shows the route status, which a distance update must not
			// overwrite.
			if (Routemode) return;
			if (App.GpsHelper.MyLocation.IsOk && MapPage.Cursor.Location.IsOk)
				txtDist.Text = AppResources.NaviDistance + ": " + 
					LanraVia.Geo.Units.ToStringDist(Calculations.CalcDistanceMeter(App.GpsHelper.MyLocation.Location, MapPage.Cursor.Location), false, false, false, false) + " " + Units.ToStringCourse(Calculations.CalcCourse(App.GpsHelper.MyLocation.Location, MapPage.Cursor.Location));
			else
				txtDist.Text = null;
		}

		#region routmode

		void Routemode_Click (object sender, EventArgs e)
		{
			// With points on the route, Yes saves it and No discards it (leaving route mode); an
			// empty route or mode off just toggles.
			if (Routemode && CursorRoute.PointsCount > 0) {
				string s = AppResources.SaveRouteQuestion;
				HelperAndroid.MessageBoxYesNo(s, Activity, (s1, ev) => { SaveCursorRoute(); }, (s1,ev) => { Routemode = false; });
			} else
				Routemode = !Routemode;
		}
		
		void RouteUndo_Click(object sender, EventArgs e)
		{
			// After the last point is undone, the route is deleted from the map and shown again so
			// the drawing matches.
			CursorRoute.UndoLast(); 
			MapPage.MapPageInstance.DeleteMarkEx(CursorRoute);
			MapPage.MapPageInstance.ShowRoute(CursorRoute);
		}
		
		void SaveCursorRoute()
		{
			// The route is saved first, then route mode is left (which removes it from the map),
			// then its info page opens.
			CursorRoute.Save(true);
			Routemode = false;
			MarkInfo.EditMark(CursorRoute);
			Activity.StartActivity(typeof(RouteInfoPage));
		}
		
		internal bool Routemode {
		    get { return _routemode; }
		    set { 
				_routemode = value;
				txtDist.Text = "";
				btnRoutemode.SetImageResource(_routemode ? Resource.Drawable.layer2 : Resource.Drawable.layer1);
				btnRouteUndo.Visibility = _routemode ? ViewStates.Visible : ViewStates.Gone;
		
				if (Routemode) {
					// The new route takes the current default navi options as its flags.
					Route rt = new Route() {
						Name = "Cursor Route",
						Visible = true,
						IdCat = AllMyData.ActiveDb.NewItemCategorieId(LanraVia.Db.EnumsConsts.eDatatypes.Route),
						Flags = App.Settings.NaviOptions
					};
					txtDist.Text = AppResources.MessageNewCursorroute;
					CursorRoute = new LanraVia.Db.RouteEx(rt, AllMyData.ActiveDb);
					// The result may arrive off the UI thread, so the text update is posted with
					// RunOnUiThread.
					CursorRoute.ResultAction2 = ((NaviStatus result) => {
						Activity.RunOnUiThread(() => {
							txtDist.Text = CursorRoute.PointsCount == 0 ? AppResources.MessageNewCursorroute : result.ResultSummary;
						});
											});
					// OK stores the chosen options as the new defaults; Cancel leaves route mode,
					// which re-enters this setter with false.
					Action okAction = () => { 
						// set new cursorRouteOption with new save Options
						App.Settings.NaviOptions = CursorRoute.NaviOptions;
					};
					Action cancelAction = () => { 
						Routemode = false;
					};
					// show car options
					new NaviOptionsChooser(CursorRoute, Activity, okAction, cancelAction);
				} else {	// close cursor route
					MapPage.MapPageInstance.DeleteMarkEx(CursorRoute);
				}
			    }
			}
		#endregion
		

	}
	
}
