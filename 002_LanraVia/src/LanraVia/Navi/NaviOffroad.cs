/*
 * Computes an offroad route as straight legs between the visible stations. CalcRoute numbers the
 * stations, writes each leg's distance, course and running total, builds the summary, and reports
 * the status synchronously through StatusAction, which must be set beforehand. ResultTrack joins
 * the stations on first read, and NewLocation feeds positions to a DirectionsOffroad built from
 * the last result.
 */
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Localization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanraVia.Navi
{
  public class NaviOffroad : INavi
  {
    private List<RouteWaypoint> _resultDirectons;
    private Segment _resultTrack;
    private IDirections _directions;


    public Action<NaviStatus> StatusAction
    {
      get; set;
    }

    public NaviStatus Status
    {
      get { return _status; }
    }

    public void CalcRoute(List<RouteWaypoint> rwps, EnumsConsts.eFlags navioptions)
    {
      _status = new NaviStatus();
      _status.ResultOk = false;
      _status.ResultSummary = "";
      _resultTrack = null;
      _directions = null;

      // Only stations take part, so a track's hidden points are dropped here.
      _resultDirectons = RouteEx.JustStations(rwps);
      _followtrack = HelperX.IsFlagSet((int)navioptions, (int)EnumsConsts.eFlags.RouteLocalFollowTrack);

      if (_resultDirectons.Count == 0)
        _status.ResultSummary = AppResources.TextEmpty;
      else
      {
        double dist_sum = 0;
        // Example: stations A, B, C with legs of 1000 m and 500 m get Pos 1 to 3 and TotalMeters
        // 0, 1000 and 1500, and the summary shows 1500 m with RWPs 3.
        for (int i = 0; i < _resultDirectons.Count; i++)
        {
          string directionText = null;
          if (i == 0)
          {
            directionText = "01  Start";
          }
          else
          {
            double path1 = Calculations.CalcDistanceMeter(_resultDirectons[i - 1].Coordinate, _resultDirectons[i].Coordinate);
            double dir12 = Calculations.CalcCourse(_resultDirectons[i - 1].Coordinate, _resultDirectons[i].Coordinate);

            dist_sum += path1;
            directionText = string.Format("{0}   {1} / {2}   Total: {3}", (i + 1).ToString("00"), Units.ToStringDist(path1), Units.ToStringCourse(dir12), Units.ToStringDist(dist_sum));
          }

          _resultDirectons[i].Pos = i + 1;
          _resultDirectons[i].Info = directionText;
          _resultDirectons[i].TotalMeters = dist_sum;
        }

        _totaldistmeter = dist_sum;

        if (_resultDirectons.Count == 1)
          _status.ResultSummary = DbHelper.CountRecords(EnumsConsts.eDatatypes.RouteWP, _resultDirectons.Count);
        else
          _status.ResultSummary = AppResources.TextLength + " " + Units.ToStringDist(dist_sum) + ",  RWPs " + _resultDirectons.Count;
      }
      // Even an empty station list ends with ResultOk true.
      _status.ResultOk = true;
      StatusAction(_status);
    }

    public List<RouteWaypoint> ResultDirectons
    {
      get { return _resultDirectons; }
      set { _resultDirectons = value; }
    }

    public Segment ResultTrack
    {
      get
      {
        // Built once per calculation, because CalcRoute clears the cached segment.
        if (_resultTrack == null)
        {
          _resultTrack = new Geo.Segment();
          foreach (RouteWaypoint wp in _resultDirectons)
            _resultTrack.AddOrthodrome(wp);
        }
        return _resultTrack;
      }
    }
    private NaviStatus _status = new NaviStatus();
    private bool _followtrack;
    private double _totaldistmeter;

    public void NewLocation(Coordinate newlocation, Action<NaviStatus> locationaction)
    {
      // Created on the first location after each CalcRoute, which clears it. It shares _status, so
      // its updates are what locationaction receives.
      if (_directions == null) _directions = new DirectionsOffroad(ResultDirectons, _followtrack, _totaldistmeter, _status);

      _directions.NewLocation(newlocation);
      locationaction(_status);
    }
  }
}
