// Stand-in for the device host: the phone and its user. Starts the app's launcher activity and turns
// typed commands into touches, printing what the phone shows (activity:, toast:, dialog:, speak:,
// intent:, error:). Usable in-process (Host.Start / Host.Run) or from stdin (Program).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Android.App;
using Android.StandIn;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
    public sealed class Host
    {
        readonly TextWriter _echo;
        readonly StringBuilder _capture = new StringBuilder();
        readonly object _lock = new object();
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <param name="echo">Where lines are printed as they happen (stdout for the command-line host; null in tests).</param>
        public Host(TextWriter echo = null)
        {
            _echo = echo;
            Device.EventPrinted += Print;
        }

        void Print(string line)
        {
            lock (_lock)
            {
                _capture.AppendLine(line);
                if (_echo != null) { _echo.WriteLine(line); _echo.Flush(); }
            }
        }

        string TakeCapture()
        {
            lock (_lock)
            {
                var s = _capture.ToString();
                _capture.Clear();
                return s;
            }
        }

        public Type Launcher { get; private set; }

        static OnlineServices.Server _network;

        /// <summary>
        /// The device's network: the online services stand-in as its HTTP(S) proxy, started once
        /// for the process, before the app makes its first request.
        /// </summary>
        public static OnlineServices.Server Network
        {
            get
            {
                if (_network == null)
                {
                    _network = new OnlineServices.Server();
                    _network.Start();
                    _network.UseAsProxyForThisProcess(Path.Combine(Path.GetTempPath(), "lanmetra-online-ca-" + Environment.ProcessId + ".pem"));
                }
                return _network;
            }
        }

        /// <summary>Installs the app on the device and starts its launcher; returns what was printed.</summary>
        public string Start(Assembly app)
        {
            _ = Network;
            Launcher = FindLauncher(app, out var label);
            if (Launcher == null) throw new InvalidOperationException("no activity with MainLauncher = true in " + app.GetName().Name);
            Device.Install(app, Launcher);
            if (FindManifest(app) is string manifest && (string)XDocument.Load(manifest).Root.Attribute("package") is string package)
                Device.PackageName = package;
            ActivityManagerStandIn.AppLabel = label ?? app.GetName().Name;
            Device.Launch(Launcher);
            Device.Loop.RunUntilIdle();
            return TakeCapture();
        }

        /// <summary>Ends the app (every activity and service, open dialogs and menus) and detaches from the device's events.</summary>
        public string Stop()
        {
            Device.Loop.Invoke(() =>
            {
                Device.OpenPopup?.Dismiss();
                Device.OpenActionMode?.Finish();
                while (Device.OpenDialog is Dialog d) d.Dismiss();
            });
            ActivityManagerStandIn.KillApp();
            Device.Loop.RunUntilIdle();
            var s = TakeCapture();
            Device.EventPrinted -= Print;
            return s;
        }

        /// <summary>The launcher: the activity with MainLauncher = true; if several, the manifest's MAIN/LAUNCHER one.</summary>
        public static Type FindLauncher(Assembly app, out string appLabel)
        {
            appLabel = null;
            Type[] types;
            try { types = app.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
            var launchers = types.Where(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttribute<ActivityAttribute>() is ActivityAttribute a && a.MainLauncher).OrderBy(t => t.FullName).ToList();
            var manifest = FindManifest(app);
            string manifestLauncher = null;
            if (manifest != null)
            {
                XNamespace android = "http://schemas.android.com/apk/res/android";
                var doc = XDocument.Load(manifest);
                var application = doc.Root.Element("application");
                appLabel = (string)application?.Attribute(android + "label");
                // A label that starts with @ is a resource reference, which a real device resolves
                // to the string it names; here it is dropped, so the launcher's label falls back
                // to the assembly name.
                if (appLabel != null && appLabel.StartsWith("@")) appLabel = null;
                foreach (var act in doc.Descendants("activity"))
                {
                    bool main = act.Descendants("action").Any(x => (string)x.Attribute(android + "name") == "android.intent.action.MAIN");
                    bool launcher = act.Descendants("category").Any(x => (string)x.Attribute(android + "name") == "android.intent.category.LAUNCHER");
                    if (main && launcher) { manifestLauncher = (string)act.Attribute(android + "name"); break; }
                }
            }
            if (manifestLauncher != null)
            {
                var simple = manifestLauncher.Substring(manifestLauncher.LastIndexOf('.') + 1);
                var m = types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && (t.FullName == manifestLauncher || t.Name == simple));
                if (m != null) return m;
            }
            // A real device shows one launcher entry for each activity with MAIN and LAUNCHER and
            // lets the user choose. This host starts just one: the manifest's launcher, or else
            // the first MainLauncher activity by full name.
            if (launchers.Count > 1)
                Console.Error.WriteLine("host: several launchers (" + string.Join(", ", launchers.Select(t => t.Name)) + "), none named in a manifest; starting " + launchers[0].Name);
            return launchers.FirstOrDefault();
        }

        static string FindManifest(Assembly app)
        {
            var env = Environment.GetEnvironmentVariable("LANMETRA_MANIFEST");
            if (!string.IsNullOrEmpty(env) && File.Exists(env)) return env;
            var dir = string.IsNullOrEmpty(app.Location) ? null : Path.GetDirectoryName(app.Location);
            for (int i = 0; dir != null && i < 6; i++, dir = Path.GetDirectoryName(dir))
            {
                foreach (var p in new[] { Path.Combine(dir, "AndroidManifest.xml"), Path.Combine(dir, "Properties", "AndroidManifest.xml") })
                    if (File.Exists(p)) return p;
            }
            return null;
        }

        /// <summary>Runs one command line; returns everything printed since the last call (events and the command's own output).</summary>
        public string Run(string command)
        {
            command = (command ?? "").Trim();
            if (command.Length == 0) return TakeCapture();
            int sp = command.IndexOf(' ');
            var verb = (sp < 0 ? command : command.Substring(0, sp)).ToLowerInvariant();
            var arg = sp < 0 ? "" : command.Substring(sp + 1).Trim();
            try
            {
                switch (verb)
                {
                    case "wait":
                        Device.Loop.RunFor(int.Parse(arg, Inv));
                        break;
                    case "gps":
                    {
                        var p = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, Inv)).ToArray();
                        if (p.Length < 2) throw new HostError("gps LAT LON [ALT SPEED COURSE]");
                        Gps.Fix(p[0], p[1], p.Length > 2 ? p[2] : (double?)null, p.Length > 3 ? (float)p[3] : (float?)null, p.Length > 4 ? (float)p[4] : (float?)null);
                        break;
                    }
                    default:
                        Device.Loop.Invoke(() =>
                        {
                            try { OnUi(verb, arg); }
                            catch (HostError e) { Print("error: " + e.Message); }
                        });
                        break;
                }
            }
            catch (HostError e) { Print("error: " + e.Message); }
            catch (FormatException e) { Print("error: " + e.Message); }
            Device.Loop.RunUntilIdle();
            return TakeCapture();
        }

        sealed class HostError : Exception { public HostError(string m) : base(m) { } }

        // ---- commands, on the UI thread ----

        void OnUi(string verb, string arg)
        {
            var act = Device.Current;
            switch (verb)
            {
                case "screen": Print(Screen()); return;
                case "back": Back(); return;
                case "menu": Menu(arg); return;
                case "popup": Popup(arg); return;
                case "dialog": DialogButton(arg); return;
                case "maptap":
                {
                    var p = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, Inv)).ToArray();
                    if (p.Length < 2) throw new HostError("maptap LAT LON");
                    if (!Map().Tap(p[0], p[1])) throw new HostError("the map took no tap at " + arg);
                    return;
                }
                case "marker":
                    if (!Map().TapMarker(arg)) throw new HostError("no marker " + arg);
                    return;
            }
            if (act == null) throw new HostError("no activity");
            var (idName, rest) = Split(arg);
            switch (verb)
            {
                case "tap": Tap(idName, rest, false); break;
                case "longtap": Tap(idName, rest, true); break;
                case "type":
                {
                    var v = Target<TextView>(idName, null);
                    if (!(v is EditText)) throw new HostError(idName + " is no text field");
                    // This replaces the field's whole text with a single assignment. A keyboard on
                    // a real device would instead insert characters one at a time at the cursor,
                    // keeping the text already there.
                    v.Text = rest;
                    break;
                }
                case "check":
                {
                    var v = Target<CompoundButton>(idName, null);
                    bool on = rest == "on" || rest == "true" || rest == "1";
                    if (v.Checked == on) break;
                    if (!on && v is RadioButton) throw new HostError("a radio button is unchecked by checking another");
                    v.PerformClick();
                    break;
                }
                case "pick":
                {
                    var v = Target<AbsSpinner>(idName, null);
                    int row = int.Parse(rest, Inv);
                    if (row < 0 || row >= v.Count) throw new HostError(idName + " has no row " + row);
                    v.SetSelection(row);
                    break;
                }
                case "seek":
                {
                    var v = Target<ProgressBar>(idName, null);
                    int n = int.Parse(rest, Inv);
                    if (v is SeekBar sb) sb.UserSeek(n);
                    else if (v is RatingBar rb) rb.Rating = n;
                    else throw new HostError(idName + " is no seek bar");
                    break;
                }
                case "tab":
                {
                    int n = int.Parse(arg, Inv);
                    var pager = AllViews(Roots()).Select(x => x.view).OfType<ViewPager>().FirstOrDefault(p => p.IsShown) ?? throw new HostError("no pager on screen");
                    if (pager.Adapter == null || n < 0 || n >= pager.Adapter.Count) throw new HostError("no tab " + n);
                    pager.SetCurrentItem(n, true);
                    break;
                }
                default: throw new HostError("unknown command " + verb);
            }
        }

        static (string, string) Split(string arg)
        {
            int sp = arg.IndexOf(' ');
            return sp < 0 ? (arg, "") : (arg.Substring(0, sp), arg.Substring(sp + 1));
        }

        void Back()
        {
            if (Device.OpenPopup != null) { Device.OpenPopup.Dismiss(); return; }
            if (Device.OpenDialog is Dialog d) { if (d.Cancelable) d.Cancel(); return; }
            if (Device.OpenActionMode != null) { Device.OpenActionMode.Finish(); return; }
            var act = Device.Current ?? throw new HostError("no activity");
            act.OnBackPressed();
        }

        void Menu(string title)
        {
            var mode = Device.OpenActionMode as ActionModeImpl;
            MenuImpl menu = mode != null ? mode.MenuImpl : (Device.Current ?? throw new HostError("no activity")).GetOptionsMenu();
            if (title.Length == 0) { Print("menu: " + menu.Describe()); return; }
            var item = menu.Find(title) ?? throw new HostError("no menu item " + title);
            if (!item.IsEnabled) throw new HostError("menu item " + title + " is disabled");
            if (mode != null) mode.Click(item); else Device.Current.SelectOptionsItem(item);
        }

        void Popup(string text)
        {
            if (Device.OpenPopup is PopupMenu p)
            {
                if (!p.Choose(text)) throw new HostError("no popup item " + text);
                return;
            }
            if (Device.OpenDialog is AlertDialog d && d.Items != null)
            {
                if (!d.ChooseItem(text)) throw new HostError("no list item " + text);
                return;
            }
            throw new HostError("no popup open");
        }

        void DialogButton(string text)
        {
            if (!(Device.OpenDialog is AlertDialog d)) throw new HostError("no dialog open");
            if (!d.PressButton(text)) throw new HostError("no enabled dialog button " + text);
        }

        IHostMapView Map()
        {
            // When no map is on screen, this falls back to any registered map view. A user of a
            // real device could only touch a map that is shown.
            var m = AllViews(Roots()).Select(x => x.view).OfType<IHostMapView>().FirstOrDefault(v => !(v is View view) || view.IsShown)
                ?? Device.RegisteredMapViews().FirstOrDefault();
            return m ?? throw new HostError("no map on screen");
        }

        // ---- finding views ----

        /// <summary>What the user can touch: an open dialog's view first, then the activity's window.</summary>
        static List<View> Roots()
        {
            var roots = new List<View>();
            if (Device.OpenDialog is Dialog d && DialogView(d) is View dv) roots.Add(dv);
            // The activity's window stays searchable while a dialog is open, so its views can
            // still be tapped. On a real device, a modal dialog keeps touches from reaching the
            // activity beneath it.
            if (Device.Current != null) roots.Add(Device.Current.ContentRoot);
            return roots;
        }

        static View DialogView(Dialog d) => d is AlertDialog a ? a.CustomView : typeof(Dialog).GetProperty("ContentView", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(d) as View;

        /// <summary>Every view on screen with its list and row (row -1 outside lists); pagers show their current page only.</summary>
        static IEnumerable<(View view, AdapterView list, string row)> AllViews(IEnumerable<View> roots)
        {
            foreach (var r in roots)
                foreach (var x in Walk(r, null, null)) yield return x;
        }

        static IEnumerable<(View view, AdapterView list, string row)> Walk(View v, AdapterView list, string row)
        {
            if (v == null) yield break;
            yield return (v, list, row);
            if (v is AdapterView av)
            {
                foreach (var (key, rv) in Rows(av))
                    foreach (var x in Walk(rv, av, key)) yield return x;
                yield break;
            }
            if (v is ViewPager pager)
            {
                foreach (var x in Walk(pager.CurrentPageView, list, row)) yield return x;
                yield break;
            }
            if (v is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                    foreach (var x in Walk(g.GetChildAt(i), list, row)) yield return x;
        }

        static IEnumerable<(string key, View view)> Rows(AdapterView av)
        {
            if (av is ExpandableListView ex)
                return ex.GetFlatRows().Select(r => (r.child < 0 ? r.group.ToString(Inv) : r.group + "." + r.child, r.view));
            if (av is AbsSpinner) return Enumerable.Empty<(string, View)>();
            return av.GetRows().Select((v, i) => (i.ToString(Inv), v));
        }

        static int IdOf(string name)
        {
            var id = Device.Resources.IdOf("id", name);
            if (id != 0) return id;
            var f = typeof(Android.Resource.Id).GetFields().FirstOrDefault(x => string.Equals(x.Name, name.Replace("_", ""), StringComparison.OrdinalIgnoreCase));
            if (f != null) return (int)f.GetValue(null);
            throw new HostError("unknown id " + name);
        }

        static string NameOfId(int id)
        {
            if (id == -1 || id == 0) return null;
            return Device.Resources.NameOf("id", id)
                ?? typeof(Android.Resource.Id).GetFields().FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name.ToLowerInvariant()
                ?? "#" + id.ToString(Inv);
        }

        T Target<T>(string idName, string row) where T : View
        {
            int id = IdOf(idName);
            var found = AllViews(Roots()).Where(x => x.view.Id == id && (row == null || x.row == row)).ToList();
            if (found.Count == 0) throw new HostError("no view " + idName + (row != null ? " in row " + row : "") + " on screen");
            var shown = found.Where(x => x.view.IsShown && (x.list == null || x.list.IsShown)).ToList();
            if (shown.Count == 0) throw new HostError(idName + " is not visible");
            var v = shown[0].view as T ?? throw new HostError(idName + " is a " + shown[0].view.GetType().Name);
            if (!v.Enabled) throw new HostError(idName + " is disabled");
            return v;
        }

        void Tap(string idName, string row, bool longTap)
        {
            row = row.Length == 0 ? null : row;
            int id = IdOf(idName);
            var listHit = AllViews(Roots()).FirstOrDefault(x => x.view.Id == id && x.view is AdapterView && x.view.IsShown);
            if (listHit.view is AdapterView av && row != null && !(av is AbsSpinner))
            {
                if (!av.Enabled) throw new HostError(idName + " is disabled");
                if (av is ExpandableListView ex)
                {
                    var parts = row.Split('.');
                    int g = int.Parse(parts[0], Inv);
                    if (g < 0 || g >= (ex.ExpandableListAdapter?.GroupCount ?? 0)) throw new HostError(idName + " has no group " + g);
                    if (parts.Length == 1)
                    {
                        if (longTap) { int flat = ex.GetFlatListPosition(ExpandableListView.GetPackedPositionForGroup(g)); ex.LongTapRow(flat); }
                        else ex.TapGroup(g);
                    }
                    else
                    {
                        int c = int.Parse(parts[1], Inv);
                        if (!ex.IsGroupExpanded(g) || c < 0 || c >= ex.ExpandableListAdapter.GetChildrenCount(g)) throw new HostError(idName + " shows no row " + row);
                        if (longTap) ex.LongTapRow(ex.GetFlatListPosition(ExpandableListView.GetPackedPositionForChild(g, c)));
                        else ex.TapChild(g, c);
                    }
                    return;
                }
                if (av is AbsListView lv)
                {
                    int r = int.Parse(row, Inv);
                    // Any row below Count can be tapped, whether or not it is scrolled into view.
                    // A user of a real device would first have to scroll the row onto the screen.
                    if (r < 0 || r >= lv.Count) throw new HostError(idName + " has no row " + r);
                    if (longTap) lv.LongTapRow(r); else lv.TapRow(r);
                    return;
                }
            }
            var v = Target<View>(idName, row);
            // The click is invoked directly, with no touch events dispatched first. Touch
            // listeners and pressed states that a real finger would trigger never run.
            if (longTap) v.PerformLongClick(); else v.PerformClick();
        }

        // ---- describing the screen ----

        public string Screen()
        {
            var sb = new StringBuilder();
            var act = Device.Current;
            if (act == null) { sb.Append("screen: none"); return sb.ToString(); }
            sb.Append("screen: ").Append(act.GetType().Name).Append(" \"").Append(act.Title).Append('"');
            if (act.ProgressVisible) sb.Append(" (busy)");
            sb.AppendLine();
            Describe(act.ContentRoot, sb, 1);
            var menu = act.GetOptionsMenu();
            if (menu.Size() > 0) sb.AppendLine("menu: " + menu.Describe());
            if (Device.OpenActionMode is ActionModeImpl mode) sb.AppendLine("actionmode: " + mode.Describe());
            if (Device.OpenDialog is Dialog d)
            {
                sb.AppendLine("dialog: " + d.Describe());
                if (DialogView(d) is View dv) Describe(dv, sb, 1);
            }
            if (Device.OpenPopup is PopupMenu p) sb.AppendLine("popup: " + p.Describe());
            return sb.ToString().TrimEnd();
        }

        static void Describe(View v, StringBuilder sb, int depth)
        {
            if (v == null) return;
            var name = NameOfId(v.Id);
            bool line = name != null || v is IHostMapView;
            if (line)
            {
                sb.Append(new string(' ', depth * 2)).Append(v.GetType().Name);
                if (name != null) sb.Append(' ').Append(name);
                sb.Append(State(v)).AppendLine();
            }
            int inner = line ? depth + 1 : depth;
            if (v.Visibility != ViewStates.Visible) return;
            if (v is IHostMapView map)
            {
                foreach (var l in (map.Describe() ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries))
                    sb.Append(new string(' ', inner * 2)).Append("map: ").AppendLine(l.TrimEnd('\r'));
            }
            if (v is AdapterView av) { DescribeRows(av, sb, inner); return; }
            if (v is ViewPager pager) { Describe(pager.CurrentPageView, sb, inner); return; }
            if (v is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++) Describe(g.GetChildAt(i), sb, inner);
        }

        static string State(View v)
        {
            var s = new StringBuilder();
            if (v is TextView tv && !(v is EditText && tv.Text.Length == 0 && tv.Hint != null)) { if (tv.Text.Length > 0 || v is EditText) s.Append(" \"").Append(tv.Text.Replace("\n", "\\n")).Append('"'); }
            else if (v is EditText et) s.Append(" \"\" hint=\"").Append(et.Hint).Append('"');
            if (v is CompoundButton cb) s.Append(cb.Checked ? " [x]" : " [ ]");
            if (v is AbsSpinner sp)
            {
                s.Append(" sel=").Append(sp.SelectedItemPosition);
                var rows = sp.GetRows();
                s.Append(" {").Append(string.Join(" | ", rows.Select((r, i) => (i == sp.SelectedItemPosition ? "*" : "") + RowText(r)))).Append('}');
            }
            if (v is RatingBar rb) s.Append(" rating=").Append(rb.Rating.ToString(Inv));
            else if (v is ProgressBar pb) s.Append(" progress=").Append(pb.Progress).Append('/').Append(pb.Max);
            if (v is ImageView iv && iv.DescribeImage() is string img) s.Append(" img=").Append(img);
            if (v is ViewPager pager && pager.Adapter != null)
            {
                var titles = Enumerable.Range(0, pager.Adapter.Count).Select(i => (i == pager.CurrentItem ? "*" : "") + (pager.Adapter.GetPageTitle(i) ?? i.ToString(Inv)));
                s.Append(" tab ").Append(pager.CurrentItem).Append(" [").Append(string.Join(" | ", titles)).Append(']');
            }
            if (!v.Enabled) s.Append(" (disabled)");
            if (v.Visibility == ViewStates.Gone) s.Append(" (gone)");
            else if (v.Visibility == ViewStates.Invisible) s.Append(" (invisible)");
            return s.ToString();
        }

        const int MaxRows = 200;

        static void DescribeRows(AdapterView av, StringBuilder sb, int depth)
        {
            if (av is AbsSpinner) return;
            var rows = Rows(av).ToList();
            var lv = av as AbsListView;
            int n = 0;
            foreach (var (key, view) in rows)
            {
                if (n++ >= MaxRows) { sb.Append(new string(' ', depth * 2)).AppendLine("... " + (rows.Count - MaxRows) + " more rows"); break; }
                bool checkedRow = false;
                if (lv != null && !(av is ExpandableListView) && int.TryParse(key, out var pos)) checkedRow = lv.IsItemChecked(pos);
                string mark = "";
                if (av is ExpandableListView ex2 && !key.Contains('.')) mark = ex2.IsGroupExpanded(int.Parse(key, Inv)) ? "-" : "+";
                sb.Append(new string(' ', depth * 2)).Append('[').Append(key).Append(']').Append(checkedRow ? "*" : "").Append(mark).Append(' ').AppendLine(RowText(view));
            }
        }

        /// <summary>A row as the eye reads it: its texts, check boxes, and the ids of its buttons.</summary>
        static string RowText(View row)
        {
            if (row == null) return "";
            var parts = new List<string>();
            foreach (var x in Walk(row, null, null).Select(x => x.view))
            {
                if (!x.IsShownWithin(row)) continue;
                if (x is CompoundButton cb) parts.Add((cb.Checked ? "[x] " : "[ ] ") + cb.Text);
                else if (x is TextView tv) { if (tv.Text.Length > 0) parts.Add(tv.Text.Replace("\n", "\\n")); }
                else if (x is ImageView iv && NameOfId(iv.Id) is string n && (iv.HasClickHandler || iv is ImageButton)) parts.Add("<" + n + (iv.DescribeImage() is string im ? " " + im : "") + ">");
            }
            return string.Join(" | ", parts);
        }
    }

    static class ViewExtensions
    {
        public static bool IsShownWithin(this View v, View root)
        {
            for (var x = v; x != null; x = x.Parent as View)
            {
                if (x.Visibility != ViewStates.Visible) return false;
                if (x == root) return true;
            }
            return true;
        }
    }
}
