/*
 * Holds a route that is being edited or navigated: its Mark (a Route), the ordered list RWPs of
 * route waypoints, and an INavi engine chosen from the route's flags. Edits save an undo state
 * first and then set NeedRecalc, which clears the stored summary and marks the navi status as not
 * OK. Calculate then runs the engine, and its status callback writes the new summary. Save writes
 * the mark; on a full save it replaces the stored waypoints with renumbered ones and takes the
 * engine's result directions as the new RWPs.
 */
using LanraVia.Geo;
using LanraVia.Navi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace LanraVia.Db
{
  public class RouteEx : IMarkEx
  {
    private Segments _track;

    public IMark Mark { get; set; }
    public ViewModel Viewmodel { get; set; }
    public EnumsConsts.eDatatypes Datatype { get { return EnumsConsts.eDatatypes.Route; } }
    public bool Hidden { get; set; }
    public string Name2 { get; set; }
    public Action<NaviStatus> ResultAction2 { get; set; }
    public bool NeedFullsave { get; set; }
    /// <summary>
    /// Each read rebuilds _track as a one-segment Segments holding the current Navi.ResultTrack, so
    /// a value set through the setter is replaced on the next read.
    /// </summary>
    public Segments Track { get { _track = new Segments { Navi.ResultTrack }; return _track; } set { _track = value; } }
    public LocationArea BoundingBox
    {
      get
      {
        LocationArea area = new LocationArea();
        if (RWPs != null)
          foreach (RouteWaypoint rwp in RWPs)
            area.Join(rwp.Coordinate);
        return area;
      }
    }
    public LocationVector Vector { get; set; }
    public void SetVectorStart(Coordinate coo)
    {
      if (RWPs != null && RWPs.Count > 0)
        Vector = new LocationVector(coo, RWPs[0].Coordinate);
    }



#region setup navi dest
    private Route _route { get { return (Route)Mark; } }

    private RouteWaypoint startpoint;

    public string Destination;
    // --- Input ---
    public List<RouteWaypoint> RWPs;

    /// <summary>
    /// Flags 0 makes the Navi getter pick NaviNone, so a route built this way is not navigating;
    /// RWPs stays null until it is assigned.
    /// </summary>
    public RouteEx()
    {
      Mark = new Route() { Flags = 0 };
    }

    // Open/Edit in Navi
    public RouteEx(Route route, ViewModel viewmodel)
    {
      this.Viewmodel = viewmodel;
      this.Mark = route;
      this.Destination = route.Name;
      RWPs = route.Id == 0 ? new List<RouteWaypoint>() :
        Viewmodel.GetRouteWaypoints(_route, null, null).ToList<RouteWaypoint>();
    }

    // Start Navi
    private IMark _navidestMark;
    private ViewModel _navidestVm;
    /// <summary>
    /// Builds a route to a Route, Waypoint or Track; for any other datatype Mark and RWPs stay
    /// null. A Route is cloned, its flags are set to navi_options, and its waypoints are read from
    /// the original. A Waypoint becomes a one-point route. A Track becomes an onroad, fastest,
    /// follow-track route: its points are thinned by TracklogResolutionNewPosition and added as
    /// hidden waypoints. Only the last one is made visible and named after the track, so
    /// JustStations sees just the end.
    /// </summary>
    public RouteEx(IMark navi_dest, ViewModel dest_viewmodel, int navi_options)
    {
      _navidestMark = navi_dest;
      _navidestVm = dest_viewmodel;

      EnumsConsts.eDatatypes dt = DbHelper.Datatype(navi_dest);
      // Navi to Route
      if (dt == EnumsConsts.eDatatypes.Route)
      {
        this.Mark = navi_dest.Clone;
        if (Mark.Flags != navi_options)
          Mark.Flags = navi_options;

        RWPs = dest_viewmodel.GetRouteWaypoints(navi_dest, null, null).ToList();
      }
      // Navi to RWP
      else if (dt == EnumsConsts.eDatatypes.Waypoint)
      {
        this.Mark = new Route() { Name = navi_dest.Name, Flags = navi_options };
        this.RWPs = new List<RouteWaypoint>();
        RWPs.Add(((Waypoint)navi_dest).ToRwp);
      }
      // Navi to Track
      else if (dt == EnumsConsts.eDatatypes.Track)
      {
        this.Mark = new Route() { Name = navi_dest.Name, Flags = (int)(EnumsConsts.eFlags.RouteOnroad | EnumsConsts.eFlags.RouteFastest | EnumsConsts.eFlags.RouteLocalFollowTrack) };
        this.RWPs = new List<RouteWaypoint>();
        foreach (Trackpoint tp in dest_viewmodel.GetTrackPoints(navi_dest, null, null))
          if (Calculations.TracklogResolutionNewPosition(tp.Coordinate, 60))
            this.RWPs.Add(new RouteWaypoint() { Coordinate = tp.Coordinate, Flags = (int)EnumsConsts.eFlags.Hidden });
        int last_pos = this.RWPs.Count - 1;
        if (last_pos >= 0)
        {
          this.RWPs[last_pos].Flags = 0; // last is visible
          this.RWPs[last_pos].Name = navi_dest.Name;
        }
      }
    }

    /// <summary>
    /// Destination keeps the real name before Mark.Name is replaced. The mark is styled and placed
    /// in the active-routes category, which gives it the IdCat that Save needs. The start is
    /// inserted at index 0, and setting NeedRecalc forces the next Calculate to compute.
    /// </summary>
    public void PrepareNavi(Waypoint start, ViewModel gpsonline_viewmodel)
    {
      Viewmodel = gpsonline_viewmodel;
      // --- change Dest to Gui ---
      Destination = Mark.Name;
      ((IMarkStyle)Mark).Color1 = HelperX.Argb2Color(60, 0, 0, 255);
      ((IMarkStyle)Mark).Color2 = 0;
      ((IMarkStyle)Mark).Size1 = 300;

      Mark.Name = "Active Route";
      Mark.Visible = true;
      Mark.IdCat = Viewmodel.ActiveRoutesCategorieId;

      RWPs.Insert(0, start.ToRwp);
      startpoint = start.ToRwp;
      NeedRecalc = true;
    }

    /// <summary>
    /// Keeps only what is left to drive. Index 0, the start added by PrepareNavi, is skipped, as is
    /// every hidden waypoint and every waypoint whose Pos is at or below the last passed position.
    /// Example: Pos 1..5 with LastRwpPosPassed 3 keeps the visible points with Pos 4 and 5. The
    /// kept points are clones.
    /// </summary>
    public RouteEx GetRecalcRoute()
    {
      RouteEx route_back = new RouteEx((Route)Mark.Clone, null);
      route_back.RWPs = new List<RouteWaypoint>();
      for (int i = 1; i < PointsCount; i++)
        // - Don't add current or passed RWPs
        if (RWPs[i].Pos > Navi.Status.LastRwpPosPassed &&
            RWPs[i].Flags.IsFlagNotSet((int)EnumsConsts.eFlags.Hidden)) route_back.RWPs.Add((RouteWaypoint)RWPs[i].Clone);
      return route_back;
    }

    // for going back to start
    public RouteEx GetBackRoute(bool useall = false)
    {
      // With useall every waypoint is cloned; otherwise only startpoint is used. Destination is
      // named from the first entry before the list is reversed, so it names the old start, which
      // then ends up last. Example: A,B,C becomes C,B,A, with A unhidden as the target.
      RouteEx route_back = new RouteEx((Route)Mark.Clone, null);
      route_back.RWPs = new List<RouteWaypoint>();
      if (useall)
      {
        for (int i = 0; i < PointsCount; i++)
          route_back.RWPs.Add((RouteWaypoint)RWPs[i].Clone);
      }
      else
        route_back.RWPs.Add(startpoint); // from START

      if (route_back.RWPs.Count > 0)
      {
        route_back.Destination = string.Format(Localization.AppResources.NaviRouteBack, route_back.RWPs[0].Name);
        route_back.RWPs.Reverse();
        // The old start is the target, so it is a station even where it was hidden (a track's points).
        route_back.RWPs[route_back.RWPs.Count - 1].Flags &= ~(int)EnumsConsts.eFlags.Hidden;
      }

      return route_back;
    }

#endregion

#region query

    /// <summary>
    /// True when there are waypoints but no summary. The setter clears the summary for either
    /// value. Only true with a Viewmodel also requests a summary recalc and marks the navi status
    /// as not OK, which makes Calculate run the engine instead of reusing the old result.
    /// </summary>
    public bool NeedRecalc
    {
      get { return (PointsCount > 0 && string.IsNullOrEmpty(Mark.Summary)); }
      set
      {
        Mark.Summary = null;
        if (value && Viewmodel != null)
        {
          Viewmodel.NeedRecalcSummary(Mark);
          Navi.Status.ResultOk = false; // recalc must do result
        }
      }
    }

    public string Summary
    {
      get
      {
        return Mark.Summary;
      }
    }

    public int PointsCount
    {
      get
      {
        if (RWPs == null) return 0;
        return RWPs.Count;
      }
    }

#endregion

#region edit change

    #region undo / redo

    UndoEdit _undoEdit;
    private UndoEdit Undo
    {
      get
      {
        if (_undoEdit == null)
          _undoEdit = new UndoEdit(this);

        return _undoEdit;
      }
    }

    public bool CanUndo
    {
      get
      {
        return Undo.CanUndo;
      }
    }

    public void UndoLast()
    {
      if (Undo.UndoLast())
      {
        NeedRecalc = true;
        SaveAndRenumberPoints();
      }
    }
    #endregion undo / redo

    /// <summary>
    /// An unnamed point gets its list position as a three-digit name, e.g. 004 when 3 points exist.
    /// A Pos of 0 counts as unset and becomes the point count plus one.
    /// </summary>
    public void AddRouteWp(RouteWaypoint new_rwp)
    {
      Undo.SaveState(this);

      if (string.IsNullOrEmpty(new_rwp.Name))
      {
        new_rwp.Name = (RWPs.Count + 1).ToString("000");
      }
      if (new_rwp.Pos == 0)
        new_rwp.Pos = PointsCount + 1;

      RWPs.Add(new_rwp);
      NeedRecalc = true;
    }

    public bool MoveRouteWp(RouteWaypoint rwp, Coordinate coo)
    {
      foreach (RouteWaypoint r in RWPs)
        if (r.Equals(rwp))
        {
          Undo.SaveState(this);

          r.Coordinate = coo;

          if (rwp.Id != 0)
            Viewmodel.SavePoint(rwp);

          NeedRecalc = true;
          return true;
        }
      return false;
    }

    public void RevertPoints()
    {
      RWPs.Reverse();
      NeedRecalc = true;
    }

    public void InsertRouteWp(RouteWaypoint rwp, int insert_at)
    {
      Undo.SaveState(this);

      RouteWaypoint wp = (RouteWaypoint)rwp.Clone;
      if (insert_at >= PointsCount) // at end
      {

        RWPs.Add(wp);
      }
      else
        RWPs.Insert(insert_at, wp);

      SaveAndRenumberPoints();
      NeedRecalc = true;
    }

    /// <summary>
    /// Pos is 1-based and must match the list order, which renumbering keeps. Example: Pos 3 with
    /// delta_pos -1 gives new_pos 2, so the point is reinserted at index 1. A new_pos outside
    /// 1..Count, or a point not in the list, changes nothing.
    /// </summary>
    public void MovePosition(RouteWaypoint rwp, int delta_pos)
    {
      int new_pos = rwp.Pos + delta_pos;
      if (RWPs.Contains(rwp) && new_pos > 0 && new_pos <= RWPs.Count)
      {
        Undo.SaveState(this);

        RWPs.Remove(rwp);
        RWPs.Insert(new_pos - 1, rwp);
        NeedRecalc = true;

        SaveAndRenumberPoints();
      }
    }

    public bool DeleteRouteWp(RouteWaypoint rwp)
    {
      if (RWPs.Contains(rwp))
      {
        Undo.SaveState(this);

        RWPs.Remove(rwp);
        NeedRecalc = true;

        SaveAndRenumberPoints();

        return true;
      }
      return false;
    }
#endregion edit

#region navi

    private bool calcbusy;

    /// <summary>
    /// Installs a StatusAction on the current engine. On success it writes the summary and flags a
    /// full save, and in every case it forwards the status to both callbacks. If the engine already
    /// holds an OK result, resultaction gets that status and nothing is computed. Otherwise
    /// CalcRoute runs on a new task when async is true, or on the calling thread.
    /// </summary>
    public void Calculate(Action<NaviStatus> resultaction, bool async)
    {
      if (calcbusy)
        return;

      Navi.StatusAction = (NaviStatus result) =>
      {
        calcbusy = result.IsBusy;
        if (result.ResultOk) // update summary "Route ...."
        {
          this._route.Summary = result.ResultSummary;
          NeedFullsave = true;
        }

        if (resultaction != null)
          resultaction(result);

        if (ResultAction2 != null)
          ResultAction2(result);
      };

      if (Navi.Status.ResultOk)
      {
        if (resultaction != null)
          resultaction(Navi.Status);
      }
      else
      {
        if (async) // run in the background
        {
          var addIcon = new Task(() =>
          {
            calcbusy = true;
            Navi.CalcRoute(RWPs, (EnumsConsts.eFlags)NaviOptions);
          });
          addIcon.Start();
        }
        else
        {
          calcbusy = true;
          Navi.CalcRoute(RWPs, (EnumsConsts.eFlags)NaviOptions);
        }
      }
    }

    public int NaviOptions
    {
      get { return _route.Flags; }
      set
      {
        if (_route.Flags != value)
        {
          _route.Flags = value;
          _navi = null;

          NeedRecalc = true;
        }
      }
    }

    public Stream LocalRoutingGraph { get; set; }

    public void ClearLocalRoutingGraph()
    {
      if (LocalRoutingGraph != null)
      {
        LocalRoutingGraph.Dispose();
        LocalRoutingGraph = null;
      }
    }
    private INavi _navi;

    /// <summary>
    /// Created on first read from the route flags. Flags 0 is checked first and gives NaviNone,
    /// then offroad, then the provider flags in the order written; the first match wins. The
    /// NaviOptions setter clears the cached engine so it is chosen again.
    /// </summary>
    public INavi Navi
    {
      get
      {
        if (_navi == null)
        {
          if (_route.Flags == 0)
          { // no route
            _navi = new NaviNone();
          }
          else if (_route.IsOffroad)
          {
            _navi = new NaviOffroad();
          }
          else if (HelperX.IsFlagSet(_route.Flags, (int)EnumsConsts.eFlags.GoogleMaps))
          {
            _navi = new NaviGoogle((Route)Mark, RWPs);
          }
          else if (HelperX.IsFlagSet(_route.Flags, (int)EnumsConsts.eFlags.BingMaps))
          {
            _navi = new NaviBing((Route)Mark, RWPs);
          }
          else if (HelperX.IsFlagSet(_route.Flags, (int)EnumsConsts.eFlags.BingConnected))
          {
            _navi = null;
          }
          else if (HelperX.IsFlagSet(_route.Flags, (int)EnumsConsts.eFlags.LocalFast))
          {
            _navi = null;
          }
          else if (HelperX.IsFlagSet(_route.Flags, (int)EnumsConsts.eFlags.HereMaps))
          {
            // Only a platform that assigned CreateHereNavi has a Here provider; elsewhere no route.
            _navi = PlatformDependand.CreateHereNavi != null ? PlatformDependand.CreateHereNavi((Route)Mark, RWPs) : new NaviNone();
          }
          else
            _navi = new NaviNone();
        }
        return _navi;
      }
      set
      {
        _navi = value;
      }
    }
#endregion navi

#region save

    /// <summary>
    /// NeedFullsave forces a full save, and so does an engine result whose direction count differs
    /// from RWPs. When a result exists, RWPs is replaced by the result directions, the track is
    /// stored as a blob, and any navigation destination is flagged Selected, stamped with UTC time
    /// and saved. Reading _navi avoids creating an engine just to save.
    /// </summary>
    public void Save(bool full_save)
    {
      if (Viewmodel == null || Mark.IdCat == 0)
        return;

      if (NeedFullsave)
        full_save = true;

      if (_navi != null && _navi.GetType() != typeof(NaviNone) && (Navi.ResultDirectons != null))
      {
        // + Create/Update Changes  ++
        if (!full_save && RWPs.Count != Navi.ResultDirectons.Count)
          full_save = true;

        RWPs = Navi.ResultDirectons;
        ((Mark as Route).Navitrack) = Navi.ResultTrack.ToBlob();

        // --- Aktualisiere lastused ---
        if (_navidestMark != null && _navidestVm != null)
        {
          _navidestMark.Flags |= (int)EnumsConsts.eFlags.Selected; // last used to offer to navigate it also after HeatMap (dest shows navi buttons)
          _navidestMark.LastUsed = DateTime.Now.ToUniversalTime();
          _navidestVm.SetDefaultCategorieIfNull(_navidestMark);
          _navidestVm.SaveMark(_navidestMark);
        }
      }

      Mark.Id = Viewmodel.SaveMark(Mark);

      if (full_save && Mark.Id != 0)
        SaveAndRenumberPoints();

      NeedFullsave = false;
    }

    /// <summary>
    /// Deletes the stored waypoints and reinserts them all, each with Id 0 and the route id as
    /// parent. Pos becomes 1..n in list order. A name that is empty, ends in 000 or parses as a
    /// whole number is replaced by Pos in three digits, e.g. 007 for Pos 7. For a route with Id 0,
    /// only the in-memory numbering changes.
    /// </summary>
    private void SaveAndRenumberPoints()
    {
      if (Mark.Id != 0)
        Viewmodel.DeleteRouteWaypoints(Mark.Id);

      int pos = 0; int number;
      foreach (RouteWaypoint rwp in RWPs)
      {
        rwp.Pos = ++pos;

        if (string.IsNullOrEmpty(rwp.Name) ||
            rwp.Name.EndsWith("000") ||
            int.TryParse(rwp.Name, out number))
          rwp.Name = rwp.Pos.ToString("000");

        rwp.IdParent = Mark.Id;
        rwp.Id = 0;
      }

      if (Mark.Id != 0)
        Viewmodel.SavePointsAdd(RWPs);
    }
#endregion save

    // point pos 0...n to station pos 0...n
    public int GetStation(int point_idx)
    {
      // Takes the track point's Pos and makes it 0-based. For an onroad route this is replaced by
      // the number of directions with Flags 0 at indexes 1 to pos-1. Example: pos 4 with flags 0,
      // Hidden, 0 at indexes 1..3 gives station 2.
      int pos = (Navi.ResultTrack[point_idx].Pos - 1);
      if (_route.IsOnroad)
      {
        int to = pos;
        pos = 0;
        for (int i = 1; i < to; i++)
          if (Navi.ResultDirectons[i].Flags == 0)
            pos++;
      }
      return pos;
    }

#region clone

    public IMarkEx Clone
    {
      get
      {
        RouteEx newempty = new RouteEx((Route)Mark.Clone, null);
        newempty.RWPs = new List<RouteWaypoint>();
        foreach (RouteWaypoint rwp in this.RWPs)
          newempty.RWPs.Add(rwp.Clone as RouteWaypoint);
        return newempty;
      }
    }
#endregion clone

    // get all stations
    public static List<RouteWaypoint> JustStations(List<RouteWaypoint> rwps)
    {
      // Keeps visible waypoints, plus hidden ones that carry the BingMaps flag, in their original
      // order.
      List<RouteWaypoint> show = new List<RouteWaypoint>();
      foreach (RouteWaypoint rwp in rwps)
        if (rwp.Flags.IsFlagNotSet((int)EnumsConsts.eFlags.Hidden) ||
            rwp.Flags.IsFlagSet((int)EnumsConsts.eFlags.BingMaps)) show.Add(rwp);

      return show;
    }
  }
}
