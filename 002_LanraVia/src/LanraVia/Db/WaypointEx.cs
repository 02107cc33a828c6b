/*
 * Wraps a single Waypoint. Save writes the mark, and on a full save of a shared location it
 * appends the current coordinate to a per-day track when the mark is also a sharing target. That
 * day's track is cached in two fields so repeated saves reuse it instead of looking it up again.
 */
using LanraVia.Geo;
using System;

namespace LanraVia.Db
{
  public class WaypointEx : IMarkEx
  {
    private Track _sharedTrack;
    private string _sharedTrackName;

    public IMark Mark { get; set; }
    public ViewModel Viewmodel { get; set; }
    public EnumsConsts.eDatatypes Datatype { get { return EnumsConsts.eDatatypes.Waypoint; } }
    public Segments Track { get { return new Segments(); } set { } }
    /// <summary>
    /// A zero-size area at the waypoint's coordinate.
    /// </summary>
    public LocationArea BoundingBox { get { return new LocationArea((Mark as Waypoint).Coordinate, 0); } }
    public bool Hidden { get; set; }
    public string Name2 { get; set; }
    public bool NeedRecalc { get; set; }

    public WaypointEx(Waypoint wp, ViewModel viewmodel = null)
    {
      this.Viewmodel = viewmodel;
      this.Mark = wp;
    }

    public void Save(bool full_save)
    {
      if (Viewmodel == null || Mark.IdCat == 0)
        return;

      Viewmodel.SaveMark(Mark); // now marks and points handled here

      // sharedtrack
      if (full_save && IsSharedLocation)
        SaveSharedLocationTrack();
    }

    private void SaveSharedLocationTrack()
    {
      if (HelperX.IsFlagSet(Mark.Flags, (int)EnumsConsts.eFlags.SharingTarget))
      {
        // Fetched once per track name and then reused until the day's track name changes.
        string trackName = Mark.Name + "_" + HelperX.TodayToString();
        // If GetOrCreateTrack returned null, _sharedTrack stays null, so the next save fetches it
        // again.
        if (_sharedTrack == null || _sharedTrackName != trackName)
        {
          _sharedTrack = Viewmodel.GetOrCreateTrack(trackName, true);
          _sharedTrackName = trackName;
        }

        if (_sharedTrack != null)
          Viewmodel.AddTrackPoint(_sharedTrack, (Mark as IMarkPoint).Coordinate, false);
      }
    }

    public LocationVector Vector { get; set; }
    public void SetVectorStart(Coordinate coo)
    {
      Vector = new LocationVector(coo, ((IMarkPoint)Mark).Coordinate);
    }

    public bool IsSharedLocation
    {
      // Both conditions must hold: the Friends flag and a non-empty Source. A friend mark without
      // a Source is not treated as shared.
      get { return (HelperX.IsFlagSet(Mark.Flags, (int)EnumsConsts.eFlags.Friends) && !string.IsNullOrEmpty(Mark.Source)); }
    }

    public IMarkEx Clone
    {
      get
      {
        return new WaypointEx((Waypoint)this.Mark.Clone, null);
      }
    }
  }
}
