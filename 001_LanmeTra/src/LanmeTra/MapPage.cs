/*
 * The map screen, an Android activity built on an OsmSharp map view with a MarksInMap overlay for
 * maps, tracks, routes, waypoints, cursor and GPS position. The static Show overloads leave
 * requests in static fields (ZoomOnShow, ShowThisMark, the recreate flags, the cursor location)
 * and then start or bring forward the single activity. OnResume hands these to RestoreMapStatus,
 * which carries them out and clears them. Handlers added in OnResume and removed in OnPause pass
 * GPS fixes, map taps and cursor moves to the overlay. CheckLocationCenterd keeps the my-position
 * button icon and the status bar in step with whether the map is centred on the GPS fix.
 */
using System;

using Android.Graphics;
using Android.Widget;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Webkit;
using Android.Runtime;
using System.Diagnostics;
using Android.Views;
using OsmSharp.UI;
using OsmSharp.UI.Map;
using OsmSharp.Android.UI;
using System.Collections.Generic;
using System.Threading;
using LanraVia;
using LanraVia.Geo;
using LanraVia.Db;
using LanraVia.Tiles;
using LanraVia.Localization;

namespace LanmeTra
{
    /// <summary>
    /// SingleInstance means repeated Show calls reuse one activity, so requests reach OnResume
    /// through the static fields rather than through intent extras.
    /// </summary>
    [Activity (LaunchMode = Android.Content.PM.LaunchMode.SingleInstance, Theme="@style/Theme.QvmLight")]
    public class MapPage : Activity
	{
		private const int menu_map_settings = 6001;

		/// <summary>
		/// Each hide id is this base plus an eDatatypes value, so OnOptionsItemSelected gets the
		/// datatype back by subtracting the base.
		/// </summary>
		private const int menu_map_hide = 6100;
		private const int menu_map_hide_wps = menu_map_hide + (int)EnumsConsts.eDatatypes.Waypoint;
		private const int menu_map_hide_tracks = menu_map_hide + (int)EnumsConsts.eDatatypes.TrackLog;
		private const int menu_map_hide_routes = menu_map_hide + (int)EnumsConsts.eDatatypes.Route;
		private const int menu_map_hide_maps = menu_map_hide + (int)EnumsConsts.eDatatypes.Map;

		OsmSharp.Android.UI.MapView _mapView = null;
		MarksInMap _myMarks;
		OsmSharp.Android.UI.MapViewSurface _mapViewSurface;

		CursorInfoFragment _cursorInfo = null;
		NaviInfoFragment _naviInfo = null;
		SearchInfoFragment _searchInfo = null;

		FrameLayout _infoContainer;
		TextView lblMapStatusbar;

		/// <summary>
		/// Drawable id last put on the my-position button; 0 makes the first CheckLocationCenterd
		/// set an icon.
		/// </summary>
		private int last_icon_id = 0;
		/// <summary>
		/// Time the map was last away from the GPS fix. The default DateTime counts as long ago, so
		/// auto-centering can fire on the next fix.
		/// </summary>
		private DateTime last_location_un_centerd = new DateTime();

		/// <summary>
		/// Set by Show or by other pages, read and reset to false by RestoreMapStatus on the next
		/// resume.
		/// </summary>
		internal static bool NeedDeleteCheck { get; set; }
		internal static bool NeedMapsRecreate { get; set; }
		internal static bool NeedMarksRecreate { get; set; }
		internal static LocationArea ZoomOnShow { get; set; }
		/// <summary>
		/// Replaced by InitMap on each OnCreate, so handlers must be attached to the current
		/// instance, which OnResume does.
		/// </summary>
		internal static MapCursor Cursor;
		/// <summary>
		/// Set at the end of OnCreate, once the map and bars exist, and set to null in OnDestroy.
		/// </summary>
		internal static MapPage MapPageInstance;
		/// <summary>
		/// Marks added once by the next RestoreMapStatus on top of any recreate, then set to null.
		/// </summary>
		internal static List<IMarkEx> ShowThisMark;

		/// <summary>
		/// NeedMarksRecreate is stored before the area check, so a rejected area still leaves the
		/// recreate pending for the next resume.
		/// </summary>
		internal static void Show(Context context, LocationArea zoomarea, bool recreatemarks)
		{
			NeedMarksRecreate = recreatemarks;
			ZoomOnShow = zoomarea;
			if (!LocationArea.IsValid(ZoomOnShow)) // no valid gps data
			{
				HelperAndroid.ShowToast(AppResources.MessNoPointsShow, context);
				return;
			}
			ShowMapWindow(context);
		}

		internal static void Show(Context context, bool recreatemarks)
		{
			NeedMarksRecreate = recreatemarks;
			ShowMapWindow(context);
		}

		/// <summary>
		/// When the page already exists, the live Cursor gets the new location. Otherwise InitMap
		/// reads it from settings when it builds the cursor.
		/// </summary>
		internal static void Show(Context context, Coordinate cursor)
		{
			App.Settings.MapCenter = cursor;
			App.Settings.CursorLocation = cursor;
			if (Cursor != null)
				Cursor.Location = cursor;
			ShowMapWindow(context);
		}

		/// <summary>
		/// Only marks whose Mark.Visible is false are gathered, and their boxes are joined into
		/// ZoomOnShow. If the joined area is not valid, a toast is shown and the map is not opened.
		/// </summary>
		internal static void Show(Context context, List<IMarkEx> markex)
		{
			ZoomOnShow = new LocationArea();
			ShowThisMark = new List<IMarkEx>();
			foreach (IMarkEx mark in markex)
			{
				if (!mark.Mark.Visible)
				{
					ZoomOnShow.Join(mark.BoundingBox);
					ShowThisMark.Add(mark);
				}
			}

			if (!LocationArea.IsValid(ZoomOnShow))
			{
				HelperAndroid.ShowToast(AppResources.MessNoPointsShow, context);
				return;
			}
			ShowMapWindow(context);
		}

		/// <summary>
		/// Errors from starting the activity are reported through HelperExceptions and not rethrown
		/// to the caller.
		/// </summary>
		static private void ShowMapWindow(Context context)
		{
			try
			{
				Intent myIntent = new Intent(context, typeof(MapPage));
				myIntent.SetFlags(ActivityFlags.ReorderToFront);
				myIntent.SetFlags(ActivityFlags.NewTask);
				context.StartActivity(myIntent);
			}
			catch (Exception exp)
			{
				HelperExceptions.ExeptionMessage(exp, true);
			}
		}

		/// <summary>
		/// InitMap must run here before OnResume, because OnResume uses _mapView, _myMarks and
		/// Cursor without null checks.
		/// </summary>
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			Debugger.Log(1, "MapPage", "----> OnCreate");

			// Keeps the soft keyboard hidden when the map opens.
			Window.SetSoftInputMode(SoftInput.StateHidden);

			var timer = App.UserActivation.TitleExpire;

			SetContentView(Resource.Layout.MapPage);
			ActionBar.Hide();

			// init Map Window
			InitMap();

			// Init Info Bar
			InitInfoBar();

			// Init bottom Bar
			InitBottomBar();

			MapPageInstance = this;
		}

		/// <summary>
		/// Clears the static instance before closing the map, so other code no longer reaches a
		/// page that is being torn down.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			Debugger.Log(1, "MapPage", "----> OnDestroy");
			MapPageInstance = null;
			_mapView.Map.Close();
			_mapView.Close();
			_mapView.Dispose();
		}

		/// <summary>
		/// Saves centre and zoom to settings so the next InitMap opens at the same place. Every
		/// handler added in OnResume is removed here. C# delegate equality compares target and
		/// method, so a freshly built delegate removes the one added earlier.
		/// </summary>
		protected override void OnPause()
		{
			base.OnPause();
			Debugger.Log(1, "MapPage", "----> OnPause");
			App.Settings.MapCenter = new Coordinate(_mapView.MapCenter.Latitude, _mapView.MapCenter.Longitude);
			App.Settings.MapZoomlevel = _mapView.MapZoom;
			_mapView.Pause();
			_mapView.MapTapEvent -= new OsmSharp.Android.UI.MapViewEvents.MapTapEventDelegate(_mapView_MapTapEvent);
			_mapView.MapTouched -= new OsmSharp.UI.MapViewDelegates.MapTouchedDelegate(_mapView_MapTouched);
			// stop listening for changes of the GPS position
			App.GpsHelper.MyLocation.OnNewLocation -= new CurrentLocation.NewLocationDelegate(LocationHelper_OnNewLocation);
			App.GpsHelper.MyLocation.OnNewStatus -= new CurrentLocation.NewStatusDelegate(LocationHelper_OnNewStatus);
			Cursor.OnCursorChanged -= new MapCursor.CursorChangedDelegate(Cursor_OnCursorChanged);
		}

		/// <summary>
		/// RestoreMapStatus runs before the handlers are added and calls Cursor_OnCursorChanged
		/// itself, so the cursor marker exists before any event comes in.
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume();
			Debugger.Log(1, "MapPage", "----> OnResume");
			_mapView.Resume();
			RestoreMapStatus();
			InfoVisible();
			// start listening again to any changes in the map
			Cursor.OnCursorChanged += new MapCursor.CursorChangedDelegate(Cursor_OnCursorChanged);
			_mapView.MapTapEvent += new OsmSharp.Android.UI.MapViewEvents.MapTapEventDelegate(_mapView_MapTapEvent);
			_mapView.MapTouched += new OsmSharp.UI.MapViewDelegates.MapTouchedDelegate(_mapView_MapTouched);
			// Start listening to changes to GPS position
			if (App.Settings.GpsActive)
			{
				App.GpsHelper.MyLocation.OnNewLocation += new CurrentLocation.NewLocationDelegate(LocationHelper_OnNewLocation);
				App.GpsHelper.MyLocation.OnNewStatus += new CurrentLocation.NewStatusDelegate(LocationHelper_OnNewStatus);
			}
			// Hides or shows the system status bar, and keeps the screen on or not, from settings
			// on each resume.
			if (App.Settings.StatusBarVisible)
				Window.ClearFlags(WindowManagerFlags.Fullscreen);
			else
				Window.AddFlags(WindowManagerFlags.Fullscreen);
			if (App.Settings.NoPowerSave)
				Window.AddFlags(WindowManagerFlags.KeepScreenOn);
			else
				Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
		}

		/// <summary>
		/// Builds the cursor before the map view, as the comment inside asks. It then limits zoom
		/// to 1..18.5, turns tilt off and restores the saved centre and zoom.
		/// </summary>
		private void InitMap()
		{
			OsmSharp.Logging.Log.Disable();
			OsmSharp.Logging.Log.Enable();
			OsmSharp.Logging.Log.RegisterListener(new OsmSharp.Android.UI.Log.LogTraceListener());

			OsmSharp.Android.UI.Native.Initialize();

			// cursor sollte vor mapview kommen
			Cursor = new MapCursor()
			{
				RequestCursorAddress = App.Settings.MapSettingsCursorAddress,
				Location = App.Settings.CursorLocation
			};
			_mapViewSurface = new OsmSharp.Android.UI.MapViewSurface(this);
			_mapView = new OsmSharp.Android.UI.MapView(this, _mapViewSurface);
			_mapView.Map = new OsmSharp.UI.Map.Map();
			_mapView.MapMaxZoomLevel = 18.5F;
			_mapView.MapMinZoomLevel = 1;

			_mapView.MapTilt = 0;
			_mapView.MapAllowTilt = false;
			_mapView.MapCenter = new OsmSharp.Math.Geo.GeoCoordinate(App.Settings.MapCenter.Latitude, App.Settings.MapCenter.Longitude);
			_mapView.MapZoom = App.Settings.MapZoomlevel;

			// init views
			NeedMapsRecreate = NeedMarksRecreate = true;
			_myMarks = new MarksInMap(this, _mapView, new ReportProgress(UpdateProgress));

			// The map_field frame is emptied first so it only ever holds this map view.
			FrameLayout flmap = (FrameLayout)FindViewById(Resource.Id.map_field);
			flmap.RemoveAllViews();
			flmap.AddView(_mapView);
		}

		private void RefreshMap()
		{
		}

		/// <summary>
		/// Runs on every resume. Each step runs only when its request is present and then consumes
		/// it, so returning to the page does not rebuild or re-zoom without a new request.
		/// </summary>
		void RestoreMapStatus()
		{
			try
			{
				// The scale factor is applied on every resume so a changed setting takes effect
				// without recreating the page.
				_mapViewSurface.MapScaleFactor = App.Settings.MapScaleFactorF;

				if (NeedDeleteCheck)
				{
					NeedDeleteCheck = false;
					_myMarks.ClearDeleted();
				}

				if (NeedMapsRecreate)  // Map neu
				{
					_myMarks.ClearMaps();
					NeedMapsRecreate = false;
					// CheckLocationCenterd refreshes the my-position icon and the status bar
					// before the layers load.
					CheckLocationCenterd(false);

					for (int p = 0; p < AllMyData.AllDBs.Count; p++)
					{
						LanraVia.Db.ViewModel db = AllMyData.AllDBs[p];
						foreach (MapItem map in db.VisibleMaps())
						{
							_myMarks.AddMap(map, db);
						}
					}
				}

				if (NeedMarksRecreate)	// Marks neu
				{
					_myMarks.ClearMarks();
					NeedMarksRecreate = false;

					for (int p = 0; p < AllMyData.AllDBs.Count; p++)
					{
						LanraVia.Db.ViewModel db = AllMyData.AllDBs[p];
						// A track is marked as the online one only when it is in GpsOnlineLogs and
						// its Id matches the online track. When there is no online track, ?.Id
						// gives null and the match fails.
						foreach (LanraVia.Db.Track t in db.VisibleTracks())
							_myMarks.AddTrack(new LanraVia.Db.TrackEx(t, db), db == AllMyData.GpsOnlineLogs && t.Id == AllMyData.GpsOnlineLogs.GetOnlineTrack(null, false)?.Id);
						// Routes stored in GpsOnlineLogs are never drawn.
						if (db != AllMyData.GpsOnlineLogs)
							foreach (LanraVia.Db.Route r in db.VisibleRoutes())
								_myMarks.AddRoute(new LanraVia.Db.RouteEx(r, db));
						foreach (LanraVia.Db.Waypoint w in db.VisibleWaypoints())
							_myMarks.AddWaypoint(new LanraVia.Db.WaypointEx(w, db));
					}

					// The active navigation route is added after the database routes.
					if (App.NaviHelper.IsNavigating)
						_myMarks.AddRoute(App.NaviHelper.ActiveRoute);
				}
				else if (App.Settings.GpsActive)	// gpslog restart?
				{
					_myMarks.AddTrack(new LanraVia.Db.TrackEx(AllMyData.GpsOnlineLogs.GetOnlineTrack(null, false), AllMyData.GpsOnlineLogs), true);
				}

				// Runs after any recreate so the requested marks are added on top of the rebuilt
				// set.
				if (ShowThisMark != null)   // zu Zeigendes Objekt zusaetzlich zu evtl recreate
				{
					foreach (IMarkEx mitem in ShowThisMark)
					{
						if (mitem.Datatype == EnumsConsts.eDatatypes.Waypoint)
							_myMarks.AddWaypoint((LanraVia.Db.WaypointEx)mitem);
						else if (mitem.Datatype == EnumsConsts.eDatatypes.Route)
							_myMarks.AddRoute((LanraVia.Db.RouteEx)mitem);
						else if (mitem.Datatype == EnumsConsts.eDatatypes.TrackLog)
							_myMarks.AddTrack((LanraVia.Db.TrackEx)mitem, false);
					}
					ShowThisMark = null;
				}

				// Creates the cursor marker if needed and moves it to Cursor.Location.
				Cursor_OnCursorChanged(); // evtl add

				if (App.GpsHelper.MyLocation.IsOk)
					ShowMyLocation();

				// A zero-width area is a single point and only moves the centre. Otherwise the two
				// opposite corners are passed to ZoomToMarkers with a padding of (scale − 1) × 100
				// + 30; for example, a scale of 1.5 gives 80.
				if (LocationArea.IsValid(ZoomOnShow))
				{
					if (ZoomOnShow.WidthInDegrees == 0)
					{
						// kein zoom nur wp
						_mapView.MapCenter = new OsmSharp.Math.Geo.GeoCoordinate(ZoomOnShow.Center.Latitude, ZoomOnShow.Center.Longitude);
					}
					else
					{
						// zoom auf bereich
						OsmSharp.Android.UI.MapMarker m1 = new OsmSharp.Android.UI.MapMarker(this, new OsmSharp.Math.Geo.GeoCoordinate(ZoomOnShow.North, ZoomOnShow.West));
						OsmSharp.Android.UI.MapMarker m2 = new OsmSharp.Android.UI.MapMarker(this, new OsmSharp.Math.Geo.GeoCoordinate(ZoomOnShow.South, ZoomOnShow.East));

						_mapView.ZoomToMarkers(new List<OsmSharp.Android.UI.MapMarker> { m1, m2 }, (App.Settings.MapScaleFactorF - 1f) * 100 + 30);
					}
					// Cleared so the zoom request runs only once.
					ZoomOnShow = null;
				}

				last_location_un_centerd = new DateTime();

				TimerCallback MyRefreshMap = new TimerCallback((status) => { RefreshMap(); });
				// One-shot timer that fires once after 500 ms on a thread-pool thread and never
				// repeats.
				new Timer(MyRefreshMap, null, 500, Timeout.Infinite);
			}
			catch (Exception exp)
			{
				HelperExceptions.ExeptionMessage(exp, true);
			}
		}

	/// <summary>
	/// A user pan or zoom updates the icon. With a GPS fix it also restarts the wait before
	/// auto-centering, so the map does not jump back while the user is looking around.
	/// </summary>
	void _mapView_MapTouched(OsmSharp.UI.IMapView mapView, float newZoom, OsmSharp.Units.Angle.Degree newTilt, OsmSharp.Math.Geo.GeoCoordinate newCenter)
	{
				CheckLocationCenterd(false);
		if (App.GpsHelper.MyLocation.IsOk)
			last_location_un_centerd = DateTime.Now;
	}

		/// <summary>
		/// Taps go first to the polyline hit test, then in route mode to the cursor route, and only
		/// then move the cursor.
		/// </summary>
		void _mapView_MapTapEvent(OsmSharp.Math.Geo.GeoCoordinate coordinate)
		{
			Coordinate coo = new Coordinate(coordinate.Latitude, coordinate.Longitude);
			if (_myMarks.HitTestPolylines(coo))
				return;
			if (IsCursorRouteMode)
			{
				AddToCursorRoute(new RouteWaypoint() { Coordinate = coo });
				return;
			}
			SetCursor(coo);
		 }

	// Cursor Route?
		internal bool IsCursorRouteMode
		{
			// True only while the cursor fragment exists and is in route mode; AddToCursorRoute
			// needs this because it uses _cursorInfo directly.
			get { return _cursorInfo != null && _cursorInfo.Routemode; }
		}
		internal void AddToCursorRoute(RouteWaypoint rwp)
		{
			_cursorInfo.CursorRoute.AddRouteWp(rwp);
			_myMarks.UpdateRoute(_cursorInfo.CursorRoute);
	}

		internal void DeleteMarkEx(IMarkEx routex)
		{
			_myMarks.CloseLayer(routex);
		}

		internal void ShowRoute(RouteEx routex)
		{
			_myMarks.AddRoute(routex);
		}

	/// <summary>
	/// The cursor marker is created lazily, so this method can run before or after the overlay is
	/// rebuilt.
	/// </summary>
	void Cursor_OnCursorChanged()
	{
			if (_myMarks.cursormarker == null)
				_myMarks.AddCursor();

			_myMarks.cursormarker.Location = new OsmSharp.Math.Geo.GeoCoordinate(Cursor.Location.Latitude, Cursor.Location.Longitude);
	}

		/// <summary>
		/// The location is saved to settings so the cursor survives a restart of the page.
		/// </summary>
		internal void SetCursor(Coordinate coo)
		{
			Cursor.Location = coo;
			App.Settings.CursorLocation = coo;
		}

		internal void CenterCursor()
		{
			_mapView.MapCenter = new OsmSharp.Math.Geo.GeoCoordinate(Cursor.Location.Latitude, Cursor.Location.Longitude);
			CheckLocationCenterd(false);
		}

		void InitInfoBar()
		{
			lblMapStatusbar = (TextView)FindViewById(Resource.Id.map_statusbar_text);
			_infoContainer = FindViewById<FrameLayout>(Resource.Id.map_statusbar_info_container);

			FindViewById<ImageButton>(Resource.Id.statusbar_cursorinfo).Click += new EventHandler(CursorInfo_Click);
			FindViewById<ImageButton>(Resource.Id.statusbar_navi).Click += new EventHandler(NaviInfo_Click);
			FindViewById<ImageButton>(Resource.Id.statusbar_findinfo).Click += new EventHandler(FindInfo_Click);
			FindViewById<ImageButton>(Resource.Id.statusbar_dbinfo).Click += new EventHandler(DbInfo_Click);
		}

		/// <summary>
		/// Each info button turns its own panel on or off and turns the other two off, so at most
		/// one panel is asked for.
		/// </summary>
		void CursorInfo_Click(object sender, EventArgs e)
		{
			InfoVisible(!App.Settings.CursorInfoVisible, false, false);
		}

		void NaviInfo_Click(object sender, EventArgs e)
		{
			InfoVisible(false, !App.Settings.NaviInfoVisible, false);
		}

		void FindInfo_Click(object sender, EventArgs e)
		{
			InfoVisible(false, false, !App.Settings.SearchInfoVisible);
		}

		void DbInfo_Click(object sender, EventArgs e)
		{
			StartActivity (typeof(DatabasePage));
		}

		internal void InfoVisible()
		{
			InfoVisible(App.Settings.CursorInfoVisible, App.Settings.NaviInfoVisible, App.Settings.SearchInfoVisible);
		}

		/// <summary>
		/// All three flags are saved to settings first. If several are true, cursor wins over
		/// search and search over navi. An existing fragment is found by tag and reused, otherwise
		/// a new one is made.
		/// </summary>
		void InfoVisible(bool cursor, bool navi, bool search)
		{
			App.Settings.CursorInfoVisible = cursor;
			App.Settings.SearchInfoVisible = search;
			App.Settings.NaviInfoVisible = navi;
			if (cursor)
			{
				_cursorInfo = FragmentManager.FindFragmentByTag("cursorinfo") as CursorInfoFragment;
				if (_cursorInfo == null)
					_cursorInfo = new CursorInfoFragment();

				FragmentTransaction ft = FragmentManager.BeginTransaction();
				ft.Replace(Resource.Id.map_statusbar_info_container, _cursorInfo, "cursorinfo");
				ft.SetTransition(Android.App.FragmentTransit.FragmentFade);
				ft.Commit();
			}
			else if (search)
			{
				_searchInfo = FragmentManager.FindFragmentByTag("searchinfo") as SearchInfoFragment;
				if (_searchInfo == null)
					_searchInfo = new SearchInfoFragment();
				// The search fragment gets the current overlay each time, since _myMarks is
				// replaced on every OnCreate.
				_searchInfo.MarksInMapInstance = _myMarks;
				FragmentTransaction ft = FragmentManager.BeginTransaction();
				ft.Replace(Resource.Id.map_statusbar_info_container, _searchInfo, "searchinfo");
				ft.SetTransition(Android.App.FragmentTransit.FragmentFade);
				ft.Commit();
			}
			else if (navi)
			{
				_naviInfo = FragmentManager.FindFragmentByTag("naviinfo") as NaviInfoFragment;
				if (_naviInfo == null)
					_naviInfo = new NaviInfoFragment();
				FragmentTransaction ft = FragmentManager.BeginTransaction();
				ft.Replace(Resource.Id.map_statusbar_info_container, _naviInfo, "naviinfo");
				ft.SetTransition(Android.App.FragmentTransit.FragmentFade);
				ft.Commit();
			}
			// The container stays visible if any flag is true, including ones that the if-chain
			// above skipped.
			_infoContainer.Visibility = cursor || navi || search ? ViewStates.Visible : ViewStates.Gone;
		}

		/// <summary>
		/// Progress callback given to MarksInMap. Post moves the status-bar update onto the map
		/// view's UI thread, and the method always returns true.
		/// </summary>
		bool UpdateProgress(string mess)
		{
			_mapView.Post(() => 
				{
					UpdateStatusbar(mess);
				});
			return true;
		}

	// Statusbar

		void UpdateStatusbar(string busy_message = null)
		{
			try
			{
				// The literal "no internet" is a signal that is replaced by a localized text; the
				// spinner stays hidden for it, as it does for an empty message.
				bool no_internet = busy_message == "no internet";
				if (no_internet)
					busy_message = App.Settings.TileDownloadNeedWifi
					? AppResources.TextNoInternetWifi : AppResources.TextNoInternet;
				// The width of the visible area is shown only from zoom 5 up; below that the text
				// is empty.
				string s1 = _mapView.MapZoom < 5 ? "" :
				Units.ToStringDistSpeech(_myMarks.CurrentVisibleMapDetail.WidthInMeter, true);

				lblMapStatusbar.Text = String.Format(AppResources.StatusMapZoom, s1, _mapView.MapZoom.ToString("0.0"), busy_message);

				if (String.IsNullOrEmpty(busy_message) || no_internet)
					FindViewById<ProgressBar>(Resource.Id.map_statusbar_info_working).Visibility = Android.Views.ViewStates.Invisible;
				else
					FindViewById<ProgressBar>(Resource.Id.map_statusbar_info_working).Visibility = Android.Views.ViewStates.Visible;
			}
			catch (Exception) { }
		}

	// Bottom

		void InitBottomBar()
		{
			FindViewById<ImageButton>(Resource.Id.map_button_zoom_in).Click += new EventHandler(ZoomIn_Click);
			FindViewById<ImageButton>(Resource.Id.map_button_zoom_out).Click += new EventHandler(ZoomOut_Click);
			FindViewById<ImageButton>(Resource.Id.map_button_savemypos).Click += new EventHandler(SaveLoc_Click);
			FindViewById<ImageButton>(Resource.Id.map_button_mypos).Click += new EventHandler(MyLoc_Click);
			FindViewById<ImageButton>(Resource.Id.map_button_options).Click += new EventHandler(MapOptions_Click);
		}

		void SetZoom(float zoom_level)
		{
			_mapView.MapZoom = zoom_level;
			UpdateStatusbar();
		}

		void ZoomIn_Click(object sender, EventArgs e)
		{
			// Steps to the next half level above: 12.3 gives floor(24.6) + 1 = 25, so 12.5; 12.5
			// gives 26, so 13.
			var h = (float)Math.Floor(_mapView.MapZoom * 2) + 1;
			SetZoom(h / 2);
		}

		void ZoomOut_Click(object sender, EventArgs e)
		{
			// Steps to the next half level below: 12.3 gives ceil(24.6) − 1 = 24, so 12; 12.0
			// gives 23, so 11.5.
			var h = (float)Math.Ceiling(_mapView.MapZoom * 2) - 1;
			SetZoom(h / 2);
		}

		// speicher meine Position
		void SaveLoc_Click(object sender, EventArgs e)
		{
			// Without a GPS fix, only a toast is shown. With one, the waypoint is named from the
			// share id and the current time, or from the numbered format when MobNameMode is 1. It
			// is stored in GpsOnlineLogs and opened for editing when EditMark returns a page type.
			if (App.GpsHelper.MyLocation.IsOk)
			{
				Waypoint wp = new Waypoint()
				{
					Name = App.Settings.ShareMyID + "_" + HelperX.NowToString(),
					Coordinate = App.GpsHelper.MyLocation.Location,
					Datetime = DateTime.UtcNow,
					Visible = true
				};
				if (App.Settings.MobNameMode == 1)
				{
					wp.Name = HelperX.NewWpName(App.Settings.MobNameNextNumber, App.Settings.MobNameFormat);
					wp.MobSaveAutoIncrement = true; // für add autonumber
				}
				Type ret = MarkInfo.EditMark(new WaypointEx(wp, AllMyData.GpsOnlineLogs));
				if (ret != null)
					StartActivity(ret);
			}
			else
			{
				HelperAndroid.ShowToast(AppResources.TextNoGpsPosition, this);
			}
		}

		/// <summary>
		/// posmarker exists only after ShowMyLocation has seen a fix. Clearing the timestamp and
		/// turning auto-centre on lets the next fix re-centre at once.
		/// </summary>
		void MyLoc_Click(object sender, EventArgs e)
		{
			if (_myMarks.posmarker != null)
			{
				_mapView.MapCenter = _myMarks.posmarker.Location;
				App.Settings.AutoCenterLocation = true;
				last_location_un_centerd = new DateTime();
				CheckLocationCenterd(true);
			}
			else
			{
				if (App.Settings.GpsActive)
					HelperAndroid.ShowToast(AppResources.TextNoGpsPosition, this);
				else
					HelperAndroid.ShowToast(AppResources.TextGpsIsOff, this);
			}
		}

		void MapOptions_Click(object sender, EventArgs e)
		{
			MapContentPage.MarksInMapInstance = _myMarks;
			StartActivity(typeof(MapContentPage));
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case menu_map_settings:
					MapContentPage.MarksInMapInstance = _myMarks;
					StartActivity(typeof(MapContentPage));
					return true;

				case menu_map_hide_wps:
				case menu_map_hide_tracks:
				case menu_map_hide_routes:
				case menu_map_hide_maps:
					{
						// Subtracting the base gives back the datatype that was added when the id
						// was built.
						EnumsConsts.eDatatypes dt = (EnumsConsts.eDatatypes)(item.ItemId - menu_map_hide);
						_myMarks.HideAll(dt, true);
						return true;
					}

				default:
					return base.OnOptionsItemSelected(item);
			}
		}

	// GPS-position neu setzen
		void LocationHelper_OnNewLocation(Coordinate newlocation)
		{
			if (App.Settings.TracklogActive)
				_myMarks.AddOnlineTrackPoint(newlocation);

			if (App.Settings.MapSettingHeadingUp)
			{
				_mapView.MapTilt = 360 - newlocation.Course;
			}
			else
				_mapView.MapTilt = 0;

			_myMarks.UpdateMapTilt();

			ShowMyLocation();
			// zur Pos hin bewegen

			if (App.Settings.AutoCenterLocation)
			{
				// Auto-centering waits until AutoCenterLocationSeconds have passed since the map
				// was last away from the fix.
				if ((DateTime.Now - last_location_un_centerd).TotalSeconds > App.Settings.AutoCenterLocationSeconds)
				{
					_mapView.MapCenter = _myMarks.posmarker.Location;
					CheckLocationCenterd(true);
				}
			}
		}

		/// <summary>
		/// Starts at the default enum value, so a first status equal to that value does not trigger
		/// a refresh.
		/// </summary>
		CurrentLocation.eStatus last_status;

		void LocationHelper_OnNewStatus(CurrentLocation.eStatus newstatus)
		{
			if (last_status != newstatus)
			{
				last_status = newstatus;
				CheckLocationCenterd(false);
			}
		}

		void ShowMyLocation()
		{
			// GPS-Pos anzeigen
			if (_myMarks.posmarker == null)
				_myMarks.AddMyLocation();
			var mypos = App.GpsHelper.MyLocation.Location;
			_myMarks.posmarker.Location = new OsmSharp.Math.Geo.GeoCoordinate(mypos.Latitude, mypos.Longitude);
			_myMarks.posmarker.CourseRotation = mypos.Course;
		}

	// Centered?

		void CheckLocationCenterd(bool is_centered)
		{
			int resid;
			if (App.GpsHelper.MyLocation.IsOk)
			{
				bool iscentered = is_centered || Coordinate.IsCoordinatesClose(App.GpsHelper.MyLocation.Location, _mapView.MapCenter.Latitude, _mapView.MapCenter.Longitude, 0.0001);
				if (iscentered)
					resid = Resource.Drawable.icon_target_tracking;
				else
				{
					resid = Resource.Drawable.icon_target;
					last_location_un_centerd = DateTime.Now;
				}
			}
			else resid = Resource.Drawable.target_off;
			// The icon is set only when it changes, but the status bar is refreshed on every call.
			if (resid != last_icon_id)
			{
				last_icon_id = resid;
				FindViewById<ImageButton>(Resource.Id.map_button_mypos).SetImageResource(resid);
			}
			UpdateStatusbar(null);
		}
	}
}
