/*
 * Resolves the app's storage folders and wraps basic file-system operations for the rest of the
 * app. The constructor picks a root on external storage, or the data directory as a fallback, and
 * stores that root and its gpx, maps, dbs and pictures subfolders in static fields. It then
 * creates the first three folders; because these statics are set only here, an instance must be
 * constructed before code such as AllMyData reads DB_ROOT or MAPS_ROOT. The file helpers catch
 * exceptions, report them through HelperExceptions and return false or 0 instead, and GetFiles and
 * FindDatabases list the data files in those folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using LanraVia;
using LanraVia.Db;
using LanraVia.Db.SQLite;
using LanraVia.Geo;
using LanraVia.Localization;

namespace LanmeTra
{
	public  class HelperStorage
	{
		/// <summary>
		/// These fields are static but assigned by the instance constructor, so they stay null
		/// until a HelperStorage is created, and each later instance overwrites them.
		/// </summary>
		public static string ROOT;
		public static string GPX_ROOT;
		public static string MAPS_ROOT;
		public static string DB_ROOT;
		public static string PIC_ROOT;
		
		public HelperStorage()
		{
			var state = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
			var state2 = Android.OS.Environment.DataDirectory.AbsolutePath;
			var state3 = Android.OS.Environment.ExternalStorageState; //removed, unmounted if there is no sdcard
			
			Debugger.Log(1, "HelperStorage.New", "ExternalStorageDirectory = " + state + ", ExternalStorageState = " + state3);
			
			// External storage is used unless its path is empty or its state is exactly "removed".
			// Any other state, such as "unmounted", keeps the external path.
			var rootpath = string.IsNullOrEmpty(state) ? state2 : (state3 == "removed" ? state2 : state);		
			ROOT = Path.Combine(rootpath, "QVM_Data");
			
			GPX_ROOT = Path.Combine(ROOT, "gpx");
			MAPS_ROOT = Path.Combine(ROOT, "maps");
			DB_ROOT  = Path.Combine(ROOT, "dbs");
			PIC_ROOT = Path.Combine(ROOT, "pictures");
			Debugger.Log(1, "HelperStorage.New", "qvmroot = " + ROOT);
			// PIC_ROOT is computed but its folder is not created here.
			SureDirExist(GPX_ROOT);
			SureDirExist(MAPS_ROOT);
			SureDirExist(DB_ROOT);
		}

		//Ordner und Verzeichnisse erstellen
        private bool SureDirExist(string path)
        {
        	// Returns true if the folder exists or was created, and false after reporting an
        	// exception; the constructor ignores the result.
        	try
            {
		        if (!Directory.Exists(path))
		        {
		            Directory.CreateDirectory(path);
		        }
		        return true;
        	}
            catch (System.Exception ex)
            {
            	HelperExceptions.ExeptionMessage(ex);
                return false;
            }
		}
		#region FileDialog
		
		public bool InstallFile(Stream stream, FileObject file)
        {
        	return false;
		}
		
		public async void InstallFile(string filename, string filetoken)
		{
		}

		//not supported right now - needed: copy streams
        private bool CreateNewSDF(Stream from_stream, FileObject file)
        {
			return false;
		}

        private string GetFilePath(string filename)
		{   
			//filename may be a full path or may be only name.ext
            string p = Path.GetFileName(filename);
            string ext = Path.GetExtension(p).ToLower();
			return filename;
		}
		#endregion

		/// <summary>
		/// Deletes recursively, and a missing folder counts as success.
		/// </summary>
		public bool DeleteFolder(string path)
		{
			try
			{
				if (Directory.Exists(path))
				{
					Directory.Delete(path, true);
				}
				return true;
			}
			catch (System.Exception ex)
			{
				HelperExceptions.ExeptionMessage(ex);
				return false;
			}
		}

		/// <summary>
		/// A missing file counts as success; the method returns false only if File.Delete throws.
		/// </summary>
		public bool DeleteFile(string filename)
		{
			try
			{
				if (File.Exists(filename))
				{
					File.Delete(filename);
				}
				return true;
			}
			catch (System.Exception ex)
			{
				HelperExceptions.ExeptionMessage(ex);
				return false;
			}
		}

		/// <summary>
		/// A missing source is not an error: the method returns true without moving anything. An
		/// existing destination makes File.Move throw, which returns false.
		/// </summary>
		public bool RenameFile(string filename_old, string filename_new)
		{
			try
			{
				if (File.Exists(filename_old))
				{
					File.Move(filename_old, filename_new);
				}
				return true;
			}
			catch (System.Exception ex)
			{
				HelperExceptions.ExeptionMessage(ex);
				return false;
			}
		}

		public void GetFolderSizeBytes(string directoryName, ref ulong totalsizebytes, ref int countfiles)
		{
			try
			{
				// Both outputs are reset first, so a missing or empty folder yields 0 bytes and 0
				// files. Subfolders are included; for example, files of 10, 20 and 30 bytes give
				// countfiles 3 and totalsizebytes 60.
				totalsizebytes = 0;
				countfiles = 0;
				if (!string.IsNullOrEmpty(directoryName) && Directory.Exists(directoryName))
				{
					var files = Directory.GetFiles(directoryName, "*.*", SearchOption.AllDirectories);
					countfiles = files.Length;
					foreach (var file in files)
						totalsizebytes += GetFileSizeBytes(file);
				}
			}
			catch (System.Exception ex)
			{
				HelperExceptions.ExeptionMessage(ex);
			}
		}

		public bool CanWriteFile(string filename)
		{
			return true;
		}

		/// <summary>
		/// Returns 0 instead of throwing, so an unreadable file is still counted by
		/// GetFolderSizeBytes but adds nothing to the total.
		/// </summary>
		private ulong GetFileSizeBytes(string file)
		{
			try
			{
				return (ulong)new FileInfo(file).Length;
			}
			catch (System.Exception ex)
			{
				HelperExceptions.ExeptionMessage(ex);
				return 0;
			}
		}

		// all gpx files, maps and databases
		public List<FileObject> GetFiles
		{
			get
			{
				// Scans the gpx, maps (.qmz) and dbs (.qvmdb) folders, top level only. Each
				// entry's Path is the folder root and its Name the full path from
				// Directory.GetFiles; Info is the last write time in local time plus the formatted
				// size.
				var list = new List<FileObject>();

				var gpxfiles = Directory.GetFiles(GPX_ROOT, "*.gpx", SearchOption.TopDirectoryOnly);
				foreach (var filename in gpxfiles)
				{
					var fileinfo = new FileInfo(filename);
					var modified = fileinfo.LastWriteTime;
					var size = fileinfo.Length;
					list.Add(new FileObject()
					         {
					         	Path = GPX_ROOT,
					         	Name = filename,
					         	Size = size,
					         	Modified = modified,
					         	Info = modified.ToLocalTime().ToString() + " " + Units.FormatSizeMem(size, Units.eSizeUnit.Bytes)
					         });
				}

				var mapfiles = Directory.GetFiles(MAPS_ROOT, "*.qmz", SearchOption.TopDirectoryOnly);
				foreach (var filename in mapfiles)
				{
					var fileinfo = new FileInfo(filename);
					var modified = fileinfo.LastWriteTime;
					var size = fileinfo.Length;
					list.Add(new FileObject()
					         {
					         	Path = MAPS_ROOT,
					         	Name = filename,
					         	Size = size,
					         	Modified = modified,
					         	Info = modified.ToLocalTime().ToString() + " " + Units.FormatSizeMem(size, Units.eSizeUnit.Bytes)
					         });
				}

				var dbfiles = Directory.GetFiles(DB_ROOT, "*.qvmdb", SearchOption.TopDirectoryOnly);
				foreach (var filename in dbfiles)
				{
					var fileinfo = new FileInfo(filename);
					var modified = fileinfo.LastWriteTime;
					var size = fileinfo.Length;
					list.Add(new FileObject()
					         {
					         	Path = DB_ROOT,
					         	Name = filename,
					         	Size = size,
					         	Modified = modified,
					         	Info = modified.ToLocalTime().ToString() + " " + Units.FormatSizeMem(size, Units.eSizeUnit.Bytes)
					         });
				}

				// When no files are found, the list holds one entry named "<empty>" with no path
				// or size, so callers never get an empty list.
				if (list.Count == 0)
					list.Add(new FileObject() { Name = "<empty>" });
				// The order is whatever FileObject's own comparison defines.
				list.Sort();
				return list;
			}
		}

		public List<string> FindDatabases
		{
			// Returns full paths, listed anew on every read.
			get { return new List<string>(Directory.GetFiles(DB_ROOT, "*.qvmdb", SearchOption.TopDirectoryOnly)); }
		}

		public void InstallContent()
		{
			CopyResourceToIso(@"testfiles\xy_test.sdf", Path.Combine(DB_ROOT, "xy_test.sdf"));
		}

        internal void CopyResourceToIso(string resource_file, string iso_file)
        {
		}		
	}
}
