// Stand-in for Android (Mono.Android): Android.Widget - text, buttons, compound buttons, images,
// progress and seek bars, lists, spinners, adapters that make rows, toasts and popup menus.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.StandIn;
using Android.Text;
using Android.Views;
using Android.Util;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }
    public enum ChoiceMode { None = 0, Single = 1, Multiple = 2, MultipleModal = 3 }
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        /// <summary>
        /// The attribute set and style arguments are ignored in this stub, here and in the other
        /// view constructors, so layout XML attributes have no effect. Android reads them in its
        /// constructors.
        /// </summary>
        public FrameLayout(Context context, IAttributeSet attrs) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyle) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context) { }
        public Orientation Orientation { get; set; }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public float Weight;
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class GridLayout : ViewGroup
    {
        public GridLayout(Context context) : base(context) { }
        public GridLayout(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context) { }
        public TableLayout(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context) { }
        public TableRow(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context) { }
    }


    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class TextView : View
    {
        string _text = "";
        Java.Lang.ICharSequence _formatted;

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context) { }
        public TextView(Context context, IAttributeSet attrs, int defStyle) : base(context) { }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public string Text
        {
            get => _text;
            set
            {
                var old = _text;
                var nv = value ?? "";
                BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(old, 0, old.Length, nv.Length));
                _text = nv;
                _formatted = null;
                TextChanged?.Invoke(this, new TextChangedEventArgs(nv, 0, old.Length, nv.Length));
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Editable(nv)));
            }
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => _formatted ?? new Java.Lang.String(_text);
            set { Text = value?.ToString(); _formatted = value; }
        }

        public string Hint { get; set; }
        public InputTypes InputType { get; set; }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
        public Color CurrentTextColor { get; private set; } = Color.Black;
        public float TextSize { get; set; } = 14;
        public Typeface Typeface { get; private set; }
        public TypefaceStyle TypefaceStyle { get; private set; }
        public int MaxLines { get; private set; } = int.MaxValue;
        public string Error { get; set; }

        public virtual void SetTextColor(Color color) => CurrentTextColor = color;
        public virtual void SetTextColor(int color) => CurrentTextColor = new Color(color);
        public virtual void SetTypeface(Typeface tf, TypefaceStyle style) { Typeface = tf; TypefaceStyle = style; }
        public virtual void SetMaxLines(int maxlines) => MaxLines = maxlines;
        public void SetText(string text, BufferType type) => Text = text;
        public void Append(string text) => Text = _text + text;

        /// <summary>With LinkMovementMethod a tap on a text with links opens its first link, as its URLSpan does.</summary>
        public override bool PerformClick()
        {
            if (!(MovementMethod is Android.Text.Method.LinkMovementMethod && _formatted is Android.Text.Editable e && e.Urls.Length > 0)) return base.PerformClick();
            Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(e.Urls[0])));
            return true;
        }


        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, Android.Views.InputMethods.ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
            public bool Handled { get; set; }
            public Android.Views.InputMethods.ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context) { }
        /// <summary>
        /// Both are empty in this stub, so the cursor and selection never move. Android places the
        /// cursor at index, and its SelectAll selects the whole text.
        /// </summary>
        public void SetSelection(int index) { }
        public void SelectAll() { }
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context) { }
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context) { }
        public IListAdapter Adapter { get; set; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context) { }
        public Button(Context context, IAttributeSet attrs, int defStyle) : base(context) { }
    }

    public abstract class CompoundButton : Button
    {
        bool _checked;
        bool _broadcasting;

        protected CompoundButton(Context context) : base(context) { }
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                if (_broadcasting) return;
                _broadcasting = true;
                try
                {
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(this, value));
                    OnCheckedChanged(value);
                }
                finally { _broadcasting = false; }
            }
        }

        internal virtual void OnCheckedChanged(bool isChecked) { }

        public virtual void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(CompoundButton buttonView, bool isChecked) { ButtonView = buttonView; IsChecked = isChecked; }
            public CompoundButton ButtonView { get; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context) { }
        public string TextOn { get; set; }
        public string TextOff { get; set; }
    }

    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context) : base(context) { }
        public ToggleButton(Context context, IAttributeSet attrs) : base(context) { }
        public string TextOn { get; set; }
        public string TextOff { get; set; }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context) { }

        // A checked radio button does not uncheck itself when clicked.
        public override void Toggle() { if (!Checked) Checked = true; }

        internal override void OnCheckedChanged(bool isChecked)
        {
            for (var p = Parent as View; p != null; p = p.Parent as View)
                if (p is RadioGroup g) { g.ChildCheckedChanged(this, isChecked); break; }
        }
    }

    public class RadioGroup : LinearLayout
    {
        int _checkedId = -1;
        bool _updating;

        public RadioGroup(Context context) : base(context) { }
        public RadioGroup(Context context, IAttributeSet attrs) : base(context) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public int CheckedRadioButtonId => _checkedId;

        public void Check(int id)
        {
            var rb = this.Descendants().OfType<RadioButton>().FirstOrDefault(r => r.Id == id);
            // Android treats Check(-1) as clearing the group and unchecks the checked button. Here
            // no button has that id, so only the stored id becomes -1 and the event fires, while
            // the checked button stays checked.
            if (rb != null) rb.Checked = true; else SetChecked(id);
        }


        public override void AddView(View child, int index)
        {
            base.AddView(child, index);
            foreach (var rb in child.Descendants().OfType<RadioButton>())
                if (rb.Checked) ChildCheckedChanged(rb, true);
        }

        internal void ChildCheckedChanged(RadioButton rb, bool isChecked)
        {
            if (_updating) return;
            if (!isChecked) { if (_checkedId == rb.Id) _checkedId = -1; return; }
            _updating = true;
            foreach (var other in this.Descendants().OfType<RadioButton>())
                if (other != rb) other.Checked = false;
            _updating = false;
            SetChecked(rb.Id);
        }

        void SetChecked(int id)
        {
            _checkedId = id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
        }

        public new class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
            public int CheckedId { get; }
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context) { }

        public int ImageResource { get; private set; }
        public Bitmap ImageBitmap { get; private set; }
        public Android.Graphics.Drawables.Drawable Drawable { get; private set; }
        public bool AdjustViewBounds { get; private set; }
        public ScaleType ImageScaleType { get; private set; } = ScaleType.FitCenter;

        /// <summary>
        /// In this stub Drawable is left null after SetImageResource and SetImageBitmap. Android's
        /// Drawable then returns the drawable it loaded from the resource or wrapped around the
        /// bitmap.
        /// </summary>
        public virtual void SetImageResource(int resId) { ImageResource = resId; ImageBitmap = null; Drawable = null; }
        public virtual void SetImageBitmap(Bitmap bm) { ImageBitmap = bm; ImageResource = 0; Drawable = null; }
        public virtual void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) { Drawable = drawable; ImageResource = 0; ImageBitmap = (drawable as Android.Graphics.Drawables.BitmapDrawable)?.Bitmap; }
        public virtual void SetAdjustViewBounds(bool adjustViewBounds) => AdjustViewBounds = adjustViewBounds;
        public virtual void SetScaleType(ScaleType scaleType) => ImageScaleType = scaleType;
        /// <summary>
        /// Empty in this stub: no color filter is applied or recorded. Android sets the filter on
        /// the drawable the view shows.
        /// </summary>
        public void SetColorFilter(Color color) { }

        /// <summary>What the image shows (host use).</summary>
        internal string DescribeImage()
        {
            if (ImageResource != 0) return Device.Resources.NameOf("drawable", ImageResource) ?? "#" + ImageResource;
            if (ImageBitmap != null) return "bitmap " + ImageBitmap.Width + "x" + ImageBitmap.Height;
            if (Drawable != null) return "drawable";
            return null;
        }

        public enum ScaleType { Matrix = 0, FitXy = 1, FitStart = 2, FitCenter = 3, FitEnd = 4, Center = 5, CenterCrop = 6, CenterInside = 7 }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class ProgressBar : View
    {
        int _progress;
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyle) : base(context) { }

        /// <summary>
        /// Lowering Max here does not clamp a larger current Progress. Android pulls the progress
        /// down to the new maximum.
        /// </summary>
        public int Max { get; set; } = 100;
        public bool Indeterminate { get; set; }

        public int Progress
        {
            get => _progress;
            set => SetProgressInternal(value, false);
        }

        internal void SetProgressInternal(int value, bool fromUser)
        {
            // Indeterminate is not checked here, so Progress still changes and change events still
            // fire while the bar is indeterminate. Android ignores SetProgress on an indeterminate
            // bar.
            value = Math.Max(0, Math.Min(Max, value));
            if (value == _progress) return;
            _progress = value;
            OnProgressChanged(fromUser);
        }

        internal virtual void OnProgressChanged(bool fromUser) { }
    }

    public abstract class AbsSeekBar : ProgressBar
    {
        protected AbsSeekBar(Context context) : base(context) { }
        protected AbsSeekBar(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class SeekBar : AbsSeekBar
    {
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs) : base(context) { }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

        internal override void OnProgressChanged(bool fromUser)
            => ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, fromUser));

        /// <summary>The user drags the thumb to a value.</summary>
        public void UserSeek(int value)
        {
            StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this));
            SetProgressInternal(value, true);
            StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser) { SeekBar = seekBar; Progress = progress; FromUser = fromUser; }
            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }

        public class StartTrackingTouchEventArgs : EventArgs
        {
            public StartTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }
            public SeekBar SeekBar { get; }
        }

        public class StopTrackingTouchEventArgs : EventArgs
        {
            public StopTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }
            public SeekBar SeekBar { get; }
        }
    }

    public class RatingBar : AbsSeekBar
    {
        float _rating;
        public RatingBar(Context context) : base(context) { }
        public RatingBar(Context context, IAttributeSet attrs) : base(context) { }

        public int NumStars { get; set; } = 5;
        public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;

        public float Rating
        {
            get => _rating;
            set
            {
                // Here the rating is kept apart from the inherited Progress. Android stores a
                // rating bar's rating as its progress, scaled by the step size, so the two move
                // together.
                var v = Math.Max(0, Math.Min(NumStars, value));
                if (v == _rating) return;
                _rating = v;
                RatingBarChange?.Invoke(this, new RatingBarChangeEventArgs(this, v, false));
            }
        }

        public class RatingBarChangeEventArgs : EventArgs
        {
            public RatingBarChangeEventArgs(RatingBar ratingBar, float rating, bool fromUser) { RatingBar = ratingBar; Rating = rating; FromUser = fromUser; }
            public RatingBar RatingBar { get; }
            public float Rating { get; }
            public bool FromUser { get; }
        }
    }

    // ---- adapters ----

    public interface IAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        bool HasStableIds { get; }
        bool IsEmpty { get; }
        int ViewTypeCount { get; }
        int GetItemViewType(int position);
        void RegisterDataSetObserver(DataSetObserver observer);
        void UnregisterDataSetObserver(DataSetObserver observer);
    }

    public interface IListAdapter : IAdapter
    {
        bool AreAllItemsEnabled();
        bool IsEnabled(int position);
    }

    public interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public interface IExpandableListAdapter : Android.Runtime.IJavaObject
    {
        int GroupCount { get; }
        int GetChildrenCount(int groupPosition);
        Java.Lang.Object GetGroup(int groupPosition);
        Java.Lang.Object GetChild(int groupPosition, int childPosition);
        long GetGroupId(int groupPosition);
        long GetChildId(int groupPosition, int childPosition);
        bool HasStableIds { get; }
        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        bool IsChildSelectable(int groupPosition, int childPosition);
        void RegisterDataSetObserver(DataSetObserver observer);
        void UnregisterDataSetObserver(DataSetObserver observer);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        readonly List<DataSetObserver> _observers = new List<DataSetObserver>();

        protected BaseAdapter() { }

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
        public virtual bool HasStableIds => false;
        public virtual bool IsEmpty => Count == 0;
        public virtual int ViewTypeCount => 1;
        public virtual int GetItemViewType(int position) => 0;
        public virtual bool AreAllItemsEnabled() => true;
        public virtual bool IsEnabled(int position) => true;

        public virtual void RegisterDataSetObserver(DataSetObserver observer) { lock (_observers) _observers.Add(observer); }
        public virtual void UnregisterDataSetObserver(DataSetObserver observer) { lock (_observers) _observers.Remove(observer); }

        public virtual void NotifyDataSetChanged()
        {
            DataSetObserver[] obs; lock (_observers) obs = _observers.ToArray();
            foreach (var o in obs) o.OnChanged();
        }

        public virtual void NotifyDataSetInvalidated()
        {
            DataSetObserver[] obs; lock (_observers) obs = _observers.ToArray();
            foreach (var o in obs) o.OnInvalidated();
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        protected BaseAdapter() { }
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object;
    }

    public class ArrayAdapter : BaseAdapter
    {
        internal readonly Context AdapterContext;
        internal readonly int Resource;
        internal readonly int FieldId;
        internal int DropDownResource;
        internal readonly List<object> Objects;

        public ArrayAdapter(Context context, int resource) : this(context, resource, 0, null) { }

        internal ArrayAdapter(Context context, int resource, int textViewResourceId, System.Collections.IEnumerable objects)
        {
            AdapterContext = context;
            Resource = resource;
            DropDownResource = resource;
            FieldId = textViewResourceId;
            Objects = objects == null ? new List<object>() : objects.Cast<object>().ToList();
        }

        public Context Context => AdapterContext;
        public bool NotifyOnChange { get; set; } = true;
        public override int Count => Objects.Count;
        public override Java.Lang.Object GetItem(int position) => Objects[position] as Java.Lang.Object ?? new Java.Lang.String(Objects[position]?.ToString());
        public override long GetItemId(int position) => position;

        public virtual void Clear() { Objects.Clear(); Changed(); }
        public virtual void SetDropDownViewResource(int resource) => DropDownResource = resource;
        /// <summary>
        /// Android's ArrayAdapter sets NotifyOnChange back to true whenever NotifyDataSetChanged is
        /// called. This stub leaves the flag as it is, so once it is set false, Add, Remove and the
        /// other changes stay silent until it is set true again.
        /// </summary>
        internal void Changed() { if (NotifyOnChange) NotifyDataSetChanged(); }

        public override View GetView(int position, View convertView, ViewGroup parent) => MakeRow(position, convertView, parent, Resource);
        public override View GetDropDownView(int position, View convertView, ViewGroup parent) => MakeRow(position, convertView, parent, DropDownResource);

        View MakeRow(int position, View convertView, ViewGroup parent, int resource)
        {
            var view = convertView ?? LayoutInflater.From(AdapterContext).Inflate(resource, parent, false);
            var text = FieldId == 0 ? view as TextView : view.FindViewById<TextView>(FieldId);
            if (text == null) throw new Java.Lang.IllegalStateException("ArrayAdapter requires the resource ID to be a TextView");
            var item = Objects[position];
            text.Text = item is Java.Lang.ICharSequence cs ? cs.ToString() : item?.ToString();
            return view;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId) : base(context, textViewResourceId, 0, null) { }
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, 0, objects) { }
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, 0, objects) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, textViewResourceId, objects) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId, T[] objects) : base(context, resource, textViewResourceId, objects) { }

        public void Add(T @object) { Objects.Add(@object); Changed(); }
        public void AddAll(IEnumerable<T> collection) { Objects.AddRange(collection.Cast<object>()); Changed(); }
        public void Insert(T @object, int index) { Objects.Insert(index, @object); Changed(); }
        public void Remove(T @object) { Objects.Remove(@object); Changed(); }
        public new T GetItem(int position) => (T)Objects[position];
        public void Sort(IComparer<T> comparer) { var l = Objects.Cast<T>().ToList(); l.Sort(comparer); Objects.Clear(); Objects.AddRange(l.Cast<object>()); Changed(); }
    }

    public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        readonly List<DataSetObserver> _observers = new List<DataSetObserver>();

        public abstract int GroupCount { get; }
        public abstract int GetChildrenCount(int groupPosition);
        public abstract Java.Lang.Object GetGroup(int groupPosition);
        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
        public abstract long GetGroupId(int groupPosition);
        public abstract long GetChildId(int groupPosition, int childPosition);
        public abstract bool HasStableIds { get; }
        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        public abstract bool IsChildSelectable(int groupPosition, int childPosition);

        public virtual void RegisterDataSetObserver(DataSetObserver observer) { lock (_observers) _observers.Add(observer); }
        public virtual void UnregisterDataSetObserver(DataSetObserver observer) { lock (_observers) _observers.Remove(observer); }

        public virtual void NotifyDataSetChanged()
        {
            DataSetObserver[] obs; lock (_observers) obs = _observers.ToArray();
            foreach (var o in obs) o.OnChanged();
        }

        public virtual void NotifyDataSetInvalidated()
        {
            DataSetObserver[] obs; lock (_observers) obs = _observers.ToArray();
            foreach (var o in obs) o.OnInvalidated();
        }
    }

    // ---- adapter views ----

    public abstract class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;
        readonly DataSetObserver _observer;
        internal List<View> Rows;

        protected AdapterView(Context context) : base(context) { _observer = new Observer(this); }
        protected AdapterView(Context context, IAttributeSet attrs) : this(context) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler<NothingSelectedEventArgs> NothingSelected;

        internal abstract IAdapter RawAdapter { get; }

        public int Count => RawAdapter?.Count ?? 0;
        public virtual int SelectedItemPosition { get; protected set; } = InvalidPosition;

        public virtual void SetSelection(int position) => SelectedItemPosition = position;

        internal void ObserveAdapter(IAdapter oldAdapter, IAdapter newAdapter)
        {
            oldAdapter?.UnregisterDataSetObserver(_observer);
            newAdapter?.RegisterDataSetObserver(_observer);
            DataChanged();
        }

        internal void ObserveAdapter(IExpandableListAdapter oldAdapter, IExpandableListAdapter newAdapter)
        {
            oldAdapter?.UnregisterDataSetObserver(_observer);
            newAdapter?.RegisterDataSetObserver(_observer);
            DataChanged();
        }

        internal virtual void DataChanged()
        {
            if (Rows != null) foreach (var r in Rows) { r.Parent = null; }
            Rows = null;
        }

        /// <summary>The row views the adapter makes (host use; built once per data change).</summary>
        internal virtual List<View> GetRows()
        {
            if (Rows != null) return Rows;
            var a = RawAdapter;
            var rows = new List<View>();
            if (a != null)
                for (int i = 0; i < a.Count; i++)
                {
                    // Every row is made at once and convertView is always null. Android makes only
                    // the rows on screen and passes scrolled-off rows back to GetView for reuse.
                    var v = a.GetView(i, null, this);
                    if (v != null && v.Parent == null) v.Parent = this;
                    rows.Add(v);
                }
            Rows = rows;
            return rows;
        }

        /// <summary>
        /// Here an adapter view matches only its own id, so FindViewById never reaches its rows. In
        /// Android the rows on screen are child views and can be found by id.
        /// </summary>
        internal override View FindViewTraversal(int id) => Id == id ? this : null;

        public virtual bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null) return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        internal bool PerformItemLongClick(View view, int position, long id)
        {
            if (ItemLongClick == null) return false;
            var e = new ItemLongClickEventArgs(true, this, view, position, id);
            ItemLongClick(this, e);
            return e.Handled;
        }

        internal void FireItemSelected(int position)
        {
            if (position >= 0 && position < Count)
            {
                var rows = GetRows();
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, position < rows.Count ? rows[position] : null, position, RawAdapter.GetItemId(position)));
            }
            else NothingSelected?.Invoke(this, new NothingSelectedEventArgs(this));
        }

        sealed class Observer : DataSetObserver
        {
            readonly AdapterView _view;
            public Observer(AdapterView view) { _view = view; }
            public override void OnChanged() => _view.DataChanged();
            public override void OnInvalidated() => _view.DataChanged();
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) { Handled = handled; Parent = parent; View = view; Position = position; Id = id; }
            public bool Handled { get; set; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class NothingSelectedEventArgs : EventArgs
        {
            public NothingSelectedEventArgs(AdapterView parent) { Parent = parent; }
            public AdapterView Parent { get; }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : IAdapter
    {
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context) { }
        public abstract T Adapter { get; set; }
        internal override IAdapter RawAdapter => Adapter;
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        IListAdapter _adapter;
        readonly SparseBooleanArray _checked = new SparseBooleanArray();
        IMultiChoiceModeListener _multiListener;
        ActionModeImpl _choiceMode;

        protected AbsListView(Context context) : base(context) { }
        protected AbsListView(Context context, IAttributeSet attrs) : base(context) { }

        public override IListAdapter Adapter
        {
            get => _adapter;
            set
            {
                var old = _adapter;
                _adapter = value;
                _checked.Clear();
                ObserveAdapter(old, value);
            }
        }

        public ChoiceMode ChoiceMode { get; set; }
        public bool FastScrollEnabled { get; set; }
        public SparseBooleanArray CheckedItemPositions => ChoiceMode == ChoiceMode.None ? null : _checked;
        public bool IsItemChecked(int position) => _checked.Get(position);

        public virtual void SetItemChecked(int position, bool value)
        {
            if (ChoiceMode == ChoiceMode.None) return;
            if (ChoiceMode == ChoiceMode.MultipleModal && value && _choiceMode == null && _multiListener != null)
                StartChoiceMode();
            if (ChoiceMode == ChoiceMode.Single)
            {
                if (value) { _checked.Clear(); _checked.Put(position, true); }
                else if (_checked.Get(position)) _checked.Delete(position);
                return;
            }
            bool old = _checked.Get(position);
            _checked.Put(position, value);
            if (ChoiceMode == ChoiceMode.MultipleModal && _choiceMode != null && old != value)
            {
                _multiListener.OnItemCheckedStateChanged(_choiceMode, position, Adapter?.GetItemId(position) ?? position, value);
                if (_checked.TrueCount == 0) _choiceMode?.Finish();
            }
        }

        public virtual void ClearChoices() => _checked.Clear();
        /// <summary>
        /// Empty in this stub. Android scrolls the list until that row is shown.
        /// </summary>
        public virtual void SmoothScrollToPosition(int position) { }
        /// <summary>
        /// The y offset is ignored here. Android places the row y pixels below the top of the list.
        /// </summary>
        public virtual void SetSelectionFromTop(int position, int y) => SetSelection(position);
        public virtual void SetMultiChoiceModeListener(IMultiChoiceModeListener listener) => _multiListener = listener;

        void StartChoiceMode()
        {
            var mode = ActionModeImpl.Start(Context, _multiListener);
            if (mode == null) return;
            _choiceMode = mode;
            mode.Finished = () => { _choiceMode = null; _checked.Clear(); };
        }

        /// <summary>A tap on row position, as a finger gives it.</summary>
        internal virtual void TapRow(int position)
        {
            var rows = GetRows();
            var view = position < rows.Count ? rows[position] : null;
            if (ChoiceMode == ChoiceMode.MultipleModal && _choiceMode != null) { SetItemChecked(position, !IsItemChecked(position)); return; }
            if (ChoiceMode == ChoiceMode.Single) SetItemChecked(position, true);
            else if (ChoiceMode == ChoiceMode.Multiple) SetItemChecked(position, !IsItemChecked(position));
            PerformItemClick(view, position, Adapter?.GetItemId(position) ?? position);
        }

        /// <summary>A long press on row position.</summary>
        internal virtual bool LongTapRow(int position)
        {
            var rows = GetRows();
            var view = position < rows.Count ? rows[position] : null;
            if (ChoiceMode == ChoiceMode.MultipleModal && _multiListener != null)
            {
                if (_choiceMode == null) { StartChoiceMode(); SetItemChecked(position, true); }
                return true;
            }
            return PerformItemLongClick(view, position, Adapter?.GetItemId(position) ?? position);
        }

        public interface IMultiChoiceModeListener : ActionMode.ICallback
        {
            void OnItemCheckedStateChanged(ActionMode mode, int position, long id, bool @checked);
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }
        public GridView(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class ExpandableListView : ListView
    {
        IExpandableListAdapter _adapter;
        readonly HashSet<int> _expanded = new HashSet<int>();
        internal List<(int group, int child, View view)> FlatRows;

        public ExpandableListView(Context context) : base(context) { }
        public ExpandableListView(Context context, IAttributeSet attrs) : base(context) { }

        public event EventHandler<ChildClickEventArgs> ChildClick;
        public event EventHandler<GroupClickEventArgs> GroupClick;
        public event EventHandler<GroupExpandEventArgs> GroupExpand;
        public event EventHandler<GroupCollapseEventArgs> GroupCollapse;

        public IExpandableListAdapter ExpandableListAdapter => _adapter;

        public virtual void SetAdapter(IExpandableListAdapter adapter)
        {
            var old = _adapter;
            _adapter = adapter;
            _expanded.Clear();
            ObserveAdapter(old, adapter);
        }

        internal override void DataChanged()
        {
            base.DataChanged();
            FlatRows = null;
        }

        public virtual bool ExpandGroup(int groupPos)
        {
            if (!_expanded.Add(groupPos)) return false;
            DataChanged();
            GroupExpand?.Invoke(this, new GroupExpandEventArgs(groupPos));
            return true;
        }

        public virtual bool CollapseGroup(int groupPos)
        {
            if (!_expanded.Remove(groupPos)) return false;
            DataChanged();
            GroupCollapse?.Invoke(this, new GroupCollapseEventArgs(groupPos));
            return true;
        }

        public bool IsGroupExpanded(int groupPosition) => _expanded.Contains(groupPosition);

        public static long GetPackedPositionForChild(int groupPosition, int childPosition)
            => (1L << 63) | ((long)(groupPosition & 0x7FFFFFFF) << 32) | (uint)childPosition;

        /// <summary>
        /// Android leaves the low 32 bits zero for a group. Here they are all ones, so group 0
        /// packs to the number Android uses as its null packed position. Android's
        /// GetPackedPositionGroup maps that number to -1, but this stub maps it to 0.
        /// </summary>
        public static long GetPackedPositionForGroup(int groupPosition) => (long)(groupPosition & 0x7FFFFFFF) << 32 | 0xFFFFFFFFL;
        public static int GetPackedPositionGroup(long packedPosition) => (int)((packedPosition >> 32) & 0x7FFFFFFF);
        public static int GetPackedPositionChild(long packedPosition) => packedPosition < 0 ? (int)(packedPosition & 0xFFFFFFFF) : -1;

        public virtual int GetFlatListPosition(long packedPosition)
        {
            int g = GetPackedPositionGroup(packedPosition), c = GetPackedPositionChild(packedPosition);
            var flat = GetFlatRows();
            return flat.FindIndex(r => r.group == g && r.child == c);
        }

        /// <summary>Groups and the children of expanded groups, as the list shows them (host use).</summary>
        internal List<(int group, int child, View view)> GetFlatRows()
        {
            if (FlatRows != null) return FlatRows;
            var list = new List<(int, int, View)>();
            if (_adapter != null)
                for (int g = 0; g < _adapter.GroupCount; g++)
                {
                    bool exp = _expanded.Contains(g);
                    var gv = _adapter.GetGroupView(g, exp, null, this);
                    if (gv != null && gv.Parent == null) gv.Parent = this;
                    list.Add((g, -1, gv));
                    if (!exp) continue;
                    int n = _adapter.GetChildrenCount(g);
                    for (int c = 0; c < n; c++)
                    {
                        var cv = _adapter.GetChildView(g, c, c == n - 1, null, this);
                        if (cv != null && cv.Parent == null) cv.Parent = this;
                        list.Add((g, c, cv));
                    }
                }
            FlatRows = list;
            return list;
        }

        internal override List<View> GetRows() => GetFlatRows().Select(r => r.view).ToList();

        /// <summary>A tap on a group header: expands or collapses it.</summary>
        internal void TapGroup(int group)
        {
            var row = GetFlatRows().FirstOrDefault(r => r.group == group && r.child == -1);
            if (GroupClick != null)
            {
                var e = new GroupClickEventArgs(true, this, row.view, group, _adapter.GetGroupId(group));
                GroupClick(this, e);
                if (e.Handled) return;
            }
            if (IsGroupExpanded(group)) CollapseGroup(group); else ExpandGroup(group);
        }

        internal void TapChild(int group, int child)
        {
            var row = GetFlatRows().FirstOrDefault(r => r.group == group && r.child == child);
            if (ChoiceMode == ChoiceMode.Single) { int flat = GetFlatListPosition(GetPackedPositionForChild(group, child)); if (flat >= 0) SetItemChecked(flat, true); }
            ChildClick?.Invoke(this, new ChildClickEventArgs(true, this, row.view, group, child, _adapter.GetChildId(group, child)));
        }

        public class ChildClickEventArgs : EventArgs
        {
            public ChildClickEventArgs(bool handled, ExpandableListView parent, View clickedView, int groupPosition, int childPosition, long id)
            { Handled = handled; Parent = parent; ClickedView = clickedView; GroupPosition = groupPosition; ChildPosition = childPosition; Id = id; }
            public bool Handled { get; set; }
            public ExpandableListView Parent { get; }
            public View ClickedView { get; }
            public int GroupPosition { get; }
            public int ChildPosition { get; }
            public long Id { get; }
        }

        public class GroupClickEventArgs : EventArgs
        {
            public GroupClickEventArgs(bool handled, ExpandableListView parent, View clickedView, int groupPosition, long id)
            { Handled = handled; Parent = parent; ClickedView = clickedView; GroupPosition = groupPosition; Id = id; }
            public bool Handled { get; set; }
            public ExpandableListView Parent { get; }
            public View ClickedView { get; }
            public int GroupPosition { get; }
            public long Id { get; }
        }

        public class GroupExpandEventArgs : EventArgs
        {
            public GroupExpandEventArgs(int groupPosition) { GroupPosition = groupPosition; }
            public int GroupPosition { get; }
        }

        public class GroupCollapseEventArgs : EventArgs
        {
            public GroupCollapseEventArgs(int groupPosition) { GroupPosition = groupPosition; }
            public int GroupPosition { get; }
        }
    }

    public abstract class AbsSpinner : AdapterView<ISpinnerAdapter>
    {
        ISpinnerAdapter _adapter;
        int _notified = InvalidPosition;
        bool _notifyPosted;

        protected AbsSpinner(Context context) : base(context) { }
        protected AbsSpinner(Context context, IAttributeSet attrs) : base(context) { }

        public override ISpinnerAdapter Adapter
        {
            get => _adapter;
            set
            {
                var old = _adapter;
                _adapter = value;
                _notified = InvalidPosition;
                ObserveAdapter(old, value);
                base.SetSelection(value != null && value.Count > 0 ? 0 : InvalidPosition);
                ScheduleSelectionNotify();
            }
        }

        internal override void DataChanged()
        {
            base.DataChanged();
            if (_adapter != null && SelectedItemPosition >= _adapter.Count) base.SetSelection(_adapter.Count - 1);
            if (_adapter != null && SelectedItemPosition < 0 && _adapter.Count > 0) base.SetSelection(0);
            ScheduleSelectionNotify();
        }

        public override void SetSelection(int position)
        {
            if (_adapter == null || position < 0 || position >= _adapter.Count) return;
            base.SetSelection(position);
            ScheduleSelectionNotify();
        }

        public void SetSelection(int position, bool animate) => SetSelection(position);

        // Android tells the listener about a new selection after the next layout, and only if it changed.
        void ScheduleSelectionNotify()
        {
            if (_notifyPosted) return;
            _notifyPosted = true;
            Device.Loop.Post(() =>
            {
                _notifyPosted = false;
                if (SelectedItemPosition == _notified) return;
                _notified = SelectedItemPosition;
                FireItemSelected(SelectedItemPosition);
            });
        }
    }

    public class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context) { }
        public string Prompt { get; set; }

        /// <summary>The rows of the drop-down (host use).</summary>
        internal override List<View> GetRows()
        {
            if (Rows != null) return Rows;
            var rows = new List<View>();
            if (Adapter != null)
                for (int i = 0; i < Adapter.Count; i++)
                {
                    var v = Adapter.GetDropDownView(i, null, this);
                    if (v != null && v.Parent == null) v.Parent = this;
                    rows.Add(v);
                }
            Rows = rows;
            return rows;
        }
    }

    // ---- toasts and popups ----

    public class Toast : Java.Lang.Object
    {
        readonly Context _context;
        string _text;

        public Toast(Context context) { _context = context; }

        public ToastLength Duration { get; set; }
        public View View { get; set; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context) { _text = text, Duration = duration };
        public static Toast MakeText(Context context, int resId, ToastLength duration) => MakeText(context, context.Resources.GetString(resId), duration);

        public void SetText(string s) => _text = s;
        public virtual void Show() => Device.Emit("toast: " + (_text ?? "").Replace("\n", " / "));
        /// <summary>
        /// Empty in this stub. Android hides a toast that is showing or waiting to show. Show here
        /// only emits the text and never uses View.
        /// </summary>
        public virtual void Cancel() { }
    }

    public class PopupMenu : Java.Lang.Object
    {
        readonly MenuImpl _menu;

        public PopupMenu(Context context, View anchor) { _menu = new MenuImpl(context); Anchor = anchor; }

        public View Anchor { get; }
        public IMenu Menu => _menu;
        public MenuInflater MenuInflater { get; } = new MenuInflater();
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public event EventHandler<DismissEventArgs> DismissEvent;

        public virtual void Show()
        {
            Device.OpenPopup = this;
            Device.Emit("dialog: popup [" + _menu.Describe() + "]");
        }

        public virtual void Dismiss()
        {
            if (Device.OpenPopup != this) return;
            Device.OpenPopup = null;
            DismissEvent?.Invoke(this, new DismissEventArgs(this));
        }

        /// <summary>Chooses the item with that title (host use).</summary>
        public bool Choose(string title)
        {
            var item = _menu.Find(title);
            if (item == null || !item.IsEnabled) return false;
            Device.OpenPopup = null;
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));
            DismissEvent?.Invoke(this, new DismissEventArgs(this));
            return true;
        }

        public string Describe() => _menu.Describe();

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }

        public class DismissEventArgs : EventArgs
        {
            public DismissEventArgs(PopupMenu menu) { Menu = menu; }
            public PopupMenu Menu { get; }
        }
    }
}

namespace Android.Database
{
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged() { }
        public virtual void OnInvalidated() { }
    }
}
