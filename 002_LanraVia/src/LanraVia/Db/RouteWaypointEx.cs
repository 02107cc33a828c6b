/*
 * Wraps one route waypoint together with the RouteEx it belongs to. The Viewmodel comes from that
 * parent and cannot be set, and Save writes the point only when it has a parent id (IdParent not
 * 0).
 */
using LanraVia.Geo;

namespace LanraVia.Db
{
  public class RouteWaypointEx : IMarkEx
  {
    private RouteEx _parent_route;
    public IMark Mark { get; set; }
    public EnumsConsts.eDatatypes Datatype { get { return EnumsConsts.eDatatypes.RouteWP; } }
    public Segments Track { get { return new Segments(); } set { } }
    /// <summary>
    /// A LocationArea centred on the point with the value 5000, whereas WaypointEx uses 0.
    /// </summary>
    public LocationArea BoundingBox { get { return new LocationArea((Mark as RouteWaypoint).Coordinate, 5000); } }
    public bool Hidden { get; set; }
    public string Name2 { get; set; }
    public bool NeedRecalc { get; set; }
    public RouteEx ParentRoute { get { return _parent_route; } }

    public RouteWaypointEx(RouteWaypoint rwp, RouteEx parent_route)
    {
      this.Mark = rwp;
      this._parent_route = parent_route;
    }

    public ViewModel Viewmodel { get { return _parent_route.Viewmodel; } set { } }
    public void Save(bool full_save)
    {
      if (Viewmodel == null || (Mark as IMarkPoint).IdParent == 0)
        return;

      Viewmodel.SaveMark(Mark);
    }

    public LocationVector Vector { get; set; }
    public void SetVectorStart(Coordinate coo)
    {
      Vector = new LocationVector(coo, ((IMarkPoint)Mark).Coordinate);
    }

    public IMarkEx Clone
    {
      get
      {
        // The clone is created without a parent route.
        return new RouteWaypointEx((RouteWaypoint)Mark.Clone, null);
      }
    }
  }
}
