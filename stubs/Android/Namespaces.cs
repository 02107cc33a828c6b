// Stand-in for Android (Mono.Android): Android.Preferences, .Hardware, .Media, .Telephony, .Webkit,
// .Text.Style, .Views.Animations, Java.Net and Java.Security - namespaces the app's files import.
using System;
using Android.Content;

namespace Android.Preferences
{
    public class PreferenceManager : Java.Lang.Object
    {
    }
}

namespace Android.Hardware
{
    public class SensorManager : Java.Lang.Object
    {
    }
}

namespace Android.Media
{
    public enum Stream { VoiceCall = 0, System = 1, Ring = 2, Music = 3, Alarm = 4, Notification = 5 }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
    }
}

namespace Android.Webkit
{
    public class WebView : Android.Views.View
    {
        public WebView(Context context) : base(context) { }
        public WebView(Context context, Android.Util.IAttributeSet attrs) : base(context) { }
        public string Url { get; private set; }
    }
}

namespace Android.Text.Style
{
    public class StyleSpan : Java.Lang.Object
    {
        public StyleSpan(Android.Graphics.TypefaceStyle style) { Style = style; }
        public Android.Graphics.TypefaceStyle Style { get; }
    }
}

namespace Android.Views.Animations
{
    public abstract class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
    }
}

namespace Java.Net
{
    public class URLEncoder : Java.Lang.Object
    {
        /// <summary>
        /// The enc argument is ignored and UTF-8 is always used, where Java encodes with the named
        /// charset and throws for an unknown one.
        /// </summary>
        public static string Encode(string s, string enc) => System.Net.WebUtility.UrlEncode(s);
    }
}

namespace Java.Security
{
    public class MessageDigest : Java.Lang.Object
    {
        readonly string _algorithm;
        MessageDigest(string algorithm) { _algorithm = algorithm; }
    }
}
