/*
 * Lays out the app's data folder on external storage and reports where it is. Init looks for a
 * second external files directory on API 19 and later and builds a diagnostic StorageInfo text. It
 * then creates the folder tree with DBs, GPX, Maps, Cache, Pics, Routing and Packages subfolders
 * and drops a marker file into Routing. The marker is announced to the media scanner through
 * App.Instance, so Init needs the activity to be set.
 */
using System;
using System.IO;
using System.Text;
using Android.Content;
using Android.OS;
using LanraVia;
using LanraVia.Localization;

namespace LanmeTra
{
    public class AppLocalStorage
    {
        /// <summary>
        /// local_root is assigned only at the very end, so it stays empty unless every folder was
        /// made; alternate_root stays empty when no second location is found.
        /// </summary>
        public static void Init(out string local_root, out string alternate_root)
        {
            local_root = string.Empty;
            alternate_root = string.Empty;
            try
            {
                var context = App.Context;
                Java.IO.File dir = Android.OS.Environment.ExternalStorageDirectory;
                string state = Android.OS.Environment.ExternalStorageState;
                var mydir = context.GetExternalFilesDir(null);
                if ((int)Build.VERSION.SdkInt >= 19)        //19..Kitkat
                {
                    //scan for removable cards
                    var dirs = context.GetExternalFilesDirs(null);
                    foreach (var file in dirs)
                    {
                        // The first non-null entry that differs from the primary app directory is
                        // taken, e.g. a removable card's app folder; null entries are skipped.
                        if ((file != null) && (file.AbsolutePath != mydir.AbsolutePath)) { alternate_root = file.AbsolutePath; break; }
                    }
                }

                string internal_info = "";
                try
                {
                    // Every environment variable is appended as key=value on its own line; if
                    // reading them fails, the error message takes the place of the list.
                    foreach (System.Collections.DictionaryEntry environmentVariable in System.Environment.GetEnvironmentVariables())
                    {
                        HelperX.AddToString(ref internal_info, "\n", environmentVariable.Key + "=" + environmentVariable.Value); 
                    }
                }
                catch (Exception ex) {internal_info = ex.Message; }

                // Lists the external storage path with its state, the alternate root or the
                // localized none text, and the variables.
                App.HelperOS.StorageInfo = $"QVM_Data: {dir}   ({state})\nExternal package download: {(string.IsNullOrEmpty(alternate_root)?AppResources.TextNone:alternate_root)}\n{internal_info}";
                string rootPath = Path.Combine(dir.AbsolutePath, @"QVM_Data");
                string dbPath = Path.Combine(rootPath, @"DBs");
                string gpxPath = Path.Combine(rootPath, @"GPX");
                string mapsPath = Path.Combine(rootPath, @"Maps");
                string cachePath = Path.Combine(rootPath, @"Cache");
                string picsPath = Path.Combine(rootPath, @"Pics");
                string routingPath = Path.Combine(rootPath, @"Routing");
                string packagesPath = Path.Combine(rootPath, @"Packages");

                SureDirExist(rootPath);
                SureDirExist(gpxPath);
                SureDirExist(mapsPath);
                SureDirExist(cachePath);
                SureDirExist(dbPath);
                SureDirExist(picsPath);
                SureDirExist(packagesPath);
                // The alternate root gets only a Packages folder.
                if (!string.IsNullOrEmpty(alternate_root)) SureDirExist(Path.Combine(alternate_root, @"Packages"));
                SureDirExist(routingPath);
                // Written after Routing exists; the file's name is also its content.
                TouchFile(routingPath, "copy_routing_files_qmr_here");
                local_root = rootPath;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Creates the folder only if it is absent; existing content is left alone.
        /// </summary>
        private static void SureDirExist(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static void TouchFile(string path, string name)
        {
            try
            {
                string name_path = System.IO.Path.Combine(path, name);
                using (var stream = new FileStream(name_path, FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new UTF8Encoding().GetBytes(name);
                    stream.Write(buffer, 0, buffer.Length);
                    stream.Close();
                }
                // Announced to the media scanner so other apps see the new file.
                BroadcastNewFile(name_path);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static void BroadcastNewFile(string file)
        {
            Intent intent = new Intent(Intent.ActionMediaScannerScanFile);
            Android.Net.Uri uri = Android.Net.Uri.FromFile(new Java.IO.File(file));
            intent.SetData(uri);
            App.Instance.SendBroadcast(intent);
        }
    }
}
