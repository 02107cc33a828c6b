// Stand-in for Android (Mono.Android): Android.Support.V4 - support fragments, FragmentActivity,
// the pager with its fragment adapter, NotificationCompat.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    /// <summary>
    /// Lifecycle callbacks always receive a null savedInstanceState in this stub, unlike Android,
    /// which passes the saved Bundle when a fragment is recreated.
    /// </summary>
    public class Fragment : Java.Lang.Object, IHostedFragment
    {
        FragmentActivity _activity;
        Level _level;
        View _view;
        ViewGroup _container;
        internal ViewGroup PagerContainer;
        bool _menuVisible = true;

        public Fragment() { }

        public FragmentActivity Activity => _activity;
        public View View => _view;
        public Context Context => _activity;
        public bool RetainInstance { get; set; }
        public bool HasOptionsMenu { get; private set; }
        public bool UserVisibleHint { get; set; } = true;
        public string Tag => ((IHostedFragment)this).FragmentTag;
        public bool IsAdded => _activity != null && _activity.Fragments.Contains(this);
        public bool IsDetached => ((IHostedFragment)this).IsDetached;
        public bool IsVisible => IsAdded && _view != null && _view.IsShown;
        public Bundle Arguments { get; set; }
        public FragmentManager FragmentManager => _activity?.SupportFragmentManager;
        /// <summary>
        /// This stub returns a shared Resources instance even when the fragment is not attached,
        /// unlike Android, which throws IllegalStateException in that case.
        /// </summary>
        public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;
        public string GetString(int resId) => Resources.GetString(resId);

        public void SetHasOptionsMenu(bool hasMenu)
        {
            if (HasOptionsMenu == hasMenu) return;
            HasOptionsMenu = hasMenu;
            if (IsAdded) _activity.InvalidateOptionsMenu();
        }

        public virtual void SetMenuVisibility(bool menuVisible)
        {
            if (_menuVisible == menuVisible) return;
            _menuVisible = menuVisible;
            if (HasOptionsMenu && IsAdded) _activity.InvalidateOptionsMenu();
        }

        public virtual void OnAttach(Context context) { }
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
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) => OnActivityResult(requestCode, (Result)resultCode, data);
        public virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void StartActivity(Intent intent) => ActivityManagerStandIn.Start(_activity, intent, -1, null);
        public virtual void StartActivityForResult(Intent intent, int requestCode) => ActivityManagerStandIn.Start(_activity, intent, requestCode, this);

        internal void AttachTo(FragmentActivity a) => _activity = a;

        Level IHostedFragment.FragmentLevel => _level;
        int IHostedFragment.ContainerId { get; set; }
        string IHostedFragment.FragmentTag { get; set; }
        bool IHostedFragment.IsDetached { get; set; }
        bool IHostedFragment.WantsMenu => HasOptionsMenu && _menuVisible;
        View IHostedFragment.FragmentView => _view;
        void IHostedFragment.CreateMenu(IMenu menu, MenuInflater inflater) => OnCreateOptionsMenu(menu, inflater);
        void IHostedFragment.PrepareMenu(IMenu menu) => OnPrepareOptionsMenu(menu);
        bool IHostedFragment.ItemSelected(IMenuItem item) => OnOptionsItemSelected(item);
        void IHostedFragment.DeliverResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, (int)resultCode, data);

        void IHostedFragment.MoveTo(Level target)
        {
            while (_level < target)
            {
                switch (_level)
                {
                    case Level.None: OnAttach(_activity); OnCreate(null); break;
                    case Level.Created:
                        _container = PagerContainer ?? FragmentManagerCore.Container(_activity, ((IHostedFragment)this).ContainerId);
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

    public class FragmentActivity : Android.App.Activity
    {
        FragmentManager _sfm;
        public FragmentManager SupportFragmentManager => _sfm ??= Android.Support.V4.App.FragmentManager.Create(this);
    }

    public abstract class FragmentManager : Java.Lang.Object
    {
        public abstract Fragment FindFragmentByTag(string tag);
        public abstract Fragment FindFragmentById(int id);
        public abstract FragmentTransaction BeginTransaction();
        public abstract bool ExecutePendingTransactions();
        public abstract IList<Fragment> Fragments { get; }

        internal static FragmentManager Create(FragmentActivity a) => new Impl(a);
        internal FragmentManager() { }

        sealed class Impl : FragmentManager
        {
            readonly FragmentActivity _a;
            public Impl(FragmentActivity a) { _a = a; }
            public override Fragment FindFragmentByTag(string tag) => _a.Fragments.OfType<Fragment>().LastOrDefault(f => ((IHostedFragment)f).FragmentTag == tag);
            public override Fragment FindFragmentById(int id) => _a.Fragments.OfType<Fragment>().LastOrDefault(f => ((IHostedFragment)f).ContainerId == id);
            public override FragmentTransaction BeginTransaction() => new FragmentTransaction(_a);
            /// <summary>
            /// This stub always returns true, unlike Android, which returns true only when there
            /// were pending transactions to run.
            /// </summary>
            public override bool ExecutePendingTransactions() { FragmentManagerCore.RunPending(_a); return true; }
            public override IList<Fragment> Fragments => _a.Fragments.OfType<Fragment>().ToList();
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentActivity _a;
        readonly List<Action> _ops = new List<Action>();
        internal FragmentTransaction(FragmentActivity a) { _a = a; }

        public virtual FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            _ops.Add(() => { fragment.AttachTo(_a); FragmentManagerCore.Add(_a, fragment, containerViewId, tag); });
            return this;
        }
        public virtual FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);

        public virtual FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            _ops.Add(() =>
            {
                foreach (var f in _a.Fragments.Where(f => f.ContainerId == containerViewId && f != (IHostedFragment)fragment).ToArray())
                    FragmentManagerCore.Remove(_a, f);
                fragment.AttachTo(_a);
                FragmentManagerCore.Add(_a, fragment, containerViewId, tag);
            });
            return this;
        }
        public virtual FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);
        public virtual FragmentTransaction Remove(Fragment fragment) { _ops.Add(() => FragmentManagerCore.Remove(_a, fragment)); return this; }
        public virtual FragmentTransaction Detach(Fragment fragment) { _ops.Add(() => FragmentManagerCore.Detach(_a, fragment)); return this; }
        public virtual FragmentTransaction Attach(Fragment fragment) { _ops.Add(() => FragmentManagerCore.Attach(_a, fragment)); return this; }
        /// <summary>
        /// The transition argument is ignored in this stub, so no animation is recorded, unlike
        /// Android, which applies it to the fragment changes.
        /// </summary>
        public virtual FragmentTransaction SetTransition(int transit) => this;
        /// <summary>
        /// The name is ignored and nothing goes on a back stack in this stub, unlike Android, where
        /// a back press would reverse the transaction.
        /// </summary>
        public virtual FragmentTransaction AddToBackStack(string name) => this;

        /// <summary>
        /// This stub always returns 0 and has no saved-state check, unlike Android, which returns a
        /// negative number when the transaction is not on the back stack, a back stack entry id
        /// otherwise, and throws IllegalStateException after the activity state is saved.
        /// </summary>
        public virtual int Commit()
        {
            var ops = _ops.ToArray();
            FragmentManagerCore.Enqueue(_a, () => { foreach (var op in ops) op(); });
            return 0;
        }
        public virtual int CommitAllowingStateLoss() => Commit();
        public virtual void CommitNow() { foreach (var op in _ops.ToArray()) op(); }
        public virtual void CommitNowAllowingStateLoss() => CommitNow();
    }

    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        readonly FragmentManager _fm;
        FragmentTransaction _cur;
        Fragment _primary;

        protected FragmentPagerAdapter(FragmentManager fm) { _fm = fm; }

        public abstract Fragment GetItem(int position);
        public virtual long GetItemId(int position) => position;

        static string MakeName(int viewId, long id) => "android:switcher:" + viewId + ":" + id;

        public override void StartUpdate(ViewGroup container) { }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            _cur ??= _fm.BeginTransaction();
            long itemId = GetItemId(position);
            var name = MakeName(container.Id, itemId);
            var fragment = _fm.FindFragmentByTag(name);
            if (fragment != null)
            {
                fragment.PagerContainer = container;
                _cur.Attach(fragment);
            }
            else
            {
                fragment = GetItem(position);
                fragment.PagerContainer = container;
                _cur.Add(container.Id, fragment, name);
            }
            if (fragment != _primary)
            {
                fragment.SetMenuVisibility(false);
                fragment.UserVisibleHint = false;
            }
            return fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            _cur ??= _fm.BeginTransaction();
            _cur.Detach((Fragment)@object);
        }

        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            var fragment = @object as Fragment;
            if (fragment == _primary) return;
            if (_primary != null) { _primary.SetMenuVisibility(false); _primary.UserVisibleHint = false; }
            if (fragment != null) { fragment.SetMenuVisibility(true); fragment.UserVisibleHint = true; }
            _primary = fragment;
        }

        public override void FinishUpdate(ViewGroup container)
        {
            if (_cur == null) return;
            var t = _cur;
            _cur = null;
            t.CommitNowAllowingStateLoss();
        }

        public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification _n = new Notification();
            /// <summary>
            /// The context and channel arguments are ignored, and Build returns the same empty
            /// Notification on every call, unlike the support library, which builds a new
            /// Notification from the builder's fields each time.
            /// </summary>
            public Builder(Context context) { }
            public Builder(Context context, string channelId) { }
            public virtual Notification Build() => _n;
        }
    }

}

namespace Android.Support.V4.Content
{
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;
        readonly List<Android.Database.DataSetObserver> _observers = new List<Android.Database.DataSetObserver>();

        public abstract int Count { get; }
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public string GetPageTitle(int position) => GetPageTitleFormatted(position)?.ToString();
        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;
        public virtual void StartUpdate(ViewGroup container) { }
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new NotSupportedException("Required method instantiateItem was not overridden");
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => throw new NotSupportedException("Required method destroyItem was not overridden");
        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }
        public virtual void FinishUpdate(ViewGroup container) { }
        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);

        public virtual void RegisterDataSetObserver(Android.Database.DataSetObserver observer) => _observers.Add(observer);
        public virtual void UnregisterDataSetObserver(Android.Database.DataSetObserver observer) => _observers.Remove(observer);
        public virtual void NotifyDataSetChanged() { foreach (var o in _observers.ToArray()) o.OnChanged(); }
    }

    public class ViewPager : ViewGroup
    {
        PagerAdapter _adapter;
        int _current;
        readonly List<(int position, Java.Lang.Object obj)> _items = new List<(int, Java.Lang.Object)>();
        bool _populatePosted;
        readonly Observer _observer;
        readonly List<IOnPageChangeListener> _listeners = new List<IOnPageChangeListener>();

        public ViewPager(Context context) : base(context) { _observer = new Observer(this); }
        public ViewPager(Context context, IAttributeSet attrs) : this(context) { }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        /// <summary>
        /// Any value is accepted in this stub, unlike Android, which logs a warning for limits
        /// below 1 and uses 1 instead.
        /// </summary>
        public int OffscreenPageLimit { get; set; } = 1;

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter != null)
                {
                    _adapter.UnregisterDataSetObserver(_observer);
                    _adapter.StartUpdate(this);
                    foreach (var it in _items) _adapter.DestroyItem(this, it.position, it.obj);
                    _adapter.FinishUpdate(this);
                    _items.Clear();
                    RemoveAllViews();
                }
                _adapter = value;
                _current = 0;
                if (value != null)
                {
                    value.RegisterDataSetObserver(_observer);
                    SchedulePopulate();
                }
            }
        }

        public int CurrentItem
        {
            get => _current;
            set => SetCurrentItem(value, true);
        }

        /// <summary>
        /// smoothScroll is ignored, so no scroll animation runs and no page-scrolled or
        /// scroll-state callbacks fire, unlike Android, which animates when smoothScroll is true.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (_adapter == null || _adapter.Count == 0) return;
            item = Math.Max(0, Math.Min(_adapter.Count - 1, item));
            bool changed = item != _current;
            _current = item;
            Populate();
            if (changed)
            {
                PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
                foreach (var l in _listeners.ToArray()) l.OnPageSelected(item);
            }
        }


        void SchedulePopulate()
        {
            if (_populatePosted) return;
            _populatePosted = true;
            Device.Loop.Post(() => { _populatePosted = false; Populate(); });
        }

        /// <summary>Creates the current page and its neighbours, and drops pages further away.</summary>
        internal void Populate()
        {
            if (_adapter == null) return;
            int count = _adapter.Count;
            if (count == 0) return;
            if (_current >= count) _current = count - 1;
            int lo = Math.Max(0, _current - OffscreenPageLimit), hi = Math.Min(count - 1, _current + OffscreenPageLimit);
            _adapter.StartUpdate(this);
            foreach (var it in _items.ToArray())
                if (it.position < lo || it.position > hi || it.position >= count)
                {
                    _items.Remove(it);
                    _adapter.DestroyItem(this, it.position, it.obj);
                }
            for (int p = lo; p <= hi; p++)
                if (!_items.Any(i => i.position == p)) _items.Add((p, _adapter.InstantiateItem(this, p)));
            _items.Sort((a, b) => a.position.CompareTo(b.position));
            var cur = _items.FirstOrDefault(i => i.position == _current);
            _adapter.SetPrimaryItem(this, _current, cur.obj);
            _adapter.FinishUpdate(this);
        }

        void DataSetChanged()
        {
            if (_adapter == null) return;
            int count = _adapter.Count;
            _adapter.StartUpdate(this);
            foreach (var it in _items.ToArray())
            {
                int np = _adapter.GetItemPosition(it.obj);
                if (np == PagerAdapter.PositionNone || it.position >= count)
                {
                    _items.Remove(it);
                    _adapter.DestroyItem(this, it.position, it.obj);
                }
                else if (np >= 0 && np != it.position)
                {
                    _items.Remove(it);
                    _items.Add((np, it.obj));
                }
            }
            _adapter.FinishUpdate(this);
            if (_current >= count) _current = Math.Max(0, count - 1);
            Populate();
        }

        /// <summary>The view of the page shown now (host use).</summary>
        public Android.Views.View CurrentPageView
        {
            get
            {
                var cur = _items.FirstOrDefault(i => i.position == _current);
                if (cur.obj == null) return null;
                return Children.FirstOrDefault(c => _adapter.IsViewFromObject(c, cur.obj));
            }
        }

        internal override Android.Views.View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            // the page shown first, then the others
            var current = CurrentPageView;
            var v = current?.FindViewById(id);
            if (v != null) return v;
            return base.FindViewTraversal(id);
        }

        sealed class Observer : Android.Database.DataSetObserver
        {
            readonly ViewPager _p;
            public Observer(ViewPager p) { _p = p; }
            public override void OnChanged() => _p.DataSetChanged();
        }

        public interface IOnPageChangeListener : Android.Runtime.IJavaObject
        {
            void OnPageScrollStateChanged(int state);
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageSelected(int position);
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        public class PageScrolledEventArgs : EventArgs
        {
            public PageScrolledEventArgs(int position, float positionOffset, int positionOffsetPixels) { Position = position; PositionOffset = positionOffset; PositionOffsetPixels = positionOffsetPixels; }
            public int Position { get; }
            public float PositionOffset { get; }
            public int PositionOffsetPixels { get; }
        }

        public class PageScrollStateChangedEventArgs : EventArgs
        {
            public PageScrollStateChangedEventArgs(int state) { State = state; }
            public int State { get; }
        }
    }
}
