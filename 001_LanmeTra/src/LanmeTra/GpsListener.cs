/*
 * Runs as a started Android service that owns the GPS LocationManager and feeds fixes and status
 * into a CurrentLocation object. OnStartCommand registers the service as App.GpsHelper, creates
 * MyLocation and applies the saved GPS setting through GpsActive. GpsActive gets or releases the
 * manager, and a non-null locMgr is the "on" state every other method checks. Location and
 * availability callbacks update MyLocation. Satellite and NMEA callbacks pass text to at most one
 * subscriber each.
 */
using System;
using LanraVia;
using Android.Locations;
using Android.OS;
using LanraVia.Geo;
using System.Diagnostics;
using LanraVia.Localization;
using System.Text;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace LanmeTra
{
    [Service]
    public class GpsListener : Service, ILocationListener, GpsStatus.IListener, GpsStatus.INmeaListener
    {
        /// <summary>
        /// Non-null exactly while GPS updates are registered. GpsActive, UpdateIntervall,
        /// RequestSatStatus, RequestNmea and OnGpsStatusChanged all test it.
        /// </summary>
        LocationManager locMgr;
        private String locationProvider;
        string tag = "GpsListener";
        internal LanraVia.Geo.CurrentLocation MyLocation;
        /// <summary>
        /// Written only by UpdateIntervall; they stay 0 until GPS is first turned on.
        /// </summary>
        public float MIN_DISTANCE_CHANGE_FOR_UPDATES; // meters
        public long MIN_TIME_BW_UPDATES_MS; // milliseconds

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Debugger.Log(1, tag, "OnStartCommand");
            App.GpsHelper = this;
            // Forcing AllowLocation here means the GpsActive call below never takes the
            // ask-the-user branch.
            App.Settings.AllowLocation = true;
            MyLocation = new CurrentLocation(App.Settings);
            GpsActive = App.Settings.GpsActive;
            // Sticky lets the system restart the service after it is killed, which runs
            // OnStartCommand again and creates a new MyLocation.
            return StartCommandResult.Sticky;
        }

        public bool GpsActive
        {
            get { return (locMgr != null); }
            set
            {
                // Viewmodel is reassigned on every set, whether turning on or off.
                MyLocation.Viewmodel = AllMyData.GpsOnlineLogs;

                if (value)
                {
                    if (locMgr == null)
                    {
                        if (!App.Settings.AllowLocation)
                        {
                            string s = AppResources.AllowLocationQuestion;
                            GpsListener owner = this;
                            // If the user answers yes, the handler re-enters this setter with
                            // true. Because AllowLocation is now set, that second pass takes the
                            // registration branch.
                            var act = new EventHandler<DialogClickEventArgs>((sender, ev) => { App.Settings.AllowLocation = true; GpsActive = true; });
                            HelperAndroid.MessageBoxIfYes(s, owner, act);
                        }
                        else
                        {
                            locMgr = GetSystemService(Context.LocationService) as LocationManager;
                            locationProvider = LocationManager.GpsProvider; // always
                            // When the provider is disabled, locMgr is reset to null, so GpsActive
                            // keeps reading false.
                            if (locMgr.IsProviderEnabled(locationProvider))
                            {
                                // Passing -1 forces registration even when the interval fields
                                // already hold the target values.
                                UpdateIntervall(-1);
                            }
                            else
                            {
                                HelperAndroid.MessageBox(locationProvider + " is not available. Does the device have gps-services enabled?");
                                locMgr = null;
                            }
                        }
                    }
                }
                else
                {
                    if (locMgr != null)
                    {
                        // The satellite listener is removed before locMgr is cleared, because
                        // RequestSatStatus does nothing once locMgr is null.
                        RequestSatStatus(false);
                        locMgr.RemoveUpdates(this);
                        locMgr = null;
                        MyLocation.Status = CurrentLocation.eStatus.Off;
                    }
                }
            }
        }

        /// <summary>
        /// Only speed == -1 re-registers after the first call. For example, once the fields hold
        /// 2000/10, a call with speed 30 leaves the registration unchanged.
        /// </summary>
        private void UpdateIntervall(float speed)
        {
            if (locMgr != null)
            {
                long t = 2000;
                float m = 10;
                if (speed == -1 || t != MIN_TIME_BW_UPDATES_MS || m != MIN_DISTANCE_CHANGE_FOR_UPDATES)
                {
                    MIN_TIME_BW_UPDATES_MS = t;
                    MIN_DISTANCE_CHANGE_FOR_UPDATES = m;
                    // Removing first keeps the listener from being registered twice.
                    locMgr.RemoveUpdates(this);
                    locMgr.RequestLocationUpdates(locationProvider, MIN_TIME_BW_UPDATES_MS, MIN_DISTANCE_CHANGE_FOR_UPDATES, this);
                }
            }
        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
            System.Diagnostics.Debugger.Log(1, tag, provider + " availability has changed to " + status.ToString());
            // Any other availability value leaves the status unchanged.
            switch (status)
            {
                case Availability.OutOfService:
                    MyLocation.Status = CurrentLocation.eStatus.Off;
                    break;
                case Availability.Available:
                    MyLocation.Status = CurrentLocation.eStatus.Valid;
                    break;
                case Availability.TemporarilyUnavailable:
                    MyLocation.Status = CurrentLocation.eStatus.Lost;
                    break;
                default:
                    break;
            }
        }

        Action<string> sat_action;
        public void RequestSatStatus(bool request, Action<string> sat_action = null)
        {
            // The callback is cleared first, so turning off, or calling while GPS is off, leaves
            // no stale callback. A new request replaces any earlier subscriber's callback.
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

        public void OnGpsStatusChanged([GeneratedEnum] GpsEvent e)
        {
            if (locMgr == null) return;
            if (e == GpsEvent.SatelliteStatus)
            {
                GpsStatus gpsStatus = locMgr.GetGpsStatus(null);
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Prn     Azim     Elev    Snr");
                foreach (GpsSatellite sat in gpsStatus.Satellites.ToEnumerable())
                {
                    // One '=' for each 6 units of SNR, truncated. For example, 37.5 gives 6 bars
                    // and 5 gives none.
                    int l = (int)(sat.Snr / 6);
                    string s = new string('=', l);
                    // The arguments are placed to match the header order Prn, Azim, Elev, Snr. For
                    // example, prn 7 prints as "07" and azimuth 45 as "045".
                    sb.AppendLine(String.Format("{0}      {2}        {1}       {3}", sat.Prn.ToString("00"), sat.Elevation.ToString("00"), sat.Azimuth.ToString("000"), s));
                }
                if (sat_action != null) sat_action(sb.ToString());
            }
        }
        Action<string> nmea_action;
        /// <summary>
        /// Unlike RequestSatStatus, the stored callback is not cleared up front. When locMgr is
        /// null, nothing changes.
        /// </summary>
        public void RequestNmea(bool request, Action<string> nmea_action = null)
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
        public void OnNmeaReceived(long timestamp, string nmea)
        {
            System.Diagnostics.Debugger.Log(1, "OnNmeaReceived", nmea);
            if (nmea_action != null) nmea_action(nmea);
        }

        public void SetMockLocation(LanraVia.Geo.Coordinate fakelocation)
        {
            // The mock fix gets the current UTC time. The next real fix with accuracy under 100 m
            // moves the status from Mock to Valid and replaces it.
            MyLocation.Status = CurrentLocation.eStatus.Mock;
            fakelocation.Datetime = DateTime.UtcNow;
            MyLocation.Location = fakelocation;
        }

        public void OnLocationChanged(Location location)
        {
            if (location == null)
            {
                Debugger.Log(1, tag, "OnLocationChanged location is NULL");
                return;
            }
            Debugger.Log(1, tag, "OnLocationChanged  " + location.Latitude.ToString() + " " + location.Longitude.ToString());

            // Only a fix with a reported accuracy under 100 m promotes the status to Valid. A 150
            // m fix is still stored, but the status is left as it was.
            if (MyLocation.Status != CurrentLocation.eStatus.Valid && location.HasAccuracy && location.Accuracy < 100) MyLocation.Status = CurrentLocation.eStatus.Valid;
            MyLocation.Location = AppConverters.AndroidLocation2XCoordinate(location);
        }

        public void OnProviderDisabled(string provider) // only results if the user disables the sensor
        {
            System.Diagnostics.Debugger.Log(1, tag, provider + " disabled by user");
        }
        public void OnProviderEnabled(string provider)
        {
            System.Diagnostics.Debugger.Log(1, tag, provider + " enabled by user");
        }

        /// <summary>
        /// Returning null makes the service start-only; no client can bind to it.
        /// </summary>
        public override Android.OS.IBinder OnBind(Intent intent) { return null; }
    }

}
