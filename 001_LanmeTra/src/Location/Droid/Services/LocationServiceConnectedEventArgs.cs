/*
 * A Binder that hands a bound client the GpsListenerAndroid8 instance it was built with, plus a
 * settable IsBound flag, and event args that carry an IBinder to connection listeners.
 */
using Android.OS;
using System;

namespace Location.Droid.Services
{

    public class LocationServiceBinder : Binder
    {
        protected LanmeTra.Gps.GpsListenerAndroid8 service;

        public LocationServiceBinder(LanmeTra.Gps.GpsListenerAndroid8 service) => this.service = service;

        public LanmeTra.Gps.GpsListenerAndroid8 Service { get => service; }
        public bool IsBound { get; set; }
    }

    public class ServiceConnectedEventArgs : EventArgs { public IBinder Binder { get; set; } }
}
