/*
 * Keeps the app's registry of SQLite databases (.qvmdb files) and does the file work around them.
 * The constructor first opens or creates the standard databases, then scans the DBs folder and the
 * package folder tree, then picks the active database by name, falling back to MyData. Every
 * database is held as a ViewModel in AllDBs. Import, RenameDb and Delete close the connection
 * before they change that list or the file. Each newly written file is passed to BroadcastNewFile,
 * and changing ActiveDb rewrites dbs.txt and the display texts of all entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using SQLite;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using System.Collections.ObjectModel;
using LanraVia.Db;
using Debugger = System.Diagnostics.Debugger;

namespace LanmeTra.Db
    {
    public class AllMyData : IAllDatatabases
        {
        /// <summary>
        /// Cap on the total number of entries in AllDBs. The standard databases count toward it,
        /// and the scanning loops stop adding once the count reaches 99.
        /// </summary>
        const int MAXDBSALLOWED = 99;

        /// <summary>
        /// Selection state for the UI. It is separate from _activeDb, which is the database
        /// persisted in settings.
        /// </summary>
        ViewModel _selectedDb;
        Categorie _selCat;

        string _rootFolder;
        string _alternateRoot;   // android specific

        ViewModel _activeDb;

        #region public Stuff

        public ObservableCollection<ViewModel> AllDBs { get; set; }
        public ViewModel GpsOnlineLogs { get; set; }
        public ViewModel SharedLocations { get; set; }
        public ViewModel MyData { get; set; }


        public ViewModel SelectedDb
            {
            get
                {
                return _selectedDb;
                }
            set
                {
                _selectedDb = value;

                // Clears the category so that a category belonging to the previously selected
                // database does not stay selected.
                SelectedCat = null;
                }
            }
        public Categorie SelectedCat
            {
            get
                {
                return _selCat;
                }
            set
                {
                _selCat = value;
                }
            }

        public string RootFolder => _rootFolder;
        public string RootFolderDbs => Path.Combine ( RootFolder, "DBs" );
        public string RootFolderMaps => Path.Combine ( RootFolder, "Maps" );
        public string RootFolderGpx => Path.Combine(RootFolder, "GPX");
        public string RootFolderPic => Path.Combine(RootFolder, "Pics");
        public string RootFolderRouting => Path.Combine(RootFolder, "Routing");

        //// prefers to use alternate (sdcard) for downloads (may be faster)
        public string RootFolderPackages
            {
            get
                {
                // Falls back to RootFolder when no alternate root was given or when the setting is
                // off.
                if ( !string.IsNullOrEmpty ( _alternateRoot ) && App.Settings.AndroidUseExternalForDownloads )return Path.Combine ( _alternateRoot, "Packages" );
                return Path.Combine ( RootFolder, "Packages" );
                }
            }


        public AllMyData ( string root_folder, string alternate_root,   string activedbname )
            {
            _rootFolder = root_folder;
            _alternateRoot = alternate_root;

            // setup ----------------------
            AllDBs = new ObservableCollection<ViewModel> ();

            // must be created, always !
            GpsOnlineLogs = CreateStandardDb ( "GpsOnlineLogs", EnumsConsts.eDatatypes.GpsOnlineLogMarks );
            SharedLocations = CreateStandardDb ( LanraVia.Localization.AppResources.DbSharedLocations, EnumsConsts.eDatatypes.Details );
            MyData = CreateStandardDb ( LanraVia.Localization.AppResources.DbMyData, "My Data", "Meine Daten", EnumsConsts.eDatatypes.General | EnumsConsts.eDatatypes.Details | EnumsConsts.eDatatypes.MyMarksAndLines, App.Settings.CreateDefaultDbs );
            ViewModel db=CreateStandardDb ( LanraVia.Localization.AppResources.DbSampleMaps, "Sample Maps", "Beispiel Karten", EnumsConsts.eDatatypes.SampleMaps, App.Settings.CreateDefaultDbs );

            // all other databases
            foreach (string f in Directory.GetFiles(RootFolderDbs, "*.qvmdb", SearchOption.TopDirectoryOnly))
                {
                string filename = Path.Combine(RootFolderDbs, f);
                if (!ContainsDb(filename) && AllDBs.Count < MAXDBSALLOWED)
                    {
                    SQLiteConnectionEx sqlc = OpenNewSqliteDb(filename, false);
                    AllDBs.Add(new ViewModel(sqlc, filename, Path.GetFileNameWithoutExtension(filename), EnumsConsts.eDatatypes.Undef));
                    }
                }

            // packages
            foreach ( string f in Directory.GetFiles ( RootFolderPackages, "*.qvmdb",SearchOption.AllDirectories ) )
                {
                string filename = Path.Combine ( RootFolderPackages, f );

                if ( !ContainsDb ( filename ) && AllDBs.Count < MAXDBSALLOWED )
                    {
                    SQLiteConnectionEx sqlc = OpenNewSqliteDb( filename, false );
                    AllDBs.Add ( new ViewModel ( sqlc, filename, Path.GetFileNameWithoutExtension(filename), EnumsConsts.eDatatypes.Undef ) );
                    }
                }


            // determine active db
            ViewModel acdb = AllDBs.FirstOrDefault(x=> x.Name==activedbname);
            // Reached when no database carries the saved name, for example on first start. MyData
            // is then force-created even if CreateDefaultDbs is off, so ActiveDb always gets a
            // database.
            if (acdb == null)
                {
                if (MyData == null)
                    {
                    MyData = CreateStandardDb(LanraVia.Localization.AppResources.DbMyData, "My Data", "Meine Daten", LanraVia.Db.EnumsConsts.eDatatypes.General | EnumsConsts.eDatatypes.Details | EnumsConsts.eDatatypes.MyMarksAndLines, true);
                    }
                acdb = MyData;
                }
            // Goes through the property setter, so the name is saved, dbs.txt is written and
            // display texts are set.
            ActiveDb = acdb;
            }



        public List<string> GetFiles ( string path, string searchPattern, bool search_subfolders )
            {
            // Wraps Directory.GetFiles. The bool only chooses between recursive and top-level
            // search.
            return new List<string>(Directory.GetFiles(path, searchPattern, search_subfolders?SearchOption.AllDirectories:SearchOption.TopDirectoryOnly));
            }


        /// <summary>
        /// Returns the path of the file if it exists, else the path of a file with the same name in the maps or routing folder, else null.
        /// </summary>
        /// <param name="pathfile"></param>
        /// <returns></returns>
        public string FilenameInData ( string pathfile )
            {

            // check if data exists....

            if ( File.Exists(pathfile) )
                {
                return pathfile;
                }

            string search;

            string name = Path.GetFileName(pathfile);

            // else maybe the filename or image from decoration exists in data 
            search = Path.Combine(RootFolderMaps ,name);
            if (File.Exists(search))
                {
                return search;
                }

            search = Path.Combine(RootFolderRouting, name);
            if (File.Exists(search))
                {
                return search;
                }

            return null;
            }


        public ViewModel ActiveDb
            {
            get
                {
                return _activeDb;
                }
            set
                {
                // Acts only on a real change. _activeDb is assigned before the updates because
                // UpdateDbsTxt reads _activeDb.Name and UpdateDbInfo compares each entry with
                // ActiveDb.
                if ( !value.Equals ( _activeDb ) )
                    {
                    _activeDb = value;
                    App.Settings.ActiveDatabaseName = _activeDb.Name;
                    UpdateDbsTxt ();
                    UpdateDBsInfo ();
                    }
                }
            }



        public void UpdateDBsInfo ()
            {
            foreach ( ViewModel  vm in AllDBs )
                UpdateDbInfo ( vm );
            }

        /// <summary>
        /// Display text is the formatted file size plus the name. Only the active entry gets the
        /// localized "active" suffix.
        /// </summary>
        void UpdateDbInfo ( ViewModel db )
            {
            db.DisplayInfo = LanraVia.Geo.Units.FormatSizeMem(new FileInfo(db.Path).Length);
            db.DisplayName = db.Name;
            if ( db.Equals ( ActiveDb ) ) db.DisplayName += " (" + LanraVia.Localization.AppResources.DbActive + ")";
            }



        public void Dispose ()
            {
            foreach ( ViewModel  container in AllDBs )
                {
                try
                    {
                    // Each close is wrapped on its own, so one failing connection still lets the
                    // remaining databases close.
                    container.Close();
                    }
                catch ( Exception  ex )
                    {
                    QvmXF.HelperXF.ShowExceptionMessage ( ex, true, "" );
                    }
                }
            }

        /// <summary>
        /// Opens, or creates, the per-map cache database. It is not added to AllDBs, so the caller
        /// owns the returned ViewModel. Returns null after showing the error when opening fails.
        /// </summary>
        public ViewModel GetMapCache( string map_name )
            {
            try
                {
                long len;
                string mapname = GetMapCacheName ( map_name, out len);
                // Existence is checked before opening, so the broadcast below fires only for a
                // file that did not exist beforehand.
                bool cacheexists = File.Exists( mapname );
                ViewModel tdb =  new ViewModel ( OpenNewSqliteDb(mapname,false), mapname,Path.GetFileNameWithoutExtension(mapname), EnumsConsts.eDatatypes.MapItemCache );
                if ( !cacheexists ) BroadcastNewFile(mapname);
                return tdb;
                }
            catch (Exception ex)
                {
                QvmXF.HelperXF.ShowExceptionMessage(ex, true, "");
                }
            return null;
            }

        public List<string> AllDBsNames()
            {
            List<string> names = new List<string>();
            foreach (ViewModel db in AllDBs)
                {
                // Names are lower-cased, so comparisons against this list are case-insensitive
                // only if the caller lower-cases too.
                names.Add(db.Name.ToLower());
                }
            return names;
            }




        #region Databasestuff

        public SQLiteConnectionEx OpenNewSqliteDb( string file, bool open_readonly )
            {
            try
                {
                // Exceptions propagate. The callers in this class catch them and show the error
                // message.
                return new SQLiteConnectionEx ( file, open_readonly );
                }
            catch ( Exception  )
                {
                throw;
                }
            }

        /// <summary>
        /// Opens a standard database, preferring an existing file with the german or english name; creates it under the given name if requested.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="create_if_not_exist"></param>
        /// <returns></returns>
        public ViewModel CreateStandardDb ( string name, string english_name, string german_name, EnumsConsts.eDatatypes flags, bool create_if_not_exist )
            {

            // The German file name is tried first, then the English one. The localized name is
            // used only when creating. A file that exists under either language name is reused
            // even when create_if_not_exist is false.
            if (GetFileExists(Path.Combine ( RootFolderDbs, german_name + ".qvmdb" )))
                {
                return CreateStandardDb(german_name, flags);
                    }

            if (GetFileExists(Path.Combine ( RootFolderDbs, english_name + ".qvmdb" )) )
                {
                return CreateStandardDb(english_name, flags);
                    }

            if ( create_if_not_exist )
                {
                return CreateStandardDb(name, flags);
                    }

            return null;
            }





        /// <summary>
        /// Opens the file and creates it if missing. It adds the entry to AllDBs without checking
        /// for an existing entry with the same path, and returns null after showing the error if
        /// opening fails.
        /// </summary>
        public ViewModel CreateStandardDb( string name, EnumsConsts.eDatatypes flags)
            {
            try
                {

                var spath = Path.Combine(RootFolderDbs, name + ".qvmdb");
                bool create_new = !File.Exists(spath);
                ViewModel tdb = new ViewModel(OpenNewSqliteDb(spath, false), spath, Path.GetFileNameWithoutExtension(spath), flags);
                UpdateDbInfo ( tdb );
                AllDBs.Add(tdb);
                if (create_new) BroadcastNewFile(spath);
                return tdb;
                }
            catch (Exception ex)
                {
                QvmXF.HelperXF.ShowExceptionMessage(ex, true, "");
                }
            return null;
            }


        public void BroadcastNewFile( string file )
            {
            Debugger.Log ( 1, "HelperAndroid.BroadcastNewFile", file );

            // Asks Android's media scanner to index the file, so new or changed files show up in
            // external file browsers.
            Intent mediaScanIntent = new Intent ( "android.intent.action.MEDIA_SCANNER_SCAN_FILE" );
            Android.Net.Uri contentUri = Android.Net.Uri.FromFile ( new Java.IO.File ( file ) );
            mediaScanIntent.SetData ( contentUri );
            App.Instance.SendBroadcast ( mediaScanIntent );
            }



        public ViewModel Import( string path )
            {
            try
                {
                // An existing entry with the same path is closed and replaced rather than
                // duplicated. The break is required because removing from AllDBs inside the
                // foreach would make the next iteration throw.
                foreach ( ViewModel db in AllDBs )
                    {
                    if ( db.Path == path )
                        {
                        db.Close();
                        AllDBs.Remove ( db );
                        break;
                        }
                    }

                ViewModel tdb = new ViewModel ( OpenNewSqliteDb(path,false), path, Path.GetFileNameWithoutExtension(path), EnumsConsts.eDatatypes.Imported);
                UpdateDbInfo ( tdb );
                AllDBs.Add ( tdb );
                BroadcastNewFile ( path );
                return tdb;
                }
            catch ( Exception ex )
                {
                QvmXF.HelperXF.ShowExceptionMessage ( ex, true, "" );
                }
            return null;
            }



        public async Task<Stream> GetReadFileStream ( string file )
            {
            // The stream is created synchronously and returned as an already finished task.
            // FileMode.Open throws if the file does not exist.
            return new FileStream ( file, FileMode.Open, FileAccess.Read );
            }


        public string CreateFileName ( string name, string path, bool create_unique_filename )
            {
            // create_unique_filename has no effect here. The result is simply
            // RootFolder/path/name.
            return Path.Combine ( Path.Combine(RootFolder,path), name);
            }



        public async Task<Stream> GetWriteFileStream( string file )
            {
            // FileMode.Create truncates an existing file.
            return new FileStream ( file, FileMode.Create, FileAccess.ReadWrite );
            }


        public bool Delete ( ViewModel db )
            {
            try
                {

                // The connection is closed before the file is deleted. If File.Delete throws, the
                // entry has already been removed from AllDBs and false is returned.
                db.Close();
                AllDBs.Remove ( db );
                File.Delete ( db.Path );
                db = null;
                return true;
                }
            catch ( Exception ex )
                {
                QvmXF.HelperXF.ShowExceptionMessage(ex, true, "");
                }
            return false;
            }





        public ViewModel RenameDb ( ViewModel db, string newname )
            {
            try
                {

                db.Close();
                // The old position is remembered so the renamed database reappears at the same
                // place in the list.
                int index = AllDBs.IndexOf ( db );
                AllDBs.Remove ( db );

                // rename
                string np2 = Path.Combine(Path.GetDirectoryName(db.Path),newname)+".qvmdb";
                File.Move ( db.Path, np2 );

                ViewModel tdb = new ViewModel ( OpenNewSqliteDb(np2,false), np2, newname, EnumsConsts.eDatatypes.Undef);   // dont specify flags to let it find it out, bei update they may be changed
                
                UpdateDbInfo ( tdb );
                AllDBs.Insert( index, tdb);
                BroadcastNewFile ( np2 );
                return tdb;

                }
            catch ( Exception ex )
                {
                QvmXF.HelperXF.ShowExceptionMessage(ex, true, "");
                }
            return null;
            }


        public string CopyFile(string file, string destpath, bool move_file, bool overwrite_if_exists)
        {
            try
            {
                // The destination keeps the source's file name. Without overwrite, an existing
                // destination makes File.Move or File.Copy throw, and the exception is passed on.
                string destfile = Path.Combine(destpath, Path.GetFileName(file));

                if (overwrite_if_exists && File.Exists(destfile))
                {
                    File.Delete(destfile);
                }

                if (move_file)
                {
                    File.Move(file, destfile);
                }
                else
                {
                    File.Copy(file, destfile);
                }

                BroadcastNewFile(destfile);

                return destfile;
            }
            catch (Exception)
            {
                throw;
            }
            }


        public bool DeleteFile ( string file )
            {
            try
                {
                // Returns true also when the file did not exist.
                if ( File.Exists ( file ) ) File.Delete ( file );
                return true;
                }
            catch ( Exception )
                {
                throw;
                }
            }


        public bool DeleteFolder ( string folder, bool delete_all_files_also )
            {
            try
                {
                // With delete_all_files_also false, a non-empty folder makes Directory.Delete
                // throw IOException, which is turned into false. Other exceptions propagate.
                if ( Directory.Exists ( folder ) ) Directory.Delete ( folder, delete_all_files_also );
                return true;
                }
            catch ( IOException )
                {
                return false;
                // eats ist not empty exception
                }
            catch ( Exception )
                {
                throw;
                }
            }



        #endregion Databasestuff


        bool ContainsDb ( string filename )
            {
            foreach ( ViewModel container in AllDBs )
                {
                // Compares exact path strings, so the same file reached through a differently
                // written path counts as a different database.
                if ( container.Path == filename ) return true;
                }
            return false;
            }

        bool ContainsStandardDb ( string name )
            {
            foreach ( ViewModel container in AllDBs )
                {
                // Matches by file-name suffix, so a file whose name merely ends with the given
                // name also counts.
                if (container.Path.EndsWith(name + ".qvmdb")) return true;
                }
            return false;
            }





        public bool GetFileExists(string filename)
            {
            try
                {
                return File.Exists ( filename );
                }
            catch ( Exception )
                {
                throw;
                }

            }

        public bool GetDirExist ( string path, bool create_if_not_exist )
            {
            try
                {
                if (Directory.Exists(path)) return true;

                if ( create_if_not_exist ) Directory.CreateDirectory ( path );

                // Returns whether the folder exists after the optional creation.
                return Directory.Exists ( path );
                }
            catch ( Exception )
                {
                throw;
                }
            }



        public long GetFileSize ( string filename )
            {
            try
                {
                // Returns -1 when the file does not exist, so a missing file can be told apart
                // from an empty one.
                if ( File.Exists ( filename ) ) return new FileInfo ( filename ).Length;
                }
            catch ( Exception )
                {

                throw;
                }

            return -1;
            }





        public string GetMapCacheName ( string map_name, out long size )
            {

            size = 0;
            string path ;

            try
                {
                // The map name is filtered by StringAZ_09 before use. The result is
                // Cache/<filtered name>_cache.qvmdb, and size stays 0 when that file is absent.
                string filename = LanraVia.HelperX.StringAZ_09 ( map_name, false );
                path = System.IO.Path.Combine(System.IO.Path.Combine(RootFolder, "Cache"), filename + "_cache.qvmdb");

                if ( File.Exists ( path ) )
                    {
                    size = new FileInfo ( path ).Length;
                    }
                }
            catch ( Exception )
                {

                throw;
                }

            return path;
            }

        void UpdateDbsTxt ()
            {
            // FileMode.Create overwrites the file each time with a single line: active;
            // GpsOnlineLogs; SharedLocations; MyData names. For example "Trips;GpsOnlineLogs;X;Y".
            // A null MyData leaves the last field empty.
            using ( FileStream fs = new FileStream(Path.Combine(RootFolderDbs, "dbs.txt"), FileMode.Create, FileAccess.ReadWrite) )
                {
                string text = _activeDb.Name + ";" + GpsOnlineLogs.Name + ";" + SharedLocations.Name + ";" + MyData?.Name;
                byte[] lkey = new UTF8Encoding().GetBytes(text);
                fs.Write(lkey, 0, lkey.Length);
                fs.Close();
                }
            }


        public void SetFileLastWriteTime ( string file, DateTime datetime )
            {

            }

        #endregion Some File IO




        }   // End Class
    }   // End Namespace
