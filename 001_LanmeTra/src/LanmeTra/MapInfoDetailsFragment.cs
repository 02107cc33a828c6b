/*
 * Edit tab for a map entry's details, bound to the MapItem behind the static MapInfoPage.Thismark.
 * OnResume copies the item into the form through Mark2Form, and OnPause writes the form back
 * through Save and Form2Mark, so edits reach the item whenever the tab is left. Writing to the
 * database is left to MapInfoPage.SaveChanges. A "global map" checkbox hides the bounds grid and,
 * when saving, zeroes the extent and zoom levels instead of parsing them.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using LanraVia.Db;
using LanraVia.Localization;

namespace LanmeTra
{
    class MapInfoDetailsFragment : FragmentPvi 
    {
		/// <summary>
		/// The 'as' cast gives null when the mark is not a MapItem. The property reads
		/// MapInfoPage.Thismark anew on each access.
		/// </summary>
		private MapItem Thismark { get { return MapInfoPage.Thismark.Mark as MapItem; }}
		InfoHtml _infoHtml;
		
		public MapInfoDetailsFragment ()
		    {
	        	Name = "Info";
				LayoutId = Resource.Layout.FragmentMapInfoDetails;			
		    }
	    
		public override void OnActivityCreated (Bundle savedInstanceState)
		    {
				base.OnActivityCreated (savedInstanceState);
				// The handler is attached before OnResume runs, so setting Checked in Mark2Form
				// also fires it, and the grid's visibility matches the loaded item.
				var checkBoxGlobalMap = View.FindViewById<CheckBox>(Resource.Id.checkBoxGlobalMap);
				checkBoxGlobalMap.CheckedChange += MapGlobal_CheckedChange;
			}
		
		void MapGlobal_CheckedChange (object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			var chk = sender as CheckBox;
			// Invisible hides the grid but keeps its layout space.
			View.FindViewById<GridLayout>(Resource.Id.gridLayoutMapBounds).Visibility = chk.Checked ? ViewStates.Invisible : ViewStates.Visible;
		}
		
		#region save back data
		public override void OnResume()
		{
			base.OnResume();
			Mark2Form();
		}
		
		public override void OnPause()
		{
			base.OnPause();
			Save();
		}

		public override void Save()
		{
			base.Save();
			Form2Mark();
		}
		
		private void Mark2Form()
		{
			View.FindViewById<TextView>(Resource.Id.markInfoFolder).Text = DbHelper.GetDatabaseName(MapInfoPage.Thismark);
			View.FindViewById<CheckBox>(Resource.Id.checkBoxGlobalMap).Checked = Thismark.IsGlobal;
			View.FindViewById<EditText>(Resource.Id.textMinZoomLevel).Text = Thismark.MinZoomLevel.ToString();
			View.FindViewById<EditText>(Resource.Id.textMaxZoomLevel).Text = Thismark.MaxZoomLevel.ToString();
			View.FindViewById<EditText>(Resource.Id.textAreaNorth).Text = Thismark.AreaNorth.ToString();
			View.FindViewById<EditText>(Resource.Id.textAreaSouth).Text = Thismark.AreaSouth.ToString();
			View.FindViewById<EditText>(Resource.Id.textAreaEast).Text = Thismark.AreaEast.ToString();
			View.FindViewById<EditText>(Resource.Id.textAreaWest).Text = Thismark.AreaWest.ToString();
			View.FindViewById<EditText>(Resource.Id.textLayer).Text = Thismark.Layer.ToString();
			View.FindViewById<CheckBox>(Resource.Id.checkvisible).Checked = Thismark.Visible;
			// Rating is stored as an int on a doubled scale: 7 shows as 3.5 stars, and Form2Mark
			// multiplies back, so 3.5 becomes 7.
			View.FindViewById<RatingBar>(Resource.Id.rating).Rating = Thismark.Rating/2.0F;
			View.FindViewById<TextView>(Resource.Id.textname).Text = Thismark.Name;		
			View.FindViewById<TextView>(Resource.Id.labelURL).Text = Thismark.Url;
			// _infoHtml is created here and read in Form2Mark, which relies on OnResume having run
			// first.
			_infoHtml = new InfoHtml(View.FindViewById<EditText>(Resource.Id.htmlinfo), Thismark.Info);
		}
		
		private void Form2Mark()
		{
			// Nothing is written once the view no longer exists.
			if(View == null)
				return;
			double helper;
			int helper2;
			bool isglobal = View.FindViewById<CheckBox>(Resource.Id.checkBoxGlobalMap).Checked;
			// A global map stores 0 for all four bounds and both zoom levels, discarding whatever
			// is typed in the hidden grid.
			if(isglobal)
			{
				//save map extent and zoom levels as 0
				Thismark.AreaNorth = 0;
				Thismark.AreaSouth = 0;
				Thismark.AreaEast = 0;
				Thismark.AreaWest = 0;
				Thismark.MinZoomLevel = 0;
				Thismark.MaxZoomLevel = 0;
			}
			else
			{
				// Each field is parsed in the current culture, the same culture ToString used in
				// Mark2Form. Text that does not parse leaves the earlier value; for example, an
				// empty North box keeps the old AreaNorth.
				if (Double.TryParse(View.FindViewById<EditText>(Resource.Id.textAreaNorth).Text, out helper))                                           
					Thismark.AreaNorth = helper;
				if (Double.TryParse(View.FindViewById<EditText>(Resource.Id.textAreaSouth).Text, out helper))                                           
					Thismark.AreaSouth = helper;
				if (Double.TryParse(View.FindViewById<EditText>(Resource.Id.textAreaEast).Text, out helper))
					Thismark.AreaEast = helper;
				if (Double.TryParse(View.FindViewById<EditText>(Resource.Id.textAreaWest).Text, out helper))                                           
					Thismark.AreaWest = helper;
				if (Int32.TryParse(View.FindViewById<EditText>(Resource.Id.textMinZoomLevel).Text, out helper2))
                    Thismark.MinZoomLevel = helper2;                                            
				if (Int32.TryParse(View.FindViewById<EditText>(Resource.Id.textMaxZoomLevel).Text, out helper2))                                           
					Thismark.MaxZoomLevel = helper2;							
			}
			// Layer, visibility, rating, name, URL and info are saved whether or not the map is
			// global.
			if (Int32.TryParse(View.FindViewById<EditText>(Resource.Id.textLayer).Text, out helper2))                                           
					Thismark.Layer = helper2;			
			Thismark.Visible = View.FindViewById<CheckBox>(Resource.Id.checkvisible).Checked;
			Thismark.Rating = (int)(View.FindViewById<RatingBar>(Resource.Id.rating).Rating*2);
			Thismark.Name = View.FindViewById<TextView>(Resource.Id.textname).Text;		
			Thismark.Url = View.FindViewById<TextView>(Resource.Id.labelURL).Text;
			Thismark.Info = _infoHtml.Info;
		}
		#endregion
    }
}
