/*
 * Starts navigation on a route. It first requires a valid GPS fix and at least one route point,
 * then prepares the route from the current location and turns voice output on or off to match the
 * settings. It then either opens NaviOptionsChooser or calculates straight away. On success, the
 * route is saved, replaces App.NaviHelper.ActiveRoute and MapPage is shown.
 */
using LanraVia.Localization;
using System;
using Android.App;
using Android.Content;
using Android.Widget;

using LanraVia.Db;
using LanraVia.Navi;

namespace LanmeTra
{
  public class NaviStarter 
{


    public static void Goto(Context context, RouteEx naviroute, bool choose_options)
    {

      if (!App.GpsHelper.MyLocation.IsOk)
      {
        HelperAndroid.ShowToast(AppResources.TextNoGpsPosition, context);
        return;
      }
      
      if (naviroute.PointsCount == 0)
      {
        HelperAndroid.ShowToast(AppResources.MessNoPointsNav, context);
        return;
      }

      naviroute.PrepareNavi(App.GpsHelper.MyLocation.ToWaypointStart, AllMyData.GpsOnlineLogs);

      if (App.Settings.NaviVoice)
        App.Speaker.Init();
      else
        App.Speaker.UnInit();

        Action ok_action = () =>
        {
            naviroute.Save(true);

            // The previous active route's mark is removed from an open map before the new route
            // replaces it.
            if (MapPage.MapPageInstance != null)
                MapPage.MapPageInstance.DeleteMarkEx(App.NaviHelper.ActiveRoute);
            App.NaviHelper.ActiveRoute = naviroute;
            MapPage.Show(context, true); // must (re)start mappage!!
        };

        if (choose_options)
        {
          new NaviOptionsChooser(naviroute, context, ok_action, null);

        }
        else
        {
          Action<NaviStatus> _action =
              delegate(NaviStatus result)
              {
                  if (result.ResultOk)
                  {
                      (context as Activity).RunOnUiThread(new Action(() => ok_action.Invoke()));
                  }
                  else
                  {
                      // On failure ok_action is not run, so the active route and the map stay
                      // unchanged; the result is only marked as a lost route.
                      result.LostRoute = true;
                  }
              };

          naviroute.Calculate(_action, true);
        }
    }
	}
}
