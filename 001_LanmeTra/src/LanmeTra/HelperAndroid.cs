/*
 * Collects the Android-side helpers the shared code calls: dialogs, toasts and a full-screen
 * message activity, bitmap loading, scaling and tinting, e-mail intents, media-scanner broadcasts,
 * and storage, memory and network queries. The static members work from a passed context or from
 * App.Context. The instance members are reached through App.HelperOS and use App.Instance for
 * window changes. HelperAndroidExtensions only forwards to the static methods so they can be
 * called on a Theme or a Bitmap.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using Java.Util.Regex;
using Android.Graphics;
using Android.App;
using Android.Content;
using System.Reflection;
using Android.Content.Res;
using Android.OS;
using Android.Database;
using Android.Provider;
using LanraVia;
using Android.Net;
using Java.Net;
using Android.Widget;
using Android.Telephony;
using Android.Locations;
using System.Net.Http;
using LanraVia.Localization;
using Android.Accounts;
using Android.Views;
using Android.Util;
using LanraVia.Geo;
using Path = System.IO.Path;

#pragma warning disable CS4014

namespace LanmeTra
{
    public static class HelperAndroidExtensions
    {
        public static int StyleId(this Resources.Theme theme, int attr)
        {
            return HelperAndroid.StyleId(theme, attr);
        }

        public static Bitmap GetWpSymbol(this Bitmap symbol, int size, int color, int color2)
        {
            return HelperAndroid.GetWpSymbol(symbol, size, color, color2);
        }
    }

    public class HelperAndroid
    {
        private static Toast _toast;
        /// <summary>
        /// Created on the first call to Speak; separate from App.Speaker.
        /// </summary>
        private SpeakToMe _speaker;

        #region static members

        /// <summary>
        /// Keeps only account names that match Android's e-mail pattern, lowercased; a failure,
        /// e.g. a missing permission, returns what was gathered so far, possibly nothing.
        /// </summary>
        public static List<string> GetAccounts(Context context)
        {
            List<string> result = new List<string>();
            try
            {
                Pattern emailPattern = Android.Util.Patterns.EmailAddress; // API level 8+
                var accounts = AccountManager.Get(context).GetAccounts();
                foreach (var account in accounts)
                {
                    if (emailPattern.Matcher(account.Name).Matches())
                    {
                        result.Add(account.Name.ToLower());
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
            return result;
        }

        public static Bitmap BitmapFromDrawable(string drawable_name)
		{
			Bitmap bitmap = null;
			try
			{
                // A path or file name is cut to its bare name, since resource identifiers have
                // neither: e.g. icons/flag.png becomes flag.
                if (drawable_name.Contains("/") || drawable_name.Contains(".")) { drawable_name = Path.GetFileNameWithoutExtension(drawable_name); }
                int resID = App.Context.Resources.GetIdentifier(drawable_name, "drawable", App.Context.PackageName);
				bitmap = BitmapFactory.DecodeResource(App.Context.Resources, resID);
			}
			catch (Exception)
			{
				// ignored
			}
			// Null when decoding threw.
			return bitmap;
		}

        public static void MessageBoxIfYes(string message, Context context, EventHandler<DialogClickEventArgs> ifyes)
        {
            // A null handler becomes a no-op; with a blank message no dialog appears, so ifyes
            // never runs.
            ifyes = ifyes ?? ((s, ev) => { });
            if (!String.IsNullOrWhiteSpace(message))
            {
                new AlertDialog.Builder(context)
                    .SetMessage(message)
                    .SetNegativeButton(AppResources.DialogNo, ((s, ev) => {}))  //do nothing, close
                    .SetPositiveButton(AppResources.DialogYes, ifyes)
                    .Show();
            }
        }

        public static void MessageBoxOk(string message, Context context, EventHandler<DialogClickEventArgs> ifyes)
        {
            // As in MessageBoxIfYes, a blank message shows nothing, so an ifyes that ends the
            // process never fires.
            ifyes = ifyes ?? ((s, ev) => { });

            if (!String.IsNullOrWhiteSpace(message))
            {
                new AlertDialog.Builder(context)
                    .SetMessage(message)
                    .SetPositiveButton("Ok", ifyes)
                    .Show();
            }
        }

        public static void ShowToast(string message, Context context, ToastLength duration = ToastLength.Short)
        {
            if (!String.IsNullOrWhiteSpace(message))
            {
                // Because ShowToast is a static method, it does not know 
                // which toast is currently being displayed.  Therefore, 
                // declare a field, _toast, which holds the reference to the current toast
                // so that if it still exists when a new toast arrives, it can be removed.
                if (_toast != null)
                {
                    _toast.Cancel();
                }

                // Create a toast
                _toast = Toast.MakeText(context, message, duration);
                // Show the toast.
                _toast.Show();
            }
        }

        public static void SaveExceptionMessage(Exception ex, string root)
        {
            // The name carries HelperX.NowToString(), so each crash writes a new file in root.
            string filename = Path.Combine(root, @"qvma2_debug_"+HelperX.NowToString()+ ".txt");
            string versions = App.HelperOS.AssemblyVersions;
            using (StreamWriter writer = File.CreateText(filename))
            {
                writer.WriteLine("Crashreport: " + filename);
                writer.WriteLine(versions);
                writer.WriteLine(ex.Message);
                writer.WriteLine(ex.StackTrace);
                // Only the first inner exception's message is written, without its stack trace.
                if (ex.InnerException != null) writer.WriteLine(ex.InnerException.Message);
            }
        }
        /// <summary>
        /// The MessageBox activity over the current screen; longtext adds the Save button of an
        /// exception's text, killonok ends the program however the box is left.
        /// </summary>
        public static void MessageBox(string message, string title = "", bool longtext = false, bool killonok = false)
        {
            // NewTask is needed because the activity is started from the application context
            // rather than from an activity; the options travel as extras to LanmeTra.MessageBox.
            if (!String.IsNullOrWhiteSpace(message))
                App.Context.StartActivity(new Intent(App.Context, typeof(LanmeTra.MessageBox)).AddFlags(ActivityFlags.NewTask)
                    .PutExtra("message", message).PutExtra("title", title).PutExtra("exception", longtext).PutExtra("killonok", killonok));
        }

        public static void MessageBoxYesNo(string message, Context context, EventHandler<DialogClickEventArgs> ifyes, EventHandler<DialogClickEventArgs> ifno)
        {
            // Unlike the other dialogs there is no blank-message check; null handlers become
            // no-ops.
            new AlertDialog.Builder(context)
                .SetMessage(message)
                .SetNegativeButton(AppResources.DialogNo, ifno ?? ((s, ev) => { }))
                .SetPositiveButton(AppResources.DialogYes, ifyes ?? ((s, ev) => { }))
                .Show();
        }

        public static void TodoToast(string message, Context context)
        {
            ShowToast(message, context, ToastLength.Long);
        }

        /// <summary>
        /// Tells the media scanner about a new or changed file, so other apps see it.
        /// </summary>
        public static void BroadcastNewFile(string filename)
        {
            Intent intent = new Intent(Intent.ActionMediaScannerScanFile);
            intent.SetData(Android.Net.Uri.FromFile(new Java.IO.File(filename)));
            App.Context.SendBroadcast(intent);
        }

        /// <summary>
        /// The drawable that the theme's attribute names, e.g. a menu icon.
        /// </summary>
        public static int StyleId(Resources.Theme theme, int attr)
        {
            TypedValue value = new TypedValue();
            // With true, references are resolved, so the ResourceId of the final resource is
            // returned.
            theme.ResolveAttribute(attr, value, true);
            return value.ResourceId;
        }

        /// <summary>
        /// Null when the asset is missing.
        /// </summary>
        public static Bitmap BitmapFromAssetFile(string filename)
        {
            try
            {
                using (Stream stream = App.Context.Assets.Open(filename))
                    return BitmapFactory.DecodeStream(stream);
            }
            catch (Exception)
            {
                // Any failure, e.g. a missing asset or an undecodable image, yields null.
                return null;
            }
        }

        public static string StringFromAssetFile(string filename)
        {
            // Unlike BitmapFromAssetFile, a missing asset throws to the caller.
            using (StreamReader reader = new StreamReader(App.Context.Assets.Open(filename)))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// The symbol scaled to size, tinted with color and laid on color2 where they are not 0.
        /// </summary>
        public static Bitmap GetWpSymbol(Bitmap symbol, int size, int color, int color2)
        {
            Bitmap result = Bitmap.CreateBitmap(size, size, Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(result);
            // A color2 of 0 leaves the background transparent; otherwise it fills the whole
            // square.
            if (color2 != 0)
                canvas.DrawColor(new Color(color2));
            Paint paint = new Paint();
            if (color != 0)
                paint.SetColorFilter(new PorterDuffColorFilter(new Color(color), PorterDuff.Mode.SrcAtop));
            // The symbol is stretched to size by size, ignoring its aspect ratio.
            canvas.DrawBitmap(Bitmap.CreateScaledBitmap(symbol, size, size, true), 0, 0, paint);
            return result;
        }

        public static Android.Graphics.Drawables.Drawable DrawableFromBytes(byte[] bytes)
        {
            return new Android.Graphics.Drawables.BitmapDrawable(App.Context.Resources, BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length));
        }

        public static Bitmap LoadBitmap(string filename, bool mutable)
        {
            if (!File.Exists(filename)) return null;
            Bitmap bitmap = BitmapFactory.DecodeFile(filename);
            // Decoded bitmaps are immutable, so a mutable ARGB copy is made when the caller wants
            // to draw on it; a null decode passes through.
            return mutable && bitmap != null ? bitmap.Copy(Bitmap.Config.Argb8888, true) : bitmap;
        }

        public static Bitmap LoadAndResizeBitmap(string filename, int width, int height, bool keep_aspect)
        {
            Bitmap bitmap = LoadBitmap(filename, false);
            if (bitmap == null) return null;
            if (keep_aspect)
            {
                // Fits inside the box: e.g. 400×200 into 100×100 gives factor 0.25 and a result of
                // 100×50.
                float factor = Math.Min((float)width / bitmap.Width, (float)height / bitmap.Height);
                width = (int)(bitmap.Width * factor);
                height = (int)(bitmap.Height * factor);
            }
            // At least 1 pixel each way, since a bitmap cannot be scaled to a size of 0.
            return Bitmap.CreateScaledBitmap(bitmap, Math.Max(1, width), Math.Max(1, height), true);
        }

        /// <summary>
        /// A touch on the view as a point of the bitmap it shows fitted.
        /// </summary>
        public static void ToBitmapCoords(ImageView view, Bitmap bitmap, float x, float y, out float bx, out float by)
        {
            // Mirrors a centred fit: e.g. a 1000×500 view and a 200×200 bitmap give factor 2.5, a
            // 500×500 image with 250 px side margins, so touch x 500 maps to (500−250)/2.5 = 100.
            float factor = Math.Min((float)view.Width / bitmap.Width, (float)view.Height / bitmap.Height);
            // A view not yet laid out has width 0, which would give factor 0 and a division by
            // zero.
            if (factor <= 0) factor = 1;
            bx = (x - (view.Width - bitmap.Width * factor) / 2) / factor;
            by = (y - (view.Height - bitmap.Height * factor) / 2) / factor;
        }

        public static void HideKeyboard(Activity activity, EditText edit)
        {
            var imm = (Android.Views.InputMethods.InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(edit.WindowToken, 0);
        }

        /// <summary>
        /// Hands the file to an e-mail app.
        /// </summary>
        public static void EmailFile(string filename, Activity activity)
        {
            Intent intent = new Intent(Intent.ActionSend);
            intent.SetType("text/xml");
            intent.PutExtra(Intent.ExtraSubject, AppResources.EmailSubject);
            intent.PutExtra(Intent.ExtraText, AppResources.EmailBody);
            // A file URI of the path is attached, and the type is fixed to text/xml.
            intent.PutExtra(Intent.ExtraStream, Android.Net.Uri.FromFile(new Java.IO.File(filename)));
            activity.StartActivity(intent);
        }

        public static string MemoryInfo(Activity activity)
        {
            var am = (ActivityManager)activity.GetSystemService(Context.ActivityService);
            var info = new ActivityManager.MemoryInfo();
            am.GetMemoryInfo(info);
            // Gives available and total RAM as avail / total.
            return Units.FormatSizeMem(info.AvailMem, Units.eSizeUnit.Bytes) + " / " + Units.FormatSizeMem(info.TotalMem, Units.eSizeUnit.Bytes);
        }
        #endregion

        public string AssemblyVersions
        {
            get
            {
                // Lists this platform assembly, the shared Forms assembly and the LanraVia assembly,
                // one per line.
                Assembly assembly = Assembly.GetExecutingAssembly();
                Assembly assembly3 = typeof(LanraVia.AppSettings).GetTypeInfo().Assembly;
                // Joins two names only: the executing assembly and the one that defines
                // LanraVia.AppSettings.
                return assembly.FullName + "\n" + assembly3.FullName;
            }
        }

        /// <summary>
        /// Filled by AppLocalStorage.Init with the storage and environment report.
        /// </summary>
        public string StorageInfo { get; set; }

        public string AlternateStorageRoot { get; set; }

        public float GetFreeStorageSpaceMB(string path)
        {
            StatFs stat = new StatFs(path);
            if ((int)Build.VERSION.SdkInt >= 19)
            {
                long bytesAvail = stat.AvailableBytes;
                // Integer division: e.g. 1572864 bytes gives 1, while the older path below gives
                // 1.5.
                return bytesAvail / (1024 * 1024);  //MB
            }
            //below level 19...
            float bytesAvail2 = (float)stat.AvailableBlocks * (float)stat.BlockSize;
            return bytesAvail2 / (1024f * 1024f);
        }

        public async Task<List<string>> GetFileList(string from_directory, bool folders, List<string> extensions)
        {
            List<string> filesnfolders = new List<string>();
            DirectoryInfo dir = new DirectoryInfo(from_directory);
            // In folder mode the navigation entries come first: only / when the parent is the
            // root, / and .. deeper down, and none at the root itself.
            if (folders && (dir.Parent != null))
            {
                if (dir.Parent.FullName == dir.Root.FullName) { filesnfolders.Add(@"/"); }
                else { filesnfolders.Add(@"/"); filesnfolders.Add(@".."); }
            }

            try
            {
                var entries = dir.GetFileSystemInfos();
                foreach (var item in entries)
                {
                    // Hidden entries are skipped in both modes.
                    if (HelperX.IsFlagSet((int)item.Attributes, (int)FileAttributes.Hidden)) continue;
                    if (folders && (HelperX.IsFlagSet((int)item.Attributes, (int)FileAttributes.Directory))) { filesnfolders.Add(item.Name); }
                    else if (!folders && (HelperX.IsFlagNotSet((int)item.Attributes, (int)FileAttributes.Directory)))
                    {
                        // Extensions match as case-insensitive suffixes, e.g. .gpx takes
                        // Track.GPX; null takes every file.
                        if (extensions == null || extensions.Exists((x) => item.Name.EndsWith(x, StringComparison.CurrentCultureIgnoreCase))) filesnfolders.Add(item.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                // An unreadable folder is reported, and the method returns whatever was listed
                // before the error.
                HelperExceptions.ExeptionMessage(ex, true);        //permission exception is NOT fatal !!! 
            }

            return filesnfolders;
        }

        public float DisplayDensity { get { return App.Context.Resources.DisplayMetrics.Density; } }

        /// <summary>
        /// check if there is any connected network
        /// </summary>
        /// <param name="need_wifi"></param>
        /// <returns></returns>
        public bool IsConnectedInternet(bool need_wifi)
        {
            bool result_wifi = false, result_mobile = false;
            var context = App.Context; // Context of your activity
            try
            {
                var connMgr = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
                if (connMgr != null)
                {
                    // Nothing counts unless the active network is connected.
                    var activeInfo = connMgr.ActiveNetworkInfo;
                    if (activeInfo != null && activeInfo.IsConnected)
                    {
                        NetworkInfo networkInfo = connMgr.GetNetworkInfo(ConnectivityType.Mobile);
                        if (networkInfo != null)
                        {
                            result_mobile = networkInfo.GetState() == NetworkInfo.State.Connected;
                        }

                        NetworkInfo wifiInfo = connMgr.GetNetworkInfo(ConnectivityType.Wifi);
                        if (wifiInfo != null)
                        {
                            result_wifi = wifiInfo.GetState() == NetworkInfo.State.Connected;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                HelperExceptions.ExeptionMessage(ex, true);        //permission exception is NOT fatal !!! 
            }
            // E.g. with only mobile data up, the result is true when need_wifi is false and false
            // when it is true; an active network that is neither mobile nor Wi-Fi gives false.
            if (need_wifi) return result_wifi;
            else return (result_mobile || result_wifi);
        }

        /// <summary>
        /// Both setters act on App.Instance's window, so they need the activity to exist.
        /// </summary>
        public bool KeepScreenOn { set { var activity = (Activity) App.Instance; if (value) activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn); else activity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn); } }
		public bool StatusBarHidden { set { var activity = (Activity)App.Instance; if (value) activity.Window.AddFlags(WindowManagerFlags.Fullscreen); else activity.Window.ClearFlags(WindowManagerFlags.Fullscreen); } }

        public string GetUniqueDeviceId()
        {
            // The value handed to the activation check in App.InitQvm.
            return Android.OS.Build.Serial;
        }

        public void CreateEmail(string to, string subject, string body, string file_attachment, Action<string> reportprogress)
        {
            Intent intent = new Intent(Android.Content.Intent.ActionSend);
            intent.SetType("text/xml");        

            // Each null argument is left out of the intent.
            if (to != null) { intent.PutExtra(Android.Content.Intent.ExtraEmail, new string[] { to }); }
            if (subject != null) { intent.PutExtra(Android.Content.Intent.ExtraSubject, subject); }
            if (body != null) { intent.PutExtra(Android.Content.Intent.ExtraText, body); }
            if (file_attachment != null) { Android.Net.Uri uri = Android.Net.Uri.FromFile(new Java.IO.File(file_attachment)); intent.PutExtra(Intent.ExtraStream, uri); }
 
            App.Context.StartActivity(intent);
        }

        public Task<string> PickAFileAndCopyToAppTemp(List<string> extensions, Action<string> reportprogress)
        {
            return null;
        }

        public Task Speak(string text, bool sayitnow)
        {
            if (_speaker == null) { _speaker = new SpeakToMe(); }
            // sayitnow is passed by ref into a local copy, so any change Speak makes is not seen
            // by the caller.
            if (_speaker != null) _speaker.Speak(text, ref sayitnow);
            return null;
        }

        public string GetInstalledFontNames()
        {
            return string.Empty;
        }

        public Task<string> AskQvmFolder()
        {
            return null;
        }

        public Task<bool> AskExit()
        {
            return null;
        }

        public string GetMyIPAddress()
        {
            var wifiManager = (Android.Net.Wifi.WifiManager)App.Context.GetSystemService(Context.WifiService);
            // The Wi-Fi connection's integer address as dotted text.
            return Android.Text.Format.Formatter.FormatIpAddress(wifiManager.ConnectionInfo.IpAddress);
        }

        public HttpClient CreateHttpClient(bool autodecompress)
        {
            return new System.Net.Http.HttpClient();
        }
    }
}
