/*
 * Keeps an Android map view in step with the marks stored in the database: map tile layers, route
 * and track polylines, waypoint markers, and the cursor and position markers. Every layer and
 * every marker other than the cursor and position markers carries its IMarkEx as its Tag, and the
 * sync, hide, list and hit-test code reads that tag to link what is drawn back to the stored mark.
 * Routes are calculated asynchronously. The callback then draws the polyline on the UI thread and
 * adds route waypoint markers to the layer's RwpMarker list, so closing the layer removes them
 * too. A marker click stores the clicked marker, mark and route in the pop_* fields, and the menu
 * handlers that run later read those fields. A timer polls shared locations and moves their
 * markers.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Android.Graphics;
using Android.Views.Animations;
using Android.Views;
using Android.Widget;
using Android.Net;
using Android.Content;
using Android.Provider;

using OsmSharp.Android.UI.Controls;
using OsmSharp.Android.UI;
using OsmSharp.Math.Geo;
using OsmSharp.UI.Map;
using OsmSharp.UI.Map.Layers;
using LanmeTra;
using OsmSharp.UI.Renderer.Primitives;

using LanraVia;
using LanraVia.Db;
using static LanraVia.HelperWeb;
using LanraVia.Geo;
using LanraVia.Tiles;
using LanraVia.Localization;
using LanraVia.Live.Azure;

using LanraVia.Navi;
using OsmSharp.UI.Renderer;
using OsmSharp.Math.Primitives;
using OsmSharp.Units.Distance;
using OsmSharp.Units.Angle;

namespace LanmeTra {
	public class MarksInMap {
		/// <summary>
		/// Scaled by SymbolSize: a Size1 of 50 at scale factor 1 gives 26 * 50 / 100 = 13 px.
		/// </summary>
		private const float SYMBOL_SIZE_PIXEL = 26F; // default size: 0.4cm * 72 / 2.54 / Scale where Scale=1
		private const float LINE_WIDTH_PIXEL = 6F; // default size 1cm*72/2.54/Scale where Scale=1

		/// <summary>
		/// Set by the first base map (Layer 0) that AddMap sees. While it is set, AddMap ignores
		/// any further base maps. ClearMaps and HideAll(Map) reset it.
		/// </summary>
		internal LanraVia.Db.MapEx CurrentMainmap;
		/// <summary>
		/// Records only the first overlay. Later overlays are still added as layers, but are not
		/// recorded here.
		/// </summary>
		internal LanraVia.Db.MapEx CurrentFirstOverlay;

		MapView _mapView;

		Context context;
		LanraVia.Tiles.ReportProgress _mapReportProgress;

		//Position marker
		internal MapMarker cursormarker = null;
		internal MapMarker posmarker = null;
		/// <summary>
		/// Created on the first shared-location waypoint. Its callback runs UpdateAllShared off the
		/// UI thread.
		/// </summary>
		Timer _sharedTimer = null;
		AzureRestClient _sharedClient = null;
		/// <summary>
		/// Last tilt applied to the markers, so UpdateMapTilt only re-rotates them when the tilt
		/// actually changes.
		/// </summary>
		double _lastMapTilt;

		/// <summary>
		/// Layer of the current GPS log that AddOnlineTrackPoint appends to. It is reset whenever
		/// tracks are cleared, and recreated lazily on the next point.
		/// </summary>
		LayerPolyline_Qvm onlinetrack = null;

		public MarksInMap (Context context, MapView _mapView, LanraVia.Tiles.ReportProgress reportProgress){
			this.context = context;
			this._mapView = _mapView;
			_mapReportProgress = reportProgress;
		}

		#region read from db

		/// <summary>
		/// Chooses the layer type from the Url. An http source gives a web tile layer with an
		/// optional cache. A .qmz file gives a file-backed tile layer read through QmzManager.
		/// Anything else shows a toast. A base map is inserted at index 0 so it draws below
		/// everything else, and overlays are appended. Exceptions are reported, not rethrown.
		/// </summary>
		internal void AddMap (MapItem map, ViewModel viewmodel) {
			try {
				Layer layer = null ;
				var mex = new MapEx(map, viewmodel);
				if (map.Layer == 0) {
					// A second base map returns here before any layer is built, so only one base
					// map is shown.
					if (CurrentMainmap == null) CurrentMainmap = new MapEx(map, viewmodel); else return;
				}
				// Only first overlay, other hides it ;o( we need a rendering now.
				else 
				if (CurrentFirstOverlay == null) 
					CurrentFirstOverlay = new MapEx(map, viewmodel);
				
				var urll = map.Url.ToLower();
				// Only the lowercased copy is used for matching; the file is opened with the path
				// in its original case.
				if (urll.StartsWith("http")) {
					// make a layer from an online tile source
					layer = new LayerTileQweb( // self defined layer 
						map,
						map.UseCache ? AllMyData.GetMapCache(map.Name) : null, // create the cache
						()=> NetworkStateReceiver.IsConnectedInternet(App.Settings.TileDownloadNeedWifi), 
						_mapReportProgress,
						80); 
				} else if (urll.EndsWith(".vecqmz")) {
					var stream = new System.IO.FileStream(map.Url, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				}else if (urll.EndsWith(".qmz") ){
					var stream = new System.IO.FileStream(map.Url, System.IO.FileMode.Open, System.IO.FileAccess.Read);
					var mgr = new QmzManager(stream, map, App.Settings.QmzKey, _mapReportProgress);
					layer = new LayerTileQmz(map, mgr);
				}
				else
					HelperAndroid.ShowToast("map not supported:\n" + map.Url,context);

				if (layer != null) {
					// CurrentContent, HideAll and ClearDeleted cast every layer's Tag to IMarkEx,
					// so each layer added to the map needs one.
					layer.Tag = mex;
					if(map.Layer==0)
					_mapView.Map.InsertLayer(0,layer); else
					_mapView.Map.AddLayer(layer);
				}
			}
			catch (Exception ex) { HelperExceptions.ExeptionMessage(ex, true); }
		}

		/// <summary>
		/// Empty names map to the default square. Names containing a slash are treated as asset
		/// paths and lowercased. Other names are looked up under symbols/. If loading returns null,
		/// the default symbol is used instead.
		/// </summary>
		internal static Bitmap SymbolFromFile(string sym_name) {
			Bitmap sym = null;
			if (string.IsNullOrEmpty(sym_name))
				sym=HelperAndroid.BitmapFromAssetFile("symbols/g16a_square.png");
			else if (sym_name.Contains("/")) // qvsymbols/... -> symbols/...(lowercase)
				sym = HelperAndroid.BitmapFromAssetFile(sym_name.ToLower());
			else
				sym = HelperAndroid.BitmapFromAssetFile(@"symbols/" + sym_name.ToLower());
			if (sym == null) sym = SymbolFromFile(null);
			return sym;
		}
		/// <summary>
		/// A percentage of 0 counts as 100. Example: 150% at factor 1.2 gives 26 * 150 / 100 = 39,
		/// then 39 * 1.2 = 46.8; callers truncate this to 46.
		/// </summary>
		private float SymbolSize(int size_percent) {
			if (size_percent == 0) size_percent = 100;
			return (SYMBOL_SIZE_PIXEL * size_percent / 100) * App.Settings.MarkScaleFactorF;
		}
		/// <summary>
		/// A percentage of 0 counts as 100. Example: 200% at factor 1 gives a 12 px inner line, and
		/// callers draw an 18 px outer line.
		/// </summary>
		private float LineWidth(int size_percent) {
			if (size_percent == 0) size_percent = 100;
			return (LINE_WIDTH_PIXEL * size_percent / 100) * App.Settings.MarkScaleFactorF;
		}

		/// <summary>
		/// Decodes an app drawable and scales it with both colours 0. Used only for the cursor and
		/// position icons.
		/// </summary>
		private Bitmap GetWpSymbol(int drawable_id, int size) {
			Bitmap bitmap = BitmapFactory.DecodeResource(LanmeTra.App.Current.Resources, drawable_id);
			return HelperAndroid.GetWpSymbol(bitmap, size, 0, 0);
		}
		#endregion read from db

		#region remove
		/// <summary>
		/// A route layer owns its waypoint markers through RwpMarker. They are removed from the
		/// view first so no orphaned markers stay on the map once the layer is gone.
		/// </summary>
		internal void CloseLayer(Layer layer) {
			if (layer != null) {
				var ll = layer as LayerPolyline_Qvm;
				if (ll != null) {
					foreach (MapMarker m in ll.RwpMarker)
						_mapView.RemoveMarker(m);
				}
				_mapView.Map.RemoveLayer(layer);
				layer.Close();
				layer = null;
			}
		}

		/// <summary>
		/// Closes only the first layer whose Tag equals the mark. This relies on every layer having
		/// a non-null Tag.
		/// </summary>
		internal void CloseLayer(IMarkEx tag) {
			if (tag != null)
				for (int i = 0; i < _mapView.Map.LayerCount; i++) {
					Layer layer = _mapView.Map[i];
					if (layer.Tag.Equals(tag)) {
						CloseLayer(layer);
						return;
					}
				}
		}

		/// <summary>
		/// Re-reads each shown mark from the database. It drops layers and markers whose mark is
		/// gone or no longer visible, and applies changes to the Hidden flag.
		/// </summary>
		internal void ClearDeleted() {
			int i = 0;

			// maps
			while (i < _mapView.Map.LayerCount) {
				var tag = (IMarkEx)_mapView.Map[i].Tag;
				IMark mark = DbHelper.ReadMarkFromDb(tag);
				if (mark == null || !mark.Visible) { // completely deleted
					// CloseLayer shifts the next layer into index i, so i is not incremented on
					// this branch.
					CloseLayer(_mapView.Map[i]); // deleted, no increment
				} else {
					// A layer is dirty when its visibility disagrees with the tag's Hidden flag.
					// Only then are the layer and its route waypoint markers updated.
					var dirty = _mapView.Map[i].IsVisible != !tag.Hidden;

					if (dirty) {
						_mapView.Map[i].IsVisible = !tag.Hidden;
						// visibility of routewp
						var ll = _mapView.Map[i] as LayerPolyline_Qvm;
						if (ll != null)
							foreach (MapMarker rwp in ll.RwpMarker)
								(rwp.View as FrameLayout).Visibility = tag.Hidden ? ViewStates.Invisible : ViewStates.Visible;
					}
					i++;
				}
			}

			// markers
			i = 0;
			// Untagged markers and route waypoint markers (Wp_rt) are skipped; route waypoints
			// follow their route layer in the loop above.
			while (i < _mapView.Markers.Count) { // not cursormarker/ posmarker and route waypoint markers
				var m = (IMarkEx)_mapView.Markers[i].Tag;
				if (m != null && m.Datatype != EnumsConsts.eDatatypes.Wp_rt) {
					(_mapView.Markers[i].View as FrameLayout).Visibility = m.Hidden ? ViewStates.Invisible : ViewStates.Visible;
					IMark mark = DbHelper.ReadMarkFromDb(m);
					if (mark == null || !mark.Visible)
						_mapView.RemoveMarker(_mapView.Markers[i]);
					else i++;
				} else
					i++;
			}
		}
		/// <summary>
		/// Passing save=false drops the map layers without writing the visible flag back to the
		/// database.
		/// </summary>
		internal void ClearMaps() {
			HideAll(LanraVia.Db.EnumsConsts.eDatatypes.Map, false);
			CurrentMainmap = null;
			CurrentFirstOverlay = null;
		}
		/// <summary>
		/// Removes track and route layers, together with their route waypoint markers, and then
		/// every marker. The cursor and position markers are gone too, so AddCursor and
		/// AddMyLocation would have to be called again to recreate them.
		/// </summary>
		internal void ClearMarks() {
			HideAll(LanraVia.Db.EnumsConsts.eDatatypes.Track, false);
			HideAll(LanraVia.Db.EnumsConsts.eDatatypes.Route, false);
			_mapView.ClearMarkers();
			onlinetrack = null;
			cursormarker = null;
			posmarker = null;
		}
		#endregion

		#region selections
		/// <summary>
		/// Collects every tagged marker into one segment: waypoints, shared locations and route
		/// waypoints. The cursor and position markers are left out because they have no tag.
		/// </summary>
		internal Segment PointsWps {
			get {
				Segment res = new Segment();
				foreach (var m in _mapView.Markers)
					if (m.Tag != null) res.Add(new Trackpoint() { Lat = m.Location.Latitude, Lon = m.Location.Longitude });
				return res;
			}
		}
		/// <summary>
		/// Concatenates the Track of every tagged layer, whatever its datatype.
		/// </summary>
		internal Segments SegmentsRoutesTracks {
			get {
				Segments res = new Segments();
				for (int i = 0; i < _mapView.Map.LayerCount; i++)
					if (_mapView.Map[i].Tag != null) {
						var p = (IMarkEx)_mapView.Map[i].Tag;
						res.AddRange(p.Track);
					}
				return res;
			}
		}

		/// <summary>
		/// Converts the view's LeftTop and RightBottom corners through the map projection into
		/// bounds. It returns an empty area before layout (height 0) or when there is no view yet.
		/// </summary>
		internal LocationArea CurrentVisibleMapDetail {
			get {
				if (_mapView.CurrentHeight == 0 || _mapView.CurrentView == null) return new LocationArea();

				PointF2D LeftTop = _mapView.CurrentView.LeftTop;
				PointF2D RightBottom = _mapView.CurrentView.RightBottom;
				return new LocationArea() {
					West = _mapView.Map.Projection.XToLongitude(LeftTop[0]),
					South = _mapView.Map.Projection.YToLatitude(LeftTop[1]),
					East = _mapView.Map.Projection.XToLongitude(RightBottom[0]),
					North = _mapView.Map.Projection.YToLatitude(RightBottom[1]),
				};
			}
		}
		/// <summary>
		/// Returns groups in the order maps, tracks, routes, waypoints. Empty groups are left out,
		/// so a group's position does not tell its type. As side effects it sets Name2 labels and
		/// copies each waypoint marker's visibility into Hidden.
		/// </summary>
		internal List<List<IMarkEx>> CurrentContent() {

			var res = new List<List<IMarkEx>>();
			var tc = new List<IMarkEx>(); var tr = new List<IMarkEx>(); var tm = new List<IMarkEx>(); var tw = new List<IMarkEx>();
			for (int i = 0; i < _mapView.Map.LayerCount; i++) {
				var ml = (IMarkEx)_mapView.Map[i].Tag;
				if (ml.Datatype == EnumsConsts.eDatatypes.Map) {
					// Index 0 is the base map because AddMap inserts Layer 0 maps at the front.
					if (i == 0) ml.Name2 = " (Main map)";
					tm.Add(ml);
				}
				else if (ml.Datatype == EnumsConsts.eDatatypes.Route) { if (ml==App.NaviHelper.ActiveRoute) ml.Name2 = " (Active route)"; tr.Add(ml); }
				else if (ml.Datatype == EnumsConsts.eDatatypes.Track) { if (_mapView.Map[i] == onlinetrack) ml.Name2 = " (Active Track log)"; tc.Add(ml); }
			}
			for (int i = 0; i < _mapView.Markers.Count; i++) {
				var m = (IMarkEx)_mapView.Markers[i].Tag;
				if (m != null && m.Datatype == EnumsConsts.eDatatypes.Waypoint) {
					// Markers with the Waypoint datatype are expected to carry a WaypointEx.
					if ((m as WaypointEx).IsSharedLocation)
						m.Name2=" (Shared location)";
					m.Hidden = (_mapView.Markers[i].View as FrameLayout).Visibility == ViewStates.Invisible;
					tw.Add(m);
				}
			}

			if (tm.Count > 0) res.Add(tm);
			if (tc.Count > 0) res.Add(tc);
			if (tr.Count > 0) res.Add(tr);
			if (tw.Count > 0) res.Add(tw);
			return res;
		}
		#endregion
		
		#region Show/ Hide
		/// <summary>
		/// Waypoints always get Visible=false written back, whatever save is. Layers are only
		/// written back when save is true. Both loops advance i only when nothing was removed at
		/// that index.
		/// </summary>
		internal void HideAll(LanraVia.Db.EnumsConsts.eDatatypes datatype,bool save) {
			{
				int i = 0;
				switch (datatype) {
					case LanraVia.Db.EnumsConsts.eDatatypes.Waypoint:
						while (i < _mapView.Markers.Count) {
							var tag = (IMarkEx)_mapView.Markers[i].Tag;
							if (tag != null && tag.Datatype != EnumsConsts.eDatatypes.Wp_rt) {
								tag.Mark.Visible = false;
								tag.Save(false);
								_mapView.RemoveMarker(_mapView.Markers[i]);
							} else
								i++;
						}
						return;
					case LanraVia.Db.EnumsConsts.eDatatypes.Route:
					case LanraVia.Db.EnumsConsts.eDatatypes.Track:
					case LanraVia.Db.EnumsConsts.eDatatypes.Map:
						i = 0;
						while (i < _mapView.Map.LayerCount) {
							var layer = (IMarkEx)_mapView.Map[i].Tag;
							if (layer.Datatype == datatype) {
								if (save) {
									layer.Mark.Visible = false;
									layer.Save(false);
								}
								CloseLayer(_mapView.Map[i]);
							} else i++;
						}
						if (datatype == EnumsConsts.eDatatypes.Map) {
							CurrentMainmap = null;
							CurrentFirstOverlay = null;
						} else if (datatype == EnumsConsts.eDatatypes.Track) {
							onlinetrack = null;
						}
						return;
					// WpRt markers are left alone; they follow their route layer.
					case LanraVia.Db.EnumsConsts.eDatatypes.WpRt: return;
				}
			}
		}
		#endregion

		#region cursor
		/// <summary>
		/// Placed at 0,0 without a tag and moved elsewhere. The icon is 60 px at scale factor 1.
		/// </summary>
		internal void AddCursor() {
			Bitmap bitmap = GetWpSymbol(Resource.Drawable.icon_c, (int)(60*App.Settings.MarkScaleFactorF));
			cursormarker = new MapMarker(context, new GeoCoordinate(0, 0), bitmap, null);
			_mapView.AddMarker(cursormarker);
		}
		#endregion
		#region mylocation and shared location

        internal void AddMyLocation() {
            Bitmap bitmap = GetWpSymbol(Resource.Drawable.icon_o, (int)(100 * App.Settings.MarkScaleFactorF));
            posmarker = new MapMarker(context, new GeoCoordinate(0, 0), bitmap, null);
            _mapView.AddMarker(posmarker);
        }

		/// <summary>
		/// Shared locations are labelled with their name plus the local short date, and they start
		/// the polling timer. Other waypoints show their name unless NoNameOnMap is set. Default
		/// styling is applied before the symbol, size and colours are read.
		/// </summary>
		internal void AddWaypoint(WaypointEx wpex) {
			var wp = (Waypoint)wpex.Mark;
			string name = null;
			if (wpex.IsSharedLocation) {
				name = wp.Name + " " + Units.ToStringDateShort(wp.Datetime.ToLocalTime());
				AddSharedUpdates();
			}
			else if (HelperX.IsFlagNotSet(wp.Flags, (int)LanraVia.Db.EnumsConsts.Flags.NoNameOnMap))
				name = wp.Name;
			
			DbHelper.SetDefaultStyle(wp, true);
			Bitmap bitmap = HelperAndroid.GetWpSymbol(
				SymbolFromFile(wp.Symbol),
				(int)SymbolSize(wp.Size1),
				wp.Color1,
				wp.Color2);
			MapMarker mark = new MapMarker(context, AppConverters.FromCoordinate(wp.Coordinate), bitmap, name);
			mark.Tag = wpex;
			mark.AddClick(MapMarker_Click);
			_mapView.AddMarker(mark);

			if (wpex.IsSharedLocation) {
				// Only shared locations are turned to their course.
				mark.CourseRotation = wp.Course;
			}
		}

		/// <summary>
		/// Disposes the timer and drops the client, so the next AddSharedUpdates creates both anew.
		/// </summary>
		private void StopSharedUpdates() {
			if (_sharedTimer != null)
				_sharedTimer.Dispose();
			_sharedTimer = null;
			_sharedClient = null;
		}
		private void AddSharedUpdates() {
			if (_sharedTimer == null) {
				// Half the share interval in ms. Example: 60 s gives 30000 ms, and the first tick
				// also comes after 30000 ms.
				var period = App.Settings.ShareIntervallSeconds * 1000 / 2; // SharedLocations frequently to update todays line
				_sharedTimer = new Timer(state => UpdateAllShared(), null, period, period);
				_sharedClient = new AzureRestClient();
			}
		}
		/// <summary>
		/// Runs on the timer thread and awaits one UpdateLocation per shared-location marker in
		/// turn. On a result that is both Ok and Done, it saves the waypoint and posts the marker
		/// changes to the view's UI thread. Any exception ends the whole pass silently.
		/// </summary>
		async private void UpdateAllShared() {
			try {
				foreach (var mark in _mapView.Markers) {
					var wp = mark.Tag as WaypointEx;
					if (wp != null && wp.IsSharedLocation) {
						var wpd = wp.Mark as Waypoint;
						// The delegate captures this iteration's mark and wpd, because a foreach
						// variable is fresh on each pass.
						Action<AzureResult> done = delegate(AzureResult result) {
							System.Diagnostics.Debugger.Log(2, "UpdateAllShared", result.Status);
							if (result.Ok && result.Done) {
								AllMyData.SharedLocations.SaveWaypoint(wpd);

								string name = wpd.Name + " " + Units.ToStringDateShort(wpd.Datetime.ToLocalTime());
								var view = (mark.View as FrameLayout);
								// Marker properties are changed through view.Post so they run on
								// the UI thread.
								view.Post(new Action(() =>
								{
									mark.LabelText = name;
									mark.Location = AppConverters.FromCoordinate(wpd.Coordinate);
									mark.CourseRotation = wpd.Course;
								}));
						}};
						await _sharedClient.UpdateLocation(wpd, done);
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Compares against the cached tilt and rotates every marker only when the tilt has
		/// changed.
		/// </summary>
		internal void UpdateMapTilt() {
			if (_lastMapTilt != _mapView.MapTilt.Value) {
				_lastMapTilt = _mapView.MapTilt.Value;
				foreach (var mark in _mapView.Markers)
					mark.UpdateRotation();
			}
		}
#endregion

		#region routes
		/// <summary>
		/// Skips points flagged CursorRoute. The Tag links the waypoint to its route for the click
		/// menu, and adding the marker to RwpMarker makes it removed and hidden together with the
		/// route layer.
		/// </summary>
		internal void AddRouteWaypoint(RouteWaypoint rwp, RouteEx parent_route, LayerPolyline_Qvm ll) {
			if (HelperX.IsFlagNotSet(rwp.Flags, (int)LanraVia.Db.EnumsConsts.Flags.CursorRoute)) {
				DbHelper.SetDefaultStyle(rwp, true);
				string name = rwp.Name;
				if (HelperX.IsFlagSet(rwp.Flags, (int)LanraVia.Db.EnumsConsts.Flags.NoNameOnMap)) name = null;
				Bitmap bitmap_src = SymbolFromFile(rwp.Symbol);

				Bitmap bitmap = HelperAndroid.GetWpSymbol(bitmap_src, (int)SymbolSize(rwp.Size1), rwp.Color1, rwp.Color2);
				MapMarker mark = new MapMarker(context, AppConverters.FromCoordinate(rwp.Coordinate), bitmap, name);
				mark.Tag = new RouteWaypointEx(rwp, parent_route);
				mark.AddClick(MapMarker_Click);

				ll.RwpMarker.Add(mark);
				_mapView.AddMarker(mark);
			}
		}
		/// <summary>
		/// On success the old layer is closed and AddRoute rebuilds it, which calculates again. On
		/// a final failure (not busy) the last edit is undone and the summary shown. Progress gets
		/// the summary while busy and null otherwise.
		/// </summary>
		internal void UpdateRoute(RouteEx routeex) {
			Action<NaviStatus> recalc_done = delegate(NaviStatus result) {
				((Android.App.Activity)context).RunOnUiThread(new Action(() =>
				{
					if (result.ResultOk) {
						// save calculated
						CloseLayer(routeex);
						AddRoute(routeex);
					}
					else {
						if (!result.IsBusy) {
							//undo
							routeex.UndoLast();

							HelperAndroid.ShowToast(result.ResultSummary, context);
						}
					}
				}));
				_mapReportProgress(result.IsBusy ? result.ResultSummary : null);
			};
			routeex.Calculate(recalc_done, true);
		}

		/// <summary>
		/// Returns without adding a layer when Flags is 0 or the route has no points. Otherwise the
		/// empty layer is added before calculation, so it is already on the map and findable by its
		/// tag while the route is computed.
		/// </summary>
		internal void AddRoute(RouteEx routex) {
			LayerPolyline_Qvm ll = new LayerPolyline_Qvm(); ll.Tag = routex;

			var rt = (Route)routex.Mark;
			if (rt.Flags == 0) return;
			if (routex.PointsCount == 0) return;

			_mapView.Map.AddLayer(ll);

			Action<NaviStatus> recalc_done = delegate(NaviStatus result) {
				if (result.ResultOk) {
					// Saves only when a full save is pending and the route is already stored (Id
					// not 0).
					if (routex.NeedFullsave == true && routex.Mark.Id != 0) routex.Save(true);
					DbHelper.SetDefaultStyle(rt, true);
					float width1 = LineWidth(rt.Size1);
					float width2 = width1 * 1.5F;
					// Only the first segment of the calculated track is drawn.
					var seg = routex.Track[0];
					var numpts = seg.Count;
					double[] lon = new double[numpts]; double[] lat = new double[numpts];
					for (int j = 0; j < numpts; j++) {
						var p = seg[j];
						lon[j] = seg[j].Lon; lat[j] = seg[j].Lat;
					}
					((Android.App.Activity)context).RunOnUiThread(new Action(() =>
					{
						ll.AddPolyline(lat, lon, width1, rt.Color1, width2, rt.Color2);
						foreach (var w in routex.Navi.ResultDirectons)
							AddRouteWaypoint(w, routex, ll);
					}));
				}
				_mapReportProgress(result.IsBusy ? result.ResultSummary : null);
			};
			routex.Calculate(recalc_done, true);
		}
		#endregion routes

		#region online tracking
		/// <summary>
		/// Runs on the UI thread through Post. The first point lazily creates the log layer. If no
		/// log track exists, or it has no points, the point is dropped.
		/// </summary>
		internal void AddOnlineTrackPoint(Coordinate newlocation) {
			_mapView.Post(new Action(() =>
			{
				if (onlinetrack == null) {
					var track = AllMyData.GpsOnlineLogs.GetOnlineTrack(null, false);
					if (track != null)
						AddTrack(new TrackEx(track, AllMyData.GpsOnlineLogs), true);
				}
				if (onlinetrack != null)
					onlinetrack.AddPointToPolyline(newlocation.Latitude, newlocation.Longitude, 0);
			}));
		}
		/// <summary>
		/// Draws one polyline per segment and adds the layer only if it reports IsOk. For the
		/// online log it first closes the previous log layer.
		/// </summary>
		internal void AddTrack(TrackEx trex, bool iscurrentonlinetrack) {
			if (trex == null || trex.Mark == null) return;
			var t = (Track)trex.Mark;
			if (trex.Track.FirstPoint == null) return; // empty track
			if (iscurrentonlinetrack && onlinetrack != null)
				CloseLayer(onlinetrack);

			LayerPolyline_Qvm ll = new LayerPolyline_Qvm(); ll.Tag = trex;
			DbHelper.SetDefaultStyle(t, true);
			float width1 = LineWidth(t.Size1);
			float width2 = width1 * 1.5F;
			foreach (Segment seg in trex.Track) {
				var numpts = seg.Count;
				double[] lon = new double[numpts]; double[] lat = new double[numpts];
				for (int j = 0; j < numpts; j++) {
					lon[j] = seg[j].Lon; lat[j] = seg[j].Lat;
				}
				ll.AddPolyline(lat, lon, width1, t.Color1, width2, t.Color2);
			}
			if (ll.IsOk) {
				_mapView.Map.AddLayer(ll);
				if (iscurrentonlinetrack)
					onlinetrack = ll;
			}
		}
		#endregion online tracking

		#region TouchTest on route

		internal bool HitTestPolylines(Coordinate coo) {
			// touchable accuracy
			double tol = ((CurrentVisibleMapDetail.WidthInDegrees + CurrentVisibleMapDetail.HeightInDegrees) * 2) / 100;

			// The first visible polyline layer hit, in layer order, gets the popup.
			for (int i = 0; i < _mapView.Map.LayerCount; i++) {
				var ll = _mapView.Map[i] as LayerPolyline_Qvm;
				if (ll != null) {
					var markex = (IMarkEx)_mapView.Map[i].Tag;
					if (!markex.Hidden) {
						int hit = markex.Track.HitLine(coo, tol);
						if (hit >= 0) {
							int j = 0;
							if (markex.Datatype == EnumsConsts.eDatatypes.Route) {
								// check real route (not straight)
								Segment rs = ((RouteEx)markex).Navi.ResultTrack;
								// Refreshes the mapping from track point indexes to route waypoint
								// indexes before GetNextRwpIdx reads it.
								rs.RecalcTrpIdx2RwpIdx(((RouteEx)markex).RWPs);
								j = hit;
								// For a route, the hit index on the calculated track becomes the
								// index of the route waypoint before the hit: the one before the
								// waypoint the hit segment leads to. The insert menu then places a
								// new point after it.
								hit = rs.GetNextRwpIdx(hit + 1) - 1;
							}
							System.Diagnostics.Debugger.Log(2, "Hittest", markex.Mark.Name + " " + hit + " " + j);
							Polyline_Popup(markex, hit, coo);
							return true;
						}
					}
				}
			}
			return false;
		}

		#endregion TouchTest on route

		#region menu

		/// <summary>
		/// A PopupMenu needs an anchor View, so a temporary marker is placed at the touch point and
		/// removed and disposed when the menu closes. For routes, pop_routeex is set here for the
		/// handlers to use.
		/// </summary>
		private void Polyline_Popup(IMarkEx markex, int point_idx, Coordinate coo) {
			MapMarker dummy = new MapMarker(context, new GeoCoordinate(coo.Latitude, coo.Longitude), null, null);
			_mapView.AddMarker(dummy);
			Android.Widget.PopupMenu menu = new Android.Widget.PopupMenu(context, dummy.View);
			menu.Menu.Add(0, menu_mark_info, 0, "Info " + markex.Mark.Name);
			menu.Menu.Add(0, menu_mark_hide, 0, LanraVia.Localization.AppResources.HideWP);

			if (markex.Datatype == LanraVia.Db.EnumsConsts.eDatatypes.Route) {
				pop_routeex = (RouteEx)markex;
				menu.Menu.Add(0, menu_rwp_insert, 0, LanraVia.Localization.AppResources.InsertRwp);
				if (pop_routeex.CanUndo) menu.Menu.Add(0, menu_rwp_undo, 0, "Undo");

				menu.Menu.Add(0, menu_rt_recalc, 0, LanraVia.Localization.AppResources.RouteRecalc);
			}
			menu.MenuItemClick += new EventHandler<Android.Widget.PopupMenu.MenuItemClickEventArgs>((s, e) =>
			{
				switch (e.Item.ItemId) {
					case menu_mark_info: context.StartActivity(new Intent(context, MarkInfo.EditMark(markex))); break;

					case menu_mark_hide:
						markex.Mark.Visible = false;
						markex.Save(false);
						CloseLayer(markex);
						break;

					// The new point goes after the route waypoint found by the hit test.
					case menu_rwp_insert: AddRouteWpDrag(coo, point_idx + 1, false); break;
					case menu_rwp_insert_via: AddRouteWpDrag(coo, point_idx + 1, true); break;
					case menu_rt_recalc: pop_routeex.NeedRecalc = true; UpdateRoute(pop_routeex); break;
					case menu_rwp_undo: pop_routeex.UndoLast(); UpdateRoute(pop_routeex); break;
				}
			});

			menu.DismissEvent += new EventHandler<Android.Widget.PopupMenu.DismissEventArgs>((s, e) =>
			{
				_mapView.RemoveMarker(dummy);
				dummy.Dispose();
			});
			menu.Show();
		}

		/// <summary>
		/// Shows a draggable marker. While it moves, it snaps its label to the first tagged marker
		/// it overlaps and remembers that mark. On drop it inserts the remembered mark, a Waypoint
		/// being converted with ToRwp, or a new unnamed point at the drop location. Then it
		/// recalculates pop_routeex.
		/// </summary>
		private void AddRouteWpDrag(Coordinate start_coo, int insert_at, bool isvia) {
			IMark use_wp = null;
			RouteWaypoint newrwp = new RouteWaypoint() { Name = LanraVia.Localization.AppResources.MoveNewRWP, Coordinate = start_coo };
			DbHelper.SetDefaultStyle(newrwp, true);
			if (isvia) DbHelper.SetViaPoint(newrwp);

			Bitmap bitmap_src = SymbolFromFile(newrwp.Symbol);
			Bitmap bitmap = HelperAndroid.GetWpSymbol(bitmap_src, (int)SymbolSize(newrwp.Size1), newrwp.Color1, newrwp.Color2);
			MapMarker newrwp_mark = new MapMarker(context, AppConverters.FromCoordinate(newrwp.Coordinate), bitmap, newrwp.Name);
			_mapView.AddMarker(newrwp_mark);

			// Drag-Done
			Action done = new Action(() =>
			{
				_mapView.RemoveMarker(newrwp_mark);
				if (use_wp != null) {
					if (use_wp.GetType() == typeof(Waypoint)) newrwp = ((Waypoint)use_wp).ToRwp;
					else newrwp = (RouteWaypoint)use_wp;
				}
				else {
					newrwp.Coordinate = new Coordinate(newrwp_mark.Location.Latitude, newrwp_mark.Location.Longitude);
					newrwp.Name = "";
				}
				// Applied again because newrwp may have been replaced by the snapped mark.
				if (isvia) DbHelper.SetViaPoint(newrwp);
				pop_routeex.InsertRouteWp(newrwp, insert_at);
				UpdateRoute(pop_routeex);
			});

			Action<double, double> moving = new Action<double, double>((lat, lon) =>
			{
				// Cleared on each move, so only a marker that still overlaps at the drop counts.
				use_wp = null;
				foreach (var mw in _mapView.Markers) // check too near waypoints
					if (mw.Tag != null && newrwp_mark.IsIntersecting(mw)) {
						newrwp_mark.LabelText = LanraVia.Localization.AppResources.UseThisWp + mw.LabelText;
						use_wp = ((IMarkEx)mw.Tag).Mark;
						break;
					}
				if (use_wp == null) newrwp_mark.LabelText = LanraVia.Localization.AppResources.MoveNewRWP;
			});

			newrwp_mark.StartDrag(done, moving);
		}


		const int menu_mark_info = 6101;
		const int menu_mark_hide = 6102;
		const int menu_mark_nav = 6104;
		const int menu_mark_move = 6105;
		const int menu_rwp_delete = 6103;
		const int menu_rwp_move = 6106;
		const int menu_rwp_insert = 6107;
		const int menu_rwp_insert_via = 6112;
		const int menu_rwp_insert_last = 6108;
		const int menu_rwp_insert_first = 6109;
		const int menu_rwp_undo = 6111;
		const int menu_rt_recalc = 6113;
		const int menu_cursorroute_add = 6110;

		/// <summary>
		/// Shared between the click handler and the menu handlers. Each new click overwrites them.
		/// </summary>
		MapMarker pop_marker; IMarkEx pop_markex; RouteEx pop_routeex; LayerPolyline_Qvm pop_layer;

		/// <summary>
		/// Scans the RwpMarker list of each route layer for pop_marker and returns the owning
		/// layer, or null if none holds it.
		/// </summary>
		private LayerPolyline_Qvm GetPopRouteLayer(MapMarker rwp_marker) {
			for (int i = 0; i < _mapView.Map.LayerCount; i++) {
				var ll = _mapView.Map[i] as LayerPolyline_Qvm;
				if (ll != null) {
					foreach (var rwp in ll.RwpMarker)
						if (rwp.Equals(pop_marker)) return ll;
				}
			}
			return null;
		}

		/// <summary>
		/// For a route waypoint it finds the owning layer and route, and the menu offers delete,
		/// move and, by position, insert first or last. Other marks get info and navigate, plus
		/// hide and move unless they have no view model. Pending drags are cancelled first.
		/// </summary>
		private void MapMarker_Click(object sender, EventArgs e) {
			pop_marker = (MapMarker)sender;
			pop_markex = (IMarkEx)pop_marker.Tag;
			if (pop_markex.Datatype == EnumsConsts.eDatatypes.Wp_rt) {
				pop_layer = GetPopRouteLayer(pop_marker);
				pop_routeex = (RouteEx)pop_layer.Tag;
			} else {
				pop_layer = null; pop_routeex = null;
			}

			if (pop_markex != null) {
				// end drag if any
				foreach (var m in _mapView.Markers)
					m.CancelDrag();

				bool online = pop_markex.Viewmodel == null;

				// Draw popup menu
				Android.Widget.PopupMenu menu = new Android.Widget.PopupMenu(context, pop_marker.View);
				menu.MenuItemClick += new EventHandler<Android.Widget.PopupMenu.MenuItemClickEventArgs>(menu_MenuItemClick);

				if (pop_routeex != null) {
					if(pop_routeex.Mark.Id != 0)
						menu.Menu.Add(0, menu_mark_info, 0, "Info " + this.pop_routeex.Mark.Name + "/" + pop_markex.Mark.Name);
					menu.Menu.Add(0, menu_rwp_delete, 0, LanraVia.Localization.AppResources.AppBarDeleteButtonText);
					menu.Menu.Add(0, menu_rwp_move, 0, LanraVia.Localization.AppResources.TextMove);
					var posrwp = ((RouteWaypoint)pop_markex.Mark).Pos;
					// Pos is 1-based. With a single point, only insert-first is offered.
					if (posrwp == 1) menu.Menu.Add(0, menu_rwp_insert_first, 0, LanraVia.Localization.AppResources.AddNewRwpFirst);
					else
						if (posrwp == pop_routeex.PointsCount) menu.Menu.Add(0, menu_rwp_insert_last, 0, LanraVia.Localization.AppResources.AddNewRwpEnd);
				} else {
					menu.Menu.Add(0, menu_mark_info, 0, "Info " + pop_markex.Mark.Name);
					if (!online) menu.Menu.Add(0, menu_mark_hide, 0, LanraVia.Localization.AppResources.HideWP);
					menu.Menu.Add(0, menu_mark_nav, 0, LanraVia.Localization.AppResources.NaviPageTitle + " " + LanraVia.Localization.AppResources.NaviTextDest);
					if (!online) menu.Menu.Add(0, menu_mark_move, 0, LanraVia.Localization.AppResources.TextMove);
				}
				// The context is expected to be the MapPage.
				if (((MapPage)context).IsCursorRouteMode)
					menu.Menu.Add(0, menu_cursorroute_add, 0, LanraVia.Localization.AppResources.AddToRoute);
				menu.Show();
			}
		}

		/// <summary>
		/// Acts on the marker and marks stored by the last MapMarker_Click.
		/// </summary>
		void menu_MenuItemClick(object sender, Android.Widget.PopupMenu.MenuItemClickEventArgs e){
			Action move;
			switch (e.Item.ItemId) {
				case menu_mark_info: context.StartActivity(new Intent(context, MarkInfo.EditMark(pop_markex))); break;
				case menu_mark_hide:
					pop_markex.Mark.Visible = false;
					pop_markex.Save(false);
					_mapView.RemoveMarker(pop_marker);
					break;

				case menu_mark_move:
					// Runs when the drag ends, so it reads the marker's final location.
					move = new Action(() => {
						((IMarkPoint)pop_markex.Mark).Lat = pop_marker.Location.Latitude;
						((IMarkPoint)pop_markex.Mark).Lon = pop_marker.Location.Longitude;
						pop_markex.Save(false);
					});
					pop_marker.StartDrag(move);
					break;

				case menu_mark_nav:
					NaviStarter.Goto(context, new RouteEx(pop_markex.Mark, pop_markex.Viewmodel, App.Settings.NaviOptions),true); break;

				case menu_rwp_delete:
					HelperAndroid.MessageBoxIfYes(
							string.Format(LanraVia.Localization.AppResources.MessageDeleteItems, pop_markex.Mark.Name),
							context,
							(s, ev) =>
							{
								pop_routeex.DeleteRouteWp((RouteWaypoint)pop_markex.Mark);
								UpdateRoute(pop_routeex);
							}); break;

				case menu_rwp_move:
					move = new Action(() =>
					{
						pop_routeex.MoveRouteWp((RouteWaypoint)pop_markex.Mark,
							new Coordinate(pop_marker.Location.Latitude, pop_marker.Location.Longitude));
						UpdateRoute(pop_routeex);
					});
					pop_marker.StartDrag(move);
					break;

				case menu_rwp_insert_last: AddRouteWpDrag(((RouteWaypoint)pop_markex.Mark).Coordinate, 9999, false); break; // InsertAfter(last)
				case menu_rwp_insert_first: AddRouteWpDrag(((RouteWaypoint)pop_markex.Mark).Coordinate, 0, false); break; // InsertAfter(first)

				// Route waypoints are added directly, plain waypoints via ToRwp, and any other
				// type is ignored.
				case menu_cursorroute_add:
					if (pop_markex.Datatype == EnumsConsts.eDatatypes.Wp_rt)
						((MapPage)context).AddToCursorRoute((RouteWaypoint)pop_markex.Mark);
					else
						if (pop_markex.Datatype == EnumsConsts.eDatatypes.Waypoint)
							((MapPage)context).AddToCursorRoute(((Waypoint)pop_markex.Mark).ToRwp);
					break;
			}
		}

		#endregion
	}
}
