/*
 * Starts and stops the app's GPS service, choosing the foreground, bound GpsListenerAndroid8 on
 * API 26 and up and the plain started GpsListenerAndroid below that. The service intent and the
 * connection are kept in static fields, so Stop can undo whatever Start launched, and Start must
 * therefore come before Stop. GpsListenerAndroid does all its setup in OnCreate, because nothing
 * binds to it, and tears down NMEA and GPS in OnDestroy. Its GpsActive property switches location
 * updates on and off by acquiring and releasing the LocationManager, and location, status,
 * satellite and NMEA callbacks update MyLocation or forward text to registered callbacks. The file
 * also declares an event-args type that carries a heading.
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
    /// Static state means only one GPS service is tracked at a time; a second Start overwrites the
    /// stored intent and connection.
    /// </summary>
    public class HelperAndroidGpsService
    {

        /// <summary>
        /// Intent of the most recently started service; Stop passes it to StopService.
        /// </summary>
        private static Intent gpsservice;
        /// <summary>
        /// Created only on API 26 and up, so on older devices it stays null and Stop skips
        /// unbinding.
        /// </summary>
        private static LocationServiceConnection locationServiceConnection;

        /// <summary>
        /// Background services are restricted from API 26, so that path uses
        /// StartForegroundService, which obliges the service to call StartForeground (done in
        /// GpsListenerAndroid8.OnStartCommand). It also binds, and that binding is what
        /// GpsListenerAndroid8 hands its binder to.
        /// </summary>
        public static void Start(Context context)
        {
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                // The connection must exist before BindService is given it.
                StartLocationServiceConnection();

                gpsservice = new Intent(context, typeof(GpsListenerAndroid8));
                context.StartForegroundService(gpsservice);
                // Bind to the service
                Intent locationServiceIntent = new Intent(context, typeof(GpsListenerAndroid8));
                // AutoCreate creates the service if it is not yet running, so binding does not
                // depend on the start having completed.
                context.BindService(locationServiceIntent, locationServiceConnection, Bind.AutoCreate);
            }
            else
            {
                // Below API 26 a plain started service is allowed; GpsListenerAndroid sets itself
                // up in OnCreate.
                gpsservice = new Intent(context, typeof(LanmeTra.Gps.GpsListenerAndroid));
                context.StartService(gpsservice);

            }
        }

        /// <summary>
        /// A service that was both started and bound is destroyed only once it is stopped and has
        /// no bound clients, so both calls are needed on API 26 and up.
        /// </summary>
        public static void Stop(Context context)
        {
            if (locationServiceConnection != null)
            {
                Android.Util.Log.Debug("App", "Unbinding from LocationService");
                context.UnbindService(locationServiceConnection);
            }
            context.StopService(gpsservice);
        }

        private static void StartLocationServiceConnection()
        {
            // The connection's event handler only logs, so nothing here waits for the connection.
            locationServiceConnection = new LocationServiceConnection(null);
            locationServiceConnection.ServiceConnected += (sender, e) =>
            {
                Android.Util.Log.Debug("HelperAndroidGpsService", "Service Connected");
            };
        }
    }
    /// <summary>
    /// Started-only variant for devices below API 26; OnBind returns null, so clients cannot bind
    /// to it.
    /// </summary>
    [Service]
    public class GpsListenerAndroid : Service, IGpsListener, ILocationListener, GpsStatus.IListener, GpsStatus.INmeaListener
    {
        private string tag = "GpsListener";

        /// <summary>
        /// Created in OnCreate, so it is available before GpsActive or any callback uses it.
        /// </summary>
        public CurrentLocation MyLocation { get; set; }

        public string SatStatus { get; set; }

        /// <summary>
        /// Does what GpsListenerAndroid8.StartGpsAtLast does, at creation time, because no client
        /// binds here. AllowLocation is forced true, so activation follows App.Settings.GpsActive
        /// alone.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            App.GpsListener = this;
            MyLocation = new CurrentLocation(App.Settings);

            App.Settings.AllowLocation = true;

            GpsActive = (App.Settings.GpsActive && App.Settings.AllowLocation);
        }

        /// <summary>
        /// NMEA is released before GPS because RequestNmea does nothing once the GpsActive setter
        /// has nulled locMgr.
        /// </summary>
        public override void OnDestroy()
        {
            RequestNmea(false, null);
            GpsActive = false;
            base.OnDestroy();
        }

        public override bool OnUnbind(Intent intent)
        {
            return base.OnUnbind(intent);
        }

        public override void OnRebind(Intent intent)
        {
            base.OnRebind(intent);
        }

        /// <summary>
        /// Completes synchronously and only forwards to the setter.
        /// </summary>
        public async Task SetGpsActive(bool active)
        {
            GpsActive = active;
        }


        /// <summary>
        /// Non-null exactly while GPS is active; GpsActive reads it.
        /// </summary>
        private LocationManager locMgr;

        private String locationProvider;


        public bool GpsActive
        {
            get { return (locMgr != null); }

            set
            {
                // Setting true while already active does nothing, so listeners are never
                // registered twice.
                if (value && (locMgr == null))
                {
                    MyLocation.Viewmodel = App.AllMyData.GpsOnlineLogs;
                    MyLocation.IsFirstpoint = true;

                    MyLocation.Status = CurrentLocation.eStatus.Wait;

                    locMgr = GetSystemService("location") as LocationManager;
                    locationProvider = LocationManager.GpsProvider;

                    // When the provider is disabled, the setting is cleared and the recursive
                    // false call releases the manager just acquired, leaving Status Off.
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
                    // Unregisters satellite status and location updates before nulling locMgr, so
                    // the getter turns false only after cleanup.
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

        public float MIN_DISTANCE_CHANGE_FOR_UPDATES;
        public long MIN_TIME_BW_UPDATES_MS;
        /// <summary>
        /// The speed argument matters only as the -1 sentinel, which forces re-registration.
        /// Otherwise the fixed 2000 ms and 10 m are requested only when they differ from the stored
        /// fields, which are 0 before the first call.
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
        /// Availability values not listed leave the status as it was.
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
        /// Clears the callback on every call; it is kept only when requesting while active.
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

        Action<string> sat_action;
        /// <summary>
        /// Ignored after deactivation and for every event except SatelliteStatus.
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
                    // Bar length is SNR divided by 6 and truncated; for example, SNR 25 gives 4.
                    int iss = (int)(s.Snr / 6);
                    string bar = new string('=', iss);

                    // Index 2 (azimuth) is printed before index 1 (elevation) to follow the
                    // header's column order.
                    sb.AppendLine(string.Format("{0}      {2}        {1}       {3}", s.Prn.ToString("00"), s.Elevation.ToString("00"), s.Azimuth.ToString("000"), bar));
                }
                if (sat_action != null)
                    sat_action(sb.ToString());
            }
        }

        /// <summary>
        /// Has no effect while GPS is off, so a callback cannot be set or cleared then.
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

        Action<string> nmea_action;
        /// <summary>
        /// Passes only the sentence text on; the timestamp is dropped.
        /// </summary>
        public void OnNmeaReceived(long timestamp, string nmea)
        {
            Debugger.Log(1, "OnNmeaReceived", nmea);
            if (nmea_action != null)
                nmea_action(nmea);
        }

        /// <summary>
        /// Mutates the passed coordinate by setting its time to now in UTC before storing it.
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

            // Any non-Active status, Mock included, becomes Active on the first fix with reported
            // accuracy under 100 metres.
            if (MyLocation.Status != CurrentLocation.eStatus.Active
                && location.HasAccuracy)
                if (location.Accuracy < 100)
                    MyLocation.Status = CurrentLocation.eStatus.Active;

            // Stored for every non-null fix, accurate or not.
            MyLocation.Location = AppConverters.AndroidLocation2XCoordinate(location);
        }

        public void OnProviderDisabled(string provider)
        {

            Debugger.Log(1, tag, provider + " disabled by user");

        }

        public void OnProviderEnabled(string provider)
        {

            Debugger.Log(1, tag, provider + " enabled by user");

        }

        /// <summary>
        /// Returning null refuses binding; this variant is reached only through StartService.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }
    /// <summary>
    /// Immutable carrier for a heading value; the heading can only be set through the constructor.
    /// </summary>
    public class CompassChangedEventArgs : EventArgs
    {
        public CompassChangedEventArgs(double heading)
        {
            this.Heading = heading;
        }
        public double Heading { get; }
    }

}
