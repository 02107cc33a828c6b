/*
 * Details tab for a track, bound to the static TrackInfoPage.ThismarkEx. OnResume copies
 * visibility, rating, name, info and the track summary into the form, and OnPause writes all of
 * them except the summary back to the Track through Save.
 */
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
    class TrackInfoDetailsFragment : FragmentPvi 
    {
		/// <summary>
		/// This is a direct cast, so a mark that is not a Track throws InvalidCastException here
		/// instead of yielding null.
		/// </summary>
		private Track Thismark { get { return (Track)TrackInfoPage.ThismarkEx.Mark; }}
		InfoHtml _infoHtml;

        public TrackInfoDetailsFragment ()
		    {
	        	Name = "Info";
				LayoutId = Resource.Layout.FragmentTrackInfoDetails;			
		    }

        #region database save stuff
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
		
	    public override void  Save()
	    {
            base.Save();
			Form2Mark();
		}

		private void Mark2Form()
		{
			View.FindViewById<TextView>(Resource.Id.markInfoFolder).Text = DbHelper.GetDatabaseName(TrackInfoPage.ThismarkEx);
			View.FindViewById<CheckBox>(Resource.Id.checkvisible).Checked = Thismark.Visible;
			// Rating is stored doubled: 6 shows as 3 stars and is written back as 3*2 = 6.
			View.FindViewById<RatingBar>(Resource.Id.rating).Rating = Thismark.Rating/2.0F;
			View.FindViewById<TextView>(Resource.Id.textname).Text = Thismark.Name;	
			View.FindViewById<TextView>(Resource.Id.textViewTrackDetails).Text = TrackInfoPage.ThismarkEx.Summary;
			// Form2Mark reads _infoHtml, so it must exist first; OnResume creates it before any
			// OnPause.
			_infoHtml = new InfoHtml(View.FindViewById<EditText>(Resource.Id.htmlinfo), Thismark.Info);
		}
		
		private void Form2Mark()
		{
			// Nothing is written once the view no longer exists.
			if(View == null)
				return;
			Thismark.Visible = View.FindViewById<CheckBox>(Resource.Id.checkvisible).Checked;
			Thismark.Rating = (int)(View.FindViewById<RatingBar>(Resource.Id.rating).Rating*2);
			Thismark.Name = View.FindViewById<TextView>(Resource.Id.textname).Text;		
			Thismark.Info = _infoHtml.Info;
		}
		#endregion
        #endregion
    }
}
