// Stand-in for Android (Mono.Android): Android.Locations - the GPS receiver, fed with fixes by the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.OS;
using Android.StandIn;

namespace Android.Locations
{
    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }
    public enum GpsEvent { Started = 1, Stopped = 2, FirstFix = 3, SatelliteStatus = 4 }

    public interface ILocationListener : Android.Runtime.IJavaObject
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class Location : Java.Lang.Object
    {
        double _altitude; float _bearing, _speed, _accuracy;

        public Location(string provider) { Provider = provider; }
        public Location(Location l)
        {
            Provider = l.Provider; Time = l.Time; Latitude = l.Latitude; Longitude = l.Longitude;
            _altitude = l._altitude; HasAltitude = l.HasAltitude; _bearing = l._bearing; HasBearing = l.HasBearing;
            _speed = l._speed; HasSpeed = l.HasSpeed; _accuracy = l._accuracy; HasAccuracy = l.HasAccuracy;
        }

        public string Provider { get; set; }
        public long Time { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool HasAltitude { get; private set; }
        public bool HasBearing { get; private set; }
        public bool HasSpeed { get; private set; }
        public bool HasAccuracy { get; private set; }
        public double Altitude { get => _altitude; set { _altitude = value; HasAltitude = true; } }
        public float Bearing { get => _bearing; set { _bearing = value; HasBearing = true; } }
        public float Speed { get => _speed; set { _speed = value; HasSpeed = true; } }
        public float Accuracy { get => _accuracy; set { _accuracy = value; HasAccuracy = true; } }


    }

    public sealed class GpsSatellite : Java.Lang.Object
    {
        internal GpsSatellite(int prn, float snr, float elevation, float azimuth) { Prn = prn; Snr = snr; Elevation = elevation; Azimuth = azimuth; }
        public int Prn { get; }
        public float Snr { get; }
        public float Elevation { get; }
        public float Azimuth { get; }
    }

    public sealed class GpsStatus : Java.Lang.Object
    {
        internal List<GpsSatellite> Sats = new List<GpsSatellite>();
        internal GpsStatus() { }

        public SatelliteIterable Satellites => new SatelliteIterable(Sats.ToList());

        public sealed class SatelliteIterable : Java.Lang.Object, Java.Lang.IIterable
        {
            readonly List<GpsSatellite> _list;
            internal SatelliteIterable(List<GpsSatellite> list) { _list = list; }
            public IEnumerator GetEnumerator() => _list.GetEnumerator();
        }

        public interface IListener : Android.Runtime.IJavaObject
        {
            void OnGpsStatusChanged(GpsEvent e);
        }

        public interface INmeaListener : Android.Runtime.IJavaObject
        {
            void OnNmeaReceived(long timestamp, string nmea);
        }
    }

    /// <summary>The phone's location service; fixes come from the host's gps command.</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        public const string PassiveProvider = "passive";

        internal static readonly LocationManager Instance = new LocationManager();

        readonly List<ILocationListener> _listeners = new List<ILocationListener>();
        readonly List<GpsStatus.IListener> _statusListeners = new List<GpsStatus.IListener>();
        readonly List<GpsStatus.INmeaListener> _nmeaListeners = new List<GpsStatus.INmeaListener>();
        Location _last;
        readonly List<GpsSatellite> _sats = new List<GpsSatellite>();
        bool _fixed;

        /// <summary>
        /// Unlike Android, the three known providers always report enabled, whatever the device
        /// settings; any other name gives false.
        /// </summary>
        public virtual bool IsProviderEnabled(string provider) => provider == GpsProvider || provider == NetworkProvider || provider == PassiveProvider;

        /// <summary>
        /// Unlike Android, provider, minTime and minDistance are ignored: each fix goes to every
        /// registered listener, however soon after or near the last one.
        /// </summary>
        public virtual void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            lock (_listeners) if (!_listeners.Contains(listener)) _listeners.Add(listener);
        }

        /// <summary>
        /// Unlike Android, the looper is ignored; callbacks run on the thread that calls Deliver,
        /// which is the main loop for fixes from Gps.Fix.
        /// </summary>
        public virtual void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener, Looper looper)
            => RequestLocationUpdates(provider, minTime, minDistance, listener);

        public virtual void RemoveUpdates(ILocationListener listener) { lock (_listeners) _listeners.Remove(listener); }

        public virtual bool AddGpsStatusListener(GpsStatus.IListener listener)
        {
            lock (_listeners) if (!_statusListeners.Contains(listener)) _statusListeners.Add(listener);
            return true;
        }

        public virtual void RemoveGpsStatusListener(GpsStatus.IListener listener) { lock (_listeners) _statusListeners.Remove(listener); }

        public virtual bool AddNmeaListener(GpsStatus.INmeaListener listener)
        {
            lock (_listeners) if (!_nmeaListeners.Contains(listener)) _nmeaListeners.Add(listener);
            return true;
        }

        public virtual void RemoveNmeaListener(GpsStatus.INmeaListener listener) { lock (_listeners) _nmeaListeners.Remove(listener); }

        public virtual GpsStatus GetGpsStatus(GpsStatus status)
        {
            status ??= new GpsStatus();
            lock (_listeners) status.Sats = _sats.ToList();
            return status;
        }

        /// <summary>The app's process ended: its listeners go with it.</summary>
        internal void ForgetApp()
        {
            lock (_listeners) { _listeners.Clear(); _statusListeners.Clear(); _nmeaListeners.Clear(); }
        }

        /// <summary>A fix arrives from the receiver (called on the main thread).</summary>
        internal void Deliver(Location fix)
        {
            ILocationListener[] ls; GpsStatus.IListener[] ss; GpsStatus.INmeaListener[] ns;
            bool first;
            lock (_listeners)
            {
                _last = new Location(fix);
                first = !_fixed;
                _fixed = true;
                if (_sats.Count == 0)
                {
                    // a fixed sky of eight satellites, as a receiver in the open reports it
                    int[] prns = { 2, 5, 7, 9, 13, 16, 21, 27 };
                    for (int i = 0; i < prns.Length; i++)
                        _sats.Add(new GpsSatellite(prns[i], 25 + 3 * i, 15 + 8 * i, (45 * i) % 360));
                }
                ls = _listeners.ToArray(); ss = _statusListeners.ToArray(); ns = _nmeaListeners.ToArray();
            }
            // No Started or Stopped events are ever sent; FirstFix goes out only on the first fix
            // this LocationManager ever delivers, and SatelliteStatus goes out on every fix.
            foreach (var s in ss) { if (first) s.OnGpsStatusChanged(GpsEvent.FirstFix); s.OnGpsStatusChanged(GpsEvent.SatelliteStatus); }
            foreach (var n in ns) foreach (var sentence in Nmea(fix)) n.OnNmeaReceived(fix.Time, sentence);
            foreach (var l in ls) l.OnLocationChanged(new Location(fix));
        }

        static IEnumerable<string> Nmea(Location f)
        {
            var t = DateTimeOffset.FromUnixTimeMilliseconds(f.Time).UtcDateTime;
            var inv = CultureInfo.InvariantCulture;
            string Lat() { double a = Math.Abs(f.Latitude); int d = (int)a; return d.ToString("00") + ((a - d) * 60).ToString("00.0000", inv) + "," + (f.Latitude >= 0 ? "N" : "S"); }
            string Lon() { double a = Math.Abs(f.Longitude); int d = (int)a; return d.ToString("000") + ((a - d) * 60).ToString("00.0000", inv) + "," + (f.Longitude >= 0 ? "E" : "W"); }
            string Sum(string body) { int c = 0; foreach (var ch in body) c ^= ch; return "$" + body + "*" + c.ToString("X2"); }
            // The GGA sentence always reports fix quality 1, eight satellites and an HDOP of 0.9,
            // whatever the fix, where a real receiver reports measured values.
            yield return Sum("GPGGA," + t.ToString("HHmmss.ff", inv) + "," + Lat() + "," + Lon() + ",1,08,0.9," + f.Altitude.ToString("0.0", inv) + ",M,0.0,M,,");
            yield return Sum("GPRMC," + t.ToString("HHmmss.ff", inv) + ",A," + Lat() + "," + Lon() + "," + (f.Speed * 1.943844).ToString("0.0", inv) + "," + f.Bearing.ToString("0.0", inv) + "," + t.ToString("ddMMyy", inv) + ",,,A");
        }
    }
}

namespace Android.StandIn
{
    public static class Gps
    {
        /// <summary>A GPS fix arrives (speed in m/s, course in degrees); delivered on the main thread.</summary>
        public static void Fix(double latitude, double longitude, double? altitude = null, float? speed = null, float? course = null)
        {
            var l = new Android.Locations.Location(Android.Locations.LocationManager.GpsProvider)
            {
                Latitude = latitude, Longitude = longitude, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), Accuracy = 5
            };
            if (altitude.HasValue) l.Altitude = altitude.Value;
            if (speed.HasValue) l.Speed = speed.Value;
            if (course.HasValue) l.Bearing = course.Value;
            Device.Loop.Post(() => Android.Locations.LocationManager.Instance.Deliver(l));
        }
    }
}
