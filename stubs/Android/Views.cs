// Stand-in for Android (Mono.Android): Android.Views - the view tree, inflation entry points,
// menus, action modes, windows, touch events.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.StandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2, WithText = 4, CollapseActionView = 8 }
    [Flags] public enum SoftInput { StateUnspecified = 0, StateHidden = 2, StateAlwaysHidden = 3, AdjustResize = 16, AdjustPan = 32 }
    public enum WindowFeatures { OptionsPanel = 0, NoTitle = 1, Progress = 2, IndeterminateProgress = 5, ActionBar = 8 }
    [Flags] public enum WindowManagerFlags { KeepScreenOn = 128, Fullscreen = 1024 }
    [Flags]
    public enum MotionEventActions
    {
        Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, PointerUp = 6,
        Mask = 255, PointerIndexMask = 65280, PointerIndexShift = 8, Pointer1Down = 5, Pointer1Up = 6,
        Pointer2Down = 261, Pointer2Up = 262
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public virtual void SetTheme(int resid)
        {
            ThemeResId = resid;
            Theme.StyleResId = resid;
        }

        internal void SetThemeFromName(string theme)
        {
            if (theme == null || !theme.StartsWith("@style/")) return;
            var id = Device.Resources.IdOf("style", theme.Substring(7));
            if (id != 0) SetTheme(id);
        }
    }

    public interface IViewParent : Android.Runtime.IJavaObject
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
        IViewParent Parent { get; }
    }

    public class View : Java.Lang.Object
    {
        readonly Context _context;
        ViewStates _visibility;
        IOnTouchListener _touchListener;
        IOnClickListener _clickListener;

        public View(Context context) { _context = context; }
        public View(Context context, Android.Util.IAttributeSet attrs) : this(context) { }
        public View(Context context, Android.Util.IAttributeSet attrs, int defStyle) : this(context) { }

        public Context Context => _context;
        public virtual int Id { get; set; } = -1;
        public Java.Lang.Object Tag { get; set; }
        public IViewParent Parent { get; internal set; }
        public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;
        public virtual bool Enabled { get; set; } = true;
        public bool Selected { get; set; }
        public float Rotation { get; set; }
        public float Alpha { get; set; } = 1f;
        public int ScrollY { get; set; }
        public int ScrollX { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        /// <summary>
        /// The token exists even when the view is not attached in this stub, unlike Android, which
        /// returns null until the view is attached to a window.
        /// </summary>
        public IBinder WindowToken { get; } = new IBinder();
        internal bool WillNotDraw;

        public sealed class IBinder : Java.Lang.Object, Android.OS.IBinder { }

        public ViewStates Visibility
        {
            get => _visibility;
            set => _visibility = value;
        }

        /// <summary>Visible and every parent visible (host use).</summary>
        public bool IsShown
        {
            get
            {
                for (View v = this; v != null; v = v.Parent as View)
                    if (v.Visibility != ViewStates.Visible) return false;
                return true;
            }
        }

        static int DefaultWidth => 720;
        static int DefaultHeight => 1280;
        /// <summary>
        /// The size comes from the layout params, then the parent, then a fixed 720x1280 default,
        /// unlike Android, which returns the bounds from the last layout pass and 0 before layout.
        /// </summary>
        public int Width => LayoutParameters != null && LayoutParameters.Width > 0 ? LayoutParameters.Width : (Parent as View)?.Width ?? DefaultWidth;
        public int Height => LayoutParameters != null && LayoutParameters.Height > 0 ? LayoutParameters.Height : (Parent as View)?.Height ?? DefaultHeight;

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        public interface IOnClickListener : Android.Runtime.IJavaObject { void OnClick(View v); }
        public interface IOnTouchListener : Android.Runtime.IJavaObject { bool OnTouch(View v, MotionEvent e); }

        public virtual void SetOnTouchListener(IOnTouchListener l) => _touchListener = l;

        internal bool HasClickHandler => Click != null || _clickListener != null;
        internal bool HasLongClickHandler => LongClick != null;

        public virtual bool PerformClick()
        {
            if (Click == null && _clickListener == null) return false;
            Click?.Invoke(this, EventArgs.Empty);
            _clickListener?.OnClick(this);
            return true;
        }

        public virtual bool PerformLongClick()
        {
            if (LongClick == null) return false;
            var e = new LongClickEventArgs(true);
            LongClick(this, e);
            return e.Handled;
        }



        public View FindViewById(int id) => FindViewTraversal(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewTraversal(id);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public bool Post(Action action) { Device.Loop.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis) { Device.Loop.Post(action, delayMillis); return true; }
        public bool RemoveCallbacks(Action action) { Device.Loop.RemoveCallbacks(action); return true; }

        /// <summary>
        /// Does nothing here; Android schedules a redraw of the view.
        /// </summary>
        public virtual void Invalidate() { }
        public virtual void RefreshDrawableState() { }

        protected virtual void OnFinishInflate() { }
        internal void FinishInflate() => OnFinishInflate();

        protected virtual void OnDraw(Canvas canvas) { }
        public virtual void Draw(Canvas canvas) => OnDraw(canvas);
        protected virtual void OnAttachedToWindow() { }
        protected virtual void OnDetachedFromWindow() { }
        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

        internal void NotifyAttached() { OnAttachedToWindow(); }
        internal void NotifyDetached() { OnDetachedFromWindow(); }



        internal void RaiseLayoutChange(int left, int top, int right, int bottom)
            => LayoutChange?.Invoke(this, new LayoutChangeEventArgs(left, top, right, bottom, left, top, right, bottom));

        internal IEnumerable<View> Descendants()
        {
            yield return this;
            if (this is ViewGroup g)
                foreach (var c in g.Children.ToArray())
                    foreach (var d in c.Descendants()) yield return d;
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            { Left = left; Top = top; Right = right; Bottom = bottom; OldLeft = oldLeft; OldTop = oldTop; OldRight = oldRight; OldBottom = oldBottom; }
            public int Left { get; }
            public int Top { get; }
            public int Right { get; }
            public int Bottom { get; }
            public int OldLeft { get; }
            public int OldTop { get; }
            public int OldRight { get; }
            public int OldBottom { get; }
        }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        internal readonly List<View> Children = new List<View>();

        protected ViewGroup(Context context) : base(context) { }
        protected ViewGroup(Context context, Android.Util.IAttributeSet attrs) : base(context) { }
        protected ViewGroup(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context) { }

        public int ChildCount => Children.Count;
        public View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;

        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, LayoutParams lp) { child.LayoutParameters = lp; AddView(child, -1); }
        public virtual void AddView(View child, int width, int height) { child.LayoutParameters = new LayoutParams(width, height); AddView(child, -1); }

        /// <summary>
        /// An index above the child count appends the child in this stub, unlike Android, which
        /// throws IndexOutOfBoundsException.
        /// </summary>
        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            if (index < 0 || index > Children.Count) Children.Add(child); else Children.Insert(index, child);
            child.Parent = this;
            // Attach runs on every add here, even when the parent is not in a window, and
            // LayoutChange fires at once with old bounds equal to the new ones, unlike Android,
            // which waits for window attachment and for a layout pass that changes the bounds.
            child.NotifyAttached();
            child.RaiseLayoutChange(0, 0, child.Width, child.Height);
        }

        public virtual void RemoveView(View view)
        {
            if (!Children.Remove(view)) return;
            view.Parent = null;
            view.NotifyDetached();
        }


        public virtual void RemoveAllViews()
        {
            foreach (var c in Children.ToArray()) RemoveView(c);
        }

        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept) { }
        IViewParent IViewParent.Parent => Parent;

        internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (var c in Children.ToArray())
            {
                var v = c.FindViewTraversal(id);
                if (v != null) return v;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
        }
    }

    /// <summary>The activity window's root.</summary>
    internal sealed class DecorView : Android.Widget.FrameLayout
    {
        public DecorView(Context context) : base(context) { }
    }

    public abstract class LayoutInflater : Java.Lang.Object
    {
        public static LayoutInflater From(Context context) => new XmlLayoutInflater(context);
        public abstract Context Context { get; }
        public virtual View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public abstract View Inflate(int resource, ViewGroup root, bool attachToRoot);
    }

    public class MenuInflater : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing in this stub, so the menu stays empty, unlike Android, which adds the items
        /// from the menu resource.
        /// </summary>
        public virtual void Inflate(int menuRes, IMenu menu) { }
    }

    public interface IMenu : Android.Runtime.IJavaObject
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem Add(string title);
        IMenuItem Add(int groupId, int itemId, int order, int titleRes);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
        void Clear();
        void RemoveItem(int id);
        bool HasVisibleItems { get; }
    }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
        int GroupId { get; }
        int Order { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        bool IsEnabled { get; }
        bool IsVisible { get; }
        bool IsChecked { get; }
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetTitle(string title);
        IMenuItem SetCheckable(bool checkable);
        IMenuItem SetChecked(bool @checked);
        void SetShowAsAction(ShowAsAction actionEnum);
    }

    internal sealed class MenuItemImpl : Java.Lang.Object, IMenuItem
    {
        public MenuItemImpl(int group, int id, int order, string title, int seq) { GroupId = group; ItemId = id; Order = order; Title = title; Seq = seq; }
        public int ItemId { get; }
        public int GroupId { get; }
        public int Order { get; }
        public int Seq { get; }
        public string Title { get; set; }
        public int Icon;
        public bool Checkable;
        public ShowAsAction Show;
        public Java.Lang.ICharSequence TitleFormatted => new Java.Lang.String(Title);
        public bool IsEnabled { get; private set; } = true;
        public bool IsVisible { get; private set; } = true;
        public bool IsChecked { get; private set; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetIcon(int iconRes) { Icon = iconRes; return this; }
        public IMenuItem SetTitle(string title) { Title = title; return this; }
        public IMenuItem SetCheckable(bool checkable) { Checkable = checkable; return this; }
        public IMenuItem SetChecked(bool @checked) { IsChecked = @checked; return this; }
        public void SetShowAsAction(ShowAsAction actionEnum) => Show = actionEnum;
        public override string ToString() => Title;
    }

    internal sealed class MenuImpl : Java.Lang.Object, IMenu
    {
        readonly List<MenuItemImpl> _items = new List<MenuItemImpl>();
        readonly Context _context;
        int _seq;
        public MenuImpl(Context context) { _context = context; }

        public IReadOnlyList<MenuItemImpl> Items => _items.OrderBy(i => i.Order).ThenBy(i => i.Seq).ToList();

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItemImpl(groupId, itemId, order, title, _seq++);
            _items.Add(item);
            return item;
        }
        public IMenuItem Add(string title) => Add(0, 0, 0, title);
        public IMenuItem Add(int groupId, int itemId, int order, int titleRes) => Add(groupId, itemId, order, _context?.Resources.GetString(titleRes));
        internal void AddHome() => Add(0, Android.Resource.Id.Home, int.MinValue, "Home");
        public IMenuItem FindItem(int id) => _items.FirstOrDefault(i => i.ItemId == id);
        public IMenuItem GetItem(int index) => Items[index];
        public int Size() => _items.Count;
        public void Clear() => _items.Clear();
        public void RemoveItem(int id) => _items.RemoveAll(i => i.ItemId == id);
        public bool HasVisibleItems => _items.Any(i => i.IsVisible);

        /// <summary>The visible item with that title (host use).</summary>
        public MenuItemImpl Find(string title)
            => _items.FirstOrDefault(i => i.IsVisible && string.Equals(i.Title?.Trim(), title.Trim(), StringComparison.OrdinalIgnoreCase)); // blanks at the end are not seen on screen

        public string Describe() => string.Join(" | ", Items.Where(i => i.IsVisible).Select(i => (i.IsEnabled ? "" : "(disabled) ") + (i.Checkable ? (i.IsChecked ? "[x] " : "[ ] ") : "") + i.Title));
    }

    public abstract class ActionMode : Java.Lang.Object
    {
        public abstract string Title { get; set; }
        public abstract string Subtitle { get; set; }
        public abstract IMenu Menu { get; }
        public abstract void Finish();
        public abstract void Invalidate();

        public interface ICallback : Android.Runtime.IJavaObject
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);
            bool OnCreateActionMode(ActionMode mode, IMenu menu);
            void OnDestroyActionMode(ActionMode mode);
            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }
    }

    /// <summary>The contextual action bar that replaces the options menu while it is open.</summary>
    internal sealed class ActionModeImpl : ActionMode
    {
        readonly ICallback _callback;
        readonly MenuImpl _menu;
        internal Action Finished;
        bool _finished;

        ActionModeImpl(Context context, ICallback callback) { _callback = callback; _menu = new MenuImpl(context); }

        public static ActionModeImpl Start(Context context, ICallback callback)
        {
            Device.OpenActionMode?.Finish();
            var m = new ActionModeImpl(context, callback);
            if (!callback.OnCreateActionMode(m, m._menu)) return null;
            callback.OnPrepareActionMode(m, m._menu);
            Device.OpenActionMode = m;
            return m;
        }

        public override string Title { get; set; }
        public override string Subtitle { get; set; }
        public override IMenu Menu => _menu;
        internal MenuImpl MenuImpl => _menu;

        public override void Invalidate() => _callback.OnPrepareActionMode(this, _menu);

        public override void Finish()
        {
            if (_finished) return;
            _finished = true;
            if (Device.OpenActionMode == this) Device.OpenActionMode = null;
            _callback.OnDestroyActionMode(this);
            Finished?.Invoke();
        }

        internal void Click(IMenuItem item) => _callback.OnActionItemClicked(this, item);
        public string Describe() => (Title ?? "") + ": " + _menu.Describe();
    }

    public abstract class Window : Java.Lang.Object
    {
        internal WindowManagerFlags Flags;
        internal SoftInput SoftInputMode;
        public virtual void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public virtual void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
        public virtual void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        public abstract void SetSoftInputMode(SoftInput mode);
        public abstract View DecorView { get; }
    }

    internal sealed class StandInWindow : Window
    {
        readonly View _decor;
        public StandInWindow(View decor) { _decor = decor; }
        public override void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
        public override View DecorView => _decor;
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class StandInWindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// Always reports 720x1280 here, whatever the device, unlike Android, which reports the
        /// real display size.
        /// </summary>
        public void GetSize(Point outSize) { outSize.X = 720; outSize.Y = 1280; }
        public int Width => 720;
        public int Height => 1280;
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        readonly (int id, float x, float y)[] _pointers;
        MotionEvent(MotionEventActions action, (int, float, float)[] pointers) { Action = action; _pointers = pointers; }

        /// <summary>
        /// downTime, eventTime and metaState are ignored, and the event always has one pointer with
        /// id 0, unlike Android, which stores them.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
            => new MotionEvent(action, new[] { (0, x, y) });

        public MotionEventActions Action { get; }
        public float GetX() => _pointers[0].x;
        public float GetY() => _pointers[0].y;
        public float GetX(int pointerIndex) => _pointers[pointerIndex].x;
        public float GetY(int pointerIndex) => _pointers[pointerIndex].y;
        /// <summary>
        /// Returns the same value as GetY in this stub, unlike Android, where RawY is in screen
        /// coordinates and GetY is relative to the view.
        /// </summary>
        public float RawY => _pointers[0].y;
        public int GetPointerId(int pointerIndex) => _pointers[pointerIndex].id;
        public int FindPointerIndex(int pointerId) => Array.FindIndex(_pointers, p => p.id == pointerId);
        public void Recycle() { }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }
    [Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }
    [Flags] public enum ShowFlags { Implicit = 1, Forced = 2 }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}
