/*
 * Lists the waypoints of the route held in RouteInfoPage.ThismarkEx and offers actions for each
 * waypoint through a popup. A tap stores the waypoint, wrapped with its route, in pop_markex and
 * shows a menu whose choices run through OnOptionsItemSelected. Edits that change the route's
 * order or contents call Recalc. Recalc runs the route calculation and, once the result is no
 * longer busy, reloads the list from the calculated directions on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Speech;
using Android.Locations;
using Android.Speech.Tts;
using Android.Preferences;
using Android.Hardware;
using Java.Lang;
using Android.Support.V4.App;

using LanraVia;
using LanraVia.Db;
using LanraVia.Navi;
using LanraVia.Localization;

namespace LanmeTra
{
	class RouteInfoRwpsFragment : FragmentPvi
	{
		public RouteInfoRwpsFragment()
			: base()
		{
			Name = AppResources.TextDbRouteWPs;
			LayoutId = Resource.Layout.RouteInfoRwpsTab;
		}

		ListRouteWaypointAdapter adpRWPs;
		ListView lstRWPs;

		const int menu_rwp_info = 4010;
		const int menu_rwp_show = 4011;
		const int menu_rwp_moveup = 4012;
		const int menu_rwp_movedown = 4013;
		const int menu_rwp_delete = 4014;

		const int menu_rt_paste = 4015;
		const int menu_rt_revert = 4016;
		const int menu_rt_recalc = 4017;

		/// <summary>
		/// Set by each item tap and read by the menu actions that follow it, so those actions refer
		/// to the last tapped waypoint.
		/// </summary>
		IMarkEx pop_markex = null;

		#region My Override -----------------------------------------------

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);
			// A null status makes the adapter show each waypoint's total meters instead of the
			// remaining distance.
			adpRWPs = new ListRouteWaypointAdapter(Activity, RouteInfoPage.ThismarkEx.RWPs, null);
			lstRWPs = View.FindViewById<ListView>(Resource.Id.lstRouteRwps);
			lstRWPs.ChoiceMode = ChoiceMode.Single;
			lstRWPs.Adapter = adpRWPs;
		}

		public override void OnResume()
		{
			base.OnResume();
			lstRWPs.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(lstRWPs_ItemClick);
			// Redraws in case the route changed while this tab was not visible.
			adpRWPs.NotifyDataSetChanged();
		}

		public override void OnPause()
		{
			base.OnPause();
			lstRWPs.ItemClick -= new EventHandler<AdapterView.ItemClickEventArgs>(lstRWPs_ItemClick);
		}

		void lstRWPs_Click(object sender, EventArgs e)
		{
			PopupMenu pop = new PopupMenu(Activity, lstRWPs);
			if (LanraVia.Db.CopyPaste.Count > 0 && LanraVia.Db.CopyPaste.Datatype == EnumsConsts.eDatatypes.Waypoint)
			{
				pop.Menu.Add(0, menu_rt_paste, 0, AppResources.AppBarPaste);
			}
			pop.Menu.Add(0, menu_rt_revert, 0, AppResources.RouteRevert);

			pop.MenuItemClick += delegate (object s1, PopupMenu.MenuItemClickEventArgs arg1)
			{
				OnOptionsItemSelected(arg1.Item);
			};

			pop.Show();
		}

		void lstRWPs_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			RouteWaypoint rwp = adpRWPs[e.Position];
			if (rwp != null)
			{
				pop_markex = new RouteWaypointEx(rwp, RouteInfoPage.ThismarkEx);

				PopupMenu pop = new PopupMenu(Activity, e.View);
				if (HelperX.IsFlagNotSet(rwp.Flags, EnumsConsts.eFlags.ThisIsAChangedAutoRWP))
				{
					pop.Menu.Add(0, menu_rwp_info, 0, "Info " + rwp.Name);
					pop.Menu.Add(0, menu_rwp_show, 0, AppResources.TextShowInMap);
					pop.Menu.Add(0, menu_rwp_moveup, 0, AppResources.RwpUp);
					pop.Menu.Add(0, menu_rwp_movedown, 0, AppResources.RwpDown);
					pop.Menu.Add(0, menu_rwp_delete, 0, AppResources.AppBarDeleteButtonText);
					// Paste is offered only when the clipboard holds waypoints, because the paste
					// case casts every clipped mark to Waypoint.
					if (LanraVia.Db.CopyPaste.Count > 0 && LanraVia.Db.CopyPaste.Datatype == EnumsConsts.eDatatypes.Waypoint)
					{
						pop.Menu.Add(0, menu_rt_paste, 0, AppResources.AppBarPaste);
					}
				}
				else
				{
					pop.Menu.Add(0, menu_rwp_show, 0, AppResources.TextShowInMap);
				}
				pop.Menu.Add(0, menu_rt_revert, 0, AppResources.RouteRevert);
				pop.Menu.Add(0, menu_rt_recalc, 0, AppResources.RouteRecalc);



				pop.MenuItemClick += delegate (object s1, PopupMenu.MenuItemClickEventArgs arg1)
				{
					OnOptionsItemSelected(arg1.Item);
				};

				pop.Show();
			}
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case menu_rwp_info:
					// EditMark picks the activity type that edits the mark, and that activity is
					// started as a new screen.
					Type tstart = MarkInfo.EditMark(pop_markex);
					Activity.StartActivity(new Intent(Activity, tstart));
					return true;  //handled
				case menu_rwp_show:
					// The whole route is handed to the map, which is centred on the chosen
					// waypoint, and this screen closes.
					MapPage.ShowThisMark = new List<IMarkEx> { RouteInfoPage.ThismarkEx};
					MapPage.Show(Activity, (pop_markex.Mark as RouteWaypoint).Coordinate);
					Activity.Finish();
					return true;  //handled
				case menu_rwp_moveup:
					// Moving by -1 or 1 shifts the waypoint one place, and the route is then
					// recalculated.
					RouteInfoPage.ThismarkEx.MovePosition((pop_markex.Mark as RouteWaypoint), -1);
					Recalc();
					return true;  //handled
				case menu_rwp_movedown:
					RouteInfoPage.ThismarkEx.MovePosition((pop_markex.Mark as RouteWaypoint), 1);
					Recalc();
					return true;  //handled
				case menu_rwp_delete:
					string msg = string.Format(AppResources.MessageDeleteItems, pop_markex.Mark.Name);
					HelperAndroid.MessageBoxIfYes(msg, Activity,
						delegate (object s, DialogClickEventArgs ev)
						{
							RouteInfoPage.ThismarkEx.DeleteRouteWp((RouteWaypoint)pop_markex.Mark);
							Recalc();
						}
					  );
					return true;  //handled
				case menu_rt_paste:
					// Each clipped waypoint is converted with ToRwp and appended in clipboard
					// order; only the list is redrawn, and no recalculation is started.
					foreach (IMarkEx wayex in LanraVia.Db.CopyPaste.MarksInClip)
					{
						RouteInfoPage.ThismarkEx.AddRouteWp((wayex.Mark as Waypoint).ToRwp);
					}
					adpRWPs.NotifyDataSetChanged();
					return true;  //handled
				case menu_rt_revert:
					RouteInfoPage.ThismarkEx.RevertPoints();
					Recalc();
					return true;  //handled
				case menu_rt_recalc:
					RouteInfoPage.ThismarkEx.NeedRecalc = true;
					Recalc();
					return true;  //handled
			}
			// Unknown ids return false without calling the base class.
			return false;
		}

		private void Recalc()
		{
			Action<LanraVia.Navi.NaviStatus> a;
			// The callback may arrive on another thread, so UI work is posted with RunOnUiThread.
			// Reports with IsBusy set are ignored; a non-busy one swaps in ResultDirectons, flags
			// map marks for recreation and hides the progress spinner.
			a = new Action<NaviStatus>((NaviStatus result) =>
			{
				Activity.RunOnUiThread(() =>
				{
					if (!result.IsBusy)
					{
						MapPage.NeedMarksRecreate = true;
						adpRWPs.SetRWPs(RouteInfoPage.ThismarkEx.Navi.ResultDirectons);
						Activity.SetProgressBarIndeterminateVisibility(false);
					}
				});
			});

			// The spinner is shown before starting and is hidden only by a non-busy result.
			Activity.SetProgressBarIndeterminateVisibility(true);
			RouteInfoPage.ThismarkEx.Calculate(a, true);

		}
		#endregion

	}

}
