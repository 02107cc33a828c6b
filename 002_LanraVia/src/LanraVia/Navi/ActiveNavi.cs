/*
 * Keeps the single active route and mirrors its id and the panel visibility into the app settings,
 * so the route can be reloaded at startup. Replacing the route deletes the previously stored one
 * from the database.
 */
using LanraVia.Db;

namespace LanraVia.Navi
{
  public class ActiveNavi
  {
    private RouteEx _activeroute;

    private AppSettings _settings;
    private ViewModel _viewmodel;

    public ActiveNavi(AppSettings settings, ViewModel viewmodel)
    {
      this._settings = settings;
      this._viewmodel = viewmodel;

      if (_settings.ActiveRouteID > 0)
      {
        Route route = viewmodel.GetRoute(_settings.ActiveRouteID);
        if (route != null)
        {
          ActiveRoute = new RouteEx(route, viewmodel);
        }
      }
    }

    public bool IsNavigating
    {
      get
      {
        // A route whose flags select NaviNone does not count as navigating.
        return (_activeroute != null && _activeroute.Navi.GetType() != typeof(NaviNone));
      }
    }

    public RouteEx ActiveRoute
    {
      get
      {
        // Never returns null: an empty route with Flags 0 is created on demand.
        if (_activeroute == null)
        {
          _activeroute = new RouteEx();
        }
        return _activeroute;
      }
      set
      {
        if (_activeroute != null && _activeroute.Mark.Id != 0)
        {
          _settings.NaviInfoVisible = false;
          _settings.ActiveRouteID = 0;
          _viewmodel.DeleteRoute(_activeroute.Mark.Id); // remove at startup
        }
        if (value != null)
        {
          _settings.ActiveRouteID = value.Mark.Id;
          _settings.CursorInfoVisible = false;
          _settings.NaviInfoVisible = true;
          _settings.SearchInfoVisible = false;
          _settings.NaviOptions = value.NaviOptions;
        }

        _activeroute = value;
      }
    }

  }
}
