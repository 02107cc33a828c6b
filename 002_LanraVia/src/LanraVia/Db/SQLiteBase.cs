// The sqlite-net connection that the Db classes use, over the sqlite-net-pcl package (its
// attributes and connection). DataModel closes it when idle and reopens it on the next access.
global using PrimaryKeyAttribute = SQLite.PrimaryKeyAttribute;
global using AutoIncrementAttribute = SQLite.AutoIncrementAttribute;
global using IndexedAttribute = SQLite.IndexedAttribute;
global using IgnoreAttribute = SQLite.IgnoreAttribute;
using System.Collections.Generic;

namespace LanraVia.Db.SQLiteBase
{
    /// <summary>
    /// Wraps one sqlite-net connection. A null _conn means closed, so each forwarding method needs
    /// an open connection: after Close, call ReOpen before any query.
    /// </summary>
    public class SQLiteConnection
    {
        /// <summary>
        /// Holds null while the connection is closed.
        /// </summary>
        private global::SQLite.SQLiteConnection _conn;

        public string DatabasePath { get; private set; }

        public SQLiteConnection(string databasePath)
        {
            DatabasePath = databasePath;
            ReOpen();
        }

        public bool IsOpen()
        {
            return _conn != null;
        }

        public void ReOpen()
        {
            // When the connection is already open this does nothing, so repeated calls keep the
            // same connection.
            if (_conn == null)
                _conn = new global::SQLite.SQLiteConnection(DatabasePath);
        }

        public void Close()
        {
            if (_conn != null)
                _conn.Close();
            // Setting _conn to null marks the connection as closed, and a second Close does
            // nothing.
            _conn = null;
        }

        public global::SQLite.CreateTableResult CreateTable<T>() { return _conn.CreateTable<T>(); }
        public global::SQLite.TableQuery<T> Table<T>() where T : new() { return _conn.Table<T>(); }
        public IEnumerable<T> DeferredQuery<T>(string query, params object[] args) where T : new() { return _conn.DeferredQuery<T>(query, args); }
        public T QueryScalar<T>(string query, params object[] args) { return _conn.ExecuteScalar<T>(query, args); }
        public int Execute(string query, params object[] args) { return _conn.Execute(query, args); }
        /// <summary>
        /// Returns the rowid of the last insert instead of sqlite-net's count of rows. For a table
        /// with an integer primary key that rowid is the new record's id, cast to int.
        /// </summary>
        public int Insert(object obj) { _conn.Insert(obj); return (int)global::SQLite.SQLite3.LastInsertRowid(_conn.Handle); }
        public int InsertAll(System.Collections.IEnumerable objects) { return _conn.InsertAll(objects); }
        public int Update(object obj) { return _conn.Update(obj); }
        public int Delete(object obj) { return _conn.Delete(obj); }
    }
}

namespace LanraVia.Db.SQLite
{
    /// <summary>
    /// The app's name for the connection it hands to each ViewModel.
    /// </summary>
    public class Connection : SQLiteBase.SQLiteConnection
    {
        /// <summary>
        /// Adds nothing to the base connection and only passes the path on.
        /// </summary>
        public Connection(string databasePath) : base(databasePath) { }
    }
}
