using System;
using System.Collections.Generic;
using LanraVia.Db;
using LanraVia.Geo;

namespace LanraVia.Navi
{
  /// <summary>
  /// The provider of a route without navigation: it calculates nothing and guides nowhere.
  /// </summary>
  public class NaviNone : INavi
  {
    private NaviStatus _status = new NaviStatus();

    public Action<NaviStatus> StatusAction { get; set; }

    public void CalcRoute(List<RouteWaypoint> rwps, EnumsConsts.eFlags navioptions)
    {
      // Reports a finished calculation without a result, so the route is no longer busy.
      ResultDirectons = rwps;
      if (StatusAction != null)
        StatusAction(_status);
    }

    public List<RouteWaypoint> ResultDirectons { get; set; }

    public Segment ResultTrack { get { return null; } }

    public NaviStatus Status { get { return _status; } }

    public void NewLocation(Coordinate newlocation, Action<NaviStatus> locationaction)
    {
    }
  }
}
