// Stand-in for Android (Mono.Android): the device itself - main-thread loop, device folders,
// the app's resources, the activity stack and the event stream the host prints.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("AndroidHost")]

namespace Android.StandIn
{
    /// <summary>A map view the host can describe and touch (implemented by the OsmSharp MapView stand-in).</summary>
    public interface IHostMapView
    {
        /// <summary>Lines describing center, zoom, layers, markers and lines.</summary>
        string Describe();
        /// <summary>Tap the map at a geographic point; false if nothing could take the tap.</summary>
        bool Tap(double latitude, double longitude);
        /// <summary>Tap the marker with that label; false if there is none.</summary>
        bool TapMarker(string label);
    }

    /// <summary>The phone's single UI thread with its message queue.</summary>
    public sealed class MainLoop
    {
        sealed class Item { public long Due; public long Seq; public Action Action; }

        readonly object _lock = new object();
        readonly List<Item> _queue = new List<Item>();
        readonly Thread _thread;
        long _seq;
        bool _busy;
        readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();

        public MainLoop()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == _thread;
        public long Now => _clock.ElapsedMilliseconds;

        public void Post(Action action, long delayMillis = 0)
        {
            lock (_lock)
            {
                var item = new Item { Due = Now + Math.Max(0, delayMillis), Seq = _seq++, Action = action };
                int i = _queue.Count;
                while (i > 0 && (_queue[i - 1].Due > item.Due)) i--;
                _queue.Insert(i, item);
                Monitor.PulseAll(_lock);
            }
        }


        public void RemoveCallbacks(Action action)
        {
            lock (_lock) _queue.RemoveAll(i => i.Action == action);
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public void Invoke(Action action)
        {
            if (IsMainThread) { Run(action); return; }
            using var done = new ManualResetEventSlim();
            Post(() => { try { action(); } finally { done.Set(); } });
            done.Wait();
        }

        /// <summary>Waits until no work is due on the UI thread (future delayed posts stay queued).</summary>
        public void RunUntilIdle(int maxMillis = 30000)
        {
            if (IsMainThread) throw new InvalidOperationException("RunUntilIdle on the main thread");
            var end = Now + maxMillis;
            lock (_lock)
            {
                while (Now < end)
                {
                    bool due = _queue.Count > 0 && _queue[0].Due <= Now;
                    if (!due && !_busy) return;
                    Monitor.Wait(_lock, 10);
                }
            }
        }

        /// <summary>Lets the UI thread run for the given real time, then until idle.</summary>
        public void RunFor(int millis)
        {
            Thread.Sleep(Math.Max(0, millis));
            RunUntilIdle();
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainSynchronizationContext(this));
            while (true)
            {
                Item next = null;
                lock (_lock)
                {
                    while (next == null)
                    {
                        if (_queue.Count > 0 && _queue[0].Due <= Now)
                        {
                            next = _queue[0];
                            _queue.RemoveAt(0);
                            _busy = true;
                        }
                        else
                        {
                            int wait = _queue.Count > 0 ? (int)Math.Max(1, _queue[0].Due - Now) : 1000;
                            Monitor.Wait(_lock, wait);
                        }
                    }
                }
                Run(next.Action);
                lock (_lock) { _busy = false; Monitor.PulseAll(_lock); }
            }
        }

        static void Run(Action action)
        {
            // An exception from a posted action is reported and the loop goes on, where an
            // uncaught exception on Android's main thread ends the app.
            try { action(); }
            catch (Exception ex) { Device.ReportError(ex); }
        }
    }

    public sealed class MainSynchronizationContext : SynchronizationContext
    {
        readonly MainLoop _loop;
        public MainSynchronizationContext(MainLoop loop) { _loop = loop; }
        public override void Post(SendOrPostCallback d, object state) => _loop.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => _loop.Invoke(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
    }

    /// <summary>The app's generated Resource class read by reflection: names to ids and back.</summary>
    public sealed class ResourceMap
    {
        readonly Dictionary<string, Dictionary<string, int>> _byName = new Dictionary<string, Dictionary<string, int>>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Dictionary<int, string>> _byId = new Dictionary<string, Dictionary<int, string>>(StringComparer.OrdinalIgnoreCase);
        int _nextId = 0x7f7f0000;

        public void Load(Type resourceClass)
        {
            if (resourceClass == null) return;
            foreach (var nested in resourceClass.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
            {
                var kind = KindOf(nested.Name);
                foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (f.FieldType != typeof(int)) continue;
                    Add(kind, f.Name, (int)f.GetValue(null));
                }
            }
        }

        static string KindOf(string className)
        {
            switch (className)
            {
                case "Attribute": return "attr";
                case "Dimension": return "dimen";
                case "Animation": return "anim";
                default: return className.ToLowerInvariant();
            }
        }

        public void Add(string kind, string name, int id)
        {
            if (!_byName.TryGetValue(kind, out var n)) _byName[kind] = n = new Dictionary<string, int>(StringComparer.Ordinal);
            if (!_byId.TryGetValue(kind, out var i)) _byId[kind] = i = new Dictionary<int, string>();
            n[name] = id;
            if (!i.ContainsKey(id)) i[id] = name;
        }

        public int IdOf(string kind, string name)
        {
            if (_byName.TryGetValue(kind, out var n))
            {
                if (n.TryGetValue(name, out var id)) return id;
                // aapt turns '.' into '_' in field names
                if (n.TryGetValue(name.Replace('.', '_'), out id)) return id;
            }
            return 0;
        }

        /// <summary>The id for a view id name, made up when the Resource class has none.</summary>
        public int IdForViewName(string name)
        {
            var id = IdOf("id", name);
            if (id != 0) return id;
            lock (this)
            {
                id = IdOf("id", name);
                if (id != 0) return id;
                // An unknown view id name gets an id counted up from 0x7f7f0000 on first use,
                // where Android assigns every id at build time.
                id = _nextId++;
                Add("id", name, id);
                return id;
            }
        }

        public string NameOf(string kind, int id)
            => _byId.TryGetValue(kind, out var i) && i.TryGetValue(id, out var name) ? name : null;
    }

    /// <summary>The device: folders, the app's resources and assets, activity stack, events.</summary>
    public static class Device
    {
        static MainLoop _loop;
        static readonly object _eventLock = new object();

        public static MainLoop Loop
        {
            get
            {
                if (_loop == null) lock (_eventLock) if (_loop == null) _loop = new MainLoop();
                return _loop;
            }
        }

        /// <summary>Each printed event line (activity:, toast:, dialog:, speak:, intent:, error:).</summary>
        public static event Action<string> EventPrinted;

        public static void Emit(string line)
        {
            lock (_eventLock) EventPrinted?.Invoke(line);
        }

        public static void ReportError(Exception ex)
        {
            var inner = ex;
            while ((inner is TargetInvocationException || inner is AggregateException) && inner.InnerException != null) inner = inner.InnerException;
            Emit("error: " + inner.GetType().Name + ": " + inner.Message.Replace('\n', ' '));
            Console.Error.WriteLine(inner.ToString());
        }

        public static string Root => Path.GetFullPath(System.Environment.GetEnvironmentVariable("LANMETRA_DEVICE") is string s && s.Length > 0 ? s : "device");
        public static string DataDir => Ensure(Path.Combine(Root, "data"));
        public static string SdcardDir => Ensure(Path.Combine(Root, "sdcard"));
        public static string PackageName { get; set; } = "lanmetra.app";

        static string Ensure(string dir) { Directory.CreateDirectory(dir); return dir; }

        public static Assembly AppAssembly { get; private set; }
        public static ResourceMap Resources { get; } = new ResourceMap();
        public static string ResourcesDir { get; set; }
        public static string AssetsDir { get; set; }

        /// <summary>Binds the device to the app: its Resource class, Resources/ and Assets/ folders.</summary>
        public static void Install(Assembly app, Type launcher)
        {
            AppAssembly = app;
            var ns = launcher?.Namespace;
            Type res = null;
            if (ns != null) res = app.GetType(ns + ".Resource");
            if (res == null) res = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            Resources.Load(res);
            if (ns != null) PackageName = ns.ToLowerInvariant();

            ResourcesDir = FindFolder(app, "LANMETRA_RES", "AndroidResources", "Resources");
            AssetsDir = FindFolder(app, "LANMETRA_ASSETS", "AndroidAssets", "Assets");
        }

        static string FindFolder(Assembly app, string envVar, string metadataKey, string folderName)
        {
            var env = System.Environment.GetEnvironmentVariable(envVar);
            if (!string.IsNullOrEmpty(env)) return Path.GetFullPath(env);
            var baseDir = string.IsNullOrEmpty(app.Location) ? AppContext.BaseDirectory : Path.GetDirectoryName(app.Location);
            foreach (var a in app.GetCustomAttributes<AssemblyMetadataAttribute>())
                if (a.Key == metadataKey && !string.IsNullOrEmpty(a.Value))
                    return Path.GetFullPath(Path.Combine(baseDir, a.Value));
            return Path.Combine(baseDir, folderName);
        }

        /// <summary>Finds a file of Resources/ case-insensitively (layout names are mixed case).</summary>
        public static string FindResourceFile(string folder, string name, params string[] extensions)
        {
            if (ResourcesDir == null || !Directory.Exists(ResourcesDir)) return null;
            // Qualified folders are tried in order of name length, so a plain folder such as
            // layout wins over layout-land, where Android picks by the device's configuration.
            foreach (var dir in Directory.GetDirectories(ResourcesDir).OrderBy(d => d.Length))
            {
                var dn = Path.GetFileName(dir);
                if (!(dn == folder || dn.StartsWith(folder + "-"))) continue;
                foreach (var f in Directory.GetFiles(dir))
                {
                    var fn = Path.GetFileNameWithoutExtension(f);
                    if (fn.EndsWith(".9")) fn = fn.Substring(0, fn.Length - 2);
                    if (!string.Equals(fn, name, StringComparison.OrdinalIgnoreCase)) continue;
                    if (extensions.Length == 0 || extensions.Contains(Path.GetExtension(f).ToLowerInvariant())) return f;
                }
            }
            return null;
        }

        // ---- activity stack ----
        internal static readonly List<Android.App.Activity> Stack = new List<Android.App.Activity>();
        public static IReadOnlyList<Android.App.Activity> Activities => Stack;
        public static Android.App.Activity Current => Stack.Count > 0 ? Stack[Stack.Count - 1] : null;

        /// <summary>Starts an activity type as the launcher does (on the UI thread, queued).</summary>
        public static void Launch(Type activityType)
        {
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionMain);
            intent.AddCategory(Android.Content.Intent.CategoryLauncher);
            intent.ComponentType = activityType;
            Loop.Post(() => Android.App.ActivityManagerStandIn.Start(null, intent, -1, null));
        }

        // ---- open windows over the current activity ----
        public static Android.App.Dialog OpenDialog => Android.App.Dialog.Showing.LastOrDefault();
        public static Android.Widget.PopupMenu OpenPopup { get; internal set; }
        public static Android.Views.ActionMode OpenActionMode { get; internal set; }

        // ---- map views that registered themselves, in case they are not in a view tree ----
        static readonly List<WeakReference<IHostMapView>> _maps = new List<WeakReference<IHostMapView>>();
        public static IEnumerable<IHostMapView> RegisteredMapViews()
        {
            lock (_maps)
                foreach (var w in _maps.ToArray())
                    if (w.TryGetTarget(out var m)) yield return m;
        }
    }
}
