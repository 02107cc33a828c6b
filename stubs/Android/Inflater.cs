// Stand-in for Android (Mono.Android): layout inflation from the app's Resources/layout XML files,
// with ids and names taken from the app's generated Resource class.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.StandIn;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public class InflateException : Exception
    {
        public InflateException(string message) : base(message) { }
        public InflateException(string message, Exception inner) : base(message, inner) { }
    }

    internal sealed class XmlLayoutInflater : LayoutInflater
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly ConcurrentDictionary<string, Type> _types = new ConcurrentDictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        static readonly ConcurrentDictionary<string, XDocument> _docs = new ConcurrentDictionary<string, XDocument>();
        readonly Context _context;

        public XmlLayoutInflater(Context context) { _context = context; }
        public override Context Context => _context;

        public override View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View view = Framework(resource);
            if (view == null)
            {
                var name = Device.Resources.NameOf("layout", resource)
                    ?? throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resource.ToString("x"));
                var doc = Load(name);
                var el = doc.Root;
                if (el.Name.LocalName == "merge")
                {
                    if (root == null || !attachToRoot) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                    foreach (var c in el.Elements()) AddChild(root, c);
                    return root;
                }
                view = Create(el, root);
            }
            if (root != null && attachToRoot) { root.AddView(view); return root; }
            return view;
        }

        static XDocument Load(string layoutName)
        {
            return _docs.GetOrAdd(layoutName, n =>
            {
                var file = Device.FindResourceFile("layout", n, ".xml")
                    ?? throw new Android.Content.Res.Resources.NotFoundException("layout/" + n + ".xml not found under " + (Device.ResourcesDir ?? "(no Resources folder)"));
                return XDocument.Load(file, LoadOptions.SetLineInfo);
            });
        }

        /// <summary>The framework's simple row layouts: one TextView (android.R.id.text1).</summary>
        View Framework(int resource)
        {
            switch (resource)
            {
                case Android.Resource.Layout.SimpleListItem1:
                case Android.Resource.Layout.SimpleSpinnerItem:
                case Android.Resource.Layout.SimpleSpinnerDropDownItem:
                case Android.Resource.Layout.SimpleDropDownItem1Line:
                // Android's simple_list_item_single_choice is a CheckedTextView; this stub gives
                // the same plain TextView with id text1 as the other one-line rows.
                case Android.Resource.Layout.SimpleListItemSingleChoice:
                    return new TextView(_context) { Id = Android.Resource.Id.Text1 };
                // Android builds simple_list_item_2 as a TwoLineListItem; this stub puts the two
                // TextViews, text1 and text2, in a plain LinearLayout.
                case Android.Resource.Layout.SimpleListItem2:
                    var l = new LinearLayout(_context);
                    l.AddView(new TextView(_context) { Id = Android.Resource.Id.Text1 });
                    l.AddView(new TextView(_context) { Id = Android.Resource.Id.Text2 });
                    return l;
            }
            return null;
        }

        void AddChild(ViewGroup parent, XElement el)
        {
            // For <requestFocus />, Android gives focus to the enclosing view; this stub drops the
            // tag and does nothing.
            if (el.Name.LocalName == "requestFocus") return;
            if (el.Name.LocalName == "include")
            {
                var layout = (string)el.Attribute("layout");
                if (layout == null || !layout.StartsWith("@layout/")) throw new InflateException("<include /> needs a valid layout attribute");
                var doc = Load(layout.Substring(8));
                if (doc.Root.Name.LocalName == "merge") { foreach (var c in doc.Root.Elements()) AddChild(parent, c); return; }
                var v = Create(doc.Root, parent);
                // Android also lets layout_width and layout_height on <include> override those of
                // the included root; this stub carries over only id and visibility.
                var id = (string)el.Attribute(AndroidNs + "id");
                if (id != null) v.Id = IdOf(id);
                var vis = (string)el.Attribute(AndroidNs + "visibility");
                if (vis != null) v.Visibility = Visibility(vis);
                parent.AddView(v);
                return;
            }
            parent.AddView(Create(el, parent));
        }

        View Create(XElement el, ViewGroup parent)
        {
            var tag = el.Name.LocalName;
            if (tag == "view") tag = (string)el.Attribute("class") ?? tag;
            var type = ResolveType(tag)
                ?? throw new InflateException("Binary XML file line #" + ((System.Xml.IXmlLineInfo)el).LineNumber + ": Error inflating class " + tag);
            var attrs = new XmlAttributeSet(el);
            View view;
            try
            {
                var c2 = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
                if (c2 != null) view = (View)c2.Invoke(new object[] { _context, attrs });
                else
                {
                    var c1 = type.GetConstructor(new[] { typeof(Context) })
                        ?? throw new InflateException("Error inflating class " + tag + ": no (Context) or (Context, IAttributeSet) constructor");
                    view = (View)c1.Invoke(new object[] { _context });
                }
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                throw new InflateException("Binary XML file line #" + ((System.Xml.IXmlLineInfo)el).LineNumber + ": Error inflating class " + tag, ex.InnerException);
            }
            Apply(view, el);
            if (view is ViewGroup g)
                foreach (var c in el.Elements()) AddChild(g, c);
            view.FinishInflate();
            return view;
        }

        static Type ResolveType(string tag)
        {
            return _types.GetOrAdd(tag, t =>
            {
                var mono = typeof(View).Assembly;
                // For <fragment>, Android creates the named fragment and inserts its view; this
                // stub puts an empty FrameLayout there instead.
                if (t == "fragment") return typeof(FrameLayout);
                if (!t.Contains('.'))
                {
                    foreach (var ns in new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." })
                    {
                        var ty = mono.GetType(ns + t);
                        if (ty != null && typeof(View).IsAssignableFrom(ty)) return ty;
                    }
                    return null;
                }
                // android.support.v4.view.ViewPager, CtlSwipeView.TabPageIndicator, lowercased namespaces ...
                var assemblies = new List<Assembly>();
                if (Device.AppAssembly != null) assemblies.Add(Device.AppAssembly);
                assemblies.Add(mono);
                assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies().Where(a => !assemblies.Contains(a) && !a.IsDynamic));
                foreach (var a in assemblies)
                {
                    Type[] types;
                    try { types = a.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(x => x != null).ToArray(); }
                    foreach (var ty in types)
                        if (typeof(View).IsAssignableFrom(ty) && string.Equals(ty.FullName, t, StringComparison.OrdinalIgnoreCase)) return ty;
                }
                // a Java-style name whose last part is a class of the app or of the stand-in
                var simple = t.Substring(t.LastIndexOf('.') + 1);
                foreach (var a in assemblies)
                {
                    Type[] types;
                    try { types = a.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(x => x != null).ToArray(); }
                    var m = types.Where(ty => typeof(View).IsAssignableFrom(ty) && ty.Name == simple).ToList();
                    if (m.Count == 1) return m[0];
                }
                return null;
            });
        }

        internal static int IdOf(string value)
        {
            if (value.StartsWith("@+id/")) return Device.Resources.IdForViewName(value.Substring(5));
            if (value.StartsWith("@id/")) return Device.Resources.IdForViewName(value.Substring(4));
            if (value.StartsWith("@android:id/"))
            {
                var f = typeof(Android.Resource.Id).GetFields().FirstOrDefault(x => string.Equals(x.Name, value.Substring(12).Replace("_", ""), StringComparison.OrdinalIgnoreCase));
                return f != null ? (int)f.GetValue(null) : -1;
            }
            return -1;
        }

        static ViewStates Visibility(string v) => v == "gone" ? ViewStates.Gone : v == "invisible" ? ViewStates.Invisible : ViewStates.Visible;

        internal static string Text(string v)
        {
            if (v == null) return null;
            if (v.StartsWith("@string/"))
            {
                var id = Device.Resources.IdOf("string", v.Substring(8));
                if (id != 0) { try { return Android.Content.Res.Resources.Instance.GetString(id); } catch (Exception) { } }
                return StringsFile(v.Substring(8)) ?? v;
            }
            return v.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");
        }

        static string StringsFile(string name)
        {
            var dir = Device.ResourcesDir == null ? null : Path.Combine(Device.ResourcesDir, "values");
            if (dir == null || !Directory.Exists(dir)) return null;
            foreach (var f in Directory.GetFiles(dir, "*.xml"))
                foreach (var e in XDocument.Load(f).Root.Elements("string"))
                    if ((string)e.Attribute("name") == name) return e.Value;
            return null;
        }

        static int Size(string v)
        {
            if (v == null) return ViewGroup.LayoutParams.WrapContent;
            if (v == "match_parent" || v == "fill_parent") return ViewGroup.LayoutParams.MatchParent;
            if (v == "wrap_content") return ViewGroup.LayoutParams.WrapContent;
            var num = new string(v.TakeWhile(ch => char.IsDigit(ch) || ch == '.').ToArray());
            if (!float.TryParse(num, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f)) return ViewGroup.LayoutParams.WrapContent;
            // Android scales dp and sp by the display density, and sp also by the font scale; this
            // stub uses a fixed factor of 2, so "16dp" gives 32 while "10px" or "10" gives 10.
            return v.EndsWith("dp") || v.EndsWith("dip") || v.EndsWith("sp") ? (int)(f * 2) : (int)f;
        }

        static void Apply(View view, XElement el)
        {
            string A(string name) => (string)el.Attribute(AndroidNs + name);
            var id = A("id");
            if (id != null) view.Id = IdOf(id);
            // Android gets layout params from the parent, keeping margins, weight and gravity, and
            // throws when layout_width or layout_height is missing; this stub keeps only width and
            // height and treats a missing one as wrap_content.
            view.LayoutParameters = new ViewGroup.LayoutParams(Size(A("layout_width")), Size(A("layout_height")));
            if (A("visibility") is string vis) view.Visibility = Visibility(vis);
            if (A("enabled") is string en) view.Enabled = en != "false";
            if (A("tag") is string tg) view.Tag = new Java.Lang.String(Text(tg));
            if (view is TextView tv)
            {
                if (A("text") is string text) tv.Text = Text(text);
                if (A("hint") is string hint) tv.Hint = Text(hint);
                // Android maps every inputType value to its flags; here only values starting with
                // "number" take effect, as ClassNumber, and all others are ignored.
                if (A("inputType") is string it && it.StartsWith("number")) tv.InputType = Android.Text.InputTypes.ClassNumber;
            }
            if (view is CompoundButton cb && A("checked") is string ch) cb.Checked = ch == "true";
            if (view is Switch sw) { sw.TextOn = Text(A("textOn")); sw.TextOff = Text(A("textOff")); }
            if (view is ToggleButton tb) { tb.TextOn = Text(A("textOn")); tb.TextOff = Text(A("textOff")); }
            if (view is ProgressBar pb)
            {
                if (A("max") is string max && int.TryParse(max, out var m)) pb.Max = m;
                if (A("progress") is string pr && int.TryParse(pr, out var p)) pb.Progress = p;
                if (A("indeterminate") is string ind) pb.Indeterminate = ind == "true";
            }
            if (view is RatingBar rb && A("numStars") is string ns && int.TryParse(ns, out var n)) rb.NumStars = n;
            // Only @drawable/ sources are loaded here; Android's android:src also accepts
            // @mipmap/, @android:drawable/ and color values.
            if (view is ImageView iv && A("src") is string src && src.StartsWith("@drawable/"))
                iv.SetImageResource(Device.Resources.IdOf("drawable", src.Substring(10)));
            if (view is LinearLayout ll && A("orientation") == "vertical") ll.Orientation = Orientation.Vertical;
            if (view is Spinner sp && A("prompt") is string prompt) sp.Prompt = Text(prompt);
        }
    }

    internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        readonly List<XAttribute> _attrs;
        public XmlAttributeSet(XElement el) { _attrs = el.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList(); }

        public int AttributeCount => _attrs.Count;
        public string GetAttributeName(int index) => _attrs[index].Name.LocalName;
        public string GetAttributeValue(int index) => _attrs[index].Value;

        public string GetAttributeValue(string namespaceUri, string name)
            => _attrs.FirstOrDefault(a => a.Name.LocalName == name && (namespaceUri == null || a.Name.NamespaceName == namespaceUri))?.Value;

        /// <summary>
        /// Android's XML attribute sets also read hex such as 0x10 and #RRGGBB; int.TryParse here
        /// takes only decimal, so those values give defaultValue.
        /// </summary>
        public int GetAttributeIntValue(string namespaceUri, string name, int defaultValue)
            => int.TryParse(GetAttributeValue(namespaceUri, name), out var v) ? v : defaultValue;

        /// <summary>
        /// Android's XML attribute sets also read "1" and "TRUE" as true; here only the exact text
        /// "true" counts as true.
        /// </summary>
        public bool GetAttributeBooleanValue(string namespaceUri, string name, bool defaultValue)
            => GetAttributeValue(namespaceUri, name) is string s ? s == "true" : defaultValue;

        public float GetAttributeFloatValue(string namespaceUri, string name, float defaultValue)
            => float.TryParse(GetAttributeValue(namespaceUri, name), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : defaultValue;

        public int GetAttributeResourceValue(string namespaceUri, string name, int defaultValue)
        {
            var s = GetAttributeValue(namespaceUri, name);
            if (s == null || !s.StartsWith("@")) return defaultValue;
            var v = s.TrimStart('@', '+');
            int slash = v.IndexOf('/');
            if (slash < 0) return defaultValue;
            var kind = v.Substring(0, slash);
            if (kind == "id") return XmlLayoutInflater.IdOf(s);
            var id = Device.Resources.IdOf(kind, v.Substring(slash + 1));
            return id != 0 ? id : defaultValue;
        }
    }
}
