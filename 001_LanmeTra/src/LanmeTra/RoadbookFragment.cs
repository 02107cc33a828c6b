/*
 * Shows a roadbook image scaled to the layout width, scrolled vertically by dragging, beside a
 * trip counter. The counter equals distance travelled minus a user correction. The options menu
 * opens a file selector or a distance prompt, and both return through OnActivityResult. The bitmap
 * is loaded on resume and released on pause. Each new location refreshes the trip and course
 * fields.
 */
using System;
using Android.OS;
using Android.Widget;
using LanraVia;
using LanraVia.Geo;
using Android.Locations;
using Android.Hardware;
using System.IO;
using Android.Graphics;
using Android.Webkit;
using Android.Views;
using Android.App;
using Android.Content;

namespace LanmeTra
{
	class RoadbookFragment : FragmentPvi, View.IOnTouchListener
	{
		/// <summary>
		/// Step in km for the plus and minus buttons.
		/// </summary>
		double delta_km = 0.1;
		const int menu_loadrb = 9001;
		const int menu_entertotaldist = 9002;
		Bitmap _bitmap;
		ImageView _imageView;
		LinearLayout _layoutRb;
		TextView txtTripDist, txtTripCap;
		/// <summary>
		/// Subtracted from the travelled distance, so dist_km = travelled km - dist_correction_km.
		/// </summary>
		double dist_correction_km;
		double dist_km;
		int layout_width = 0;
		int touch_y, scroll_y;
		/// <summary>
		/// Path whose load last returned no bitmap; LoadRB skips it until the setting changes.
		/// </summary>
		string _dontloadrb;

		public RoadbookFragment()
		{
			this.Name = "Roadbook";
			this.LayoutId = Resource.Layout.RoadbookFragment;
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			_imageView = View.FindViewById<ImageView>(Resource.Id.rbImageView);

			_imageView.SetOnTouchListener(this);

			_layoutRb = View.FindViewById<LinearLayout>(Resource.Id.rbLayout);
			_layoutRb.LayoutChange += _layoutRb_LayoutChange;

			txtTripDist = View.FindViewById<TextView>(Resource.Id.tripDistText);
			txtTripCap = View.FindViewById<TextView>(Resource.Id.tripCapText);
			txtTripDist.LongClick += delegate(object s, View.LongClickEventArgs ev)
			{
				// Setting the correction to the whole travelled distance resets the display to
				// 000.00.
				dist_correction_km = App.GpsHelper.MyLocation.DistanceTravelledMeter / 1000 ;
				Update();
			};

			View.FindViewById<Button>(Resource.Id.tripDistMinus).Click += delegate(object s, EventArgs ev)
			{
				// A larger value shown: lowering the correction by 0.1 raises the displayed
				// distance by 0.1.
				dist_correction_km -= delta_km;
				Update();
			};
			View.FindViewById<Button>(Resource.Id.tripDistPlus).Click += delegate(object s, EventArgs ev)
			{
				// The guard stops the displayed distance from dropping below zero. For example,
				// 0.15 becomes 0.05, but 0.05 stays unchanged.
				if (dist_km>delta_km)
				{
					dist_correction_km += delta_km;
					Update();
				}
			};
		}


		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			base.OnCreateOptionsMenu(menu, inflater);
			IMenuItem mi0 = menu.Add(0, menu_loadrb, 0, "Load roadbook");
			mi0.SetShowAsAction(ShowAsAction.Never);

			IMenuItem mi1 = menu.Add(0, menu_entertotaldist, 0, "Enter total dist");
			mi1.SetShowAsAction(ShowAsAction.Never);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case menu_entertotaldist:
					string a = txtTripDist.Text;
					// The current display text is offered as the default. The entered value comes
					// back under the "newname" extra.
					Intent i = NameDbObject.CreateIntentForReturn(View.Context, "Total Dist", "Enter new total distance in km", a);
					StartActivityForResult(i, menu_entertotaldist);
					return true;
				case menu_loadrb:
					string firstDir = "";
					string selected_path = "png";
					string sCurrentCacheLoc = App.Settings.CurrentRoadbook;
					if (!string.IsNullOrEmpty(sCurrentCacheLoc))
					{
						string cachePath = System.IO.Path.GetDirectoryName(sCurrentCacheLoc);
					}
					// firstDir is still "" here, and "png" is passed as the selector's last
					// argument.
					Intent intent = LanmeTra.Fileselector.FileSelector.CreateIntent(this.View.Context, "Select roadbook to open", firstDir, selected_path);
					StartActivityForResult(intent, menu_loadrb);
					return true;
				default:
					return base.OnOptionsItemSelected(item);
			}
		}

		public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			if (resultCode == (int)Result.Ok)
			{
				switch (requestCode)
				{
					case menu_entertotaldist:
						double a = 0;
						// Unparsable input leaves the correction unchanged.
						if (Double.TryParse(data.GetStringExtra("newname"), out a))
						{
							// The correction makes the display equal the entered value. For
							// example, with 12.3 km travelled and 10 entered, the correction is
							// 2.3 and the display shows 010.00.
							dist_correction_km = App.GpsHelper.MyLocation.DistanceTravelledMeter / 1000 - a;
							Update();
						}
						break;
					case menu_loadrb:
						string s = data.GetStringExtra("selectedfileobject");
						if (!string.IsNullOrWhiteSpace(s))
						{
							// The path is saved before LoadRB because LoadRB reads it from
							// settings.
							App.Settings.CurrentRoadbook = s;
							LoadRB();
							UpdateRB();
						}
						break;
				}
			}
		}

		void _layoutRb_LayoutChange(object sender, View.LayoutChangeEventArgs e)
		{
			// Each width change rescales the image. Before the first layout, the width is 0.
			layout_width = e.Right - e.Left;
			UpdateRB();
		}

		private void UpdateRB()
		{
			if (_bitmap != null)
			{
				// keep height in proportion to width
				double ratio = (double)layout_width / (double)_bitmap.Width;
				double nwidth = (double)_bitmap.Width * ratio;
				double nheight = (double)_bitmap.Height * ratio;

				_imageView.SetAdjustViewBounds(false);
				// FitXy stretches the image to the set size, which already keeps the aspect ratio.
				_imageView.SetScaleType(ImageView.ScaleType.FitXy);
				_imageView.LayoutParameters.Width = (int)nwidth;
				_imageView.LayoutParameters.Height = (int)nheight;

				// imageView contains _bitmap
				_imageView.SetImageBitmap(_bitmap);
			}

		}

		private void LoadRB()
		{
			UnloadRB();
			if (!String.IsNullOrEmpty(App.Settings.CurrentRoadbook) && App.Settings.CurrentRoadbook != _dontloadrb)
			{
				_bitmap = HelperAndroid.LoadBitmap(App.Settings.CurrentRoadbook, false);
				// A null bitmap marks this path so resumes do not retry it.
				if (_bitmap == null) _dontloadrb = App.Settings.CurrentRoadbook; // don't try again
			}
		}

		private void UnloadRB()
		{
			if (_bitmap != null)
			{
				// to ensure memory release has no reference on the imageview
				_imageView.SetImageBitmap(null);
				_bitmap.Dispose();
				_bitmap = null;
			}
		}

		public override void OnPause()
		{
			base.OnPause();
			App.GpsHelper.MyLocation.OnNewLocation -= LocationHelper_OnNewLocation;
			// Releasing the bitmap on pause frees its memory while the fragment is hidden.
			// OnResume loads it again.
			UnloadRB();
		}

		public override void OnResume()
		{
			base.OnResume();
			App.GpsHelper.MyLocation.OnNewLocation += LocationHelper_OnNewLocation;
			
			LoadRB();
			UpdateRB();
			Update();
		}

		private void LocationHelper_OnNewLocation(Coordinate newlocation)
		{
			Update();
		}

		private void Update()
		{
			Coordinate coo = App.GpsHelper.MyLocation.Location;
			// The GPS-off case is checked first and clears the course text. "No GPS.." leaves the
			// previous course shown.
			if (!App.Settings.GpsActive)
			{
				txtTripDist.Text = "GPS is off";
				txtTripCap.Text = "";
				return;
			}
			if (!coo.IsOk)
			{
				txtTripDist.Text = "No GPS..";
				return;
			}
			dist_km = App.GpsHelper.MyLocation.DistanceTravelledMeter / 1000 - dist_correction_km;
			// For example, 3.456 km shows as "003.46".
			txtTripDist.Text = dist_km.ToString("000.00");
			txtTripCap.Text = coo.Course.ToString("0");
		}

        public bool OnTouch(View v, MotionEvent ev)
        {
            // The mask drops the pointer-index bits so Down and Move compare correctly.
            MotionEventActions action = ev.Action & MotionEventActions.Mask;
            switch (action) 
            {
                case MotionEventActions.Down:
                    touch_y =  (int)ev.RawY; 
                    break;
            
                case MotionEventActions.Move:
                    int nschritt = (int)ev.RawY;
                    // RawY is in screen coordinates. Moving the finger up makes nsub positive and
                    // scrolls further into the image.
                    int nsub = touch_y- nschritt;
                    touch_y = nschritt;
                    int news = _imageView.ScrollY + nsub;
                    // Scroll is clamped between 0 and the image height minus the visible layout
                    // height. For example, a 2000-px image in a 1000-px layout can scroll at most
                    // 1000.
                    if (news < 0)  _imageView.ScrollY = 0;
                    else if (news > _imageView.Height - _layoutRb.Height ) _imageView.ScrollY = (_imageView.Height - _layoutRb.Height);
                    else _imageView.ScrollY = news;
                    scroll_y = _imageView.ScrollY;
                    break;
            }
		    // Every event is consumed so Move events keep arriving after Down.
		    return true;
        }

	}
}
