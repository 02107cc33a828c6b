using System.Collections.Generic;

namespace LanraVia.Db
{
    /// <summary>
    /// The undo stack of a route's edits: each SaveState keeps a copy of the route points.
    /// </summary>
    public class UndoEdit
    {
        private RouteEx _route;
        private Stack<List<RouteWaypoint>> _states = new Stack<List<RouteWaypoint>>();

        public UndoEdit(RouteEx route)
        {
            _route = route;
        }

        public bool CanUndo { get { return _states.Count > 0; } }

        public void SaveState(RouteEx route)
        {
            List<RouteWaypoint> copy = new List<RouteWaypoint>();
            foreach (RouteWaypoint rwp in route.RWPs)
                copy.Add((RouteWaypoint)rwp.Clone);
            _states.Push(copy);
        }

        public bool UndoLast()
        {
            if (!CanUndo)
                return false;
            _route.RWPs = _states.Pop();
            return true;
        }
    }
}
