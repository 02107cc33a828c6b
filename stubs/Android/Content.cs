// Stand-in for Android (Mono.Android): Android.Content, .Content.PM and .Content.Res -
// contexts, intents, shared preferences persisted under the device's data folder, resources, assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.StandIn;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0, WorldReadable = 1, WorldWriteable = 2, Append = 0x8000 }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000, ClearTop = 0x04000000, SingleTop = 0x20000000, ReorderToFront = 0x00020000,
        NoHistory = 0x40000000, ClearTask = 0x00008000, GrantReadUriPermission = 1
    }

    [Flags]
    public enum Bind { AutoCreate = 1 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
        void Cancel();
        void Dismiss();
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public string PackageName { get; }
        public string ClassName { get; }
    }

    public interface IServiceConnection : Android.Runtime.IJavaObject
    {
        void OnServiceConnected(ComponentName name, Android.OS.IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string LocationService = "location";
        public const string ConnectivityService = "connectivity";
        public const string WifiService = "wifi";
        public const string NotificationService = "notification";
        public const string LayoutInflaterService = "layout_inflater";
        public const string InputMethodService = "input_method";
        public const string ActivityService = "activity";

        /// <summary>
        /// Permission is always granted in this stub, whereas Android reports the actual grant
        /// state and can return Denied.
        /// </summary>
        public virtual Android.Content.PM.Permission CheckSelfPermission(string permission) => Android.Content.PM.Permission.Granted;

        public virtual Java.IO.File GetExternalFilesDir(string type)
            => Dir(Path.Combine(Device.SdcardDir, "Android", "data", PackageName, "files", type ?? ""));
        /// <summary>
        /// Only one directory is returned here, while Android can also list directories on
        /// secondary storage.
        /// </summary>
        public virtual Java.IO.File[] GetExternalFilesDirs(string type) => new[] { GetExternalFilesDir(type) };

        static Java.IO.File Dir(string path) { Directory.CreateDirectory(path); return new Java.IO.File(path); }

        public virtual void SendBroadcast(Intent intent) => Android.App.ActivityManagerStandIn.Broadcast(intent);

        /// <summary>
        /// The mode argument is ignored in this stub, whereas Android checks it and rejects the
        /// world-readable and world-writeable modes on current releases.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferencesFile.Open(name);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public virtual void StartActivity(Intent intent) => Android.App.ActivityManagerStandIn.Start(this, intent, -1, null);

        public virtual ComponentName StartService(Intent service) => Android.App.ServiceManagerStandIn.Start(service);
        public virtual bool StopService(Intent service) => Android.App.ServiceManagerStandIn.Stop(service);
        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => Android.App.ServiceManagerStandIn.BindService(service, conn, flags);

        Android.Content.Res.Resources.Theme _theme;
        public virtual Android.Content.Res.Resources.Theme Theme => _theme ??= Resources.NewTheme();
        internal int ThemeResId;

        public virtual Java.Lang.Object GetSystemService(string name) => SystemServices.Get(name, this);

        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.StandInPackageManager();
        public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;
        public Android.Content.Res.AssetManager Assets => Android.Content.Res.AssetManager.Instance;
        public string PackageName => Device.PackageName;

        public string GetString(int resId) => Resources.GetString(resId);
    }

    internal static class SystemServices
    {
        static readonly Dictionary<string, Java.Lang.Object> _services = new Dictionary<string, Java.Lang.Object>();

        public static Java.Lang.Object Get(string name, Context context)
        {
            if (name == Context.LayoutInflaterService) return Android.Views.LayoutInflater.From(context);
            lock (_services)
            {
                if (_services.TryGetValue(name, out var s)) return s;
                switch (name)
                {
                    case Context.LocationService: s = Android.Locations.LocationManager.Instance; break;
                    case Context.ConnectivityService: s = new Android.Net.ConnectivityManager(); break;
                    case Context.WifiService: s = new Android.Net.Wifi.WifiManager(); break;
                    case Context.NotificationService: s = new Android.App.NotificationManager(); break;
                    case Context.InputMethodService: s = new Android.Views.InputMethods.InputMethodManager(); break;
                    case Context.ActivityService: s = new Android.App.ActivityManager(); break;
                    default: return null;
                }
                _services[name] = s;
                return s;
            }
        }
    }

    public class ContextWrapper : Context
    {
        Context _base;
        public ContextWrapper() { }
        public ContextWrapper(Context baseContext) { _base = baseContext; }
        /// <summary>
        /// This falls back to the wrapper itself when no base is attached, whereas Android returns
        /// null.
        /// </summary>
        public Context BaseContext => _base ?? this;
        internal void AttachBase(Context c) => _base = c;
    }

    public class Intent : Java.Lang.Object, Android.OS.IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";

        readonly Android.OS.Bundle _extras = new Android.OS.Bundle();
        readonly List<string> _categories = new List<string>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        /// <summary>
        /// The packageContext argument is ignored and only the type is kept, whereas Android
        /// records a ComponentName built from the context's package and the class.
        /// </summary>
        public Intent(Context packageContext, Type type) { ComponentType = type; }
        public Intent(Intent other)
        {
            Action = other.Action; Data = other.Data; Type = other.Type; Flags = other.Flags; ComponentType = other.ComponentType;
            foreach (var kv in other._extras.Values) _extras.Values[kv.Key] = kv.Value;
            _categories.AddRange(other._categories);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public ICollection<string> Categories => _categories;
        /// <summary>The class an explicit intent names.</summary>
        public Type ComponentType { get; set; }
        public Android.OS.Bundle Extras => _extras.IsEmpty ? null : _extras;

        public virtual Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public virtual Intent SetType(string type) { Type = type; return this; }
        public virtual Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public virtual Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public virtual Intent AddCategory(string category) { _categories.Add(category); return this; }

        public virtual Intent PutExtra(string name, string value) { _extras.Values[name] = value; return this; }
        public virtual Intent PutExtra(string name, int value) { _extras.Values[name] = value; return this; }
        public virtual Intent PutExtra(string name, long value) { _extras.Values[name] = value; return this; }
        public virtual Intent PutExtra(string name, bool value) { _extras.Values[name] = value; return this; }
        public virtual Intent PutExtra(string name, double value) { _extras.Values[name] = value; return this; }
        public virtual Intent PutExtra(string name, float value) { _extras.Values[name] = value; return this; }
        public virtual Intent PutExtra(string name, string[] value) { _extras.Values[name] = value; return this; }
        public virtual Intent PutExtra(string name, Android.OS.IParcelable value) { _extras.Values[name] = value; return this; }
        public virtual Intent PutExtra(string name, Android.OS.Bundle value) { _extras.Values[name] = value; return this; }
        public virtual Intent PutStringArrayListExtra(string name, IList<string> value) { _extras.Values[name] = value == null ? null : new List<string>(value); return this; }

        public virtual string GetStringExtra(string name) => _extras.Get(name) as string;
        public virtual bool GetBooleanExtra(string name, bool defaultValue) => _extras.Get(name) is bool v ? v : defaultValue;
        public virtual IList<string> GetStringArrayListExtra(string name) => _extras.Get(name) as IList<string>;
        public virtual Java.Lang.Object GetParcelableExtra(string name) => _extras.Get(name) as Java.Lang.Object;


        public override string ToString()
            => "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Data != null ? "dat=" + Data + " " : "") + (ComponentType != null ? "cmp=" + ComponentType.FullName + " " : "") + "}";
    }

    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor Edit();
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        bool GetBoolean(string key, bool defValue);
        float GetFloat(string key, float defValue);
        long GetLong(string key, long defValue);
        bool Contains(string key);
        IDictionary<string, object> All { get; }
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    /// <summary>Shared preferences kept in data/shared_prefs/NAME.xml, in Android's own file shape.</summary>
    internal sealed class SharedPreferencesFile : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferencesFile> _open = new Dictionary<string, SharedPreferencesFile>();
        readonly string _file;
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static SharedPreferencesFile Open(string name)
        {
            lock (_open)
            {
                // keyed by the file, so a new device folder (a fresh install) reads its own
                string key = Path.Combine(Device.DataDir, name);
                if (!_open.TryGetValue(key, out var p)) _open[key] = p = new SharedPreferencesFile(name);
                return p;
            }
        }

        SharedPreferencesFile(string name)
        {
            var dir = Path.Combine(Device.DataDir, "shared_prefs");
            Directory.CreateDirectory(dir);
            _file = Path.Combine(dir, name + ".xml");
            if (File.Exists(_file)) Load();
        }

        void Load()
        {
            var doc = XDocument.Load(_file);
            foreach (var e in doc.Root.Elements())
            {
                var key = (string)e.Attribute("name");
                if (key == null) continue;
                var v = (string)e.Attribute("value");
                switch (e.Name.LocalName)
                {
                    case "string": _values[key] = e.Value; break;
                    case "int": _values[key] = int.Parse(v, System.Globalization.CultureInfo.InvariantCulture); break;
                    case "long": _values[key] = long.Parse(v, System.Globalization.CultureInfo.InvariantCulture); break;
                    case "float": _values[key] = float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); break;
                    case "boolean": _values[key] = v == "true"; break;
                }
            }
        }

        internal bool Save(Dictionary<string, object> changes, bool clear)
        {
            lock (_values)
            {
                if (clear) _values.Clear();
                foreach (var kv in changes)
                    if (kv.Value == null) _values.Remove(kv.Key); else _values[kv.Key] = kv.Value;
                var root = new XElement("map");
                var inv = System.Globalization.CultureInfo.InvariantCulture;
                foreach (var kv in _values.OrderBy(k => k.Key, StringComparer.Ordinal))
                {
                    switch (kv.Value)
                    {
                        case string s: root.Add(new XElement("string", new XAttribute("name", kv.Key), s)); break;
                        case int i: root.Add(new XElement("int", new XAttribute("name", kv.Key), new XAttribute("value", i.ToString(inv)))); break;
                        case long l: root.Add(new XElement("long", new XAttribute("name", kv.Key), new XAttribute("value", l.ToString(inv)))); break;
                        case float f: root.Add(new XElement("float", new XAttribute("name", kv.Key), new XAttribute("value", f.ToString("R", inv)))); break;
                        case bool b: root.Add(new XElement("boolean", new XAttribute("name", kv.Key), new XAttribute("value", b ? "true" : "false"))); break;
                    }
                }
                using (var w = System.Xml.XmlWriter.Create(_file, new System.Xml.XmlWriterSettings { Encoding = new System.Text.UTF8Encoding(false), Indent = true }))
                    new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).Save(w);
                return true;
            }
        }

        object Get(string key) { lock (_values) return _values.TryGetValue(key, out var v) ? v : null; }

        public ISharedPreferencesEditor Edit() => new Editor(this);
        public string GetString(string key, string defValue) => Get(key) is string s ? s : defValue;
        public int GetInt(string key, int defValue) => Get(key) is int v ? v : defValue;
        public bool GetBoolean(string key, bool defValue) => Get(key) is bool v ? v : defValue;
        public float GetFloat(string key, float defValue) => Get(key) is float v ? v : defValue;
        public long GetLong(string key, long defValue) => Get(key) is long v ? v : defValue;
        public bool Contains(string key) => Get(key) != null;
        public IDictionary<string, object> All { get { lock (_values) return new Dictionary<string, object>(_values); } }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferencesFile _prefs;
            readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
            bool _clear;
            public Editor(SharedPreferencesFile prefs) { _prefs = prefs; }
            public ISharedPreferencesEditor PutString(string key, string value) { _changes[key] = value; return this; }
            public ISharedPreferencesEditor PutInt(string key, int value) { _changes[key] = value; return this; }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) { _changes[key] = value; return this; }
            public ISharedPreferencesEditor PutFloat(string key, float value) { _changes[key] = value; return this; }
            public ISharedPreferencesEditor PutLong(string key, long value) { _changes[key] = value; return this; }
            public ISharedPreferencesEditor Remove(string key) { _changes[key] = null; return this; }
            public ISharedPreferencesEditor Clear() { _clear = true; return this; }
            public bool Commit() { var ok = _prefs.Save(_changes, _clear); _changes.Clear(); _clear = false; return ok; }
            /// <summary>
            /// This stub writes synchronously through Commit, whereas Android's Apply updates
            /// memory at once and writes to disk in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}

namespace Android.Content.PM
{
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400, KeyboardHidden = 0x20, Keyboard = 0x10 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    [Flags] public enum PackageInfoFlags { MatchDefaultOnly = 0x10000, Activities = 1 }
    public enum Permission { Denied = -1, Granted = 0 }

    public class ResolveInfo : Java.Lang.Object
    {
        public string Name { get; internal set; }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName;
        public int VersionCode;
        public string PackageName;
    }

    public abstract class PackageManager : Java.Lang.Object
    {
        public abstract IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags);
        public abstract PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags);
    }

    /// <summary>The phone has a camera app, a browser, a mail app, and the app itself.</summary>
    internal sealed class StandInPackageManager : PackageManager
    {
        public override IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            var list = new List<ResolveInfo>();
            // Only the component type or the action is matched here. Data, type, categories and
            // flags are ignored, and at most one fixed entry is returned. Android resolves against
            // the intent filters of installed activities and can return several matches or none.
            if (intent.ComponentType != null) list.Add(new ResolveInfo { Name = intent.ComponentType.FullName });
            else if (intent.Action == Android.Provider.MediaStore.ActionImageCapture) list.Add(new ResolveInfo { Name = "camera" });
            else if (intent.Action == Intent.ActionView) list.Add(new ResolveInfo { Name = "browser" });
            else if (intent.Action == Intent.ActionSend) list.Add(new ResolveInfo { Name = "mail" });
            return list;
        }

        public override PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var v = Device.AppAssembly?.GetName().Version ?? new Version(1, 0);
            // The packageName argument is ignored and no NameNotFoundException is ever thrown,
            // whereas Android throws one for a package that is not installed. Version 2.3.5 gives
            // VersionName "2.3.5" and VersionCode 2·10000 + 3·100 + 5 = 20305.
            return new PackageInfo { PackageName = packageName, VersionName = v.ToString(3), VersionCode = v.Major * 10000 + v.Minor * 100 + Math.Max(0, v.Build) };
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
        public Configuration Configuration { get; } = new Configuration();

        public static Resources System => Instance;

        public virtual int GetIdentifier(string name, string defType, string defPackage)
        {
            if (name == null) return 0;
            // "package:type/entry" or "type/entry" forms
            int colon = name.IndexOf(':');
            if (colon >= 0) name = name.Substring(colon + 1);
            int slash = name.IndexOf('/');
            if (slash >= 0) { defType = name.Substring(0, slash); name = name.Substring(slash + 1); }
            // The defPackage argument is ignored here, whereas Android uses it to choose which
            // package's resources to search.
            return Device.Resources.IdOf(defType ?? "", name);
        }


        public virtual string GetString(int id)
        {
            var name = Device.Resources.NameOf("string", id) ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
            foreach (var file in ValuesFiles())
            {
                var doc = XDocument.Load(file);
                foreach (var e in doc.Root.Elements("string"))
                    if ((string)e.Attribute("name") == name) return e.Value;
            }
            // The only folder read is the unqualified values folder, so locale and other
            // qualifiers are ignored. When no file holds the string, its resource name is
            // returned. Android instead returns the compiled value for the current configuration.
            return name;
        }

        static IEnumerable<string> ValuesFiles()
        {
            var dir = Device.ResourcesDir == null ? null : Path.Combine(Device.ResourcesDir, "values");
            return dir != null && Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml") : Array.Empty<string>();
        }

        public Theme NewTheme() => new Theme();

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        public sealed class Theme : Java.Lang.Object
        {
            public int StyleResId { get; internal set; }

            public bool ResolveAttribute(int resid, Android.Util.TypedValue outValue, bool resolveRefs)
            {
                var attr = Device.Resources.NameOf("attr", resid);
                if (attr == null) return false;
                var style = Device.Resources.NameOf("style", StyleResId);
                var value = ThemeValues.Lookup(style, attr);
                if (value == null) return false;
                outValue.String = value;
                outValue.ResourceId = ThemeValues.ReferenceId(value);
                outValue.Data = outValue.ResourceId;
                return true;
            }
        }
    }

    /// <summary>Reads item values of styles in Resources/values/*.xml, following parents.</summary>
    internal static class ThemeValues
    {
        public static string Lookup(string style, string attr)
        {
            var dir = Device.ResourcesDir == null ? null : Path.Combine(Device.ResourcesDir, "values");
            if (style == null || dir == null || !Directory.Exists(dir)) return null;
            var styles = new Dictionary<string, XElement>();
            foreach (var f in Directory.GetFiles(dir, "*.xml"))
                foreach (var s in XDocument.Load(f).Root.Elements("style"))
                    styles[((string)s.Attribute("name")).Replace('.', '_')] = s;
            var name = style.Replace('.', '_');
            for (int depth = 0; depth < 20 && name != null && styles.TryGetValue(name, out var el); depth++)
            {
                foreach (var item in el.Elements("item"))
                {
                    var n = (string)item.Attribute("name");
                    if (n == attr || n == "attr/" + attr || n.EndsWith(":" + attr)) return item.Value.Trim();
                }
                var parent = (string)el.Attribute("parent");
                if (parent == null) { int dot = ((string)el.Attribute("name")).LastIndexOf('.'); parent = dot > 0 ? ((string)el.Attribute("name")).Substring(0, dot) : null; }
                else if (parent.StartsWith("@style/")) parent = parent.Substring(7);
                name = parent?.Replace('.', '_');
            }
            return null;
        }

        public static int ReferenceId(string value)
        {
            if (value == null || !value.StartsWith("@")) return 0;
            var v = value.TrimStart('@', '+');
            int slash = v.IndexOf('/');
            if (slash < 0) return 0;
            return Device.Resources.IdOf(v.Substring(0, slash), v.Substring(slash + 1));
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale => Java.Util.Locale.Default;
    }

    /// <summary>Files of the app's Assets folder.</summary>
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        string PathOf(string fileName) => Path.Combine(Device.AssetsDir ?? "Assets", fileName.TrimStart('/'));

        public Stream Open(string fileName)
        {
            var p = PathOf(fileName);
            if (!File.Exists(p)) throw new Java.IO.FileNotFoundException(fileName);
            return File.OpenRead(p);
        }

        public string[] List(string path)
        {
            var p = PathOf(path ?? "");
            if (!Directory.Exists(p)) return Array.Empty<string>();
            return Directory.GetFileSystemEntries(p).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }
    }
}

namespace Java.IO
{
    public class IOException : System.IO.IOException
    {
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public static Locale Default => new Locale();
        public string Language => System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
        /// <summary>
        /// Country is always empty in this stub, whereas Java gives the country of the default
        /// locale.
        /// </summary>
        public string Country => "";
    }
}
