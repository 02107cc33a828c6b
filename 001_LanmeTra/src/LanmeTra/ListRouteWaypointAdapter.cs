/*
 * Binds a list of route waypoints to MarkRwpsItemLine rows, each with a name, an info line and a
 * distance. Without a NaviStatus, the distance is the waypoint's total meters along the route.
 * With one, it is the distance still ahead, measured against the meters already travelled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using LanraVia;
using LanraVia.Db;
using LanraVia.Navi;
using LanraVia.Geo;
using LanraVia.Localization;
using Android.App;

namespace LanmeTra
{
	public class ListRouteWaypointAdapter : BaseAdapter<RouteWaypoint>
	{
		Activity context;
		List<RouteWaypoint> routewps = null;
		LanraVia.Navi.NaviStatus status;
		double dist_travelled;
		/// <summary>
		/// Set while drawing a not-yet-passed row and cleared by a passed row, so when rows are
		/// drawn in order, the first upcoming waypoint after the passed ones gets a bold name and
		/// info.
		/// </summary>
		bool this_bold;

		public ListRouteWaypointAdapter(Activity context, List<RouteWaypoint> routewps, LanraVia.Navi.NaviStatus status)
		{
			this.context = context;
			this.routewps = routewps;
			if (status != null)
			{
				this.status = status;
				// Meters covered so far: a total of 10000 with 4000 still to go gives 6000.
				this.dist_travelled = status.TotalDistMeter - status.DestDistMeter;
			}
		}

		public override RouteWaypoint this[int position]
		{
			get
			{
				// On an empty list the indexer returns null and GetItemId returns 0 instead of
				// indexing.
				if (Count <= 0)
				{
					return null;
				}
				return routewps[position];
			}
		}

		public override long GetItemId(int position)
		{
			return (Count > 0 ? routewps[position].Id : 0);
		}

		public override int Count
		{
			get { return routewps.Count; }
		}

		public void SetRWPs(List<RouteWaypoint> routewps)
		{
			this.routewps = routewps;
			this.NotifyDataSetChanged();
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			RouteWaypoint RouteWp = this[position];

			if (convertView == null)
			{
				convertView = LayoutInflater.From(context).Inflate(Resource.Layout.MarkRwpsItemLine, parent, false);
			}

			convertView.FindViewById<TextView>(Resource.Id.txtMarkItemImg).Text = "";
			TextView txtname = convertView.FindViewById<TextView>(Resource.Id.txtMarkItemName);
			TextView txtinfo = convertView.FindViewById<TextView>(Resource.Id.txtMarkItemInfo);
			TextView txtdist = convertView.FindViewById<TextView>(Resource.Id.txtMarkItemDist);
			if (status != null)
			{
				// With 6000 travelled, a waypoint at 7500 shows 1500 ahead, while one at 5000
				// gives -1000 and is shown as passed.
				double rwpdist = RouteWp.TotalMeters - dist_travelled;
				if (rwpdist >= 0)
				{
					txtdist.Text = Units.ToStringDist(rwpdist, false, true, false, false);
					if (!this_bold)
					{
						this_bold = true;
						txtname.SetTypeface(null, TypefaceStyle.Bold);
						txtinfo.SetTypeface(null, TypefaceStyle.Bold);
					}
				}
				else
				{
					txtname.SetTypeface(null, TypefaceStyle.Normal);
					txtinfo.SetTypeface(null, TypefaceStyle.Normal);
					txtdist.Text = "passed";
					this_bold = false;
				}
			}
			else
			{
				txtdist.Text = Units.ToStringDist(RouteWp.TotalMeters, false, true, false, true);
			}
			if (HelperX.IsFlagSet(RouteWp.Flags, EnumsConsts.eFlags.ThisIsAChangedAutoRWP))
			{
				txtname.Visibility = ViewStates.Gone;
				txtname.Text = "";
				txtinfo.Text = RouteWp.Info;
			}
			else
			{
				txtname.Visibility = ViewStates.Visible;
				txtname.Text = RouteWp.Name;
				txtinfo.Text = RouteWp.Info;
			}
			// Changed via points get a "Via " prefix on whatever the name line holds.
			if (HelperX.IsFlagSet(RouteWp.Flags, EnumsConsts.eFlags.ThisIsAChangedViaPunt))
			{
				txtname.Text = "Via " + txtname.Text;
			}
			return convertView;
		}

	}

}
