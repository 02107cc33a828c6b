/*
 * Wraps a MapItem as an IMarkEx so map entries fit the same list, save and clone code as the other
 * mark types. The bounding box is area 0 of the item, the track is always a new empty Segments,
 * and sorting goes by the mark's name.
 */
using LanraVia.Geo;
using System;

namespace LanraVia.Db
{
  public class MapEx : IMarkEx, IComparable
  {
#region Input
    public IMark Mark { get; set; }
    public ViewModel Viewmodel { get; set; }
    public EnumsConsts.eDatatypes Datatype { get { return EnumsConsts.eDatatypes.Map; } }
    public Segments Track { get { return new Segments(); } set { } }
    public LocationArea BoundingBox { get { return (Mark as MapItem).Area(0); } }
    public bool Hidden { get; set; }
    public string Name2 { get; set; }
    public bool NeedRecalc { get; set; }
#endregion

#region Constructor
    public MapEx(MapItem map, ViewModel viewmodel)
    {
      this.Viewmodel = viewmodel;
      this.Mark = map;
    }
#endregion

#region Save
    public void Save(bool full_save)
    {
      if (Viewmodel == null || Mark.IdCat == 0)
        return;

      Viewmodel.SaveMark(Mark);
    }
#endregion Save

    public LocationVector Vector { get; set; }
    public void SetVectorStart(Coordinate coo)
    {
      Vector = new LocationVector(null, null);
    }

#region Query
    public override string ToString()
    {
      return Mark.Name;
    }

    /// <summary>
    /// Orders by Mark.Name using string.CompareTo; an obj that is not a MapEx becomes null here and
    /// the call throws.
    /// </summary>
    public int CompareTo(object obj)
    {
      return this.Mark.Name.CompareTo((obj as MapEx).Mark.Name);
    }
#endregion

#region clone
    public IMarkEx Clone
    {
      get
      {
        // The clone has no Viewmodel, so its Save returns without writing anything.
        return new MapEx((MapItem)this.Mark.Clone, null);
      }
    }
#endregion
  }
}
