/*
 * Wraps one SQLite connection as the data layer for categories, marks, their point lists and map
 * tiles, either through the connection's Table<T> queries or through SQL built from the entity
 * type name and integer ids. Every data method first calls AutoCloseReset, which stamps the access
 * time and calls ReOpen, then runs its query under a static lock shared by all instances. A timer
 * set up in the constructor calls AutoClose, which closes the connection once more than 10000 ms
 * pass without such a reset. Points hang off a parent through idparent and are ordered by pos;
 * marks hang off a category through idcat.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using LanraVia.Geo;
using LanraVia.Db.SQLiteBase;
using LanraVia.Helper;

namespace LanraVia.Db
{
    internal class DataModel
    {
        /// <summary>
        /// Opened and closed repeatedly over the object's life by AutoClose and AutoCloseReset
        /// rather than once.
        /// </summary>
        private SQLiteConnection Database = null;
        /// <summary>
        /// Used both as the timer interval and as the idle threshold that AutoClose compares
        /// against.
        /// </summary>
        private int _intervallMilliseconds;
        private DateTime _lastUpdate;
        private Timer _autocloseTimer;
        /// <summary>
        /// Shared empty parameter array for the commands whose values are written straight into the
        /// SQL text.
        /// </summary>
        private object[] emptyargs = new object[] { };
        /// <summary>
        /// Static, so every DataModel instance, and the timer callback of each, serializes on this
        /// single lock.
        /// </summary>
        private static object locker = new object();

        internal DataModel(SQLiteConnection conn)
        {
            Database = conn;
            // Starts the idle timer right away, so a model that is never used still gets its
            // connection closed after the first idle check.
            AutoCloseInit();
        }

        internal void Close()
        {
            try
            {
                lock (locker)
                {
                    // Close takes the lock again when called from AutoClose; C# locks are
                    // re-entrant on the same thread, so this nested lock does not block.
                    Database.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void AutoCloseInit()
        {
            _lastUpdate = DateTime.Now;
            _intervallMilliseconds = 10000;
            // The interval is passed as both the first delay and the period arguments of the
            // timer.
            _autocloseTimer = new Timer(status => AutoClose(), null, _intervallMilliseconds, _intervallMilliseconds);
        }

        private void AutoClose()
        {
            lock (locker)
            {
                // Strictly greater than the interval, so with a check every 10000 ms a connection
                // last touched 10000 ms ago survives one more tick; closing also requires IsOpen
                // to report an open connection.
                if ((DateTime.Now - _lastUpdate).TotalMilliseconds > _intervallMilliseconds)
                    if (Database.IsOpen())
                        Close();
            }
        }

        private void AutoCloseReset()
        {
            // The stamp is written before the lock is taken, so an idle check already waiting on
            // the lock sees the fresh time and leaves the connection alone.
            _lastUpdate = DateTime.Now;
            lock (locker)
            {
                Database.ReOpen();
            }
        }

        internal void DebugFillSomeTestData(EnumsConsts.eDatatypes whichdata)
        {

        }


        internal void CreateTable<T>()
        {
            try
            {
                // The reset runs inside the try, so a failure from ReOpen is rethrown through the
                // same catch as a failure from CreateTable.
                AutoCloseReset();
                lock (locker)
                    Database.CreateTable<T>();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region Categorie

        internal IEnumerable<Categorie> GetCategories(EnumsConsts.eDatatypes datatype)
        {
            AutoCloseReset();
            lock (locker)
            {
                // Returns the filtered Table query itself, not a list, so its rows are read when
                // the caller enumerates it.
                return Database.Table<Categorie>().Where(i => i.Datatype == datatype);
            }
        }

        #endregion

        #region Points

        internal T GetPoint<T>(int id) where T : IMarkPoint, new()
        {
            AutoCloseReset();
            lock (locker)
                return Database.Table<T>().Where(x => x.Id == id).FirstOrDefault();
        }

        //Liest nur Lat,Lon,fp aus DB; Dies spart speicher auf Localfiles/WebTrack
        internal IEnumerable<T> GetPointsReduced<T>(int parentid) where T : IMarkPoint, new()
        {
            AutoCloseReset();
            lock (locker)
            {
                //Wegen dem Const leider mit Gewalt; sonst kann man auch [Lat] zulassen; oder " erwartet..
                string command = $@"SELECT lat,lon,fp FROM ""{typeof(T).Name}"" WHERE [idparent]={parentid} ORDER BY pos";
                // The objects get only lat, lon and fp filled from the row, ordered by pos; ToList
                // reads them all before the lock is released.
                return Database.DeferredQuery<T>(command, emptyargs).ToList();
            }
        }

        internal IEnumerable<T> GetPoints<T>(int parentid, string sort, string where) where T : IMarkPoint, new()
        {
            AutoCloseReset();
            lock (locker)
            {
                bool helpersortempty = string.IsNullOrWhiteSpace(sort);
                bool whereempty = string.IsNullOrWhiteSpace(where);

                var type = typeof(T);
                string command = $@"SELECT * FROM ""{type.Name}"" WHERE [idparent]={parentid}";
                // The where text is joined with AND and must be a bare condition, such as "fp=1".
                if (!whereempty)
                    command += " AND " + where;
                if (!helpersortempty)
                    command += " " + sort;
                else
                    command += " ORDER BY pos";
                // The rows are read here, while this lock is held.
                return Database.DeferredQuery<T>(command, emptyargs).ToList();
            }
        }

        internal int GetPointsCount<T>(int parentid) where T : IMarkPoint, new()
        {
            AutoCloseReset();
            int result;
            lock (locker)
            {
                var command = $@"SELECT COUNT(*) FROM ""{typeof(T).Name}"" WHERE idparent={parentid}";
                result = Database.QueryScalar<int>(command, emptyargs);
            }
            return result;
        }

        internal int DeleteAllFromTable<T>(int idcat) where T : IMark, new()
        {
            AutoCloseReset();
            int result;
            lock (locker)
            {
                // Deletes only the rows of the given category, not the whole table.
                var command = $@"DELETE FROM ""{typeof(T).Name}"" WHERE idcat={idcat}";
                result = Database.Execute(command, emptyargs);
            }
            return result;
        }

        internal int DeletePoints<T>(int idparent) where T : IMarkPoint, new()
        {
            AutoCloseReset();
            int result;
            lock (locker)
            {
                var command = $@"DELETE FROM ""{typeof(T).Name}"" WHERE idparent={idparent}";
                result = Database.Execute(command, emptyargs);
            }
            return result;
        }

        internal int DeletePoint<T>(int id) where T : IMarkPoint, new()
        {
            AutoCloseReset();
            int result;
            lock (locker)
            {
                var command = $@"DELETE FROM ""{typeof(T).Name}"" WHERE id={id}";
                result = Database.Execute(command, emptyargs);
            }
            return result;
        }

        internal LocationArea GetArea<T>(int parentid) where T : IMarkPoint, new()
        {
            AutoCloseReset();
            LocationArea result;
            lock (locker)
            {
                // The {0} sits in the plain, non-interpolated part, so it survives to
                // string.Format, which swaps in each aggregate; for example "SELECT MAX(lat) FROM
                // \"Trackpoint\" WHERE [idparent]=5".
                var command = @"SELECT {0} " + $@"FROM ""{typeof(T).Name}"" WHERE [idparent]={parentid}";
                double maxlat = Database.QueryScalar<double>(string.Format(command,"MAX(lat)"), emptyargs);
                double minlon = Database.QueryScalar<double>(string.Format(command,"MIN(lon)"), emptyargs);
                double minlat = Database.QueryScalar<double>(string.Format(command,"MIN(lat)"), emptyargs);
                double maxlon = Database.QueryScalar<double>(string.Format(command,"MAX(lon)"), emptyargs);
                // Four separate scalar queries feed the box in the constructor's order: maximum
                // latitude, minimum longitude, minimum latitude, maximum longitude.
                result = new LocationArea(maxlat, minlon, minlat, maxlon);
            }
            return result;
        }

        #endregion

        #region Marks

        internal IEnumerable<T> GetItems<T>(int catid, string sort, string where) where T : IMark, new()
        {
            AutoCloseReset();
            lock (locker)
            {
                bool helpersortempty = string.IsNullOrWhiteSpace(sort);
                bool whereempty = string.IsNullOrWhiteSpace(where);

                // Only the case of no sort, no filter and a positive category id takes the Table
                // query path; every other combination builds SQL below.
                if (helpersortempty)
                    if (whereempty && catid > 0)
                    {
                        return Database.Table<T>().Where(i => i.IdCat == catid);
                    }

                Type type = typeof(T);
                // A catid of 0 becomes [idcat]>0, selecting items of every positive category; any
                // other value, including a negative one, is matched exactly.
                var command = $@"SELECT * FROM ""{type.Name}"" WHERE [idcat]{(catid == 0 ? ">" : "=")}{catid}";
                if (!whereempty)
                    command += " AND " + where;
                // Unlike GetPoints there is no default ORDER BY, so without a sort the row order
                // is whatever the query yields.
                if (!helpersortempty)
                    command += " " + sort;
                // Returned without ToList, so the rows are read when the caller enumerates the
                // result.
                return Database.DeferredQuery<T>(command, emptyargs);
            }
        }

        internal IEnumerable<T> GetItems<T>(string name) where T : IMark, new()
        {
            AutoCloseReset();
            lock (locker)
                return Database.Table<T>().Where(i => i.Name == name);
        }

        internal IEnumerable<T> GetVisibleItems<T>() where T : IMark, new()
        {
            AutoCloseReset();
            lock (locker)
                return Database.Table<T>().Where(i => i.Visible).AsEnumerable().OrderBy(i => i.Layer);
        }


        internal IEnumerable<T> GetItemsFlag<T>(int flag) where T : IMark, new()
        {
            AutoCloseReset();
            lock (locker)
                return Database.Table<T>().Where(i => (i.Flags & flag) == flag);
        }

        internal IEnumerable<T> GetItemsOnLayer<T>(int layer) where T : IMark, new()
        {
            AutoCloseReset();
            lock (locker)
                return Database.Table<T>().Where(i => i.Layer == layer);
        }

        internal IEnumerable<T> GetItemsNotOnLayer<T>(int layer) where T : IMark, new()
        {
            AutoCloseReset();
            lock (locker)
                return Database.Table<T>().Where(i => !(i.Layer == layer));
        }

        internal Categorie GetCategorie(string name, EnumsConsts.eDatatypes datatype)
        {
            AutoCloseReset();
            lock (locker)
            {
                // Both name and datatype must match, and the first hit or null is returned.
                return Database.Table<Categorie>().Where(i => ((i.Name == name) && (i.Datatype == datatype))).FirstOrDefault();
            }
        }

        internal int ItemCount<T>(int catid) where T : IMark, new()
        {
            AutoCloseReset();
            int result;
            lock (locker)
            {
                var command = $@"SELECT COUNT(*) FROM ""{typeof(T).Name}"" WHERE idcat={catid}";
                result = Database.QueryScalar<int>(command, emptyargs);
            }
            return result;
        }

        internal int ItemCount<T>() where T : IMark, new()
        {
            AutoCloseReset();
            int result;
            lock (locker)
            {
                // Counts all rows of the table, across every category.
                var command = $@"SELECT COUNT(*) FROM ""{typeof(T).Name}"" ";
                result = Database.QueryScalar<int>(command, emptyargs);
            }
            return result;
        }

        internal IEnumerable<T> GetItems<T>() where T : IMark, new()
        {
            AutoCloseReset();
            lock (locker)
            {
                return Database.Table<T>().Select(i => i);
            }
        }

        internal T GetItem<T>(int id) where T : IMark, new()
        {
            AutoCloseReset();
            lock (locker)
            {
                return Database.Table<T>().Where(x => x.Id == id).FirstOrDefault();
            }
        }

        /// <summary>
        /// A nonzero Id means the item already exists and is updated, and its Id is returned. A
        /// zero Id is inserted, and the new row's id that Insert returns is passed through.
        /// </summary>
        internal int SaveItem<T>(T item) where T : IMark
        {
            AutoCloseReset();
            lock (locker)
            {
                // Same save rule as SaveItem for the update case.
                if (item.Id != 0)
                {
                    Database.Update(item);
                    return item.Id;
                }

                return Database.Insert(item);
            }
        }

        internal int SavePointItem<T>(T item) where T : IMarkPoint
        {
            AutoCloseReset();
            lock (locker)
            {
                if (item.Id != 0)
                {
                    Database.Update(item);
                    return item.Id;
                }

                // Trackpoints are inserted through an explicit command listing 16 columns without
                // Id; the result is then the value Execute returns rather than the value Insert
                // returns.
                if (typeof(T) == typeof(Trackpoint))
                {
                    Trackpoint p = (object)item as Trackpoint;
                    var command = @"INSERT INTO ""Trackpoint""(""Pos"",""IdParent"",""Lat"",""Lon"",""Alt"",""Depth"",""Course"",""Speed"",""Datetime"",""Info"",""Flags"",""Fp"",""HeartBeatsPerMinute"",""StepsPerMinute"",""Temperature"",""Pressure"") VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
                    // Parameters are positional, so this array must follow the column list above
                    // one for one.
                    return Database.Execute(command, new object[] { p.Pos, p.IdParent, p.Lat, p.Lon, p.Alt, p.Depth, p.Course, p.Speed, p.Datetime, p.Info,p.Flags, p.Fp, p.HeartBeatsPerMinute, p.StepsPerMinute, p.Temperature, p.Pressure });
                }
                return Database.Insert(item);
            }
        }

        internal int SavePoints<T>(List<T> items)
        {
            AutoCloseReset();
            lock (locker)
            {
                // Returns InsertAll's result; T is unconstrained here, unlike the single-item
                // savers.
                return Database.InsertAll(items);
            }
        }

        internal int SaveItems<T>(List<T> items)
        {
            AutoCloseReset();
            lock (locker)
            {
                // Same body as SavePoints, with the same InsertAll result passed through.
                return Database.InsertAll(items);
            }
        }

        internal int DeleteItem<T>(int id) where T : IMark, new()
        {
            AutoCloseReset();
            lock (locker)
            {
                // A blank instance with only Id set is handed to Delete, so no other field of the
                // stored row is read first.
                T edit = new T();
                edit.Id = id;
                return Database.Delete(edit);
            }
        }

        internal int GetNewPos<T>(int parentid) where T : IMarkPoint, new()
        {
            int result=0;
            try
            {
                AutoCloseReset();
                lock (locker)
                {
                    var command = $@"SELECT MAX(pos) FROM ""{typeof(T).Name}"" WHERE [idparent]={parentid}";
                    // The next position is the largest pos under the parent plus one: a maximum of
                    // 7 gives 8.
                    result = Database.QueryScalar<int>(command, emptyargs);
                }
            }
            catch (Exception)
            {
                // Any exception, including one from AutoCloseReset, leaves result 0, so the method
                // then returns 1.
                result = 0;
            }
            return result+1;
        }

        internal void InsertAtPos<T>(int parentid, int pos, int count) where T : IMarkPoint, new()
        {
            try
            {
                AutoCloseReset();
                lock (locker)
                {
                    var type = typeof(T);
                    // Moves every point at or after pos up by count to open a gap: with pos 3 and
                    // count 2, points at 3, 4 and 5 become 5, 6 and 7, leaving 3 and 4 free.
                    var command = $@"UPDATE ""{type.Name}"" SET pos=pos+{count.ToString()} WHERE idparent={parentid.ToString()} AND pos>={pos.ToString()}";

                    Database.Execute(command, emptyargs);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Maptile

        internal int TileCount()
        {
            AutoCloseReset();
            int result;
            lock (locker)
            {
                var command = $@"SELECT COUNT(*) FROM ""{(nameof(MapTile))}"" ";
                result = Database.QueryScalar<int>(command, emptyargs);
            }
            return result;
        }

        internal int SaveMapTile(MapTile item)
        {
            AutoCloseReset();
            lock (locker)
            {
                if (item.Id != 0)
                {
                    Database.Update(item);
                    return item.Id;
                }

                // Insert's return value is ignored; the result is the Id read from the item
                // afterwards.
                Database.Insert(item);

                return item.Id;
            }
        }

        internal int DeleteAllTiles()
        {
            AutoCloseReset();
            int result;
            lock (locker)
            {
                var command = $@"DELETE FROM ""{nameof(MapTile)}"" ";
                result = Database.Execute(command, emptyargs);
            }
            return result;
        }

        internal MapTile GetMapTile(int z, int x, int y)
        {
            AutoCloseReset();
            MapTile result;
            lock (locker)
            {
                var command = $@"SELECT * FROM ""{nameof(MapTile)}"" WHERE [Z]={z} AND [X]={x} AND [Y]={y}";
                // Tiles are keyed by zoom and x/y; a missing tile yields null.
                result = Database.DeferredQuery<MapTile>(command, emptyargs).FirstOrDefault();
            }
            return result;
        }

        #endregion

    }

}
