/*
 * Wraps a Track whose segments are loaded lazily from the viewmodel. A full save rewrites the
 * track: it deletes the stored one, recomputes the summary from the segment statistics, stores the
 * mark under a new id, and adds the renumbered points. Assigning Track marks the next save as
 * full.
 */
using LanraVia.Geo;

namespace LanraVia.Db
{
  public class TrackEx : IMarkEx
  {
    public IMark Mark { get; set; }
    public ViewModel Viewmodel { get; set; }
    public EnumsConsts.eDatatypes Datatype { get { return EnumsConsts.eDatatypes.Track; } }
    public bool Hidden { get; set; }
    public string Name2 { get; set; }
    public bool NeedRecalc { get; set; }
    public TrackEx(Track track, ViewModel viewmodel = null)
    {
      this.Viewmodel = viewmodel;
      this.Mark = track;
    }
    public LocationArea BoundingBox { get { return Track.BoundingBox; } }

    private bool _needFullsave;
    public void Save(bool full_save)
    {
      if (Viewmodel == null || Mark.IdCat == 0)
        return;

      if (_needFullsave)
        full_save = true;

      if (full_save && Mark.Id != 0)
      {
        // The segments are read while the stored rows still exist.
        _track = Track;
        Viewmodel.DeleteTrack(Mark.Id);
        // Resetting Id makes SaveMark store the mark as new; the id it returns is then used for
        // the points.
        Mark.Id = 0;
      }

      if (full_save)
      {
        Mark.Summary = Track.Statistic.Summary;
      }
      Mark.Id = Viewmodel.SaveMark(Mark);

      if (full_save && Mark.Id != 0)
        Viewmodel.SavePointsAdd(Track.GetRenumberedList(Mark.Id));
    }

    public string Summary
    {
      get { return Mark.Summary; }
    }

    private Segments _track;
    public Segments Track
    {
      get
      {
        // Loads only when a Viewmodel exists and the mark is stored (Id > 0); otherwise an empty
        // Segments is cached.
        if (_track == null)
        {
          if (Viewmodel != null && Mark.Id > 0)
            _track = Viewmodel.GetSegments(Mark, true);
          else
            _track = new Segments();
        }
        return _track;
      }
      set
      {
        _track = value;
        _needFullsave = true;
      }
    }

    public LocationVector Vector { get; set; }
    public void SetVectorStart(Coordinate coo)
    {
      if (Viewmodel != null)
        Vector = new LocationVector(coo, Track.FirstPoint);
    }

    public IMarkEx Clone
    {
      get
      {
        TrackEx newempty = new TrackEx((Track)this.Mark.Clone, null);
        // Assigning through Track also marks the clone for a full save.
        newempty.Track = this.Track.Clone;
        return newempty;
      }
    }
  }
}
