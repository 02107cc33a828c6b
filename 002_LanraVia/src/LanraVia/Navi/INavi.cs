/*
 * Declares the routing contract: CalcRoute works from waypoints and flags, then ResultDirectons,
 * ResultTrack and Status hold the outcome, and NewLocation feeds positions.
 */
using System;
using System.Collections.Generic;
using LanraVia.Geo;
using LanraVia.Db;

namespace LanraVia.Navi {
    public interface INavi {
        Action<NaviStatus> StatusAction { get; set; }

        void CalcRoute(List<RouteWaypoint> rwps, EnumsConsts.eFlags navioptions);
        List<RouteWaypoint> ResultDirectons { get; set; }
        Segment ResultTrack { get; }
        NaviStatus Status { get; }

        // call after calculation or for navigation
        void NewLocation(Coordinate newlocation, Action<NaviStatus> locationaction);
    }
}
