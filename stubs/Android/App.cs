// Stand-in for Android (Mono.Android): Android.App - activities with their lifecycle and back stack,
// services, framework fragments, dialogs, notifications and the attributes the app declares.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }
    [Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }
    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }
    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }
    public enum FragmentTransit { None = 0, FragmentOpen = 4097, FragmentClose = 8194, FragmentFade = 4099 }
    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool ExcludeFromRecents { get; set; }
        public bool NoHistory { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPathPattern { get; set; }
        public string DataMimeType { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
    }


    public class Application : ContextWrapper
    {
        internal static readonly Application Instance = new Application();
        public static Context Context => Instance;
        public virtual void OnCreate() { }
    }

    public abstract class ActionBar : Java.Lang.Object
    {
        public abstract void Hide();
        public abstract void Show();
        public abstract bool IsShowing { get; }
        public abstract void SetHomeButtonEnabled(bool enabled);
        public abstract void SetDisplayHomeAsUpEnabled(bool show);
        public abstract string Title { get; set; }
        internal bool HomeAsUp;
    }

    internal sealed class StandInActionBar : ActionBar
    {
        bool _showing = true;
        public override void Hide() => _showing = false;
        public override void Show() => _showing = true;
        public override bool IsShowing => _showing;
        /// <summary>
        /// The argument is ignored in this stub. On Android, this call turns the clickable home
        /// button in the action bar on or off.
        /// </summary>
        public override void SetHomeButtonEnabled(bool enabled) { }
        public override void SetDisplayHomeAsUpEnabled(bool show) => HomeAsUp = show;
        public override string Title { get; set; }
    }

    /// <summary>Lifecycle level shared by activities and fragments.</summary>
    internal enum Level { None = 0, Created = 1, ActivityCreated = 2, Started = 3, Resumed = 4 }

    /// <summary>What a fragment of either kind offers to the activity that hosts it.</summary>
    internal interface IHostedFragment
    {
        Level FragmentLevel { get; }
        void MoveTo(Level target);
        int ContainerId { get; set; }
        string FragmentTag { get; set; }
        bool IsDetached { get; set; }
        bool WantsMenu { get; }
        void CreateMenu(IMenu menu, MenuInflater inflater);
        void PrepareMenu(IMenu menu);
        bool ItemSelected(IMenuItem item);
        void DeliverResult(int requestCode, Result resultCode, Intent data);
        View FragmentView { get; }
    }

    public class Activity : ContextThemeWrapper
    {
        internal Level State;
        internal bool Stopped = true;
        internal readonly List<IHostedFragment> Fragments = new List<IHostedFragment>();
        internal readonly List<(int requestCode, Result result, Intent data, IHostedFragment target)> PendingResults = new List<(int, Result, Intent, IHostedFragment)>();
        internal Activity ResultTo;
        internal IHostedFragment ResultFragment;
        internal int ResultRequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal MenuImpl OptionsMenu;
        internal bool ProgressVisible;
        readonly DecorView _decor;
        string _title;

        public Activity()
        {
            _decor = new DecorView(this);
            Window = new StandInWindow(_decor);
            ActionBar = new StandInActionBar();
            AttachBase(Application.Instance);
        }

        public Intent Intent { get; set; }
        public Window Window { get; }
        /// <summary>
        /// Always non-null in this stub. On Android, ActionBar is null when the activity's theme
        /// has no action bar.
        /// </summary>
        public ActionBar ActionBar { get; }
        public Application Application => Application.Instance;
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; internal set; }
        public IWindowManager WindowManager { get; } = new StandInWindowManager();
        public virtual MenuInflater MenuInflater { get; } = new MenuInflater();
        public FragmentManager FragmentManager => _fm ??= new FragmentManager(this);
        FragmentManager _fm;
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public string Title
        {
            get => _title ??= DefaultTitle();
            set { _title = value; ActionBar.Title = value; }
        }

        string DefaultTitle()
        {
            var attr = (ActivityAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ActivityAttribute));
            // With no Label in the attribute, the title falls back to the label held in
            // ActivityManagerStandIn. On Android, the fallback is the application label declared
            // in the manifest.
            return attr?.Label ?? ActivityManagerStandIn.AppLabel;
        }

        public void SetTitle(int resId) => Title = Resources.GetString(resId);

        /// <summary>The root of the activity's window (host use).</summary>
        public View ContentRoot => _decor;

        public virtual void SetContentView(int layoutResID)
        {
            _decor.RemoveAllViews();
            LayoutInflater.From(this).Inflate(layoutResID, _decor, true);
        }

        public virtual void SetContentView(View view)
        {
            _decor.RemoveAllViews();
            _decor.AddView(view);
        }

        public virtual View FindViewById(int id) => _decor.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)_decor.FindViewById(id);

        public void RunOnUiThread(Action action)
        {
            if (Device.Loop.IsMainThread) action(); else Device.Loop.Post(action);
        }

        public virtual void Finish() => ActivityManagerStandIn.Finish(this);
        public void SetResult(Result resultCode) { ResultCode = resultCode; ResultData = null; }
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }

        public override void StartActivity(Intent intent) => ActivityManagerStandIn.Start(this, intent, -1, null);
        public virtual void StartActivityForResult(Intent intent, int requestCode) => ActivityManagerStandIn.Start(this, intent, requestCode, null);
        public virtual void StartActivityForResult(Type activityType, int requestCode) => StartActivityForResult(new Intent(this, activityType), requestCode);

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // Every permission is granted here, and the result comes back on the next loop turn
            // without a prompt. On Android, the user is asked and may deny. For example, two
            // permissions yield two Granted entries.
            var grants = permissions.Select(p => Android.Content.PM.Permission.Granted).ToArray();
            Device.Loop.Post(() => OnRequestPermissionsResult(requestCode, permissions, grants));
        }

        /// <summary>
        /// Returns true for any feature at any time in this stub. On Android, it returns false for
        /// an unsupported feature and fails once content has been added.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;
        public void SetProgressBarIndeterminateVisibility(bool visible) => ProgressVisible = visible;

        public virtual void InvalidateOptionsMenu() => OptionsMenu = null;


        // ---- lifecycle callbacks ----
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnAttachedToWindow() { }

        // ---- driven by the activity manager ----
        internal void PerformCreate()
        {
            // Always passes null. On Android, an activity recreated after its state was saved gets
            // the saved Bundle here.
            OnCreate(null);
            State = Level.ActivityCreated;
            SyncFragments();
        }

        internal void PerformRestart() { OnRestart(); }

        internal void PerformStart()
        {
            FragmentManagerCore.RunPending(this);
            OnStart();
            Stopped = false;
            State = Level.Started;
            SyncFragments();
        }

        internal void PerformResume()
        {
            foreach (var r in PendingResults.ToArray())
            {
                PendingResults.Remove(r);
                if (r.target != null) r.target.DeliverResult(r.requestCode, r.result, r.data);
                else OnActivityResult(r.requestCode, r.result, r.data);
            }
            OnResume();
            State = Level.Resumed;
            SyncFragments();
            OnPostResume();
            // The action bar builds the options menu once the activity is shown, as Android does.
            Device.Loop.Post(() => { if (!IsDestroyed) GetOptionsMenu(); });
        }

        internal void PerformPause()
        {
            State = Level.Started;
            SyncFragments();
            OnPause();
        }

        internal void PerformStop()
        {
            State = Level.ActivityCreated;
            SyncFragments();
            OnStop();
            Stopped = true;
        }

        internal void PerformDestroy()
        {
            State = Level.None;
            SyncFragments();
            OnDestroy();
            IsDestroyed = true;
            foreach (var d in Dialog.Showing.Where(d => d.OwnerActivity == this).ToArray()) d.Dismiss();
        }

        internal void PerformNewIntent(Intent intent) { Intent = intent; OnNewIntent(intent); }

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        internal void SyncFragments()
        {
            foreach (var f in Fragments.ToArray())
                f.MoveTo(f.IsDetached ? (State < Level.Created ? Level.None : Level.Created) : State);
        }

        /// <summary>The options menu as the action bar shows it (built on first use).</summary>
        internal MenuImpl GetOptionsMenu()
        {
            if (OptionsMenu != null) return OptionsMenu;
            var menu = new MenuImpl(this);
            if (ActionBar.HomeAsUp) menu.AddHome();
            bool show = OnCreateOptionsMenu(menu);
            foreach (var f in Fragments.Where(f => f.WantsMenu && f.FragmentLevel >= Level.ActivityCreated)) f.CreateMenu(menu, MenuInflater);
            OnPrepareOptionsMenu(menu);
            foreach (var f in Fragments.Where(f => f.WantsMenu && f.FragmentLevel >= Level.ActivityCreated)) f.PrepareMenu(menu);
            if (!show) menu.Clear();
            OptionsMenu = menu;
            return menu;
        }

        internal void SelectOptionsItem(IMenuItem item)
        {
            if (OnOptionsItemSelected(item)) return;
            foreach (var f in Fragments.Where(f => f.WantsMenu && f.FragmentLevel >= Level.ActivityCreated).ToArray())
                if (f.ItemSelected(item)) return;
        }
    }

    /// <summary>Starts, stacks and finishes activities; hands implicit intents to the outside world.</summary>
    public static class ActivityManagerStandIn
    {
        public static string AppLabel { get; set; } = "LanmeTra";

        static string NameOf(Activity a) => a.GetType().Name;

        public static void Start(Context from, Intent intent, int requestCode, object resultFragment)
        {
            var caller = from as Activity ?? (requestCode >= 0 ? Device.Current : null);
            var frag = resultFragment as IHostedFragment;
            if (intent.ComponentType == null || !typeof(Activity).IsAssignableFrom(intent.ComponentType))
            {
                Device.Loop.Post(() => Implicit(caller, intent, requestCode, frag));
                return;
            }
            Device.Loop.Post(() => Launch(caller, intent, requestCode, frag));
        }

        static ActivityAttribute AttrOf(Type t) => (ActivityAttribute)Attribute.GetCustomAttribute(t, typeof(ActivityAttribute));

        static void Launch(Activity caller, Intent intent, int requestCode, IHostedFragment frag)
        {
            var type = intent.ComponentType;
            var attr = AttrOf(type);
            var mode = attr?.LaunchMode ?? Android.Content.PM.LaunchMode.Multiple;
            var prev = Device.Current;

            var existing = Device.Stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            bool reuse = existing != null && (mode == Android.Content.PM.LaunchMode.SingleTask || mode == Android.Content.PM.LaunchMode.SingleInstance
                || (intent.Flags & (ActivityFlags.ReorderToFront | ActivityFlags.ClearTop)) != 0
                || (mode == Android.Content.PM.LaunchMode.SingleTop && existing == prev));
            if (reuse)
            {
                if (existing == prev)
                {
                    existing.PerformPause();
                    existing.PerformNewIntent(intent);
                    existing.PerformResume();
                    return;
                }
                if (prev != null && prev.State == Level.Resumed) prev.PerformPause();
                var above = Device.Stack.Skip(Device.Stack.IndexOf(existing) + 1).ToList();
                bool clear = mode == Android.Content.PM.LaunchMode.SingleTask || (intent.Flags & ActivityFlags.ClearTop) != 0;
                Device.Stack.Remove(existing);
                Device.Stack.Add(existing);
                if (mode != Android.Content.PM.LaunchMode.Multiple) existing.PerformNewIntent(intent);
                existing.PerformRestart();
                existing.PerformStart();
                existing.PerformResume();
                Device.Emit("activity: " + NameOf(existing));
                if (clear) foreach (var a in above) Destroy(a);
                else if (prev != null) LeaveBehind(prev);
                return;
            }

            if (prev != null && prev.State == Level.Resumed) prev.PerformPause();
            var act = (Activity)Activator.CreateInstance(type);
            act.Intent = intent;
            if (requestCode >= 0)
            {
                act.ResultTo = caller;
                act.ResultFragment = frag;
                act.ResultRequestCode = requestCode;
            }
            if (attr?.Theme != null)
                act.SetThemeFromName(attr.Theme);
            Device.Stack.Add(act);
            try
            {
                act.PerformCreate();
                if (!act.IsFinishing)
                {
                    act.PerformStart();
                    act.PerformResume();
                }
            }
            finally
            {
                if (!act.IsFinishing) Device.Emit("activity: " + NameOf(act));
                if (prev != null && prev != act) LeaveBehind(prev);
            }
        }

        /// <summary>The activity that was on top goes to the background (or away, if it keeps no history).</summary>
        static void LeaveBehind(Activity prev)
        {
            if (!Device.Stack.Contains(prev)) return;
            if (prev.State == Level.Resumed) prev.PerformPause();
            var attr = AttrOf(prev.GetType());
            if (attr?.NoHistory == true || prev.IsFinishing)
            {
                prev.IsFinishing = true;
                Destroy(prev);
            }
            else if (!prev.Stopped) prev.PerformStop();
        }

        static void Destroy(Activity a)
        {
            if (a.State == Level.Resumed) a.PerformPause();
            if (!a.Stopped) a.PerformStop();
            Device.Stack.Remove(a);
            if (!a.IsDestroyed) a.PerformDestroy();
        }

        public static void Finish(Activity act)
        {
            if (act.IsFinishing) return;
            act.IsFinishing = true;
            Device.Loop.Post(() => DoFinish(act));
        }

        static void DoFinish(Activity act)
        {
            if (!Device.Stack.Contains(act))
            {
                // finished during its own OnCreate, before it was shown
                if (!act.IsDestroyed && act.State != Level.None) Destroy(act);
                return;
            }
            bool wasTop = Device.Current == act;
            if (act.State == Level.Resumed) act.PerformPause();
            Device.Stack.Remove(act);
            if (act.ResultTo != null && act.ResultRequestCode >= 0 && Device.Stack.Contains(act.ResultTo))
                act.ResultTo.PendingResults.Add((act.ResultRequestCode, act.ResultCode, act.ResultData, act.ResultFragment));
            if (wasTop)
            {
                var top = Device.Current;
                if (top != null)
                {
                    if (top.Stopped) { top.PerformRestart(); top.PerformStart(); }
                    top.PerformResume();
                    Device.Emit("activity: " + NameOf(top));
                }
                else Device.Emit("activity: none");
            }
            if (!act.Stopped) act.PerformStop();
            if (!act.IsDestroyed) act.PerformDestroy();
        }

        /// <summary>Ends every activity and service, as when the process is killed.</summary>
        public static void KillApp()
        {
            Device.Loop.Post(() =>
            {
                foreach (var a in Device.Stack.ToArray().Reverse()) { a.IsFinishing = true; Destroy(a); }
                ServiceManagerStandIn.StopAll();
                Android.Locations.LocationManager.Instance.ForgetApp();
                Device.Emit("activity: none");
            });
        }

        /// <summary>An intent for another app: printed; the camera writes its placeholder photo.</summary>
        static void Implicit(Activity caller, Intent intent, int requestCode, IHostedFragment frag)
        {
            Device.Emit("intent: " + (intent.Action ?? "-") + " " + (intent.DataString ?? ExtraSummary(intent)));
            if (requestCode < 0 || caller == null) return;
            var result = Result.Canceled;
            // Only an image-capture request with an output Uri comes back Ok. Any other implicit
            // request for a result returns Canceled with null data. On Android, the other app's
            // own result and data are delivered.
            if (intent.Action == Android.Provider.MediaStore.ActionImageCapture)
            {
                var uri = intent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri;
                if (uri != null)
                {
                    Android.Graphics.Bitmap.WritePlaceholderPhoto(uri.Path);
                    result = Result.Ok;
                }
            }
            // the other app comes on top and goes away again
            bool resumed = caller.State == Level.Resumed;
            if (resumed) caller.PerformPause();
            caller.PendingResults.Add((requestCode, result, null, frag));
            if (resumed) caller.PerformResume();
        }

        static string ExtraSummary(Intent intent)
        {
            var e = intent.Extras;
            if (e == null) return "";
            return string.Join(" ", e.KeySet().Select(k => k + "=" + Format(e.Get(k))));
        }

        static string Format(object o) => o is string[] a ? string.Join(",", a) : o?.ToString();

        public static void Broadcast(Intent intent)
            => Device.Emit("intent: " + (intent.Action ?? "-") + " " + (intent.DataString ?? ExtraSummary(intent)));
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnRebind(Intent intent) { }
        public virtual void OnDestroy() { }
    }

    /// <summary>Creates, starts, binds and stops the app's services on the main thread.</summary>
    public static class ServiceManagerStandIn
    {
        sealed class Record
        {
            public Service Service;
            public bool Started;
            public IBinder Binder;
            public bool BinderMade;
            public bool Unbound;
            public readonly List<IServiceConnection> Connections = new List<IServiceConnection>();
        }

        static readonly Dictionary<Type, Record> _services = new Dictionary<Type, Record>();
        static int _startId;

        static ComponentName NameOf(Type t) => new ComponentName(Device.PackageName, t.FullName);

        static Record Create(Type t)
        {
            if (_services.TryGetValue(t, out var r)) return r;
            r = new Record { Service = (Service)Activator.CreateInstance(t) };
            _services[t] = r;
            r.Service.OnCreate();
            return r;
        }

        public static ComponentName Start(Intent intent)
        {
            var t = intent.ComponentType;
            if (t == null) return null;
            Device.Loop.Post(() =>
            {
                var r = Create(t);
                r.Started = true;
                r.Service.OnStartCommand(intent, 0, ++_startId);
            });
            return NameOf(t);
        }

        public static bool Stop(Intent intent)
        {
            var t = intent.ComponentType;
            if (t == null || !_services.ContainsKey(t)) return false;
            Device.Loop.Post(() =>
            {
                if (!_services.TryGetValue(t, out var r)) return;
                r.Started = false;
                if (r.Connections.Count == 0) DestroyRecord(t, r);
            });
            return true;
        }

        internal static void StopInstance(Service s)
        {
            var t = s.GetType();
            Device.Loop.Post(() =>
            {
                if (_services.TryGetValue(t, out var r) && r.Service == s)
                {
                    r.Started = false;
                    if (r.Connections.Count == 0) DestroyRecord(t, r);
                }
            });
        }

        public static bool BindService(Intent intent, IServiceConnection conn, Bind flags)
        {
            var t = intent.ComponentType;
            if (t == null) return false;
            Device.Loop.Post(() =>
            {
                if (!_services.TryGetValue(t, out var r))
                {
                    // Without AutoCreate and no running service, the connection is dropped and
                    // never called later, yet BindService has already returned true. On Android,
                    // the binding is kept and connects once the service is started.
                    if ((flags & Bind.AutoCreate) == 0) return;
                    r = Create(t);
                }
                if (!r.BinderMade) { r.Binder = r.Service.OnBind(intent); r.BinderMade = true; }
                else if (r.Unbound) { r.Service.OnRebind(intent); r.Unbound = false; }
                r.Connections.Add(conn);
                conn.OnServiceConnected(NameOf(t), r.Binder);
            });
            return true;
        }


        static void DestroyRecord(Type t, Record r)
        {
            _services.Remove(t);
            r.Service.OnDestroy();
        }

        internal static void StopAll()
        {
            foreach (var kv in _services.ToArray()) DestroyRecord(kv.Key, kv.Value);
        }
    }

    // ---- framework fragments ----

    public class Fragment : Java.Lang.Object, IHostedFragment
    {
        Activity _activity;
        Level _level;
        View _view;
        ViewGroup _container;

        public Activity Activity => _activity;
        public View View => _view;
        public bool RetainInstance { get; set; }
        public bool HasOptionsMenu { get; private set; }
        public void SetHasOptionsMenu(bool hasMenu) { HasOptionsMenu = hasMenu; _activity?.InvalidateOptionsMenu(); }
        public string Tag => ((IHostedFragment)this).FragmentTag;
        public bool IsAdded => _activity != null;
        public bool IsVisible => _view != null && _level >= Level.Started;
        public Context Context => _activity;
        public FragmentManager FragmentManager => _activity?.FragmentManager;
        public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;
        public Bundle Arguments { get; set; }

        public virtual void OnAttach(Activity activity) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual void OnPrepareOptionsMenu(IMenu menu) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public void StartActivity(Intent intent) => ActivityManagerStandIn.Start(_activity, intent, -1, null);
        public void StartActivityForResult(Intent intent, int requestCode) => ActivityManagerStandIn.Start(_activity, intent, requestCode, this);

        internal void AttachTo(Activity a) => _activity = a;

        Level IHostedFragment.FragmentLevel => _level;
        int IHostedFragment.ContainerId { get; set; }
        string IHostedFragment.FragmentTag { get; set; }
        bool IHostedFragment.IsDetached { get; set; }
        bool IHostedFragment.WantsMenu => HasOptionsMenu;
        View IHostedFragment.FragmentView => _view;
        void IHostedFragment.CreateMenu(IMenu menu, MenuInflater inflater) => OnCreateOptionsMenu(menu, inflater);
        void IHostedFragment.PrepareMenu(IMenu menu) => OnPrepareOptionsMenu(menu);
        bool IHostedFragment.ItemSelected(IMenuItem item) => OnOptionsItemSelected(item);
        void IHostedFragment.DeliverResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        void IHostedFragment.MoveTo(Level target)
        {
            while (_level < target)
            {
                switch (_level)
                {
                    case Level.None: OnAttach(_activity); OnCreate(null); break;
                    case Level.Created:
                        _container = FragmentManagerCore.Container(_activity, ((IHostedFragment)this).ContainerId);
                        _view = OnCreateView(LayoutInflater.From(_activity), _container, null);
                        if (_view != null && _container != null) _container.AddView(_view);
                        if (_view != null) OnViewCreated(_view, null);
                        OnActivityCreated(null);
                        break;
                    case Level.ActivityCreated: OnStart(); break;
                    case Level.Started: OnResume(); break;
                }
                _level++;
            }
            while (_level > target)
            {
                switch (_level)
                {
                    case Level.Resumed: OnPause(); break;
                    case Level.Started: OnStop(); break;
                    case Level.ActivityCreated:
                        OnDestroyView();
                        if (_view != null && _view.Parent is ViewGroup g) g.RemoveView(_view);
                        _view = null;
                        break;
                    case Level.Created: OnDestroy(); OnDetach(); break;
                }
                _level--;
            }
        }
    }

    /// <summary>Common work of both fragment managers.</summary>
    internal static class FragmentManagerCore
    {
        static readonly Dictionary<Activity, List<Action>> _pending = new Dictionary<Activity, List<Action>>();

        public static ViewGroup Container(Activity a, int id) => id == 0 || a == null ? null : a.FindViewById(id) as ViewGroup;

        public static void Enqueue(Activity a, Action op)
        {
            if (!_pending.TryGetValue(a, out var list)) _pending[a] = list = new List<Action>();
            list.Add(op);
            Device.Loop.Post(() => RunPending(a));
        }

        public static void RunPending(Activity a)
        {
            if (!_pending.TryGetValue(a, out var list)) return;
            _pending.Remove(a);
            foreach (var op in list) op();
        }

        public static void Add(Activity a, IHostedFragment f, int containerId, string tag)
        {
            f.ContainerId = containerId;
            if (tag != null) f.FragmentTag = tag;
            f.IsDetached = false;
            if (!a.Fragments.Contains(f)) a.Fragments.Add(f);
            f.MoveTo(a.IsDestroyed ? Level.None : a.State);
            if (f.WantsMenu) a.InvalidateOptionsMenu();
        }

        public static void Remove(Activity a, IHostedFragment f)
        {
            f.MoveTo(Level.None);
            a.Fragments.Remove(f);
            if (f.WantsMenu) a.InvalidateOptionsMenu();
        }

        public static void Detach(Activity a, IHostedFragment f)
        {
            f.IsDetached = true;
            f.MoveTo(f.FragmentLevel > Level.Created ? Level.Created : f.FragmentLevel);
            if (f.WantsMenu) a.InvalidateOptionsMenu();
        }

        public static void Attach(Activity a, IHostedFragment f)
        {
            f.IsDetached = false;
            f.MoveTo(a.State);
            if (f.WantsMenu) a.InvalidateOptionsMenu();
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly Activity _activity;
        internal FragmentManager(Activity activity) { _activity = activity; }

        public virtual Fragment FindFragmentByTag(string tag)
            => _activity.Fragments.OfType<Fragment>().LastOrDefault(f => ((IHostedFragment)f).FragmentTag == tag);
        public virtual Fragment FindFragmentById(int id)
            => _activity.Fragments.OfType<Fragment>().LastOrDefault(f => ((IHostedFragment)f).ContainerId == id);
        public virtual FragmentTransaction BeginTransaction() => new FragmentTransaction(_activity);
        /// <summary>
        /// Returns true even when nothing was pending. On Android, it returns true only if there
        /// were pending transactions to run.
        /// </summary>
        public virtual bool ExecutePendingTransactions() { FragmentManagerCore.RunPending(_activity); return true; }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly Activity _activity;
        readonly List<Action> _ops = new List<Action>();
        internal FragmentTransaction(Activity activity) { _activity = activity; }

        public virtual FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            _ops.Add(() => { fragment.AttachTo(_activity); FragmentManagerCore.Add(_activity, fragment, containerViewId, tag); });
            return this;
        }
        public virtual FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);

        public virtual FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            _ops.Add(() =>
            {
                foreach (var f in _activity.Fragments.Where(f => f.ContainerId == containerViewId && f != (IHostedFragment)fragment).ToArray())
                    FragmentManagerCore.Remove(_activity, f);
                fragment.AttachTo(_activity);
                FragmentManagerCore.Add(_activity, fragment, containerViewId, tag);
            });
            return this;
        }
        public virtual FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);
        public virtual FragmentTransaction Remove(Fragment fragment) { _ops.Add(() => FragmentManagerCore.Remove(_activity, fragment)); return this; }
        /// <summary>
        /// The transition is ignored in this stub, so fragments change without animation. On
        /// Android, the given transit is played.
        /// </summary>
        public virtual FragmentTransaction SetTransition(FragmentTransit transit) => this;
        /// <summary>
        /// Nothing is recorded in this stub, so no committed transaction can be popped. On Android,
        /// the transaction goes on the back stack, and the back button reverses it before finishing
        /// the activity.
        /// </summary>
        public virtual FragmentTransaction AddToBackStack(string name) => this;

        public virtual int Commit()
        {
            var ops = _ops.ToArray();
            FragmentManagerCore.Enqueue(_activity, () => { foreach (var op in ops) op(); });
            // Always returns 0. On Android, Commit returns the back stack entry id after
            // AddToBackStack, and a negative number otherwise.
            return 0;
        }
        public virtual int CommitAllowingStateLoss() => Commit();
    }

    // ---- dialogs ----

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal static readonly List<Dialog> Showing = new List<Dialog>();
        internal readonly Context OwnerContext;
        View _content;
        internal string TitleText;

        public Dialog(Context context) { OwnerContext = context; }

        internal Activity OwnerActivity => OwnerContext as Activity;
        public bool IsShowing => Showing.Contains(this);
        public bool Cancelable { get; private set; } = true;
        public Context Context => OwnerContext;
        public Window Window { get; } = new StandInWindow(null);

        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public event EventHandler ShowEvent;

        public void SetTitle(string title) => TitleText = title;
        public virtual void SetCancelable(bool flag) => Cancelable = flag;
        public virtual void SetContentView(View view) => _content = view;
        public virtual void SetContentView(int layoutResID) => _content = LayoutInflater.From(OwnerContext).Inflate(layoutResID, null, false);
        public T FindViewById<T>(int id) where T : View => (T)ContentView?.FindViewById(id);
        public View FindViewById(int id) => ContentView?.FindViewById(id);
        internal virtual View ContentView => _content;

        public virtual void Show()
        {
            if (IsShowing) return;
            OnCreateDialog();
            Showing.Add(this);
            Device.Emit("dialog: " + Describe());
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        internal virtual void OnCreateDialog() { }

        public virtual void Dismiss()
        {
            if (!Showing.Remove(this)) return;
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Cancel()
        {
            if (!IsShowing) return;
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        public virtual void Hide() => Showing.Remove(this);

        /// <summary>One-line description (host use).</summary>
        public virtual string Describe() => (TitleText ?? "") + (_content != null ? " [view]" : "");
    }

    public class AlertDialog : Dialog
    {
        internal string Message;
        internal string[] Items;
        internal int CheckedItem = -1;
        internal bool SingleChoice;
        internal EventHandler<DialogClickEventArgs> ItemsHandler;
        internal readonly Dictionary<DialogButtonType, (string text, EventHandler<DialogClickEventArgs> handler)> ButtonDefs = new Dictionary<DialogButtonType, (string, EventHandler<DialogClickEventArgs>)>();
        readonly Dictionary<DialogButtonType, Android.Widget.Button> _buttons = new Dictionary<DialogButtonType, Android.Widget.Button>();
        internal View CustomView;

        protected AlertDialog(Context context) : base(context) { }
        internal static AlertDialog Make(Context context) => new AlertDialog(context);

        internal override View ContentView => CustomView;

        public void SetMessage(string message) => Message = message;
        public void SetView(View view) => CustomView = view;


        internal override void OnCreateDialog() { foreach (var t in ButtonDefs.Keys) GetButton((int)t); }

        public Android.Widget.Button GetButton(int whichButton)
        {
            var type = (DialogButtonType)whichButton;
            if (!ButtonDefs.TryGetValue(type, out var def)) return null;
            if (!_buttons.TryGetValue(type, out var b))
            {
                b = new Android.Widget.Button(OwnerContext) { Text = def.text };
                b.Click += (s, e) => Press(type);
                _buttons[type] = b;
            }
            return b;
        }

        public Android.Widget.Button GetButton(DialogButtonType whichButton) => GetButton((int)whichButton);

        internal void Press(DialogButtonType type)
        {
            if (!ButtonDefs.TryGetValue(type, out var def)) return;
            def.handler?.Invoke(this, new DialogClickEventArgs((int)type));
            Dismiss();
        }

        /// <summary>Presses the button with that text (host use); false if none or disabled.</summary>
        public bool PressButton(string text)
        {
            foreach (var kv in ButtonDefs)
            {
                if (!string.Equals(kv.Value.text, text, StringComparison.OrdinalIgnoreCase)) continue;
                var b = GetButton((int)kv.Key);
                if (b != null && !b.Enabled) return false;
                Press(kv.Key);
                return true;
            }
            return false;
        }

        /// <summary>Chooses a list item by text (host use).</summary>
        public bool ChooseItem(string text)
        {
            if (Items == null) return false;
            int i = Array.FindIndex(Items, s => string.Equals(s, text, StringComparison.OrdinalIgnoreCase));
            if (i < 0) return false;
            if (SingleChoice) CheckedItem = i;
            ItemsHandler?.Invoke(this, new DialogClickEventArgs(i));
            if (!SingleChoice) Dismiss();
            return true;
        }

        public override string Describe()
        {
            var parts = new List<string>();
            if (!string.IsNullOrEmpty(TitleText)) parts.Add(TitleText);
            if (!string.IsNullOrEmpty(Message)) parts.Add(Message.Replace("\n", " / "));
            var s = string.Join(" | ", parts);
            if (Items != null) s += " {" + string.Join(" | ", Items.Select((t, i) => i == CheckedItem ? "*" + t : t)) + "}";
            if (CustomView != null) s += " [view]";
            foreach (var t in new[] { DialogButtonType.Positive, DialogButtonType.Neutral, DialogButtonType.Negative })
                if (ButtonDefs.TryGetValue(t, out var d)) s += " [" + d.text + "]";
            return s.Trim();
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context _context;
            string _title, _message;
            View _view;
            string[] _items;
            int _checked = -1;
            bool _single;
            bool _cancelable = true;
            EventHandler<DialogClickEventArgs> _itemsHandler;
            readonly Dictionary<DialogButtonType, (string, EventHandler<DialogClickEventArgs>)> _buttons = new Dictionary<DialogButtonType, (string, EventHandler<DialogClickEventArgs>)>();

            public Builder(Context context) { _context = context; }
            /// <summary>
            /// The theme resource is ignored in this stub. On Android, the dialog is built with
            /// that theme.
            /// </summary>
            public Builder(Context context, int themeResId) { _context = context; }

            public Context Context => _context;
            public virtual Builder SetTitle(string title) { _title = title; return this; }
            public virtual Builder SetTitle(int titleId) { _title = _context.Resources.GetString(titleId); return this; }
            public virtual Builder SetMessage(string message) { _message = message; return this; }
            /// <summary>
            /// The icon is ignored in this stub. On Android, it is shown in the dialog's title
            /// area.
            /// </summary>
            public virtual Builder SetIcon(int iconId) => this;
            public virtual Builder SetView(View view) { _view = view; return this; }
            public virtual Builder SetView(int layoutResId) { _view = LayoutInflater.From(_context).Inflate(layoutResId, null, false); return this; }
            public virtual Builder SetCancelable(bool cancelable) { _cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _buttons[DialogButtonType.Positive] = (text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _buttons[DialogButtonType.Negative] = (text, handler); return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { _items = items; _itemsHandler = handler; _single = false; return this; }

            public virtual AlertDialog Create()
            {
                var d = Make(_context);
                d.TitleText = _title;
                d.Message = _message;
                d.CustomView = _view;
                d.Items = _items;
                d.CheckedItem = _checked;
                d.SingleChoice = _single;
                d.ItemsHandler = _itemsHandler;
                d.SetCancelable(_cancelable);
                foreach (var kv in _buttons) d.ButtonDefs[kv.Key] = kv.Value;
                return d;
            }

            public virtual AlertDialog Show()
            {
                var d = Create();
                d.Show();
                return d;
            }
        }
    }

    // ---- notifications ----

    public class Notification : Java.Lang.Object
    {
        internal string Title, Text;
        internal bool Ongoing;
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();
        internal readonly Dictionary<int, Notification> Posted = new Dictionary<int, Notification>();
        public void Cancel(int id) => Posted.Remove(id);
    }

    public class ActivityManager : Java.Lang.Object
    {
        /// <summary>Memory as the host process sees it.</summary>
        public void GetMemoryInfo(MemoryInfo outInfo)
        {
            var gc = GC.GetGCMemoryInfo();
            outInfo.TotalMem = gc.TotalAvailableMemoryBytes;
            outInfo.AvailMem = Math.Max(0, gc.TotalAvailableMemoryBytes - gc.MemoryLoadBytes);
            // In this stub, Threshold is one tenth of the total the host's garbage collector
            // reports. For example, 8 GB total gives 0.8 GB, and LowMemory is set below that. On
            // Android, the system reports its own low-memory level.
            outInfo.Threshold = outInfo.TotalMem / 10;
            outInfo.LowMemory = outInfo.AvailMem < outInfo.Threshold;
        }

        public class MemoryInfo : Java.Lang.Object
        {
            public long AvailMem;
            public long TotalMem;
            public long Threshold;
            public bool LowMemory;
        }
    }

}
