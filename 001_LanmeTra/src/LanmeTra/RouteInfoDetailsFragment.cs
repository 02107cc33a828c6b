/*
 * Details tab for a route, bound to the static RouteInfoPage.ThismarkEx. OnResume fills the form
 * from the route, and OnPause saves the visible flag, rating, name and info back; the flags and
 * summary text is only displayed. A button opens the navigation options chooser, which gets
 * Mark2Form as its callback.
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
    class RouteInfoDetailsFragment : FragmentPvi 
    {
        public RouteInfoDetailsFragment ()
		    {
	        	Name = "Info";
				LayoutId = Resource.Layout.FragmentRouteInfoDetails;			
		    }

		public override void OnActivityCreated (Bundle savedInstanceState)
		    {
				base.OnActivityCreated (savedInstanceState);
				var button = View.FindViewById<Button>(Resource.Id.buttonNaviOptions);
				button.Click += Options_Click;
		    }
		// options button for NaviPopup
		void Options_Click (object sender, EventArgs e)
        {
			// The callback reads every field again from ThismarkEx, so the flags and summary text
			// show the current options. It also replaces any form edits not yet written back with
			// the route's stored values.
			Action callback = () => Mark2Form();
			new NaviOptionsChooser(ThismarkEx, Activity, callback);
		}
		
        #region database save stuff
		private RouteEx ThismarkEx { get { return RouteInfoPage.ThismarkEx; }}
		InfoHtml _infoHtml;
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
			View.FindViewById<TextView>(Resource.Id.markInfoFolder).Text = DbHelper.GetDatabaseName(ThismarkEx);
			View.FindViewById<CheckBox>(Resource.Id.checkvisible).Checked = ThismarkEx.Mark.Visible;
			View.FindViewById<RatingBar>(Resource.Id.rating).Rating = ThismarkEx.Mark.Rating/2.0F;
			View.FindViewById<TextView>(Resource.Id.textname).Text = ThismarkEx.Mark.Name;	
			// Shows the Flags value cast to EnumsConsts.eFlags in its enum text form, then the
			// summary on a new line.
			View.FindViewById<TextView>(Resource.Id.textViewRouteStyle).Text = ((EnumsConsts.eFlags)ThismarkEx.Mark.Flags) + "\n" + ThismarkEx.Summary;
			_infoHtml = new InfoHtml(View.FindViewById<EditText>(Resource.Id.htmlinfo), ThismarkEx.Mark.Info);
		}
		
		private void Form2Mark()
		{
			if(View == null)
				return;
			ThismarkEx.Mark.Visible = View.FindViewById<CheckBox>(Resource.Id.checkvisible).Checked;
			// Uses the same doubled scale as the display: 2.5 stars is stored as 5.
			ThismarkEx.Mark.Rating = (int)(View.FindViewById<RatingBar>(Resource.Id.rating).Rating*2);
			ThismarkEx.Mark.Name = View.FindViewById<TextView>(Resource.Id.textname).Text;		
			ThismarkEx.Mark.Info = _infoHtml.Info;
		}
		#endregion
        #endregion
    }
}
