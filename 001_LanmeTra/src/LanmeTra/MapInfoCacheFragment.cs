/*
 * Edits the tile-cache behaviour of the map item open in MapInfoPage, and shows or clears that
 * map's cache file. On resume, Mark2Form turns the item's server and cache settings into one
 * checked radio button. On pause, Save runs Form2Mark, which writes the choice back as flags. The
 * clear and info buttons are enabled only for a stored, non-offline map.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

using LanraVia;
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Localization;

namespace LanmeTra
{
	internal class MapInfoCacheFragment : FragmentPvi
	{
		public MapInfoCacheFragment()
			: base()
		{
			Name = "Cache";
			LayoutId = Resource.Layout.MapInfoCache;
		}

		TextView txtCache;

		MapItem Thismark
		{
			// Read on every access, so it reflects whatever mark MapInfoPage currently holds.
			get { return MapInfoPage.Thismark.Mark as MapItem; }
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			txtCache = View.FindViewById<TextView>(Resource.Id.txtCache);
			Button btnCacheClear = View.FindViewById<Button>(Resource.Id.cmdCacheClear);
			btnCacheClear.Click += new EventHandler(CacheClear_Click);
			// An Id of 0 or an offline map disables both cache buttons.
			btnCacheClear.Enabled = (Thismark.Id != 0 && !Thismark.IsOfflineMap);
			btnCacheClear.Text = AppResources.TextClearCache;

			Button btnCacheInfo = View.FindViewById<Button>(Resource.Id.cmdCacheInfo);
			btnCacheInfo.Enabled = btnCacheClear.Enabled;
			btnCacheInfo.Click += new EventHandler(CacheInfo_Click);
		}

		public override void OnResume()
		{
			base.OnResume();
			View.FindViewById<RadioGroup>(Resource.Id.grpCache).Enabled = !Thismark.IsOfflineMap;
			Mark2Form();
		}

		public override void OnPause()
		{
			base.OnPause();
			Save();
		}

		void CacheClear_Click(object sender, EventArgs e)
		{
			try
			{
				string f = AllMyData.GetMapCacheName(Thismark.Name);
				// When no cache file exists, the confirmation is skipped and "No cache" is shown.
				if (File.Exists(f))
				{
					
					HelperAndroid.MessageBoxIfYes(AppResources.TextClearCache + "?", Activity,
					  delegate (object s, DialogClickEventArgs ev)
					  {
					  AllMyData.GetMapCache(Thismark.Name).DeleteAllTiles();
					  // Refreshes the text so the path, size and tile count after clearing are
					  // shown.
					  CacheInfo_Click(null, null);
					  }
					);
				}
				else
				{
					txtCache.Text = "No cache";
				}
			}
			catch (Exception ee)
			{
				HelperExceptions.ExeptionMessage(ee, true);
			}
		}

		void CacheInfo_Click(object sender, EventArgs e)
		{
			try
			{
				string f = AllMyData.GetMapCacheName(Thismark.Name);
				if (File.Exists(f))
				{
					FileInfo fi = new FileInfo(f);
					// Shows the cache path, the file size and the tile count reported by the cache
					// object.
					txtCache.Text = string.Format("{0}\n{1}, {2} tiles.", f, Units.FormatSizeMem(fi.Length), AllMyData.GetMapCache(Thismark.Name).CountTiles.ToString());
				}
				else
				{
					txtCache.Text = "No cache";
				}
			}
			catch (Exception ee)
			{
				HelperExceptions.ExeptionMessage(ee, true);
			}
		}

		#region DateInput/output


		public override void Save()
		{
			base.Save();
			Form2Mark();
		}

		void Mark2Form()
		{
			// Offline maps leave the radio buttons untouched; if the item uses neither server nor
			// cache, no button is checked here.
			if (!Thismark.IsOfflineMap)
			{
				if (Thismark.UseServerAuto)
				{
					View.FindViewById<RadioButton>(Resource.Id.radio_serverauto).Checked = true;
				}
				else if (Thismark.UseServer && !Thismark.UseCache)
				{
					View.FindViewById<RadioButton>(Resource.Id.radio_server).Checked = true;
				}
				else if (Thismark.UseServer && Thismark.UseCache)
				{
					View.FindViewById<RadioButton>(Resource.Id.radio_cache).Checked = true;
				}
				else if (!Thismark.UseServer && Thismark.UseCache)
				{
					View.FindViewById<RadioButton>(Resource.Id.radio_cache_only).Checked = true;
				}

			}
		}
		void Form2Mark()
		{
			if (!Thismark.IsOfflineMap)
			{
				// The three mode flags are cleared first so at most one is set; choosing
				// radio_cache sets none of them, leaving all three cleared, and other flag bits
				// are kept.
				int flags = Thismark.Flags;
				HelperX.FlagClear(ref flags, EnumsConsts.eFlags.UseServerAuto);
				HelperX.FlagClear(ref flags, EnumsConsts.eFlags.UseServerAlways);
				HelperX.FlagClear(ref flags, EnumsConsts.eFlags.UseCacheAlways);
				if (View.FindViewById<RadioButton>(Resource.Id.radio_serverauto).Checked)
				{
					HelperX.FlagSet(ref flags, EnumsConsts.eFlags.UseServerAuto);
				}
				else if (View.FindViewById<RadioButton>(Resource.Id.radio_server).Checked)
				{
					HelperX.FlagSet(ref flags, EnumsConsts.eFlags.UseServerAlways);
				}
				else if (View.FindViewById<RadioButton>(Resource.Id.radio_cache_only).Checked)
				{
					HelperX.FlagSet(ref flags, EnumsConsts.eFlags.UseCacheAlways);
				}
				Thismark.Flags = flags;
			}
		}
		#endregion

	}

}
