/*
 * Keeps the app-wide, static registry of open SQLite-backed databases. Init creates or opens three
 * system databases through CreateStandardDb, then opens further .qvmdb files found on storage up
 * to MAXDBSALLOWED, and finally restores the last active one. All instances live in the shared
 * AllDBs list, which Delete and RenameDb edit in place. Setting ActiveDb saves its path to
 * App.Settings and rewrites dbs.txt through UpdateDbsTxt, which reads all three system databases,
 * so those must be set before the first assignment. Map caches are opened through GetMapCache but
 * are never added to AllDBs.
 */
using System.Collections.Generic;
using LanraVia.Db;
using System.IO;
using LanraVia;
using LanraVia.Db.SQLite;
using LanraVia.Localization;
using LanraVia.Db.SQLiteBase;
using LanraVia.Geo;

namespace LanmeTra
{
	public  class AllMyData
	{				
		/// <summary>
		/// Upper bound on AllDBs.Count, checked only in Init's folder scan. The system databases
		/// are added first and count toward it, so when all three were created at most 7 further
		/// files are opened.
		/// </summary>
		internal const int MAXDBSALLOWED = 10;

		// all QvmDatabases
		public static List<ViewModel> AllDBs;
		
		// activeDB / selectedDB
		private static ViewModel _activeDb; 
        public static ViewModel SelectedDb { get; set; }
        /// <summary>
        /// Compares references one by one. It returns 0 both when db is the first entry and when db
        /// is not in AllDBs at all, so a caller cannot tell these two cases apart.
        /// </summary>
        public static int DbIdx(ViewModel db)
        {
            for (int i = 0; i < AllDBs.Count; i++)
                if (db == AllDBs[i]) return i;
            return 0;
        }

		// system databases
		public static ViewModel GpsOnlineLogs { get; set; }
		public static ViewModel SharedLocations { get; set; }
		public static ViewModel MyData { get; set; }
		
		// special convenience
		public static ViewModel ActiveDb
		{
			get { return _activeDb; }
			// value must not be null, because Equals is called on it. Assigning the current
			// database again does nothing, so the setting and dbs.txt are written only on a real
			// change.
			set
			{
				if(!value.Equals(_activeDb))
				{
					_activeDb = value;
					App.Settings.ActiveDatabaseName = _activeDb.Path; // save last used db
					UpdateDbsTxt();
				}
			}
		}
		
		/// <summary>
		/// Exact, case-sensitive comparison of full paths.
		/// </summary>
		private static bool ContainsDb(string filename)
		{
			foreach (var db in AllDBs)
				if (db.Path == filename) return true;
			return false;
		}
		/// <summary>
		/// Matches by suffix only, so the name "Data" would also match a path ending in
		/// "MyData.qvmdb".
		/// </summary>
		private static bool ContainsStandardDb(string name)
		{
			foreach (var db in AllDBs)
				if (db.Path.EndsWith(name + ".qvmdb")) return true;
			return false;
		}

		#region standard operations

		/// <summary>
		/// Must run after HelperStorage has set DB_ROOT. The system databases are created first so
		/// they take the first slots in AllDBs, and ContainsDb skips them when the folder scan
		/// lists their files again.
		/// </summary>
		public  static void Init()
		{
			AllDBs = new List<ViewModel>();
			GpsOnlineLogs = CreateStandardDb("GpsOnlineLogs", EnumsConsts.eDatatypes.XyEdit | EnumsConsts.eDatatypes.LogOnline);
			MyData = CreateStandardDb(AppResources.DbMyData, EnumsConsts.eDatatypes.Marks | EnumsConsts.eDatatypes.ImagesCompressed |
        	                                                 EnumsConsts.eDatatypes.Xy);
			SharedLocations = CreateStandardDb(AppResources.DbSharedLocations, EnumsConsts.eDatatypes.XyEdit);
			
			// all other databases /  "standard" or "map cache" databases 
			foreach (var filename in App.IsoHelper.FindDatabases)
			{
				// When filename is already a rooted path, Path.Combine returns it unchanged, so
				// dbname can match the paths stored by CreateStandardDb.
				var dbname = Path.Combine(HelperStorage.DB_ROOT, filename);
				if (!ContainsDb(dbname) && AllDBs.Count < MAXDBSALLOWED) //check if its already opened
				{
					var db = new Connection(dbname); //opens connection to SQLite DB
					AllDBs.Add(new ViewModel(db, dbname, Path.GetFileNameWithoutExtension(dbname), EnumsConsts.eDatatypes.None));
				}
			}
			// activeDB ... restore last used db
			var lastused = App.Settings.ActiveDatabaseName; // the setter below overwrites it
			// MyData stays active when no loaded database has the saved path. _activeDb is still
			// null at this point, so this assignment counts as a change and writes the setting and
			// dbs.txt.
			ActiveDb = MyData;		
			foreach (var mydb in AllDBs) //if LastUsedDatabase exists then use it
			{
				if (mydb.Path == lastused)
				{
					ActiveDb = mydb;
					break;
				}
			}
		}

		/// <summary>
		/// Closes each database in AllDBs without removing it from the list. An exception from one
		/// Close is reported, and the loop goes on with the next database.
		/// </summary>
		public static void CloseAll()
		{
			foreach(var db in AllDBs){
				try{
					db.Close();
				}
	            catch (System.Exception ex)
	            {
	            	HelperExceptions.ExeptionMessage(ex);
					//hier darf der Vorgang trotzdem nicht unterbrochen werden!
	            }
            }
		}
		/// <summary>
		/// Info holds the formatted byte size, two spaces, then the path. The active database's
		/// entry gets " (active)" appended to the Name of the object returned by GetDbFileobject.
		/// </summary>
		public static List<FileObject> AllDBsFileObjects() //One for each DB
		{
			var list = new List<FileObject>();
			foreach (var mydb in AllDBs){
				var fileModel = mydb.GetDbFileobject();
				fileModel.Info = Units.FormatSizeMem((new System.IO.FileInfo(fileModel.Path)).Length, Units.eSizeUnit.Bytes) + "  " + fileModel.Path;
				if (mydb.Equals(ActiveDb)) fileModel.Name += " (active)";
				list.Add(fileModel);
			}
            return list;
		}
        /// <summary>
        /// Names are lower-cased, so any comparison against this list needs lower-cased input.
        /// </summary>
        public static List<string> AllDBsNames()
        {
            var list = new List<string>();
            foreach (var mydb in AllDBs) list.Add(mydb.Name.ToLower());
            return list;
        }

		#endregion

		#region create, delete, rename and hide standard db's

		// create new db in background
		internal static ViewModel CreateStandardDb(string name, EnumsConsts.eDatatypes flags)
		{
			// Opens DB_ROOT/<name>.qvmdb, creating it if absent, and appends it to AllDBs. The
			// path is broadcast only when the file did not exist before; any failure is reported
			// and the method returns null.
			try 
			{
				//create physical database
				var filename = Path.Combine(HelperStorage.DB_ROOT, name + ".qvmdb");
				// create new file?
				bool newfile = !File.Exists(filename);
				// create connection
				var db = new Connection(filename);
				// create viewmodel
				var createdDb = new ViewModel(db, filename, Path.GetFileNameWithoutExtension(filename), flags);
				AllDBs.Add(createdDb);
				// broadcast file
				if(newfile)
					HelperAndroid.BroadcastNewFile(filename);
				return createdDb;
			}
			catch (System.Exception ex)
			{
				HelperExceptions.ExeptionMessage(ex);
				return null;
			}
		}

		/// <summary>
		/// Works like CreateStandardDb but under MAPS_ROOT with the MapCache flag. The result is
		/// not added to AllDBs, so Init, CloseAll and AllDBsFileObjects never see it.
		/// </summary>
		internal static ViewModel GetMapCache(string map_name)
		{
			try 
			{
				//create physical database
				var filename = GetMapCacheName(map_name);
				// create new file?
				bool newfile = !File.Exists(filename);
				// create connection
				var db = new Connection(filename);
				// create viewmodel
				var createdDb = new ViewModel(db, filename, Path.GetFileNameWithoutExtension(filename), LanraVia.Db.EnumsConsts.eDatatypes.MapCache);
				// broadcast file
				if(newfile)
					HelperAndroid.BroadcastNewFile(filename);
				return createdDb;
			}
			catch (System.Exception ex)
			{
				HelperExceptions.ExeptionMessage(ex);
				return null;
			}
		}
		
		// return the name of the mapcache 
		internal static string GetMapCacheName(string map_name)
		{
			// The result is MAPS_ROOT/<converted name>_cache.qvmdb, where the name is converted by
			// HelperX.StringAZ_09 with false.
			var d = HelperX.StringAZ_09(map_name, false);
			return Path.Combine(HelperStorage.MAPS_ROOT, d + "_cache.qvmdb");
		}
		
		// delete standard database by db
		internal static bool Delete(ViewModel db)
		{
			// Runs in the order close, unlist, delete file, broadcast. If File.Delete throws, db
			// is already closed and removed from AllDBs, and false is returned; ActiveDb is left
			// as it was.
			try 
			{	
				db.Close();
				AllDBs.Remove(db);
				File.Delete(db.Path);
				HelperAndroid.BroadcastNewFile(db.Path);
				return true;
			}
			catch (System.Exception ex)
			{
				HelperExceptions.ExeptionMessage(ex);
				return false;
			}
		}

		// change database name:
		internal static ViewModel RenameDb(ViewModel db, string newname)
		{
			try
			{
				db.Close();
				// The index is read before removal so the replacement goes into the same slot; for
				// example, a db at index 4 is replaced at index 4.
				int idx = AllDBs.IndexOf(db); //and insert at same position!
				AllDBs.Remove(db);
				// Keeps the folder: ".../dbs/Old.qvmdb" with newname "New" becomes
				// ".../dbs/New.qvmdb". The new ViewModel gets eDatatypes.None, whatever flags the
				// old one had.
				var newfilename = Path.Combine(Path.GetDirectoryName(db.Path), newname) + ".qvmdb";
				File.Move(db.Path, newfilename);
				var newdb = new Connection(newfilename);
				var newviewmodel = new ViewModel(newdb, newfilename, newname, EnumsConsts.eDatatypes.None);
				AllDBs.Insert(idx, newviewmodel);
				HelperAndroid.BroadcastNewFile(newfilename);
				return newviewmodel;
			}
			catch (System.Exception ex)
			{
				HelperExceptions.ExeptionMessage(ex);
				return null;
			}
			
		}
	
		private static void UpdateDbsTxt()
		{
			string filename = Path.Combine(HelperStorage.DB_ROOT, "dbs.txt");
			
			// create new file System.IO.FileMode.Create) overwrites file!!!!
			using (var fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
            	// The content is four names joined by ';' in the order active, GpsOnlineLogs,
            	// SharedLocations, MyData, encoded as UTF-8 with no trailing newline. None of
            	// these four databases may be null when this runs.
            	string filecontent = _activeDb.Name + ";" +
	                GpsOnlineLogs.Name+";" +
	                SharedLocations.Name+";" +
	                MyData.Name;
            	var data = new System.Text.UTF8Encoding().GetBytes(filecontent);
            	fs.Write(data, 0, data.Length);
            	fs.Close();
            }

			//broadcast the file
			HelperAndroid.BroadcastNewFile(filename);
		}
        #endregion
	}
}
