/*
 * Exposes typed save, read, count and delete calls for waypoints, tracks, routes, map items, map
 * tiles, categories and the points of tracks and routes, passing each one to a DataModel built on
 * a SQLite connection. A bit-flag set of data types decides which tables get created and whether
 * the list and visible-item queries return rows or an empty sequence. The constructor builds the
 * DataModel, seeds the per-type selection ids, creates the tables (with default categories and,
 * for one named database, sample data), and ends by calling Close on the DataModel. Many calls
 * dispatch on the exact runtime type of the mark. Deleting a track or route first removes its
 * child points. A cached summary on each mark is cleared when points change and rebuilt on demand
 * by GetSummary. A track for online recording is kept in a field between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanraVia.Geo;
using LanraVia.Helpers;
using LanraVia.Localization;


namespace LanraVia.Db
{
    public class ViewModel
    {
        /// <summary>
        /// All persistence goes through this instance; it is created in the constructor before
        /// anything else can query it.
        /// </summary>
        DataModel Datamodel;

        /// <summary>
        /// Bit flags of eDatatypes that are combined with "|=". They start from the constructor
        /// argument and are widened by CheckNewTables (when they start at zero) and by
        /// CreateTable(Categorie). The HasX properties and GetCategories test them.
        /// </summary>
        private EnumsConsts.eDatatypes Whichtables;

        //save selected cat_id and mark_id
        Dictionary<EnumsConsts.eDatatypes, int> SelectedCategorieId;
        /// <summary>
        /// Seeded by InitSelected with 0 for Waypoint, Track, Route and Map only. Reading another
        /// type through GetSelectedMarkId or GetSelectedCategorieId throws KeyNotFoundException
        /// unless a setter added it first.
        /// </summary>
        Dictionary<EnumsConsts.eDatatypes, int> SelectedMarkId;

        public string Name { get; set; }
        public string Path { get; set; }
        public string DisplayName { get; set; }
        public string DisplayInfo { get; set; }

        /// <summary>
        /// Set by GetOnlineTrack and cleared only by DeleteOnlineTrack after a delete that reports
        /// rows removed.
        /// </summary>
        private Track _currentonlinetrack;


        /// <summary>
        /// Order matters here: Datamodel must exist before CheckNewTables, because that method
        /// queries categories and may call SampleMaps.AddSampleMaps with this instance.
        /// </summary>
        public ViewModel(LanraVia.Db.SQLiteBase.SQLiteConnection conn, string path, string name, EnumsConsts.eDatatypes whichtables)
        {
            Name = name;
            Path = path;
            Whichtables = whichtables;

            Datamodel = new DataModel(conn);

            InitSelected();

            CheckNewTables();

            Close();
        }



        public void Close()
        {
            Datamodel.Close();
        }


        /// <summary>
        /// The Categorie table is created first because both the flag derivation below and
        /// GetOrCreateCategorieId read it. When Whichtables starts at zero, the flags are rebuilt
        /// from the stored categories, and default-category creation is skipped because categories
        /// already exist. Example: stored categories of type Waypoint and Track give Whichtables =
        /// Waypoint | Track, so only those tables are created.
        /// </summary>
        private void CheckNewTables()
        {
            Datamodel.CreateTable<Categorie>();

            bool checkedCat = true;
            if (Whichtables == 0)
            {
                foreach (Categorie cat in GetCategories())
                {
                    Whichtables |= cat.Datatype;
                }

                checkedCat = false;
            }

            if (HasWps)
            {
                if (checkedCat)
                {
                    // A null name makes GetOrCreateCategorieId use DbHelper.CategorieDefaultName.
                    // When the category is missing, that path also creates the type's tables
                    // through CreateTable.
                    GetOrCreateCategorieId(null, EnumsConsts.eDatatypes.Waypoint);
                }

                Datamodel.CreateTable<Waypoint>();

                // Test data is written only when the database name equals the localized
                // AppResources.DbMyData string.
                if (Name == AppResources.DbMyData)
                {
                    Datamodel.DebugFillSomeTestData(EnumsConsts.eDatatypes.Waypoint);
                }
            }

            if (HasTracks)
            {
                if (checkedCat)
                {
                    GetOrCreateCategorieId(null, EnumsConsts.eDatatypes.Track);
                }

                Datamodel.CreateTable<Track>();
                Datamodel.CreateTable<Trackpoint>();

                if (Name == AppResources.DbMyData)
                {
                    Datamodel.DebugFillSomeTestData(EnumsConsts.eDatatypes.Track);
                }
            }

            if (HasRoutes)
            {
                if (checkedCat)
                {
                    GetOrCreateCategorieId(null, EnumsConsts.eDatatypes.Route);
                }

                Datamodel.CreateTable<Route>();
                Datamodel.CreateTable<RouteWaypoint>();

                if (Name == AppResources.DbMyData)
                {
                    Datamodel.DebugFillSomeTestData(EnumsConsts.eDatatypes.Route);
                }
            }

            if (HasMaps)
            {
                if (checkedCat)
                {
                    GetOrCreateCategorieId(null, EnumsConsts.eDatatypes.Map);
                }

                Datamodel.CreateTable<MapItem>();

                if (Name == AppResources.DbMyData)
                {
                    SampleMaps.AddSampleMaps(this);
                }
            }

            if (HasMapTiles)
            {
                if (checkedCat)
                {
                    GetOrCreateCategorieId(null, EnumsConsts.eDatatypes.MapTile);
                }

                Datamodel.CreateTable<MapTile>();
            }


        }

        /// <summary>
        /// Each HasX property is a single flag test on Whichtables through HelperX.IsFlagSet.
        /// </summary>
        public bool HasWps { get { return HelperX.IsFlagSet((int)Whichtables, (int)EnumsConsts.eDatatypes.Waypoint); } }
        public bool HasMaps { get { return HelperX.IsFlagSet((int)Whichtables, (int)EnumsConsts.eDatatypes.Map); } }
        public bool HasMapTiles { get { return HelperX.IsFlagSet((int)Whichtables, (int)EnumsConsts.eDatatypes.MapTile); } }
        public bool HasTracks { get { return HelperX.IsFlagSet((int)Whichtables, (int)EnumsConsts.eDatatypes.Track); } }
        public bool HasRoutes { get { return HelperX.IsFlagSet((int)Whichtables, (int)EnumsConsts.eDatatypes.Route); } }
        public bool Has(EnumsConsts.eDatatypes datatype) { return HelperX.IsFlagSet((int)Whichtables, (int)datatype); }


        #region "items"

        /// <summary>
        /// Builds a new FileObject from the current Name and Path on each call.
        /// </summary>
        public FileObject GetDbFileobject()
        {
            return new FileObject { Name = Name, Path = Path };
        }

        /// <summary>
        /// Wraps the zoom and x/y tile indexes with the image bytes into a MapTile, then stores it
        /// through the same DataModel call as the overload below.
        /// </summary>
        public int SaveMapTile(int z, int x, int y, byte[] image)
        {
            MapTile tile = new MapTile() { Z = z, X = x, Y = y, Tile = image };
            return Datamodel.SaveMapTile(tile);
        }

        public int SaveMapTile(MapTile tile)
        {
            return Datamodel.SaveMapTile(tile);
        }

        public int SaveWaypoint(Waypoint item)
        {
            return Datamodel.SaveItem<Waypoint>(item);
        }

        public int SaveTrack(Track item)
        {
            return Datamodel.SaveItem<Track>(item);
        }

        public int SaveRoute(Route item)
        {
            return Datamodel.SaveItem<Route>(item);
        }

        public int SaveMap(MapItem item)
        {
            return Datamodel.SaveItem<MapItem>(item);
        }

        public int SaveCategorie(Categorie item)
        {
            return Datamodel.SaveItem<Categorie>(item);
        }


        /// <summary>
        /// Dispatch compares exact types, so a subclass of any listed type falls through and
        /// returns 0. A RouteWaypoint goes through SavePoint, which also returns 0 when the point
        /// has no parent.
        /// </summary>
        public int SaveMark(IMark mark)
        {
            Type tp = mark.GetType();

            if (tp == typeof(Waypoint))
            {
                return SaveWaypoint((Waypoint)mark);
            }
            else if (tp == typeof(Route))
            {
                return SaveRoute((Route)mark);
            }
            else if (tp == typeof(Track))
            {
                return SaveTrack((Track)mark);
            }
            else if (tp == typeof(MapItem))
            {
                return SaveMap((MapItem)mark);
            }
            else if (tp == typeof(Categorie))
            {
                return SaveCategorie((Categorie)mark);
            }
            else if (tp == typeof(RouteWaypoint))
            {
                return SavePoint((RouteWaypoint)mark);
            }

            return 0;
        }

        public MapTile GetMapTile(int z, int x, int y)
        {
            return Datamodel.GetMapTile(z, x, y);
        }

        /// <summary>
        /// A waypoint yields an area joined from its single coordinate. A MapItem computes its own
        /// area with argument 0. Tracks and routes have their area computed by the DataModel from
        /// their point rows, keyed by the mark id. Any other type gives null.
        /// </summary>
        public LocationArea GetArea(IMark mark)
        {
            Type tp = mark.GetType();

            if (tp == typeof(Waypoint))
            {
                LocationArea area = new LocationArea();
                area.Join((mark as Waypoint).Coordinate);
                return area;
            }
            else if (tp == typeof(MapItem))
            {
                return (mark as MapItem).Area(0);
            }
            else if (tp == typeof(Track))
            {
                return Datamodel.GetArea<Trackpoint>(mark.Id);
            }
            else if (tp == typeof(Route))
            {
                return Datamodel.GetArea<RouteWaypoint>(mark.Id);
            }

            return null;
        }

        /// <summary>
        /// Only Track and Route are searched, and only when that type's flag is set; otherwise, or
        /// when nothing matches, the result is null. A null name is treated as empty. Single quotes
        /// are doubled because the name is placed inside a quoted SQL literal, so "Lake's edge"
        /// becomes [name] = 'Lake''s edge'. The category argument passed is 0.
        /// </summary>
        public IMarkEx FindFirstMark(string name, EnumsConsts.eDatatypes datatype)
        {
            string safeName = (name ?? string.Empty).Replace("'", "''");

            if (datatype == EnumsConsts.eDatatypes.Track && HasTracks)
            {
                var track = Datamodel.GetItems<Track>(0, null, " [name] = '" + safeName + "' ").FirstOrDefault();
                if (track != null)
                {
                    return new TrackEx(track, this);
                }
            }
            else if (datatype == EnumsConsts.eDatatypes.Route && HasRoutes)
            {
                var route = Datamodel.GetItems<Route>(0, null, " [name] = '" + safeName + "' ").FirstOrDefault();
                if (route != null)
                {
                    return new RouteEx(route, this);
                }
            }

            return null;
        }

        /// <summary>
        /// Each list query returns an empty sequence without touching the database when its type
        /// flag is not set in Whichtables. Sort and where are passed through unchanged.
        /// </summary>
        public IEnumerable<Waypoint> GetWaypoints(int catid, string sort = null, string where = null)
        {
            return HasWps ? Datamodel.GetItems<Waypoint>(catid, sort, where) : Enumerable.Empty<Waypoint>();
        }

        public IEnumerable<Track> GetTracks(int catid, string sort = null, string where = null)
        {
            return HasTracks ? Datamodel.GetItems<Track>(catid, sort, where) : Enumerable.Empty<Track>();
        }

        public IEnumerable<Route> GetRoutes(int catid, string sort = null, string where = null)
        {
            return HasRoutes ? Datamodel.GetItems<Route>(catid, sort, where) : Enumerable.Empty<Route>();
        }

        public IEnumerable<MapItem> GetMaps(int catid, string sort = null, string where = null)
        {
            return HasMaps ? Datamodel.GetItems<MapItem>(catid, sort, where) : Enumerable.Empty<MapItem>();
        }



        public IEnumerable<Waypoint> SharedWaypoints()
        {
            // SharedLocation is handed on to GetItemsFlag as the flag to filter on.
            return HasWps ? Datamodel.GetItemsFlag<Waypoint>((int)EnumsConsts.eFlags.SharedLocation) : Enumerable.Empty<Waypoint>();
        }

        /// <summary>
        /// Like the lists above, the visible-item queries check the type flag first.
        /// </summary>
        public IEnumerable<Waypoint> VisibleWaypoints()
        {
            return HasWps ? Datamodel.GetVisibleItems<Waypoint>() : Enumerable.Empty<Waypoint>();
        }

        public IEnumerable<Track> VisibleTracks()
        {
            return HasTracks ? Datamodel.GetVisibleItems<Track>() : Enumerable.Empty<Track>();
        }

        public IEnumerable<Route> VisibleRoutes()
        {
            return HasRoutes ? Datamodel.GetVisibleItems<Route>() : Enumerable.Empty<Route>();
        }

        public IEnumerable<MapItem> VisibleMaps()
        {
            return HasMaps ? Datamodel.GetVisibleItems<MapItem>() : Enumerable.Empty<MapItem>();
        }

        /// <summary>
        /// Main maps are map items on layer 0. Overlays are every map item on any other layer, so
        /// the two sets never overlap.
        /// </summary>
        public IEnumerable<MapItem> MainMaps()
        {
            return HasMaps ? Datamodel.GetItemsOnLayer<MapItem>(0) : Enumerable.Empty<MapItem>();
        }
        public IEnumerable<MapItem> Overlays()
        {
            return HasMaps ? Datamodel.GetItemsNotOnLayer<MapItem>(0) : Enumerable.Empty<MapItem>();
        }


        /// <summary>
        /// The single-item getters below do not check Whichtables; they go straight to the
        /// DataModel by id.
        /// </summary>
        public Waypoint GetWaypoint(int id)
        {
            return Datamodel.GetItem<Waypoint>(id);
        }

        public RouteWaypoint GetRouteWaypoint(int id)
        {
            return Datamodel.GetItem<RouteWaypoint>(id);
        }

        public Track GetTrack(int id)
        {
            return Datamodel.GetItem<Track>(id);
        }

        public Route GetRoute(int id)
        {
            return Datamodel.GetItem<Route>(id);
        }

        public MapItem GetMap(int id)
        {
            return Datamodel.GetItem<MapItem>(id);
        }

        public Categorie GetCategorie(int id)
        {
            return Datamodel.GetItem<Categorie>(id);
        }


        /// <summary>
        /// This overload has no Categorie case, so categories come back as null here. The Type
        /// overload below does handle Categorie, and RouteWP maps to a RouteWaypoint lookup.
        /// </summary>
        public IMark GetMark(int id, EnumsConsts.eDatatypes datatype)
        {
            switch (datatype)
            {
                case EnumsConsts.eDatatypes.Waypoint: return GetWaypoint(id);
                case EnumsConsts.eDatatypes.Route: return GetRoute(id);
                case EnumsConsts.eDatatypes.RouteWP: return GetRouteWaypoint(id);
                case EnumsConsts.eDatatypes.Track: return GetTrack(id);
                case EnumsConsts.eDatatypes.Map: return GetMap(id);
                default: return null;
            }
        }

        public IMark GetMark(int id, Type tp)
        {
            if (tp == typeof(Waypoint))
            {
                return GetWaypoint(id);
            }
            else if (tp == typeof(Route))
            {
                return GetRoute(id);
            }
            else if (tp == typeof(RouteWaypoint))
            {
                return GetRouteWaypoint(id);
            }
            else if (tp == typeof(Track))
            {
                return GetTrack(id);
            }
            else if (tp == typeof(MapItem))
            {
                return GetMap(id);
            }
            else if (tp == typeof(Categorie))
            {
                return GetCategorie(id);
            }

            return null;
        }


        /// <summary>
        /// The count properties ignore Whichtables and ask the DataModel directly on every read.
        /// </summary>
        public int CountMaps
        {
            get
            {
                return Datamodel.ItemCount<MapItem>();
            }
        }

        public int CountWaypoints
        {
            get
            {
                return Datamodel.ItemCount<Waypoint>();
            }
        }

        public int CountTracks
        {
            get
            {
                return Datamodel.ItemCount<Track>();
            }
        }

        public int CountRoutes
        {
            get
            {
                return Datamodel.ItemCount<Route>();
            }
        }

        public int CountTiles
        {
            get
            {
                return Datamodel.TileCount();
            }
        }

        /// <summary>
        /// Exact-type dispatch to the matching delete. Unlisted types return 0, which
        /// DeleteItem(IMark) treats as nothing deleted.
        /// </summary>
        internal int DeleteItem(int id, Type tp)
        {
            if (tp == typeof(Waypoint))
            {
                return DeleteWaypoint(id);
            }
            else if (tp == typeof(Route))
            {
                return DeleteRoute(id);
            }
            else if (tp == typeof(Track))
            {
                return DeleteTrack(id);
            }
            else if (tp == typeof(MapItem))
            {
                return DeleteMap(id);
            }
            else if (tp == typeof(Categorie))
            {
                return DeleteCategorie(id);
            }
            else if (tp == typeof(Trackpoint))
            {
                return DeleteTrackpoint(id);
            }
            else if (tp == typeof(RouteWaypoint))
            {
                return DeleteRouteWaypoint(id);
            }
            return 0;
        }

        public int DeleteAllTiles()
        {
            return Datamodel.DeleteAllTiles();
        }

        /// <summary>
        /// After a nonzero result the mark's Id is reset to 0, so the in-memory object no longer
        /// carries the id of a removed row. A zero result leaves the Id as it was.
        /// </summary>
        public int DeleteItem(IMark mark)
        {
            int ret = DeleteItem(mark.Id, mark.GetType());
            if (ret != 0)
            {
                mark.Id = 0;
            }
            return ret;
        }

        /// <summary>
        /// Unlike the Type overload, this switch has no Categorie case. DeleteCategorie relies on
        /// it to remove each record of a track or route category together with its points.
        /// </summary>
        public int DeleteItem(int id, EnumsConsts.eDatatypes datatype)
        {
            switch (datatype)
            {
                case EnumsConsts.eDatatypes.Waypoint: return DeleteWaypoint(id);
                case EnumsConsts.eDatatypes.Route: return DeleteRoute(id);
                case EnumsConsts.eDatatypes.Track: return DeleteTrack(id);
                case EnumsConsts.eDatatypes.Map: return DeleteMap(id);
                case EnumsConsts.eDatatypes.Trackpoint: return DeleteTrackpoint(id);
                case EnumsConsts.eDatatypes.RouteWP: return DeleteRouteWaypoint(id);
            }

            return 0;
        }

        public int DeleteRouteWaypoint(int id)
        {
            return Datamodel.DeletePoint<RouteWaypoint>(id);
        }

        public int DeleteRouteWaypoints(int idparent)
        {
            return Datamodel.DeletePoints<RouteWaypoint>(idparent);
        }

        public int DeleteTrackpoint(int id)
        {
            return Datamodel.DeletePoint<Trackpoint>(id);
        }

        public int DeleteTrackpoints(int idparent)
        {
            return Datamodel.DeletePoints<Trackpoint>(idparent);
        }

        public int DeleteWaypoint(int id)
        {
            return Datamodel.DeleteItem<Waypoint>(id);
        }

        /// <summary>
        /// Points are removed before the route row, and the returned total adds both counts. For
        /// example, 5 points removed plus 1 route row gives 6.
        /// </summary>
        public int DeleteRoute(int id)
        {
            int countDeleted = DeleteRouteWaypoints(id);

            countDeleted += Datamodel.DeleteItem<Route>(id);

            return countDeleted;
        }

        /// <summary>
        /// Same order as DeleteRoute: trackpoints keyed by the track id go first, then the track
        /// row, and the counts are summed.
        /// </summary>
        public int DeleteTrack(int id)
        {
            int countDeleted = Datamodel.DeletePoints<Trackpoint>(id);

            countDeleted += Datamodel.DeleteItem<Track>(id);
            return countDeleted;
        }

        public int DeleteMap(int id)
        {
            return Datamodel.DeleteItem<MapItem>(id);
        }

        /// <summary>
        /// Map items and waypoints have no point rows, so they are removed in one bulk call by
        /// category id. Tracks and routes are deleted one by one through DeleteItem so their points
        /// go too. The returned value covers only the category row, not the records removed before
        /// it.
        /// </summary>
        public int DeleteCategorie(int id)
        {
            var cat = GetCategorie(id);

            if (cat.Datatype == EnumsConsts.eDatatypes.Map)
            {
                Datamodel.DeleteAllFromTable<MapItem>(cat.Id);
            }
            else if (cat.Datatype == EnumsConsts.eDatatypes.Waypoint)
            {
                Datamodel.DeleteAllFromTable<Waypoint>(cat.Id);
            }
            else
            {
                foreach (var mark in GetCategorieRecords(cat.Datatype, cat.Id))
                {
                    DeleteItem(mark.Id, cat.Datatype);
                }
            }

            return Datamodel.DeleteItem<Categorie>(id);
        }

        /// <summary>
        /// Only the two point types are handled; any other type returns null.
        /// </summary>
        public IMarkPoint GetPoint(int id, Type tp)
        {
            if (tp == typeof(Trackpoint))
            {
                return Datamodel.GetPoint<Trackpoint>(id);
            }
            else if (tp == typeof(RouteWaypoint))
            {
                return Datamodel.GetPoint<RouteWaypoint>(id);
            }

            return null;
        }

        /// <summary>
        /// A point without a parent id is refused and 0 is returned before any type check, so
        /// points must be attached to a saved track or route first.
        /// </summary>
        public int SavePoint(IMarkPoint mark)
        {
            if (mark.IdParent == 0)
                return 0;

            Type tp = mark.GetType();

            if (tp == typeof(Trackpoint))
            {
                return Datamodel.SavePointItem<Trackpoint>((Trackpoint)mark);
            }
            else if (tp == typeof(RouteWaypoint))
            {
                return Datamodel.SavePointItem<RouteWaypoint>((RouteWaypoint)mark);
            }

            return 0;
        }
        /// <summary>
        /// The list is passed unchanged to DataModel.SavePoints, with no parent-id check like the
        /// one in SavePoint.
        /// </summary>
        public int SavePointsAdd<T>(List<T> points)
        {
            return Datamodel.SavePoints(points);
        }

        /// <summary>
        /// Returns the next position in the parent's point sequence from the matching point table.
        /// Parents other than Track or Route give 0.
        /// </summary>
        public int GetNewPos(IMark parent)
        {
            Type tp = parent.GetType();

            if (tp == typeof(Track))
            {
                return Datamodel.GetNewPos<Trackpoint>(parent.Id);
            }
            else if (tp == typeof(Route))
            {
                return Datamodel.GetNewPos<RouteWaypoint>(parent.Id);
            }

            return 0;
        }

        /// <summary>
        /// Passes the parent id, position and count to the point table matching the parent type;
        /// other parent types do nothing.
        /// </summary>
        public void InsertAtPos(IMark parent, int pos, int count)
        {
            Type tp = parent.GetType();

            if (tp == typeof(Track))
            {
                Datamodel.InsertAtPos<Trackpoint>(parent.Id, pos, count);
            }
            else if (tp == typeof(Route))
            {
                Datamodel.InsertAtPos<RouteWaypoint>(parent.Id, pos, count);
            }
        }

        /// <summary>
        /// Clears a cached summary so GetSummary rebuilds it later. The change is written only for
        /// stored marks (Id not 0). A mark whose summary is already empty causes no write.
        /// </summary>
        public void NeedRecalcSummary(IMark mark)
        {
            if (!string.IsNullOrEmpty(mark.Summary))
            {
                mark.Summary = null;
                if (mark.Id != 0)
                {
                    Datamodel.SaveItem<IMark>(mark);
                }
            }
        }

        /// <summary>
        /// A summary is built only for a stored mark whose summary is empty; otherwise the current
        /// value is returned as is. A track gets statistics over all its points, which are then
        /// saved. A route is recalculated and saved through RouteEx. Any other type uses its
        /// shortened Info text.
        /// </summary>
        public string GetSummary(IMark mark)
        {
            if (mark.Id != 0 && string.IsNullOrEmpty(mark.Summary))
            {
                var eNr = DbHelper.Datatype(mark);
                if (eNr == EnumsConsts.eDatatypes.Track)
                {
                    var points = GetTrackPoints(mark, null, null);

                    mark.Summary = new PointsStatistic(points).Summary;

                    Datamodel.SaveItem<IMark>(mark);
                }
                else if (eNr == EnumsConsts.eDatatypes.Route)
                {
                    var routex = new RouteEx((Route)mark, this);
                    routex.Calculate(null, false);
                    // The RouteEx save stores the summary that Calculate produced.
                    routex.Save(false); // save including summary
                }
                else
                {
                    // Info is shortened with HelperX.Ellipse to a limit of 40. This value is kept
                    // only on the object and is not written back here.
                    mark.Summary = HelperX.Ellipse(mark.Info, 40, true);
                }
            }

            return mark.Summary;
        }

        /// <summary>
        /// Counts point rows by the mark id in the table matching its exact type. Other types give
        /// 0.
        /// </summary>
        public int GetPointsCount(IMark mark)
        {
            Type tp = mark.GetType();

            if (tp == typeof(Track))
            {
                return Datamodel.GetPointsCount<Trackpoint>(mark.Id);
            }
            else if (tp == typeof(Route))
            {
                return Datamodel.GetPointsCount<RouteWaypoint>(mark.Id);
            }

            return 0;
        }

        /// <summary>
        /// The point readers take only the mark id and do not check the mark's type or the type
        /// flags.
        /// </summary>
        public IEnumerable<Trackpoint> GetTrackPoints(IMark mark, string sort = null, string where = null)
        {
            return Datamodel.GetPoints<Trackpoint>(mark.Id, sort, where);
        }

        public IEnumerable<RouteWaypoint> GetRouteWaypoints(IMark mark, string sort = null, string where = null)
        {
            return Datamodel.GetPoints<RouteWaypoint>(mark.Id, sort, where);
        }

        /// <summary>
        /// split mark points into segments
        /// </summary>
        /// <param name="mark">The Track or Route</param>
        /// <returns>Segments</returns>
        public Segments GetSegments(IMark mark, bool read_all_columns)
        {
            // For a track, a new segment starts at every point whose Fp is true, and the first
            // point always opens one. Example: Fp values T, F, F, T, F give two segments of 3 and
            // 2 points. For a route, each route waypoint becomes its own segment holding only
            // RouteWP. Any other mark yields one empty segment. read_all_columns chooses between
            // the full point read and the DataModel's reduced read.
            var segments = new Segments();

            Segment segm = null;

            Type tp = mark.GetType();

            if (tp == typeof(Track))
            {
                var points = read_all_columns ? GetTrackPoints(mark) : Datamodel.GetPointsReduced<Trackpoint>(mark.Id);
                foreach (var point in points)
                {
                    if (point.Fp || segm == null)
                    {
                        if (segm != null)
                        {
                            segments.Add(segm);
                        }
                        segm = new Segment();
                    }

                    segm.Add(point);
                }

                // Adds the last open segment. A track with no points leaves the collection empty.
                if (segm != null)
                {
                    segments.Add(segm);
                }

            }
            else if (tp == typeof(Route))
            {
                foreach (var point in GetRouteWaypoints(mark))
                {
                    segm = new Segment { RouteWP = point };
                    segments.Add(segm);
                }
            }
            else
            {
                segments.Add(new Segment());
            }

            return segments;
        }

        #endregion

        #region "Categories"

        /// <summary>
        /// Only four data types are seeded, each with 0.
        /// </summary>
        void InitSelected()
        {
            SelectedCategorieId = new Dictionary<EnumsConsts.eDatatypes, int>();
            SelectedMarkId = new Dictionary<EnumsConsts.eDatatypes, int>();
            SelectedCategorieId.Add(EnumsConsts.eDatatypes.Waypoint, 0);
            SelectedCategorieId.Add(EnumsConsts.eDatatypes.Track, 0);
            SelectedCategorieId.Add(EnumsConsts.eDatatypes.Route, 0);
            SelectedCategorieId.Add(EnumsConsts.eDatatypes.Map, 0);
            SelectedMarkId.Add(EnumsConsts.eDatatypes.Waypoint, 0);
            SelectedMarkId.Add(EnumsConsts.eDatatypes.Track, 0);
            SelectedMarkId.Add(EnumsConsts.eDatatypes.Route, 0);
            SelectedMarkId.Add(EnumsConsts.eDatatypes.Map, 0);
        }

        /// <summary>
        /// Remove followed by Add works as an overwrite, and also adds types that InitSelected did
        /// not seed.
        /// </summary>
        public void SetSelectedCategorieId(EnumsConsts.eDatatypes datatype, int id)
        {
            SelectedCategorieId.Remove(datatype);
            SelectedCategorieId.Add(datatype, id);
        }

        public void SetSelectedMarkId(EnumsConsts.eDatatypes datatype, int id)
        {
            SelectedMarkId.Remove(datatype);
            SelectedMarkId.Add(datatype, id);
        }

        public int GetSelectedMarkId(EnumsConsts.eDatatypes datatype)
        {
            return SelectedMarkId[datatype];
        }

        public int GetSelectedCategorieId(EnumsConsts.eDatatypes datatype)
        {
            return SelectedCategorieId[datatype];
        }


        /// <summary>
        /// Acts only when no category with this id is stored yet. It then creates the tables for
        /// the category's type, adds that type to Whichtables, and returns the result of saving the
        /// category. For an existing category it returns 0. A type without a case here, such as
        /// MapTile, gets its flag set but no table.
        /// </summary>
        public int CreateTable(Categorie cat)
        {
            var cat2 = Datamodel.GetItem<Categorie>(cat.Id);

            if (cat2 == null)
            {
                switch (cat.Datatype)
                {
                    case EnumsConsts.eDatatypes.Waypoint:
                        Datamodel.CreateTable<Waypoint>();
                        break;
                    case EnumsConsts.eDatatypes.Track:
                        Datamodel.CreateTable<Track>();
                        Datamodel.CreateTable<Trackpoint>();
                        break;
                    case EnumsConsts.eDatatypes.Route:
                        Datamodel.CreateTable<Route>();
                        Datamodel.CreateTable<RouteWaypoint>();
                        break;
                    case EnumsConsts.eDatatypes.Map:
                        Datamodel.CreateTable<MapItem>();
                        break;
                    default:
                        break;
                }

                Whichtables |= cat.Datatype;

                return SaveCategorie(cat);
            }

            return 0;
        }

        /// <summary>
        /// Takes the first category the DataModel lists for the type. The result is 0 when the type
        /// has none.
        /// </summary>
        public int NewItemCategorieId(EnumsConsts.eDatatypes datatype)
        {
            var category = Datamodel.GetCategories(datatype).FirstOrDefault();
            if (category != null)
            {
                return category.Id;
            }
            return 0;
        }

        /// <summary>
        /// Only a mark with category 0 is changed. Its type comes from DbHelper.Datatype, and it
        /// may still end at 0 when that type has no category.
        /// </summary>
        public void SetDefaultCategorieIfNull(IMark mark)
        {
            if (mark.IdCat == 0)
            {
                var eNr = DbHelper.Datatype(mark);
                mark.IdCat = NewItemCategorieId(eNr);
            }
        }


        /// <summary>
        /// A type not in Whichtables yields an empty list. When none exist, one default category is
        /// saved and the method calls itself, which finds the saved row on the second pass. Each
        /// returned category gets its Summary set from the record count of its type and id,
        /// formatted by DbHelper.CountRecords.
        /// </summary>
        public List<Categorie> GetCategories(EnumsConsts.eDatatypes datatype)
        {
            if (HelperX.IsFlagNotSet((int)Whichtables, (int)datatype))
            {
                return new List<Categorie>(); // no categories available
            }

            var categoryies = Datamodel.GetCategories(datatype).ToList();

            if (categoryies == null || categoryies.Count == 0)
            {
                // create the default categories
                Datamodel.SaveItem(new Categorie { Name = DbHelper.CategorieDefaultName(datatype), Datatype = datatype });//save the categorie, then retry to get the categories
                return GetCategories(datatype);
            }

            foreach (var category in categoryies)
            {
                category.Summary = DbHelper.CountRecords(datatype, GetCategorieRecordsCount(datatype, category.Id));
            }

            return categoryies;
        }

        public List<string> GetCategoriesNames(EnumsConsts.eDatatypes datatype)
        {
            var names = new List<string>();
            foreach (var categorie in GetCategories(datatype))
            {
                // Names are lowercased with ToLower, which follows the current culture.
                names.Add(categorie.Name.ToLower());
            }
            return names;
        }

        public IEnumerable<Categorie> GetCategories()
        {
            // Unlike GetCategories(datatype), this ignores Whichtables and creates no default
            // category. CheckNewTables relies on that to derive the flags.
            return Datamodel.GetItems<Categorie>(); // return all categories of any type
        }

        /// <summary>
        /// Only Waypoint, Track, Route and Map are served; other types give an empty sequence.
        /// </summary>
        public IEnumerable<IMark> GetCategorieRecords(EnumsConsts.eDatatypes datatype, int idcat)
        {
            switch (datatype)
            {
                case EnumsConsts.eDatatypes.Waypoint:
                    return Datamodel.GetItems<Waypoint>(idcat, null, null);
                case EnumsConsts.eDatatypes.Track:
                    return Datamodel.GetItems<Track>(idcat, null, null);
                case EnumsConsts.eDatatypes.Route:
                    return Datamodel.GetItems<Route>(idcat, null, null);
                case EnumsConsts.eDatatypes.Map:
                    return Datamodel.GetItems<MapItem>(idcat, null, null);
                default:
                    break;
            }
            return Enumerable.Empty<IMark>();
        }

        /// <summary>
        /// Counts records of one category in the table for the type; other types count as 0.
        /// </summary>
        public int GetCategorieRecordsCount(EnumsConsts.eDatatypes datatype, int idcat)
        {
            switch (datatype)
            {
                case EnumsConsts.eDatatypes.Waypoint:
                    return Datamodel.ItemCount<Waypoint>(idcat);
                case EnumsConsts.eDatatypes.Track:
                    return Datamodel.ItemCount<Track>(idcat);
                case EnumsConsts.eDatatypes.Route:
                    return Datamodel.ItemCount<Route>(idcat);
                case EnumsConsts.eDatatypes.Map:
                    return Datamodel.ItemCount<MapItem>(idcat);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// A null name becomes the type's default name. The category is looked up by both name and
        /// type. If it is missing, CreateTable creates the tables, sets the flag and saves it, and
        /// the result of a further SaveCategorie call on the same object is returned.
        /// </summary>
        public int GetOrCreateCategorieId(string name, EnumsConsts.eDatatypes datatype)
        {
            if (name == null)
            {
                name = DbHelper.CategorieDefaultName(datatype);
            }

            var cat = Datamodel.GetCategorie(name, datatype);
            if (cat != null)
            {
                return cat.Id;
            }

            // not found: create it
            var item = new Categorie { Name = name, Datatype = datatype };
            CreateTable(item);
            return SaveCategorie(item);
        }

        /// <summary>
        /// Looks up by name and returns the first match. If none is found and create_ifnot_exist is
        /// false, the result is null. A new track goes into the "Tracklogs" track category (created
        /// if needed), is visible, has Size1 set to 75, and is stamped with the current UTC time.
        /// </summary>
        public Track GetOrCreateTrack(string name, bool create_ifnot_exist)
        {
            var track = Datamodel.GetItems<Track>(name).FirstOrDefault();

            if (track == null && create_ifnot_exist)
            {
                track = new Track
                {
                    IdCat = GetOrCreateCategorieId("Tracklogs", EnumsConsts.eDatatypes.Track),
                    Name = name,
                    Visible = true,
                    Size1 = 75,
                    Datetime = DateTime.UtcNow,
                };

                SaveTrack(track);
            }

            return track;
        }

        /// <summary>
        /// The first call that passes a name resolves the track as that name plus "_" plus
        /// HelperX.TodayToString, and caches it. Later calls return the cache whatever name they
        /// pass. With no cache and a null name the result is null. Visible is set to true only on
        /// the object, not saved here.
        /// </summary>
        public Track GetOnlineTrack(string _name = null, bool create_ifnot_exist = false)
        {
            if (_currentonlinetrack == null && _name != null)
            {
                var name = _name + "_" + HelperX.TodayToString();
                _currentonlinetrack = GetOrCreateTrack(name, create_ifnot_exist);

                if (_currentonlinetrack != null && !_currentonlinetrack.Visible)
                {
                    _currentonlinetrack.Visible = true;
                }
            }

            return _currentonlinetrack;
        }

        /// <summary>
        /// Builds a new TrackEx on every read. It wraps whatever is cached, which may be null.
        /// </summary>
        public TrackEx OnlineTrackEx
        {
            get
            {
                return new TrackEx(_currentonlinetrack, this);
            }
        }

        /// <summary>
        /// The cache is cleared only when the delete reports removed rows, so a failed delete keeps
        /// the same track. Returns 0 when nothing is cached.
        /// </summary>
        public int DeleteOnlineTrack()
        {
            int countDeleted = 0;
            if (_currentonlinetrack != null)
            {
                countDeleted = DeleteTrack(_currentonlinetrack.Id);

                if (countDeleted > 0)
                {
                    _currentonlinetrack = null;
                }
            }
            return countDeleted;
        }

        /// <summary>
        /// The new point takes the next position for this track. A true firstpoint sets Fp, which
        /// makes GetSegments start a new segment there. The track's summary is then cleared so
        /// GetSummary rebuilds it with the new point.
        /// </summary>
        public void AddTrackPoint(Track track, Coordinate coo, bool firstpoint)
        {
            Trackpoint newpoint = new Trackpoint()
            {
                Coordinate = coo,
                Fp = firstpoint,
                IdParent = track.Id,
                Pos = Datamodel.GetNewPos<Trackpoint>(track.Id),
            };

            Datamodel.SavePointItem<Trackpoint>(newpoint);

            NeedRecalcSummary(track);
        }

        /// <summary>
        /// Every read looks up, and creates if missing, the route category named "Active", so each
        /// access queries the database.
        /// </summary>
        public int ActiveRoutesCategorieId
        {
            get
            {
                return GetOrCreateCategorieId("Active", EnumsConsts.eDatatypes.Route);
            }
        }

        #endregion
    }
}
