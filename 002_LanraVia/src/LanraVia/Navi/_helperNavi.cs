/*
 * Holds entry points for starting navigation. Most members here do nothing when called or return a
 * fixed false, and the constructor only calls SetNavi. The one path that does work is
 * StartNaviFrom for two waypoints, which passes a cloned destination on to StartNavi.
 */
using OsmSharp.Routing;
using OsmSharp.Routing.Osm.Interpreter;
using OsmSharp.Routing.Osm.Streams;
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Navi;
using System.Collections.Generic;

namespace LanraVia.Navi
{
  public class _HelperNavi
  {
    #region Initializer
    public _HelperNavi(EnumsConsts.eFlags _flags)
    {
      SetNavi(_flags);
    }

    #endregion Initializer

    #region Const and Variables members

    internal INavi CurrentNavi;
    #endregion

    #region Public methods
    public void CalcRoute(List<Waypoint> rwps, EnumsConsts.eFlags _flags)
    {
    }

    public void SetNavi(EnumsConsts.eFlags navioptions)
    {
    }
    #endregion Public methods

    #region Navigation Result

    internal delegate void UpdateStatusEventHandler(string status, bool done);

    internal event UpdateStatusEventHandler UpdateStatus;

    private void CurrentNavi_UpdateStatus(string status, bool done)
    {
    }

    #endregion Navigation Result

    #region  Active Route

    private static RouteEx _activeroute;
    private static bool cmb_visible;
    public static RouteEx ActiveRoute
    {
      get { return _activeroute; }
      // The assigned value is ignored, so ActiveRoute keeps returning whatever _activeroute holds.
      set
      {
      }
    }

    #endregion  Active Route

    #region Start / Recalc navi

    private static void StartNavi(Waypoint from_wp, List<Waypoint> to_wps, object page, string dialog_caption, bool route_opts_visible, bool auto_recalc, bool follow_track)
    {
    }

    internal static bool ChooseNaviOptions(string text)
    {
      return false;
    }


    public static void StartNaviToUri(string cmd)
    {

    }

    public static void StartNaviFrom(Waypoint from_wp, Route to_rt)
    {

    }

    public static void StartNaviFrom(Waypoint from_wp, Track to_tr)
    {

    }

    /// <summary>
    /// The destination is cloned into a one-element list, and its name becomes the dialog caption.
    /// Route options are shown only when ActiveRoute is not null. No page is passed, and auto
    /// recalc and follow-track are off.
    /// </summary>
    public static void StartNaviFrom(Waypoint from_wp, Waypoint to_wp)
    {
      List<LanraVia.Db.Waypoint> wps = new List<Waypoint>();
      wps.Add((Waypoint)to_wp.Clone);

      StartNavi(from_wp, wps, null, to_wp.Name, (ActiveRoute != null), false, false);
    }

    public static void RecalcNavi(bool autocalc_no_gui)
    {
    }

    internal static bool CanSkipThisRwp
    {
      get
      {
        return false;
      }
    }

    internal static void SkipThisRwp()
    {
    }

    internal static void StopIfArrived()
    {
    }
    #endregion Start / Recalc navi
  }
}
