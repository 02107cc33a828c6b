/*
 * Two fragments edit the mark that the hosting page holds, and an expandable list adapter shows a
 * track's or route's segments and their points. The details fragment reads the waypoint from the
 * static WpInfoPage.ThismarkEx. It copies visibility, rating, name, coordinates, altitude, time
 * and info into form fields. The style fragment copies colours, transparency, symbol, the name
 * flag and size into its controls. Both fragments run the same cycle: OnResume calls Mark2Form,
 * and OnPause calls Save, which calls Form2Mark, so edits land on the shared mark whenever a page
 * leaves the foreground. In the adapter, each segment is a group and each of its points is a child
 * row.
 */
using System;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using System.Resources;
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia;
using LanraVia.Localization;
using Android.Locations;

namespace LanmeTra
{
	#region PivotWaypoint

	class WpInfoDetailsFragment : FragmentPvi
	{
		InfoHtml _infoHtml = null;

		public WpInfoDetailsFragment()
		{
			Name = "Info";
			LayoutId = Resource.Layout.PutWptInfo;
		}

		/// <summary>
		/// This is read fresh on every access, so the fragment edits whichever waypoint was last
		/// passed to WpInfoPage.Edit. The `as` cast yields null when that mark isn't a Waypoint.
		/// </summary>
		Waypoint Thismark { get { return WpInfoPage.ThismarkEx.Mark as Waypoint; } }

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
			View.FindViewById<TextView>(Resource.Id.lblWptDbName).Text = DbHelper.GetDatabaseName(WpInfoPage.ThismarkEx);
			View.FindViewById<CheckBox>(Resource.Id.chkWptVisible).Checked = Thismark.Visible;
			// The mark stores the rating as twice the star count. For example, a stored 7 shows
			// 3.5 stars, and Form2Mark multiplies by 2 and truncates to write it back.
			View.FindViewById<RatingBar>(Resource.Id.ratbar1).Rating = Thismark.Rating / 2f;
			View.FindViewById<EditText>(Resource.Id.TxtWptName).Text = Thismark.Name;
			View.FindViewById<EditText>(Resource.Id.TxtWptCoo).Text = Coordinatesystems.ToStringCoo(Thismark.Coordinate);
			// A zero altitude leaves the field as the layout has it, so an unset altitude isn't
			// shown as a number.
			if (Thismark.Coordinate.Altitude != 0.0) View.FindViewById<EditText>(Resource.Id.TxtWptAlt).Text = Units.ToStringAlt(Thismark.Coordinate.Altitude, false);
			// An unset DateTime has year 1, so only real timestamps after 2000 are written into
			// the field. The field shows local time, while the mark keeps UTC.
			if (Thismark.Datetime.Year > 2000) View.FindViewById<EditText>(Resource.Id.TxtWptDateTime).Text = Thismark.DatetimeLocal.ToString();
			// Form2Mark reads the edited text back through _infoHtml.Info, so Mark2Form must have
			// run before Form2Mark.
			_infoHtml = new InfoHtml(View.FindViewById<EditText>(Resource.Id.TxtWptInfo), Thismark.Info);
		}

		internal void Form2Mark()
		{
			// Form2Mark is internal and reached through Save, which can run when the fragment has
			// no view. In that case nothing is written to the mark.
			if (View != null)
			{
				Thismark.Visible = View.FindViewById<CheckBox>(Resource.Id.chkWptVisible).Checked;
				Thismark.Rating = (int)(View.FindViewById<RatingBar>(Resource.Id.ratbar1).Rating * 2f);
				Thismark.Name = View.FindViewById<EditText>(Resource.Id.TxtWptName).Text;
				Thismark.Info = _infoHtml.Info;
				Coordinate coord = null;
				// Each field is written back only if it parses. Invalid coordinate, altitude or
				// date text keeps the mark's previous value instead of clearing it.
				if (Coordinatesystems.TryParse(View.FindViewById<EditText>(Resource.Id.TxtWptCoo).Text, ref coord)) { Thismark.Lat = coord.Latitude; Thismark.Lon = coord.Longitude; }
				double alt;
				if (Units.ParseAlt(View.FindViewById<EditText>(Resource.Id.TxtWptAlt).Text, out alt)) Thismark.Alt = alt;
				DateTime datetime;
				// The text was shown as local time, so the parsed value is converted back to UTC
				// before storing.
				if (DateTime.TryParse(View.FindViewById<EditText>(Resource.Id.TxtWptDateTime).Text, out datetime)) Thismark.Datetime = datetime.ToUniversalTime();
			}
		}

	}

	class InfoStyleFragment : FragmentPvi
	{
		/// <summary>
		/// When this bit is set in the mark's Flags, the name is hidden. The "show name" checkbox
		/// is therefore the inverse of the bit.
		/// </summary>
		const int FlagHideName = (int)EnumsConsts.Flags.NoNameOnMap;

		IMark thismark;
		IMarkStyle style;
		ImageButton btnSymbol;
		ImageButton btnColor1;
		ImageButton btnColor2;
		TextView lblSym1, lblSym2;
		Android.Graphics.Bitmap bmp1;
		RadioButton rbXS, rbS, rbM, rbL, rbXL;
		CheckBox chkName, chkDefault;
		SeekBar skbStyleAlpha;

		public InfoStyleFragment()
		{
			Name = AppResources.StylePageTitle;
			LayoutId = Resource.Layout.PutWptStyle;
		}

		public override void OnActivityCreated(Android.OS.Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);
			// The mark comes from the hosting PivotControl, not from WpInfoPage, so this fragment
			// works for any mark type. The mark must implement IMarkStyle, or the cast throws.
			thismark = ((PivotControl)Activity)._thismarkex.Mark;
			style = (IMarkStyle)thismark;
			DbHelper.SetDefaultStyle(style, false);
			lblSym1 = View.FindViewById<TextView>(Resource.Id.lblSym1);
			lblSym2 = View.FindViewById<TextView>(Resource.Id.lblSym2);
			View.FindViewById<TextView>(Resource.Id.txtLblColor).Text = AppResources.ParameterColor;
			View.FindViewById<TextView>(Resource.Id.txtLblColor2).Text = AppResources.ParameterColorBackground;
			chkName = View.FindViewById<CheckBox>(Resource.Id.chkName);
			chkDefault = View.FindViewById<CheckBox>(Resource.Id.chkDefault);
			skbStyleAlpha = View.FindViewById<SeekBar>(Resource.Id.skbStyleAlpha);
			skbStyleAlpha.ProgressChanged += skbStyleAlpha_ProgressChanged;
			btnColor1 = View.FindViewById<ImageButton>(Resource.Id.btnColor1);
			btnColor1.Click += new EventHandler(btnColor1_Click);
			btnColor2 = View.FindViewById<ImageButton>(Resource.Id.btnColor2);
			btnColor2.Click += new EventHandler(btnColor2_Click);
			btnSymbol = View.FindViewById<ImageButton>(Resource.Id.btn_Sym);
			// Only waypoints get the symbol picker and name checkbox. For other types these are
			// hidden and the size label reads as line width. Mark2Form and Form2Mark test this
			// visibility to decide whether to touch the symbol and the name flag.
			if (DbHelper.Datatype(thismark) == EnumsConsts.eDatatypes.Waypoint)
			{
				btnSymbol.Click += new EventHandler(btnSymbol_Click);
				View.FindViewById<TextView>(Resource.Id.txtLblSize).Text = AppResources.ParameterSymbolSize;
			}
			else
			{
				View.FindViewById<TextView>(Resource.Id.txtLblSize).Text = AppResources.ParameterLineWidth;
				btnSymbol.Visibility = ViewStates.Gone;
				lblSym1.Visibility = ViewStates.Gone;
				lblSym2.Visibility = ViewStates.Gone;
				chkName.Visibility = ViewStates.Gone;
			}
			// This base image is recoloured in Mark2Form to make the colour swatches on both
			// colour buttons.
			bmp1 = HelperAndroid.BitmapFromAssetFile("images/colortest.png");
			View.FindViewById<CheckBox>(Resource.Id.chkName).Text = AppResources.MarksShowname;
			View.FindViewById<CheckBox>(Resource.Id.chkDefault).Text = AppResources.MarksSetAsDefault;
			rbXS = View.FindViewById<RadioButton>(Resource.Id.rbXS);
			rbS = View.FindViewById<RadioButton>(Resource.Id.rbS);
			rbM = View.FindViewById<RadioButton>(Resource.Id.rbM);
			rbL = View.FindViewById<RadioButton>(Resource.Id.rbL);
			rbXL = View.FindViewById<RadioButton>(Resource.Id.rbXL);
		}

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

		void btnColor1_Click(object sender, EventArgs e)
		{
			// The chosen colour gets the slider's current transparency applied before redrawing,
			// so picking a colour doesn't reset alpha.
			Action<int> callback = (col) => { style.Color1 = col; ApplyAlpha(); Mark2Form(); };
			new DialogColorPicker(AppResources.ColorPickerTitle, Activity, callback);
		}

		void btnColor2_Click(object sender, EventArgs e)
		{
			Action<int> callback = (col) => { style.Color2 = col; ApplyAlpha(); Mark2Form(); };
			new DialogColorPicker(AppResources.ColorPickerTitle, Activity, callback);
		}

		void btnSymbol_Click(object sender, EventArgs e)
		{
			Action<string> callback = (sym) => { style.Symbol = sym; Mark2Form(); };
			new DialogSymbolPicker(AppResources.SymbolPickerTitle, "symbols", style, Activity, callback);
		}

		public override void Save()
		{
			base.Save();
			Form2Mark();
		}

		void skbStyleAlpha_ProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
		{
			// Setting Progress in Mark2Form also raises ProgressChanged. Only user drags re-apply
			// alpha to the colours.
			if (e.FromUser) ApplyAlpha();
		}

		void ApplyAlpha()
		{
			// The slider is transparency in percent. Progress 0 gives alpha 255 (opaque), 100
			// gives 0, and 40 gives 60*255/100 = 153.
			int ialpha = ((100 - skbStyleAlpha.Progress) * 255 / 100);  // invert values and scale
			// A colour of 0 stays 0 and gets no alpha, so an unset colour remains unset.
			if (style.Color1 != 0)
			{
				Android.Graphics.Color color = new Android.Graphics.Color(style.Color1);
				color.A = (byte)ialpha;
				style.Color1 = color.ToArgb();
			}
			if (style.Color2 != 0)
			{
				Android.Graphics.Color color = new Android.Graphics.Color(style.Color2);
				color.A = (byte)ialpha;
				style.Color2 = color.ToArgb();
			}
		}

		void Mark2Form()
		{
			int iconsize = 40;
			Android.Graphics.Bitmap bm = style.Color1 != 0 ? bmp1.GetWpSymbol(iconsize, style.Color1, 0) : null;
			btnColor1.SetImageBitmap(bm);
			Android.Graphics.Bitmap bm2 = style.Color2 != 0 ? bmp1.GetWpSymbol(iconsize, style.Color2, 0) : null;
			btnColor2.SetImageBitmap(bm2);
			var alpha = new Android.Graphics.Color(style.Color1);
			// This is the inverse of ApplyAlpha and uses Color1's alpha only. Integer division can
			// drift: alpha 200 gives 78, so progress is 22, and ApplyAlpha then yields 198. When
			// Color1 is 0, the slider goes to 100.
			int alph = alpha.A * 100 / 255;  // values: 0 - 255
			skbStyleAlpha.Progress = 100 - alph;
			if (btnSymbol.Visibility == ViewStates.Visible)
			{
				var sym = MarksInMap.SymbolFromFile(style.Symbol);
				sym = sym.GetWpSymbol(iconsize, style.Color1, style.Color2);
				btnSymbol.SetImageBitmap(sym);
				lblSym2.Text = style.Symbol;
			}
			if (chkName.Visibility == ViewStates.Visible)
			{
				chkName.Checked = HelperX.IsFlagNotSet(thismark.Flags, FlagHideName);
			}
			// Stored sizes fall into ranges: 0 counts as medium, and up to 50, 75, 100, 150 and
			// 200 select XS to XL. A size above 200 matches no branch, so no button is set by this
			// call.
			if (style.Size1 == 0) rbM.Checked = true;// quick fix for some old records
			else if (style.Size1 <= 50) rbXS.Checked = true;
			else if (style.Size1 <= 75) rbS.Checked = true;
			else if (style.Size1 <= 100) rbM.Checked = true;
			else if (style.Size1 <= 150) rbL.Checked = true;
			else if (style.Size1 <= 200) rbXL.Checked = true;
		}

		internal void Form2Mark()
		{
			if (thismark != null)
			{
				if (chkName.Visibility == ViewStates.Visible)
				{
					int flags = thismark.Flags;
					// The hide bit is set when the checkbox is unchecked.
					HelperX.FlagSet(ref flags, FlagHideName, !chkName.Checked);
					thismark.Flags = flags;
				}
				// Only the five canonical sizes are written. A stored 60 shows as S and is saved
				// as 75. If no button is checked, Size1 keeps its value.
				if (rbXS.Checked) style.Size1 = 50;
				else if (rbS.Checked) style.Size1 = 75;
				else if (rbM.Checked) style.Size1 = 100;
				else if (rbL.Checked) style.Size1 = 150;
				else if (rbXL.Checked) style.Size1 = 200;
			}
		}
	}

	#endregion PivotWaypoint

	#region PivotTrackTableview

	/// <summary>
	/// Groups and children are reached by index into segments. Ids are all 0 and HasStableIds is
	/// false, so the list tracks rows by position only.
	/// </summary>
	public class TrackPointsSegmentsAdapter : BaseExpandableListAdapter
	{
		/// <summary>
		/// Groupview shows the segment summary if its a track, and waypoint name and description if its a route.
		/// Childview shows the trackpoint data: index, coordinates, altitude, time, course and speed.
		/// </summary>

		protected Activity context;
		protected LanraVia.Geo.Segments segments;
		bool isroute;
		ViewModel Viewmodel;

		public TrackPointsSegmentsAdapter(Activity context, LanraVia.Geo.Segments segments, ViewModel viewmodel = null)
		{
			this.context = context;
			this.segments = segments;
			isroute = segments.IsRoute;
			if (isroute) this.Viewmodel = viewmodel;
		}

		public override int GroupCount { get { return segments.Count; } }

		public override int GetChildrenCount(int groupPosition) { return segments[groupPosition].Count; }

		public IMarkPoint GetPoint(int groupPosition, int childPosition)
		{
			return segments[groupPosition][childPosition];
		}

		public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
		{
			if (convertView == null)
				convertView = LayoutInflater.From(context).Inflate(Resource.Layout.ListSegments, parent, false);
			TextView tv = convertView.FindViewById<TextView>(Resource.Id.lblSTime);
			if (isroute)
			{
				// For routes the group shows the route waypoint's name and info on two lines. For
				// tracks it shows the segment summary.
				var wp = segments[groupPosition].RouteWP;
				tv.Text = wp.Name + "\n" + wp.Info;
			}
			else
			{
				tv.Text = segments[groupPosition].Summary;
			}
			return convertView;
		}

		public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
		{
			IMarkPoint point = GetPoint(groupPosition, childPosition);
			if (convertView == null)
				convertView = LayoutInflater.From(context).Inflate(Resource.Layout.ListTrackPoints, parent, false);
			TextView tv = convertView.FindViewById<TextView>(Resource.Id.lblTPPoint);
			// The row shows position, coordinate, altitude, time, course and speed. A DateTime
			// with zero ticks is the default value and shows as "no time".
			tv.Text = point.Pos.ToString() + ":  " + Coordinatesystems.ToStringCoo(point.Coordinate) + "   " + Units.ToStringAlt(point.Coordinate.Altitude, false) + "   " + (point.Datetime.Ticks > 0 ? point.Datetime.ToString() : "no time") + "   " + Units.ToStringCourse(point.Coordinate.Course) + "   " + Units.ToStringSpeed(point.Coordinate.Speed, false, false);
			return convertView;
		}

		public override long GetChildId(int groupPosition, int childPosition)
		{
			return 0;
		}

		/// <summary>
		/// This returns no Java object. Callers reach the data through GetPoint instead.
		/// </summary>
		public override Java.Lang.Object GetGroup(int groupPosition)
		{
			return null;
		}

		public override long GetGroupId(int groupPosition)
		{
			return 0;
		}

		public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
		{
			return null;
		}

		public override bool HasStableIds
		{
			get
			{
				return false;
			}
		}

		public override bool IsChildSelectable(int groupPosition, int childPosition)
		{
			return true;
		}



	}
	#endregion PivotTrackTableview
}
