/*
 * Runs the app's single activity. On Android 6 and later it first checks a fixed set of runtime
 * permissions; if any is missing it only asks for them and stops. Once all are held it switches
 * theme, hooks the unhandled-exception handler and builds the shared static helpers in InitQvm.
 * Other classes reach settings, storage, GPS, speech and navigation through the static properties
 * set here, so InitQvm must run before they are used. StopQvm, called on destroy and after a
 * crash, stops the GPS service and closes the databases, guarded by IsInit. The intent filters
 * open gpx, qmp, qmv and qmr links from web or file, and GPX content by MIME type.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using System.Linq;
using LanraVia.Db;
using LanraVia;
using LanraVia.Gps;

#pragma warning disable CS4014

namespace LanmeTra
{
    // SingleTask keeps one instance, so a file opened while the activity lives arrives through
    // OnNewIntent instead of a new OnCreate. The listed configuration changes do not recreate the
    // activity.
    [Activity(Theme = "@style/SplashQVM", LaunchMode = LaunchMode.SingleTask, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "http", DataPathPattern = ".*\\\\.gpx", DataHost = "*", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, Icon = "@drawable/qvmicon")]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "https", DataPathPattern = ".*\\\\.gpx", DataHost = "*", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, Icon = "@drawable/qvmicon")]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "file",   DataPathPattern = ".*\\\\.gpx", DataHost = "*", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, Icon = "@drawable/qvmicon")]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "http",  DataPathPattern = ".*\\\\.qmp", DataHost = "*", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, Icon = "@drawable/qvmicon")]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "https", DataPathPattern = ".*\\\\.qmp", DataHost = "*", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, Icon = "@drawable/qvmicon")]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "file",   DataPathPattern = ".*\\\\.qmp", DataHost = "*", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, Icon = "@drawable/qvmicon")]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "http",  DataPathPattern = ".*\\\\.qmv", DataHost = "*", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, Icon = "@drawable/qvmicon")]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "https", DataPathPattern = ".*\\\\.qmv", DataHost = "*", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, Icon = "@drawable/qvmicon")]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "file",   DataPathPattern = ".*\\\\.qmv", DataHost = "*", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, Icon = "@drawable/qvmicon")]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "http",  DataPathPattern = ".*\\\\.qmr", DataHost = "*", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, Icon = "@drawable/qvmicon")]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "https", DataPathPattern = ".*\\\\.qmr", DataHost = "*", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, Icon = "@drawable/qvmicon")]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "file",   DataPathPattern = ".*\\\\.qmr", DataHost = "*", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, Icon = "@drawable/qvmicon")]
    [IntentFilter(new[] { Intent.ActionView }, DataMimeType = @"application/gpx+xml", DataScheme = "content", DataHost = "*", Categories = new[] { Intent.CategoryDefault}, Icon = "@drawable/qvmicon")]
    public class App : Activity
    {
		// Filled by NeedPermission with each permission not yet granted; OnCreate passes it to
		// RequestPermissions.
		private List<string> _notgranted;
		// Request code that ties the answer in OnRequestPermissionsResult back to the request made
		// in OnCreate.
		private const int _requestQvmId = 123;
		public static HelperAndroid HelperOS { get; set; }
		public static AppSettings Settings { get; set; }
		public static LanraVia.Navi.ActiveNavi NaviHelper { get; set; }
		// Set in OnCreate before InitQvm; code that needs the activity rather than the application
		// context, such as window flags and the media-scanner broadcast in AppLocalStorage, goes
		// through it.
		public static App Instance { get; private set; }
		public static Context Context { get { return Application.Context; } }
		public static Context Current { get { return Context; } }
		// True only after InitQvm has finished without error; StopQvm checks it and clears it, so
		// a second stop does nothing.
		private static bool IsInit = false;
		public static GpsListener GpsHelper { get; set; }
		public static LanraVia.Helper.Activation UserActivation { get; set; }
		public static SpeakToMe Speaker { get; set; }
		public static HelperStorage IsoHelper { get; set; }
		public static string Name { get; set; }
		public static string Version { get { return typeof(App).Assembly.GetName().Version.ToString(); } }
		public static string NameVersion { get { return Name + " " + Version; } }

		protected override void OnCreate(Bundle bundle)
		{
			Console.WriteLine("---- OnCreate ");

			// When permissions are missing, base.OnCreate still runs, as Android requires, but no
			// init happens; the user must grant them and restart.
			if (NeedPermission() == true)
			{
				base.OnCreate(bundle);
				RequestPermissions(_notgranted.ToArray(), _requestQvmId);
				return;
			}

			// Replaces the splash theme named in the Activity attribute, before base.OnCreate so
			// the activity is built with it; the permission path keeps the splash theme.
			SetTheme(Resource.Style.MyTheme);

			base.OnCreate(bundle);

			// Hooked before InitQvm, so from here on an unhandled exception writes a crash report
			// and runs StopQvm.
			AppDomain.CurrentDomain.UnhandledException += HandleUnhandledException;
			Instance = this;
			InitQvm ();
            CheckIntent(this.Intent);
		}

		private bool NeedPermission()
		{
			// Below API 23 permissions are granted at install, so nothing is requested.
			if((int)Build.VERSION.SdkInt < 23) return false;
			string[] anylist = new string[] { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.Internet, Android.Manifest.Permission.AccessNetworkState, Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.AccessWifiState, Android.Manifest.Permission.WakeLock, Android.Manifest.Permission.Camera };
            _notgranted = new List<string>();
			foreach (string perm in anylist)
			{	int ret = (int)CheckSelfPermission(perm);
				if (ret != (int)Android.Content.PM.Permission.Granted) _notgranted.Add(perm);
			}
			// E.g. with only Camera denied, the list holds one item and the result is true.
			return (_notgranted.Count > 0);
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
			if (requestCode == _requestQvmId)
			{
				// Only the first entry of grantResults decides which message is shown; both end
				// the process when Ok is pressed, so the new permissions take effect only on a
				// fresh start.
				if (grantResults[0] == Android.Content.PM.Permission.Granted) HelperAndroid.MessageBoxOk("Thank you. Please restart the app for the changes to take effect. Enjoy DrasaZa Mobile.", this, (s, e) => { Android.OS.Process.KillProcess(Android.OS.Process.MyPid()); });
				else HelperAndroid.MessageBoxOk("DrasaZa Mobile needs all these permissions to run. Without permissions it will end now.", this, (s, e) => { Android.OS.Process.KillProcess(Android.OS.Process.MyPid()); });
			}
		}

        protected override void OnResume()
        {
            Console.WriteLine("---- OnResume");
            base.OnResume();

        }

        protected override void OnPause()
        {
            Console.WriteLine("---- OnPause");
            base.OnPause();
        }

        protected override void OnDestroy()
		{
			Console.WriteLine("---- OnDestroy");
			base.OnDestroy();
			// Runs after base.OnDestroy; the IsInit guard makes it do nothing if init never
			// completed.
			StopQvm();
		}

        protected override void OnNewIntent(Intent intent)
        {
            // With SingleTask, a file opened while the activity lives arrives here.
            CheckIntent(intent);
        }

        // Handles both the launch intent and later intents: it logs them.
        private void CheckIntent(Intent intent)
        {
            Console.WriteLine("---- OnNewIntent " + intent.ToString());
            base.OnNewIntent(intent);

        }


		// Writes a crash report to the data root, then releases GPS and databases.
		protected void HandleUnhandledException(object sender, UnhandledExceptionEventArgs args)
		{
			try
			{
				Exception ex = (Exception)args.ExceptionObject;
				// The report goes to the folder in HelperStorage.ROOT, and writing it reads
				// App.HelperOS.AssemblyVersions, so HelperOS must exist.
				HelperAndroid.SaveExceptionMessage(ex, HelperStorage.ROOT);
				System.Diagnostics.Debugger.Log(1, "App HandleUnhandledException", ex.Message + "\n" + ex.StackTrace);
				StopQvm();
			}
			catch (Exception)
			{
				throw;
			}
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
		}

		#region initialization code
        /// <summary>
        /// this reads the localized app infos and does the general init of the app
        /// </summary>
        internal static void InitQvm()
		{
			try
			{
				// The order matters: the databases need the roots that storage init sets.
				HelperOS = new HelperAndroid();
				Settings = new AppSettings(Context);
				PlatformDependand.ApplicationTitle = "DrasaZa Mobile";
				PlatformDependand.OS_Platform = PlatformDependand.OS.Android;

				IsoHelper = new HelperStorage();
				AllMyData.Init();
				// The trial ends the app when its minutes are over.
				UserActivation = new LanraVia.Helper.Activation(Settings.UserId, HelperOS.GetUniqueDeviceId(), (msg) => HelperAndroid.MessageBox(msg, "", false, true));
				Speaker = new SpeakToMe();
				// Starts the GPS listener as an Android service; StopQvm stops the same service.
				Context.StartService(new Intent(Context, typeof(GpsListener)));


                // Built after Settings and AllMyData.Init, because it takes the settings and
                // AllMyData.GpsOnlineLogs.
                NaviHelper = new LanraVia.Navi.ActiveNavi(Settings, AllMyData.GpsOnlineLogs);
				
				LanraVia.Geo.Units.Init(Settings.Units);
                LanraVia.Geo.Coordinatesystems.Init(Settings.Coordinatesystem);
                HelperWeb.InitNetStuff(() => HelperOS.IsConnectedInternet(false));     //this is for taking any network, not only wifi for example

                IsInit = true;
            }
            catch (Exception ex)
            {
				// Any init failure shows the message and ends the process when Ok is pressed;
				// IsInit stays false, so StopQvm does nothing.
				HelperAndroid.MessageBoxOk("Error in App.InitQVM\n\n" + ex.Message, Context, (s, e) => { Android.OS.Process.KillProcess(Android.OS.Process.MyPid()); });
            }
        }

		public static void StopQvm()
		{
			if (IsInit)
			{
				try
				{
					// GPS is switched off before its service is stopped and the databases are
					// closed.
					GpsHelper.GpsActive = false;
					Context.StopService(new Intent(Context, typeof(GpsListener)));
				    AllMyData.CloseAll();
					IsInit = false;
				}
				catch (Exception)
				{
					throw;
				}
			}
		}
		#endregion
    }
}
