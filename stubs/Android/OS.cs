// Stand-in for Android (Mono.Android): Android.OS - bundles, the main looper and handlers,
// build info, device storage folders, processes.
using System;
using System.Collections.Generic;
using Android.StandIn;

namespace Android.OS
{
    public interface IParcelable : Android.Runtime.IJavaObject { }

    public interface IBinder : Android.Runtime.IJavaObject { }

    public class Binder : Java.Lang.Object, IBinder { }

    public sealed class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public Bundle() { }
        public Bundle(Bundle other) { if (other != null) foreach (var kv in other.Values) Values[kv.Key] = kv.Value; }

        public ICollection<string> KeySet() => Values.Keys;
        public bool ContainsKey(string key) => Values.ContainsKey(key);
        public bool IsEmpty => Values.Count == 0;
        public int Size() => Values.Count;
        public void Remove(string key) => Values.Remove(key);
        public object Get(string key) => Values.TryGetValue(key, out var v) ? v : null;

        public void PutString(string key, string value) => Values[key] = value;
        public void PutInt(string key, int value) => Values[key] = value;
        public void PutLong(string key, long value) => Values[key] = value;
        public void PutBoolean(string key, bool value) => Values[key] = value;
        public void PutFloat(string key, float value) => Values[key] = value;

        public string GetString(string key) => Get(key) as string;
        public string GetString(string key, string defaultValue) => Get(key) as string ?? defaultValue;
        public int GetInt(string key, int defaultValue = 0) => Get(key) is int v ? v : defaultValue;
        public long GetLong(string key, long defaultValue = 0) => Get(key) is long v ? v : defaultValue;
        public bool GetBoolean(string key, bool defaultValue = false) => Get(key) is bool v ? v : defaultValue;
        public float GetFloat(string key, float defaultValue = 0) => Get(key) is float v ? v : defaultValue;
    }

    public sealed class Looper : Java.Lang.Object
    {
        static readonly Looper _main = new Looper();
        public static Looper MainLooper => _main;
    }

    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        /// <summary>
        /// The looper is ignored: every handler posts to the device's single main loop, even a
        /// handler built for another thread's looper.
        /// </summary>
        public Handler(Looper looper) { }

        public Looper Looper => Looper.MainLooper;

        public bool Post(Action action) { Device.Loop.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis) { Device.Loop.Post(action, delayMillis); return true; }
        public bool Post(Java.Lang.IRunnable r) { Device.Loop.Post(r.Run); return true; }
        public bool PostDelayed(Java.Lang.IRunnable r, long delayMillis) { Device.Loop.Post(r.Run, delayMillis); return true; }
        public void RemoveCallbacks(Action action) => Device.Loop.RemoveCallbacks(action);
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19, Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29
    }

    public class Build : Java.Lang.Object
    {
        public static string Serial => "LANMETRA0001";
        public static string Device => "standin";

        public class VERSION
        {
            /// <summary>
            /// These are fixed values: the device always reports API level 26 and release 8.0.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.O;
            public static string Release => "8.0";
        }
    }

    public class Environment : Java.Lang.Object
    {
        public const string MediaMounted = "mounted";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(StandIn.Device.SdcardDir);
        /// <summary>
        /// Storage always reads as mounted.
        /// </summary>
        public static string ExternalStorageState => MediaMounted;
        public static Java.IO.File DataDirectory => new Java.IO.File(StandIn.Device.DataDir);
    }

    public class Process : Java.Lang.Object
    {
        public static int MyPid() => System.Environment.ProcessId;

        /// <summary>Killing our own process ends the app: every activity goes, as on a phone.</summary>
        public static void KillProcess(int pid)
        {
            if (pid != MyPid()) return;
            Android.App.ActivityManagerStandIn.KillApp();
        }
    }

    public class StatFs : Java.Lang.Object
    {
        readonly string _path;
        public StatFs(string path) { _path = path; }

        System.IO.DriveInfo Drive()
        {
            try { return new System.IO.DriveInfo(System.IO.Path.GetPathRoot(System.IO.Path.GetFullPath(_path))); }
            catch (ArgumentException) { return null; }
        }

        public long AvailableBytes => Drive()?.AvailableFreeSpace ?? 0;
        /// <summary>
        /// The block size is fixed at 4096 bytes, and a path that has no host drive reports zero
        /// free space.
        /// </summary>
        public int BlockSize => 4096;
        public int AvailableBlocks => (int)Math.Min(int.MaxValue, AvailableBytes / BlockSize);
    }

}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        public abstract string Scheme { get; }
        public abstract string Path { get; }
        public abstract string Host { get; }

        public static Uri Parse(string uriString) => new StringUri(uriString);
        public static Uri FromFile(Java.IO.File file) => new StringUri("file://" + file.AbsolutePath);

        sealed class StringUri : Uri
        {
            readonly string _s;
            public StringUri(string s) { _s = s ?? ""; }
            public override string ToString() => _s;
            public override string Scheme { get { int i = _s.IndexOf(':'); return i > 0 ? _s.Substring(0, i) : null; } }
            public override string Path => System.Uri.TryCreate(_s, UriKind.Absolute, out var u) ? System.Uri.UnescapeDataString(u.AbsolutePath) : _s;
            public override string Host => System.Uri.TryCreate(_s, UriKind.Absolute, out var u) ? u.Host : null;
        }
    }

    public enum ConnectivityType { Mobile = 0, Wifi = 1 }

    public class NetworkInfo : Java.Lang.Object
    {
        readonly ConnectivityType _type;
        internal NetworkInfo(ConnectivityType type) { _type = type; }
        public bool IsConnected => true;
        public ConnectivityType Type => _type;
        public virtual State GetState() => State.Connected;

        public sealed class State : Java.Lang.Object
        {
            readonly string _name;
            State(string name) { _name = name; }
            public static State Connected { get; } = new State("CONNECTED");
            public override string ToString() => _name;
        }
    }

    /// <summary>The stand-in phone is on Wi-Fi (its network is the host's).</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>
        /// This is always connected and always Wi-Fi; asking GetNetworkInfo for mobile gives null.
        /// </summary>
        public NetworkInfo ActiveNetworkInfo => new NetworkInfo(ConnectivityType.Wifi);
        public virtual NetworkInfo GetNetworkInfo(ConnectivityType networkType)
            => networkType == ConnectivityType.Wifi ? new NetworkInfo(ConnectivityType.Wifi) : null;
    }
}

namespace Android.Net.Wifi
{
    public class WifiInfo : Java.Lang.Object
    {
        // 127.0.0.1 in the little-endian int Android gives.
        public int IpAddress => 0x0100007f;
    }

    public class WifiManager : Java.Lang.Object
    {
        public WifiInfo ConnectionInfo => new WifiInfo();
    }
}
