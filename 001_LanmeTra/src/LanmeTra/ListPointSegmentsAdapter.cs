/*
 * Feeds an Android expandable list from a set of segments: each segment is a group and each of its
 * points is a child row. The constructor stores the activity, the segments and the view model, and
 * records once whether the segments form a route. That flag decides what both view methods show: a
 * route waypoint's name and info, or else a segment summary and each point's coordinate, altitude
 * and time.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.App;
using Java.Util;
using LanraVia.Geo;
using LanraVia.Db;

namespace LanmeTra
{
	public class ListPointSegmentsAdapter : BaseExpandableListAdapter
	{
		protected Activity context;
		protected Segments segments;
		private ViewModel Viewmodel;
		private bool isroute;

		public ListPointSegmentsAdapter (Activity context, Segments segments, ViewModel viewmodel)
		{
			this.context = context;
			this.Viewmodel = viewmodel;
			this.segments = segments;
			// The route flag is read only here, so a later change to segments.IsRoute does not
			// change how rows are drawn.
			this.isroute = segments.IsRoute;

		}

		public override int GroupCount {
			get { return segments.Count; }
		}

		public override int GetChildrenCount (int groupPosition)
		{
			// An empty segment gives a group with no children.
			return segments [groupPosition].Count;
		}

		public IMarkPoint GetPoint (int groupPosition, int childPosition)
		{
			// Indexes the segment, then the point within it; GetChildView reads each row's data
			// through this method.
			return segments [groupPosition] [childPosition];
		}

		public override View GetGroupView (int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
		{
			// A new row is inflated only when the list passes no recycled view; otherwise the old
			// view is reused and its text overwritten.
			if (convertView == null) {
				convertView = LayoutInflater.From (context).Inflate (Resource.Layout.segmentsExpandableListGroup, parent, false);
			}
			TextView text = convertView.FindViewById<TextView> (Resource.Id.segmentsGroupText);		
			if (isroute) {
				RouteWaypoint rwp = segments [groupPosition].RouteWP;
				text.Text = rwp.Name + "\n" + rwp.Info;
			} else {
				text.Text = segments [groupPosition].Summary;
			}
			return convertView;
		}

		public override View GetChildView (int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
		{
			IMarkPoint point = GetPoint (groupPosition, childPosition);
			if (convertView == null) {
				convertView = LayoutInflater.From (context).Inflate (Resource.Layout.LoadSegmentsLayoutChild, parent, false);
			}
			TextView text1 = convertView.FindViewById<TextView> (Resource.Id.lsChildText1);			
			TextView text2 = convertView.FindViewById<TextView> (Resource.Id.lsChildText2);			
			if (isroute) { 
				// In route mode every point is expected to be a RouteWaypoint, since this cast
				// throws otherwise.
				RouteWaypoint rp = (RouteWaypoint)point;
				text1.Text = point.Pos.ToString () + "  " + rp.Name;
				text2.Text = rp.Info;
			} else {
				text1.Text = point.Pos.ToString () + "  " + Coordinatesystems.ToStringCoo (point.Coordinate) + " " + Units.ToStringAlt (point.Coordinate.Altitude, false);
				// Zero ticks, the default DateTime, stands for a point with no timestamp.
				text2.Text = point.Datetime.Ticks > 0 ? point.Datetime.ToString () : "no time";
			}
			return convertView;
		}

		public override long GetChildId (int groupPosition, int childPosition)
		{
			// Every id is 0, and HasStableIds is false, so the list cannot tell rows apart by id.
			return 0;
		}

		public override Java.Lang.Object GetGroup (int groupPosition)
		{
			// Returns no Java object; row data is reached through GetPoint instead.
			return null;
		}

		public override long GetGroupId (int groupPosition)
		{
			return 0;
		}

		public override Java.Lang.Object GetChild (int groupPosition, int childPosition)
		{
			return null;
		}

		public override bool HasStableIds {
			get {
				return false;
			}
		}

		public override bool IsChildSelectable (int groupPosition, int childPosition)
		{
			return true;
		}

	}
}
