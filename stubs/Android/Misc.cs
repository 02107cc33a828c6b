// Stand-in for Android (Mono.Android): Android.Text, .Util, .Provider, .Accounts, .Speech.Tts,
// the framework's Android.Resource ids and Android.Manifest permission names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using Android.StandIn;

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string Internet = "android.permission.INTERNET";
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessWifiState = "android.permission.ACCESS_WIFI_STATE";
            public const string WakeLock = "android.permission.WAKE_LOCK";
            public const string Camera = "android.permission.CAMERA";
        }
    }

    /// <summary>The framework's own resources (android.R).</summary>
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Home = 16908332;
            public const int Text1 = 16908308;
            public const int Text2 = 16908309;
            public const int Content = 16908290;
        }

        public sealed class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SimpleListItem2 = 17367044;
            public const int SimpleListItemSingleChoice = 17367055;
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
            public const int SimpleDropDownItem1Line = 17367050;
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4,
        NumberFlagSigned = 4096, NumberFlagDecimal = 8192, TextVariationPassword = 128, TextFlagMultiLine = 131072
    }

    public interface ISpanned : Java.Lang.ICharSequence { }

    public interface IEditable : Java.Lang.ICharSequence { }

    internal sealed class Editable : Java.Lang.Object, IEditable, ISpanned
    {
        readonly string _s;
        public Editable(string s, string[] urls = null) { _s = s ?? ""; Urls = urls ?? Array.Empty<string>(); }
        /// <summary>The targets of the text's links, in order (its URLSpans).</summary>
        internal string[] Urls { get; }
        public int Length() => _s.Length;
        public char CharAt(int index) => _s[index];
        public override string ToString() => _s;
        public IEnumerator<char> GetEnumerator() => _s.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _s.GetEnumerator();
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }

    public class Html : Java.Lang.Object
    {
        /// <summary>The text an HTML fragment shows: tags dropped, breaks and paragraphs kept, entities decoded; links keep their targets.</summary>
        public static ISpanned FromHtml(string source)
        {
            var s = source ?? "";
            var urls = Regex.Matches(s, @"<a\s[^>]*href\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase).Select(m => System.Net.WebUtility.HtmlDecode(m.Groups[1].Value)).ToArray();
            s = Regex.Replace(s, @"\s+", " ");
            s = Regex.Replace(s, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"</?(p|div|h[1-6]|ul|ol)(\s[^>]*)?>", "\n\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<li(\s[^>]*)?>", "\n• ", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<[^>]+>", "");
            s = System.Net.WebUtility.HtmlDecode(s);
            s = Regex.Replace(s, @" *\n *", "\n");
            s = Regex.Replace(s, @"\n{3,}", "\n\n").Trim();
            // The result keeps only the plain text and the link targets; unlike Android's Spanned,
            // it has no style or URL spans, so bold or italic markup is lost.
            return new Editable(s, urls);
        }

        /// <summary>
        /// The flags are ignored, so compact mode still separates blocks with blank lines, unlike
        /// Android, where ModeCompact uses single line breaks.
        /// </summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags) => FromHtml(source);
    }

    public enum FromHtmlOptions { ModeLegacy = 0, ModeCompact = 63 }
}

namespace Android.Text.Method
{
    public interface IMovementMethod : Android.Runtime.IJavaObject { }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        static readonly LinkMovementMethod _instance = new LinkMovementMethod();
        public static IMovementMethod Instance => _instance;
    }
}

namespace Android.Text.Format
{
    public sealed class Formatter : Java.Lang.Object
    {
        public static string FormatIpAddress(int ipv4Address)
            => string.Join(".", Enumerable.Range(0, 4).Select(i => ((ipv4Address >> (8 * i)) & 0xff).ToString()));

    }
}

namespace Android.Util
{

    /// <summary>The attributes of an element of a layout file, as inflation hands them to a view's constructor.</summary>
    public interface IAttributeSet : Android.Runtime.IJavaObject
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceUri, string name);
        int GetAttributeIntValue(string namespaceUri, string name, int defaultValue);
        bool GetAttributeBooleanValue(string namespaceUri, string name, bool defaultValue);
        float GetAttributeFloatValue(string namespaceUri, string name, float defaultValue);
        int GetAttributeResourceValue(string namespaceUri, string name, int defaultValue);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// The density is fixed at 2 whatever the screen, where Android fills it from the display.
        /// </summary>
        public float Density = 2f;
    }

    public sealed class Log
    {
        /// <summary>
        /// All three levels write the same line to the debug output rather than to logcat, and
        /// return 0 rather than the number of bytes written.
        /// </summary>
        public static int Debug(string tag, string msg) { System.Diagnostics.Debug.WriteLine(tag + ": " + msg); return 0; }
        public static int Info(string tag, string msg) { System.Diagnostics.Debug.WriteLine(tag + ": " + msg); return 0; }
        public static int Error(string tag, string msg) { System.Diagnostics.Debug.WriteLine(tag + ": " + msg); return 0; }
    }

    public class Patterns : Java.Lang.Object
    {
        public static Java.Util.Regex.Pattern EmailAddress { get; } = Java.Util.Regex.Pattern.Compile(
            "[a-zA-Z0-9\\+\\.\\_\\%\\-\\+]{1,256}\\@[a-zA-Z0-9][a-zA-Z0-9\\-]{0,64}(\\.[a-zA-Z0-9][a-zA-Z0-9\\-]{0,25})+");
    }

    public class SparseBooleanArray : Java.Lang.Object
    {
        readonly SortedDictionary<int, bool> _map = new SortedDictionary<int, bool>();

        public virtual int Size() => _map.Count;
        public virtual bool Get(int key) => _map.TryGetValue(key, out var v) && v;
        public virtual bool Get(int key, bool valueIfKeyNotFound) => _map.TryGetValue(key, out var v) ? v : valueIfKeyNotFound;
        public virtual void Put(int key, bool value) => _map[key] = value;
        public virtual void Delete(int key) => _map.Remove(key);
        public virtual void Clear() => _map.Clear();
        public virtual bool ValueAt(int index) => _map.Values.ElementAt(index);
        internal int TrueCount => _map.Values.Count(v => v);
        internal int FirstTrue => _map.FirstOrDefault(kv => kv.Value).Key;
    }

    public class TypedValue : Java.Lang.Object
    {
        public int ResourceId;
        public int Data;
        public string String;

    }
}

namespace Android.Views
{
    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public enum KeyEventActions { Down = 0, Up = 1 }
    public enum Keycode { Back = 4, Enter = 66, Menu = 82 }
}

namespace Android.Provider
{
    public sealed class MediaStore : Java.Lang.Object
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }

    /// <summary>
    /// This class has no members, while Android's Settings carries the Secure, System and Global
    /// tables.
    /// </summary>
    public sealed class Settings : Java.Lang.Object
    {
    }
}

namespace Android.Accounts
{
    public class Account : Java.Lang.Object
    {
        public Account(string name, string type) { Name = name; Type = type; }
        public string Name;
        public string Type;
    }

    /// <summary>The stand-in phone has one account, its owner's.</summary>
    public class AccountManager : Java.Lang.Object
    {
        public static AccountManager Get(Context context) => new AccountManager();
        /// <summary>
        /// This always gives exactly one account of type com.google, named from the environment
        /// variable or a placeholder, whatever accounts the device holds.
        /// </summary>
        public Account[] GetAccounts() => new[] { new Account(System.Environment.GetEnvironmentVariable("LANMETRA_ACCOUNT") ?? "user@example.com", "com.google") };
    }
}

namespace Android.Speech.Tts
{
    public enum OperationResult { Error = -1, Success = 0, Stopped = -2 }
    public enum QueueMode { Flush = 0, Add = 1 }

    /// <summary>Speech comes out as printed "speak: TEXT" lines.</summary>
    public class TextToSpeech : Java.Lang.Object
    {
        bool _shutdown;

        public TextToSpeech(Context context, IOnInitListener listener)
        {
            // The init listener is always told Success through the main loop, and no engine is
            // bound; with no listener, nothing happens.
            if (listener != null) Device.Loop.Post(() => listener.OnInit(OperationResult.Success));
        }

        public Java.Util.Locale Language { get; set; }

        /// <summary>
        /// Queue mode and params are ignored: each call prints at once, so Flush does not cut off
        /// earlier speech.
        /// </summary>
        public virtual OperationResult Speak(string text, QueueMode queueMode, IDictionary<string, string> @params)
        {
            if (_shutdown) return OperationResult.Error;
            Device.Emit("speak: " + text);
            return OperationResult.Success;
        }

        public virtual OperationResult Stop() => OperationResult.Success;
        public virtual void Shutdown() => _shutdown = true;

        public interface IOnInitListener : Android.Runtime.IJavaObject
        {
            void OnInit(OperationResult status);
        }
    }
}
