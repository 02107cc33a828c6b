/*
 * These helpers prepare mark editors and fill lists. EditMark and NewMark place a mark in the
 * matching editor page's static slot through its Edit method. They return that activity type for
 * the caller to start, or null when input is missing or the type isn't handled. ListDbAdapter
 * lists file objects with a fixed map-file icon. ListRecordsAdapter lists marks with an optional
 * summary. For the route list layout, it also has a visibility button that saves immediately and
 * flags the map for a rebuild.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Widget;
using LanraVia;
using LanraVia.Geo;
using LanraVia.Db;
using LanraVia.Localization;
using Android.Views;
using Android.Support.V4.App;
using Android.Content.PM;
using System.Resources;
using Android.OS;
using Android.Content;

namespace LanmeTra
{
	internal class MarkInfo
	{
		#region helper functions

		internal static Type EditMark(IMarkEx markex)
		{
			if (markex == null) return null;
			// A mark without a viewmodel is attached to the active database, so later calls on
			// markex.Viewmodel have a target.
			if (markex.Viewmodel == null) markex.Viewmodel = AllMyData.ActiveDb;
			// A category id of 0 means none is set. It is filled from the viewmodel for every type
			// except media.
			if (markex.Mark.IdCat == 0 && markex.Datatype != EnumsConsts.eDatatypes.Media)
				markex.Viewmodel.SetDefaultCategorieIfNull(markex.Mark);
			if (markex.Datatype == EnumsConsts.eDatatypes.Waypoint)
			{
				WpInfoPage.Edit(markex);
				return typeof(WpInfoPage);
			}
			else if (markex.Datatype == EnumsConsts.eDatatypes.Media)
			{
				RWpInfoPage.Edit(markex);
				return typeof(RWpInfoPage);
			}
			else if (markex.Datatype == EnumsConsts.eDatatypes.Route)
			{
				RouteInfoPage.Edit(markex, null);
				return typeof(RouteInfoPage);
			}
			else if (markex.Datatype == EnumsConsts.eDatatypes.Track)
			{
				TrackInfoPage.Edit(markex);
				return typeof(TrackInfoPage);
			}
			else if (markex.Datatype == EnumsConsts.eDatatypes.Map)
			{
				MapInfoPage.Edit(markex);
				return typeof(MapInfoPage);
			}
			return null;
		}

		internal static Type NewMark(Categorie cat, EnumsConsts.eDatatypes datatype, ViewModel vm)
		{
			// Without a category, no editor is prepared. Only waypoint, track, map and route are
			// handled; other types fall through to null. The new mark carries only its category
			// id.
			if (cat == null) return null;
			switch (datatype)
			{
				case EnumsConsts.eDatatypes.Waypoint:
					WpInfoPage.Edit(new WaypointEx(new Waypoint { IdCat = cat.Id }, vm));
					return typeof(WpInfoPage);

				case EnumsConsts.eDatatypes.Track:
					TrackInfoPage.Edit(new TrackEx(new Track { IdCat = cat.Id }, vm));
					return typeof(TrackInfoPage);

				case EnumsConsts.eDatatypes.Map:
					MapInfoPage.Edit(new MapEx(new MapItem { IdCat = cat.Id }, vm));
					return typeof(MapInfoPage);

				case EnumsConsts.eDatatypes.Route:
					RouteInfoPage.Edit(new RouteEx(new Route { IdCat = cat.Id }, vm), null);
					return typeof(RouteInfoPage);
			}
			return null;

		}

		#endregion helper functions
	}

	public class ListDbAdapter : BaseAdapter<FileObject>
	{
		protected Activity context;
		protected List<FileObject> fileobjects = new List<FileObject>();
		int ListitemLayout;

		public ListDbAdapter(Activity context, List<FileObject> fileobjects, int listitemlayout)
		{
			this.context = context;
			this.fileobjects = fileobjects;
			ListitemLayout = Resource.Layout.ListCategorie;
		}

		public override FileObject this[int position]
		{
			get { return fileobjects[position]; }
		}

		public override long GetItemId(int position)
		{
			// The item id is the row position.
			return position;
		}

		public override int Count
		{
			get { return fileobjects.Count; }
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var fileobject = this[position];

			if (convertView == null)
				convertView = LayoutInflater.From(context).Inflate(ListitemLayout, parent, false);
			convertView.FindViewById<ImageView>(Resource.Id.catsymbol).SetImageResource(context.Theme.StyleId(Resource.Attribute.IcoMapfile));
			convertView.FindViewById<TextView>(Resource.Id.ListItemName).Text = fileobject.Name;
			convertView.FindViewById<TextView>(Resource.Id.ListItemSummary).Text = fileobject.Info;
			return convertView;
		}
	}

	public class ListRecordsAdapter : BaseAdapter<IMark>
	{
		protected Activity context;
		protected IList<IMark> marks;
		int ListitemLayout;
		bool hasshowinmap;
		ViewModel Viewmodel;
		int visbuttontrueid;
		int visbuttonfalseid;
		bool showinfo;

		public ListRecordsAdapter(Activity context, IEnumerable<IMark> marks, int listitemlayout, ViewModel viewmodel, bool showinfo)
		{
			this.context = context;
			this.Viewmodel = viewmodel;
			// The marks are copied into a new list, so later changes to the source sequence don't
			// reach this adapter.
			this.marks = new List<IMark>(marks);
			this.showinfo = showinfo;
			ListitemLayout = listitemlayout;
			// Only the ListRoutes layout has the visibility button. Other layouts must instead
			// contain ListItemSymbol.
			hasshowinmap = ListitemLayout == Resource.Layout.ListRoutes;
			visbuttontrueid = context.Theme.StyleId(Resource.Attribute.IcoMarkvisibility1);
			visbuttonfalseid = context.Theme.StyleId(Resource.Attribute.IcoMarkvisibility0);
		}

		/// <summary>
		/// On an empty list this returns null instead of throwing. An out-of-range position on a
		/// non-empty list still throws.
		/// </summary>
		public override IMark this[int position] { get { return Count > 0 ? marks[position] : null; } }

		public override long GetItemId(int position) { return Count > 0 ? marks[position].Id : 0; }

		public override int Count { get { return marks.Count; } }

		/// <summary>
		/// This returns the row of the mark with that id. An id of 0, or no match, returns 0, which
		/// can't be told apart from the first row.
		/// </summary>
		public int FindPositionFromId(int id)
		{
			if (id != 0)
				for (int n = 0; n < Count; n++)
					if (this[n].Id == id) return n;
			return 0;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var mark = this[position];
			if (convertView == null)
				convertView = LayoutInflater.From(context).Inflate(ListitemLayout, parent, false);
			convertView.FindViewById<TextView>(Resource.Id.ListItemName).Text = mark.Name;
			var lblsummary = convertView.FindViewById<TextView>(Resource.Id.ListItemSummary);
			if (showinfo)
			{
				lblsummary.Visibility = ViewStates.Visible;
				if (Viewmodel != null)
					lblsummary.Text = Viewmodel.GetSummary(mark);
				else
					lblsummary.Text = mark.Summary;
			}
			else
				lblsummary.Visibility = ViewStates.Gone;
			if (hasshowinmap)
			{
				ImageButton btnvis = convertView.FindViewById<ImageButton>(Resource.Id.btnRteInListVisible);
				btnvis.SetImageResource(mark.Visible ? visbuttontrueid : visbuttonfalseid);
				// Tag is null only on a newly inflated button, so the handler is attached once
				// even when rows are recycled. Tag is refreshed on every bind so a click reads the
				// current row.
				if (btnvis.Tag == null) btnvis.Click += vis_Click;
				btnvis.Tag = position;
			}
			else
				convertView.FindViewById<ImageView>(Resource.Id.ListItemSymbol).SetImageResource(context.Theme.StyleId(Resource.Attribute.IcoListrecord));
			return convertView;
		}

		void vis_Click(object sender, EventArgs e)
		{
			ImageButton btnvis = (ImageButton)sender;
			int position = (int)btnvis.Tag;
			var mark = this[position];
			// Map items force a map-layer rebuild and other marks force a marker rebuild. The
			// toggled state is then saved through Viewmodel, which must be non-null here.
			if (mark.GetType() == typeof(MapItem)) MapPage.NeedMapsRecreate = true;
			else MapPage.NeedMarksRecreate = true;
			mark.Visible = !mark.Visible;

			Viewmodel.SaveMark(mark);
			btnvis.SetImageResource(mark.Visible ? visbuttontrueid : visbuttonfalseid);
		}

	}
}
