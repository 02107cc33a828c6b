/*
 * Estimates and then downloads map tiles into the cache of the current main map, over a zoom
 * range. The tiles cover either the visible map area (mode 0) or a radius around the waypoints and
 * route/track segments of the marks on the map (mode 1). The static MarksInMapInstance supplies
 * the area, points and main map, and OnDestroy clears it. Every edit, mode switch and resume
 * rebuilds the tile list in CalculateTiles, which enables Start only for 1 to 5000 tiles.
 * btnOk_Click saves the parameters, then downloads the list tile by tile, and the shared
 * downloading flag lets Cancel end the loop.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Android.Content;
using LanraVia.Geo;
using LanraVia.Db;
using LanraVia.Localization;
using LanraVia.Tiles;
using Android.Content.PM;

namespace LanmeTra
{
[Activity(Theme = "@android:style/Theme.Holo.Light.Dialog", ExcludeFromRecents = true)]	
	public class CacheFiller: FragmentActivity
	{
		/// <summary>
		/// While this is null, CalculateTiles leaves the count at 0, so Start stays disabled.
		/// </summary>
		internal static MarksInMap MarksInMapInstance;

		TextView txtTiles;
		Button btnOk;
		Button btnCancel;
		EditText zmin;
		EditText zmax;
		EditText radius_m;
		RadioButton rb0;
		RadioButton rb1;
		/// <summary>
		/// 0 = visible map detail, 1 = around marks; the radius field is only read in mode 1.
		/// </summary>
		int mode;
		
		/// <summary>
		/// Rebuilt by every CalculateTiles call; btnOk_Click downloads exactly this list.
		/// </summary>
		List<WebTile> tiles;
		ProgressBar progress;
		
		/// <summary>
		/// z1, z2 and r hold the last parsed values, with z1 and z2 clipped to 1..18; btnOk_Click
		/// stores these in settings, not the raw field text.
		/// </summary>
		int z1;
		int z2;
		int r;
		/// <summary>
		/// True while the download loop runs. Cancel clears it to stop the loop, and Busy(false)
		/// reads it to choose between the success and cancelled texts.
		/// </summary>
		bool downloading;
		
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.cacheFill);
			Title = AppResources.TextCacheFill;
			txtTiles = FindViewById<TextView>(Resource.Id.txtTiles);
			progress = FindViewById<ProgressBar>(Resource.Id.progressBar);
			
			zmin = FindViewById<EditText>(Resource.Id.valueZmin);
			zmax = FindViewById<EditText>(Resource.Id.valueZmax);
			radius_m = FindViewById<EditText>(Resource.Id.valueR);
			zmin.Text = App.Settings.CacheFillZmin.ToString();
			zmax.Text = App.Settings.CacheFillZmax.ToString();
			radius_m.Text = App.Settings.CacheFillRadius.ToString();
			
			zmin.TextChanged += Params_TextChanged;
			zmax.TextChanged += Params_TextChanged;
			radius_m.TextChanged += Params_TextChanged;
			
			// handle mode
			rb0 = FindViewById<RadioButton>(Resource.Id.rb0);
			rb0.Text = AppResources.TextMapDetail;
			rb1 = FindViewById<RadioButton>(Resource.Id.rb1);
			rb1.Text = AppResources.CacheFillAroundMarks;
			mode = App.Settings.CacheFillMode;
			// The button is checked before the handlers are attached, so no recount fires here;
			// OnResume does the first count.
			if (mode == 0) rb0.Checked = true; else rb1.Checked = true;
			rb0.CheckedChange += Rb_CheckedChange;
			rb1.CheckedChange += Rb_CheckedChange;
			// radius enabled by mode
			radius_m.Enabled = mode == 1;
			
			// butttons
			btnOk = FindViewById<Button>(Resource.Id.btOk);
			btnOk.Click += btnOk_Click;
			btnOk.Text = "Start";
			
			btnCancel = FindViewById<Button>(Resource.Id.btCancel);
			btnCancel.Click += btnCancel_Click;
			btnCancel.Text = AppResources.CloseButton;
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			MarksInMapInstance = null;
		}
		
		void Rb_CheckedChange (object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			// Filtering on IsChecked ignores the event of the button being unchecked, so the mode
			// switch and recount run for the newly selected button only.
			if (e.IsChecked) {
				if (sender.Equals(rb0)) {
					radius_m.Enabled = false;
					mode = 0;
				} else {
					radius_m.Enabled = true;
					mode = 1;
				}
				CalculateTiles();
			}
		}

		void Params_TextChanged (object sender, TextChangedEventArgs e)
		{
			CalculateTiles();
		}

		protected override void OnResume()
		{
			base.OnResume();
			CalculateTiles();
		}
		
		protected override void OnPause()
		{
			base.OnPause();
		}
		
		async void btnOk_Click(object sender, EventArgs e)
		{
			// mainmap for backdrops?
			if (MarksInMapInstance.CurrentMainmap != null) {
				// Persists the clipped values and the mode so the next opening starts with them.
				App.Settings.CacheFillZmin = z1; 
				App.Settings.CacheFillZmax = z2;
				App.Settings.CacheFillRadius = r;
				App.Settings.CacheFillMode = mode;
				MapPage.NeedMapsRecreate = true;
				
				MapItem map = (MapItem) MarksInMapInstance.CurrentMainmap.Mark;
				ViewModel vm = AllMyData.GetMapCache(map.Name);
				string url = map.Url;
				// The first comma-separated item of Params replaces the {3} placeholder, e.g.
				// Params "a,b" turns "{3}" into "a".
				if (map.Params != null) {
					var split = map.Params.Split(new char[] {','});
					url = url.Replace("{3}", split[0]);
				}
				
				WMSTile wmsTile = null;
				// Matched case-insensitively; for other URLs wmsTile stays null.
				if (url.ToLower().Contains("service=wms")) wmsTile = new WMSTile(url);
				
				progress.Max = tiles.Count;
				// The click arrives on the UI thread, so RunOnUiThread runs Busy at once and
				// downloading is already true when the loop first checks it.
				Busy(true);
				foreach (LanraVia.Tiles.WebTile t in tiles) {
					progress.Progress += 1;
					string status = await WebTiles.DownloadTile(t, url, vm, true, wmsTile);
					txtTiles.Text = status != null ? status : "Downloading " + progress.Progress.ToString();
					// Checked after each awaited download, so Cancel takes effect once the current
					// tile finishes.
					if (! downloading) break;
				}
				// If the loop ran to the end, downloading is still true and the success text is
				// shown; after Cancel it shows the cancelled text.
				Busy(false);
			}
		}
		
		/// <summary>
		/// The status text must be chosen before downloading is overwritten with the new state.
		/// </summary>
		void Busy(bool busy)
		{
			RunOnUiThread (
				()=> {
					if (! busy) {
						txtTiles.Text = downloading ? AppResources.TextSuccess : AppResources.TextCancelled;
					}
					downloading = busy;
					rb0.Enabled = ! busy;
					rb1.Enabled = ! busy;
					zmin.Enabled = ! busy;
					zmax.Enabled = ! busy;
					radius_m.Enabled = ! busy && mode == 1;
					btnOk.Enabled = ! busy;
					progress.Progress = 0;
				}
			);
		}
		
		/// <summary>
		/// While downloading, the first press only requests a stop; a later press closes the
		/// dialog.
		/// </summary>
		void btnCancel_Click(object sender, EventArgs e)
		{
			if (downloading) {
				downloading = false;
				return;
			}
			this.Finish();
		}
		
		
		
		void CalculateTiles()
		{
			btnOk.Enabled = false;
			txtTiles.Text = "";
			int count = 0;
			int limit = 5000;		// download limit, show error when count > limit
			// TryParse sets a failed value to 0; any parse failure or a missing marks instance
			// leaves count at 0, showing zero tiles with Start disabled.
			if (    Int32.TryParse(zmin.Text, out z1) &&
			        Int32.TryParse(zmax.Text, out z2) &&
			        Int32.TryParse(radius_m.Text, out r) &&
			        (MarksInMapInstance != null)) 
			{
				// Only the zoom levels are clipped; if z1 ends above z2, the loops add no tiles.
				LanraVia.HelperX.Clip(ref z1, 1, 18);
				LanraVia.HelperX.Clip(ref z2, 1, 18);

				tiles = new List<WebTile>();
				if (mode == 1) {
					var pw = MarksInMapInstance.PointsWps;
					if (pw.Count > 0) {
						for (int z = z1; z <= z2; z++) {
							// The tile width at the first waypoint's latitude converts the radius
							// to whole tiles, e.g. r = 1000 m and wm = 150 m give 6 tiles.
							double wm = WebTiles.GetTileWidthMeter(z, pw[0].Lat);
							int radius_tiles_x = (int)(r / wm);
							tiles.AddRange(WebTiles.TileListPoints(pw, z, radius_tiles_x));
							// This only leaves the zoom loop; the count test below turns an
							// over-limit list into the limit message.
							if (tiles.Count > limit) break;
						}
					}
					// Segments are added even when there are no waypoints; the break below ends
					// only this segment's zoom loop, not the segment loop.
					foreach (var seg in MarksInMapInstance.SegmentsRoutesTracks) {
						for (int z = z1; z <= z2; z++) {
							if (seg.Count > 0) {
								double wm = WebTiles.GetTileWidthMeter(z, seg[0].Lat);
								int radius_tiles_x = (int)(r / wm);
								tiles.AddRange(WebTiles.TileListPolyline(seg, z, radius_tiles_x));
								if (tiles.Count > limit) break;
							}
						}
					}

				} else {
					LocationArea la = MarksInMapInstance.CurrentVisibleMapDetail;
					for (int z = z1; z <= z2; z++) {
						tiles.AddRange(WebTiles.TileListArea(la, z, 0, limit));
						if (tiles.Count > limit) break;
					}
				}
				count = tiles.Count;
			}
			// Over the limit, Start stays disabled, as set at the top of this method.
			if (count > limit) {
				txtTiles.Text = string.Format(AppResources.CacheFillLimit, limit);
				return;
			}
			
			txtTiles.Text = string.Format(AppResources.CacheTilesToLoad, count);
			btnOk.Enabled = count > 0;
		}		
	}
}
