/*
 * Shows the waypoints of a RouteEx in a dialog list, using an adapter that also gets the route's
 * navigation status. Tapping a row stores its position and opens a popup menu with Info and Show
 * in map. Show in map moves the MapPage cursor to that waypoint, centers it and closes the dialog.
 * The Close button only dismisses the dialog.
 */
using LanraVia.Localization;
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using LanraVia.Db;

namespace LanmeTra
{
  public class NaviStationList
  {
    const int menu_rwp_info = 4010;
    const int menu_rwp_show = 4011;
    const int menu_rwp_moveup = 4012;
    const int menu_rwp_movedown = 4013;
    const int menu_rwp_delete = 4014;

    RouteEx naviroute;

    Android.Views.View view;
    AlertDialog dialog;

    ListRouteWaypointAdapter adpRWPs;
    ListView lstRWPs;

    Context context;

    /// <summary>
    /// Set in lstRWPs_ItemClick before the popup is shown and read by the menu handler as an index
    /// into naviroute.RWPs, the same list the adapter displays.
    /// </summary>
    int selected_pos;

    public NaviStationList(RouteEx naviroute, Context context)
    {

      this.naviroute = naviroute;
      this.context = context;
      this.view = LayoutInflater.From(context).Inflate(Resource.Layout.naviroutewaypointlist, null);

      this.lstRWPs = view.FindViewById<ListView>(Resource.Id.wp_list);
      this.lstRWPs.ItemClick += lstRWPs_ItemClick;

      adpRWPs = new ListRouteWaypointAdapter(context as Activity, naviroute.RWPs, naviroute.Navi.Status);

      lstRWPs.ChoiceMode = ChoiceMode.Single;
      lstRWPs.Adapter = adpRWPs;

      AlertDialog.Builder builder = new AlertDialog.Builder(context);
      builder.SetTitle(naviroute.Destination)
          .SetNegativeButton(AppResources.CloseButton, (s, ev) => {/* sel changed at list selection*/ })
          .SetView(view);
      dialog = builder.Create();
      dialog.Show();

    }

    void lstRWPs_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
      selected_pos = e.Position;
    
      Android.Widget.PopupMenu menu2 = new Android.Widget.PopupMenu(context, e.View);
      menu2.Menu.Add(0, menu_rwp_info, 0, "Info");
      menu2.Menu.Add(0, menu_rwp_show, 0, AppResources.TextShowInMap);
      menu2.MenuItemClick += (s1, arg1) => {
        // The popup's clicks go through the same id switch as an options menu.
        this.OnOptionsItemSelected(arg1.Item);
      };
      menu2.Show();
    }

    bool OnOptionsItemSelected(IMenuItem item)
    {
      switch (item.ItemId)
      {
        case menu_rwp_info:
          HelperAndroid.TodoToast("menu_rwp_info", context);
          return true;
        case menu_rwp_show:
          RouteWaypoint sel_wp = this.naviroute.RWPs[this.selected_pos];
          // Relies on MapPage.MapPageInstance being non-null; unlike NaviStarter, there is no null
          // check here.
          MapPage.MapPageInstance.SetCursor(sel_wp.Coordinate);
          MapPage.MapPageInstance.CenterCursor();
          dialog.Cancel();
          return true;

        default:
          // Any other id is reported as not handled.
          return false;
      }
    }
  }
}
