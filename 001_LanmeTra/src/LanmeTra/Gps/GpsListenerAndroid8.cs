/*
 * Runs GPS as a foreground Android service for API 26 and up, and feeds location fixes, satellite
 * tables and NMEA sentences into shared app state. OnStartCommand posts an ongoing notification
 * and enters the foreground. OnBind hands clients a binder, and StartGpsAtLast then registers the
 * instance as App.GpsListener, creates MyLocation and switches GPS on according to settings. The
 * GpsActive setter acquires or releases the LocationManager, and the platform callbacks update
 * MyLocation or forward text to callbacks set through RequestSatStatus and RequestNmea. MyLocation
 * exists only after StartGpsAtLast, so the setter and every callback that reads it depend on that
 * call coming first.
 */
using System;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android;
using Android.Runtime;
using LanraVia.Gps;
using LanraVia.Geo;
using QvmXF;
using System.Threading.Tasks;
using Android.Text;
using System.Text;
using System.Linq;
using System.Timers;
using Java.Security;
using System.Security.Cryptography;
using System.Diagnostics;
using Location.Droid.Services;
using Android.Support.V4.App;

namespace LanmeTra.Gps
{
    /// <summary>
    /// The attribute lets the build add a manifest entry, so HelperAndroidGpsService can start this
    /// class by Intent.
    /// </summary>
    [Service]
    public class GpsListenerAndroid8 : Service, IGpsListener, ILocationListener, GpsStatus.IListener, GpsStatus.INmeaListener
    {
        /// <summary>
        /// The same id must be used for the builder and for the channel created in OnStartCommand,
        /// or the notification cannot be posted on API 26 and up.
        /// </summary>
        private const string CHANNEL_ID = "com.example.qvm";

        private string tag = "GpsListener";

        /// <summary>
        /// Non-null exactly while GPS is active; the GpsActive getter derives its value from this
        /// alone, and every listener method checks it before touching the platform.
        /// </summary>
        private LocationManager locMgr;

        /// <summary>
        /// Set to the GPS provider on activation and reused by UpdateIntervall when it
        /// re-registers.
        /// </summary>
        private String locationProvider;

        /// <summary>
        /// Replaced with a new binder on every OnBind call.
        /// </summary>
        private IBinder binder;


        /// <summary>
        /// Stays null until StartGpsAtLast runs.
        /// </summary>
        public CurrentLocation MyLocation { get; set; }

        public string SatStatus { get; set; }

        /// <summary>
        /// Only logs; GPS setup waits for StartGpsAtLast, because this service is started and bound
        /// rather than set up on creation.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();

            Android.Util.Log.Debug(tag, "OnCreate called in the Location Service");
        }

        /// <summary>
        /// Must run soon after StartForegroundService, because the platform requires a service
        /// started that way to call StartForeground within a time limit. Sticky asks the system to
        /// recreate the service after killing it.
        /// </summary>
        [Obsolete("deprecated in base class")]
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Android.Util.Log.Debug(tag, "LocationService started");

            // define a persistent notification to indicate that the app is running
            Android.App.Notification notification = new NotificationCompat.Builder(this, CHANNEL_ID).SetContentTitle("qvm title").SetContentText("qvm text").SetOngoing(true).Build();

            // give the notification a channel ID (required for Android API 26 and up)
            NotificationManager notificationManager = this.GetSystemService(Context.NotificationService) as NotificationManager;
            // Min importance keeps the ongoing notification unobtrusive; creating a channel whose
            // id already exists does not add a second one, so repeated start commands are
            // tolerated.
            NotificationChannel notificationChannel = new NotificationChannel(CHANNEL_ID, "On-going Notification", NotificationImportance.Min);
            notificationManager.CreateNotificationChannel(notificationChannel);

            // start the service in the foreground with our provided notification
            StartForeground(123, notification);
            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// Forces AllowLocation to true, so the GpsActive value computed next follows
        /// App.Settings.GpsActive alone. For example, with the setting false this assigns false
        /// while locMgr is null, which does nothing.
        /// </summary>
        public void StartGpsAtLast()
        {
            App.GpsListener = this;
            MyLocation = new CurrentLocation(App.Settings);

            App.Settings.AllowLocation = true;

            GpsActive = (App.Settings.GpsActive && App.Settings.AllowLocation);
        }

        public override IBinder OnBind(Intent intent)
        {
            Android.Util.Log.Debug(tag, "Client now bound to service");
            // The binder wraps this instance so a bound client can reach it.
            binder = new LocationServiceBinder(this);
            return binder;
        }

        /// <summary>
        /// Completes synchronously; it only forwards to the GpsActive setter.
        /// </summary>
        public async Task SetGpsActive(bool active)
        {
            GpsActive = active;
        }


        public bool GpsActive
        {
            get { return (locMgr != null); }

            set
            {
                // Acts only when switching on from off, so assigning true twice does not register
                // twice.
                if (value && (locMgr == null))
                {
                    // Each activation restarts the track at a first point and shows Wait until a
                    // status callback or an accurate fix changes it.
                    MyLocation.Viewmodel = App.AllMyData.GpsOnlineLogs;
                    MyLocation.IsFirstpoint = true;

                    MyLocation.Status = CurrentLocation.eStatus.Wait;

                    locMgr = GetSystemService("location") as LocationManager;
                    locationProvider = LocationManager.GpsProvider;

                    // If the provider is disabled, the persisted setting is cleared and the setter
                    // recurses with false; because locMgr is already set, that call takes the off
                    // path, unregisters, nulls locMgr and sets Status to Off.
                    if (locMgr.IsProviderEnabled(locationProvider))
                    {
                        UpdateIntervall(-1);
                    }
                    else
                    {
                        HelperXF.Message(locationProvider + " is not available. Does the device have gps-services enabled?", "");
                        App.Settings.GpsActive = false;
                        GpsActive = false;
                    }
                }
                else
                {
                    // Satellite status is unregistered before location updates, and locMgr is
                    // nulled last, so the getter reports false only after cleanup.
                    if (locMgr != null)
                    {
                        RequestSatStatus(false, null);
                        locMgr.RemoveUpdates(this);
                        locMgr = null;
                        MyLocation.Status = CurrentLocation.eStatus.Off;
                    }
                }
            }
        }

        /// <summary>
        /// Last interval and distance passed to RequestLocationUpdates, in milliseconds and metres.
        /// </summary>
        public float MIN_DISTANCE_CHANGE_FOR_UPDATES;
        public long MIN_TIME_BW_UPDATES_MS;
        /// <summary>
        /// Speed is used only as a sentinel: -1 forces re-registration, and any other value
        /// re-registers only when the fixed 2000 ms and 10 m differ from the stored values. On the
        /// first call both fields are still 0, so registration happens anyway. RemoveUpdates comes
        /// before the request so this listener is never registered twice.
        /// </summary>
        private void UpdateIntervall(float speed)
        {
            if (locMgr != null)
            {
                long newtime = 2000;
                float newdist = 10f;

                if ((speed == -1) || (newtime != MIN_TIME_BW_UPDATES_MS) || (newdist != MIN_DISTANCE_CHANGE_FOR_UPDATES))
                {
                    MIN_TIME_BW_UPDATES_MS = newtime;
                    MIN_DISTANCE_CHANGE_FOR_UPDATES = newdist;
                    locMgr.RemoveUpdates(this);
                    locMgr.RequestLocationUpdates(locationProvider, MIN_TIME_BW_UPDATES_MS, MIN_DISTANCE_CHANGE_FOR_UPDATES, this);
                }
            }
        }


        /// <summary>
        /// Maps provider availability onto MyLocation.Status; any other value leaves the status
        /// unchanged.
        /// </summary>
        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Android.OS.Bundle extras)
        {
            Debugger.Log(1, tag, provider + " availability has changed to " + status.ToString());
            switch (status)
            {
                case Availability.Available:
                    MyLocation.Status = CurrentLocation.eStatus.Active;
                    break;
                case Availability.OutOfService:
                    MyLocation.Status = CurrentLocation.eStatus.Off;
                    break;
                case Availability.TemporarilyUnavailable:
                    MyLocation.Status = CurrentLocation.eStatus.Wait;
                    break;
            }
        }

        /// <summary>
        /// The stored callback is cleared first, so a call with false, or any call while GPS is
        /// off, drops it. Only a true request while active stores the callback and adds the
        /// listener.
        /// </summary>
        public void RequestSatStatus(bool request, Action<string> sat_action)
        {
            this.sat_action = null;
            if (locMgr != null)
            {
                if (request)
                {
                    this.sat_action = sat_action;
                    locMgr.AddGpsStatusListener(this);
                }
                else
                {
                    locMgr.RemoveGpsStatusListener(this);
                }
            }
        }

        /// <summary>
        /// Returns early after deactivation, because locMgr is needed to read the status. Only
        /// SatelliteStatus events build a table; other events are ignored.
        /// </summary>
        public void OnGpsStatusChanged([GeneratedEnum] GpsEvent e)
        {
            if (locMgr == null)
                return;

            if (e == GpsEvent.SatelliteStatus)
            {
                GpsStatus status = locMgr.GetGpsStatus(null);
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Prn     Azim     Elev    Snr");
                foreach (var s in status.Satellites.ToEnumerable())
                {
                    // One '=' for each whole 6 units of SNR; for example, SNR 40 gives 40/6 =
                    // 6.67, truncated to 6 characters.
                    int iss = (int)(s.Snr / 6);
                    string bar = new string('=', iss);

                    // Arguments are passed as elevation then azimuth, but placeholder 2 comes
                    // first, so the azimuth lands under Azim and the elevation under Elev as in
                    // the header.
                    sb.AppendLine(string.Format("{0}      {2}        {1}       {3}", s.Prn.ToString("00"), s.Elevation.ToString("00"), s.Azimuth.ToString("000"), bar));
                }
                sat_action?.Invoke(sb.ToString());
            }
        }

        /// <summary>
        /// Unlike RequestSatStatus, the callback is changed only while GPS is active; when
        /// inactive, neither the request nor the release has any effect.
        /// </summary>
        public void RequestNmea(bool request, Action<string> nmea_action)
        {
            if (locMgr != null)
            {
                if (request)
                {
                    this.nmea_action = nmea_action;
                    locMgr.AddNmeaListener(this);
                }
                else
                {
                    locMgr.RemoveNmeaListener(this);
                    this.nmea_action = null;
                }
            }
        }

        Action<string> sat_action;
        Action<string> nmea_action;
        /// <summary>
        /// Forwards the raw sentence only; the timestamp is logged nowhere and not passed on.
        /// </summary>
        public void OnNmeaReceived(long timestamp, string nmea)
        {
            Debugger.Log(1, "OnNmeaReceived", nmea);
            nmea_action?.Invoke(nmea);
        }

        /// <summary>
        /// Stamps the caller's coordinate object with the current UTC time before storing it. A
        /// later real fix with accuracy under 100 turns the Mock status back to Active.
        /// </summary>
        public void SetMockLocation(Coordinate fakelocation)
        {
            MyLocation.Status = CurrentLocation.eStatus.Mock;
            fakelocation.Datetime = DateTime.UtcNow;
            MyLocation.Location = fakelocation;
        }

        public void OnLocationChanged(Android.Locations.Location location)
        {
            if (location == null)
            {
                Debugger.Log(1, tag, "OnLocationChanged location is NULL");
                return;
            }

            Debugger.Log(1, tag, "OnLocationChanged  " + location.Latitude.ToString() + " " + location.Longitude.ToString());

            // Promotes to Active only when an accuracy is reported and is below 100 metres. For
            // example, in Wait a fix with accuracy 35 sets Active, while 150 leaves Wait.
            if (MyLocation.Status != CurrentLocation.eStatus.Active
                && location.HasAccuracy)
                if (location.Accuracy < 100)
                    MyLocation.Status = CurrentLocation.eStatus.Active;

            // The fix is stored whatever its accuracy; only the status depends on it.
            MyLocation.Location = AppConverters.AndroidLocation2XCoordinate(location);
        }

        /// <summary>
        /// Only logs; it does not change GpsActive or Status.
        /// </summary>
        public void OnProviderDisabled(string provider)
        {
            Debugger.Log(1, tag, provider + " disabled by user");
        }

        public void OnProviderEnabled(string provider)
        {
            Debugger.Log(1, tag, provider + " enabled by user");
        }
    }
}
