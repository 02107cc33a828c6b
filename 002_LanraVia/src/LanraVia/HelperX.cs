using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using LanraVia.Db;
using LanraVia.Geo;
using Newtonsoft.Json;

namespace LanraVia
{
    /// <summary>
    /// Small platform independent helpers: bit flags, clipping, strings, dates, exceptions and
    /// (de)serialisation.
    /// </summary>
    public static class HelperX
    {
        #region Flags

        /// <summary>
        /// True if any bit of flag is set in v. A flag of 0 is never set.
        /// </summary>
        public static bool IsFlagSet(this int v, int flag)
        {
            return (v & flag) != 0;
        }

        public static bool IsFlagSet(this int v, EnumsConsts.eFlags flag)
        {
            return IsFlagSet(v, (int)flag);
        }

        public static bool IsFlagNotSet(this int v, int flag)
        {
            return !IsFlagSet(v, flag);
        }

        public static bool IsFlagNotSet(this int v, EnumsConsts.eFlags flag)
        {
            return !IsFlagSet(v, (int)flag);
        }

        /// <summary>
        /// Sets the bits of flag in v, or clears them when on is false.
        /// </summary>
        public static void FlagSet(ref int v, int flag, bool on = true)
        {
            if (on)
            {
                v |= flag;
            }
            else
            {
                v &= ~flag;
            }
        }

        public static void FlagSet(ref int v, EnumsConsts.eFlags flag, bool on = true)
        {
            FlagSet(ref v, (int)flag, on);
        }

        public static void FlagClear(ref int v, int flag)
        {
            v &= ~flag;
        }

        public static void FlagClear(ref int v, EnumsConsts.eFlags flag)
        {
            FlagClear(ref v, (int)flag);
        }

        #endregion

        #region Numbers

        /// <summary>
        /// Limits v to min..max (both inclusive). If max is below min, min wins.
        /// </summary>
        public static void Clip(ref int v, int min, int max)
        {
            if (v > max)
            {
                v = max;
            }
            if (v < min)
            {
                v = min;
            }
        }

        public static double ClipD(double v, double min, double max)
        {
            if (v > max)
            {
                v = max;
            }
            if (v < min)
            {
                v = min;
            }
            return v;
        }

        /// <summary>
        /// Brings an angle into 0 &lt;= v &lt; 360, so 360 becomes 0 and -90 becomes 270. NaN and
        /// infinity become 0.
        /// </summary>
        public static void Fix360(ref double v)
        {
            if (double.IsNaN(v) || double.IsInfinity(v))
            {
                v = 0;
                return;
            }
            v = v % 360.0;
            if (v < 0)
            {
                v += 360.0;
            }
            if (v >= 360.0)
            {
                v = 0;
            }
        }

        /// <summary>
        /// Packs the four 0..255 channels into an ARGB int as Android's Color uses it.
        /// </summary>
        public static int Argb2Color(int a, int r, int g, int b)
        {
            return ((a & 0xff) << 24) | ((r & 0xff) << 16) | ((g & 0xff) << 8) | (b & 0xff);
        }

        #endregion

        #region Strings

        /// <summary>
        /// Appends add to s, with sep between them when s is not empty.
        /// </summary>
        public static void AddToString(ref string s, string sep, string add)
        {
            if (string.IsNullOrEmpty(add))
            {
                return;
            }
            if (string.IsNullOrEmpty(s))
            {
                s = add;
            }
            else
            {
                s += sep + add;
            }
        }

        /// <summary>
        /// Shortens s to at most maxlen characters, ending in "..." when it was cut. With
        /// plain_text, HTML tags are removed and line breaks become blanks first. Null gives "".
        /// </summary>
        public static string Ellipse(string s, int maxlen, bool plain_text = false)
        {
            if (string.IsNullOrEmpty(s))
            {
                return "";
            }
            if (plain_text)
            {
                s = RemoveHtmlTags(s);
                s = Regex.Replace(s, @"\s+", " ").Trim();
            }
            if (maxlen <= 0)
            {
                return "";
            }
            if (s.Length <= maxlen)
            {
                return s;
            }
            if (maxlen <= 3)
            {
                return s.Substring(0, maxlen);
            }
            return s.Substring(0, maxlen - 3) + "...";
        }

        /// <summary>
        /// Keeps the characters a number can be made of: digits, sign, '.' and ','. So "1.234 ft"
        /// gives "1.234".
        /// </summary>
        public static string Filter_09(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return "";
            }
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                if ((c >= '0' && c <= '9') || c == '-' || c == '+' || c == '.' || c == ',')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Makes s safe as a file name: A-Z, a-z, 0-9, '-' and '_' are kept, German umlauts are
        /// spelled out, everything else becomes '_'. Blanks are kept only with allow_blank.
        /// </summary>
        public static string StringAZ_09(string s, bool allow_blank)
        {
            if (string.IsNullOrEmpty(s))
            {
                return "";
            }
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '_')
                {
                    sb.Append(c);
                }
                else if (c == ' ' && allow_blank)
                {
                    sb.Append(c);
                }
                else
                {
                    switch (c)
                    {
                        case 'ä': sb.Append("ae"); break;
                        case 'ö': sb.Append("oe"); break;
                        case 'ü': sb.Append("ue"); break;
                        case 'Ä': sb.Append("Ae"); break;
                        case 'Ö': sb.Append("Oe"); break;
                        case 'Ü': sb.Append("Ue"); break;
                        case 'ß': sb.Append("ss"); break;
                        default: sb.Append('_'); break;
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Plain text of an HTML snippet: br and p become line breaks, other tags are dropped and
        /// the common entities are decoded. Null gives "".
        /// </summary>
        public static string RemoveHtmlTags(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return "";
            }
            string s = Regex.Replace(html, @"<\s*(br|/p)\s*/?\s*>", "\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<[^>]*>", "");
            s = System.Net.WebUtility.HtmlDecode(s);
            return s.Trim();
        }

        /// <summary>
        /// An HTML link to url. Without text the url itself is shown, and null is returned when url
        /// does not look like a web address (so callers can treat the value as plain text). With
        /// text an empty url gives "".
        /// </summary>
        public static string HtmlLink(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }
            url = url.Trim();
            string href = url;
            if (url.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
            {
                href = "http://" + url;
            }
            else if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                     !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return "<a href=\"" + href + "\">" + url + "</a>";
        }

        public static string HtmlLink(string url, string text)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return "";
            }
            url = url.Trim();
            if (string.IsNullOrEmpty(text))
            {
                text = url;
            }
            return "<a href=\"" + url + "\">" + text + "</a>";
        }

        /// <summary>
        /// Name for a new waypoint from a running number. A format with '0' or '#' is a .NET
        /// number format ("000" gives "007"); any other format is used as prefix ("WP" gives
        /// "WP7").
        /// </summary>
        public static string NewWpName(int number, string format)
        {
            if (string.IsNullOrEmpty(format))
            {
                return number.ToString(CultureInfo.InvariantCulture);
            }
            if (format.IndexOf('0') >= 0 || format.IndexOf('#') >= 0)
            {
                try
                {
                    return number.ToString(format, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                }
            }
            return format + number.ToString(CultureInfo.InvariantCulture);
        }

        static readonly Regex _email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s\.]{2,}$");

        public static bool IsProperEmail(string email)
        {
            return !string.IsNullOrEmpty(email) && _email.IsMatch(email.Trim());
        }

        /// <summary>
        /// True if the bytes start like a PNG, JPEG, GIF or BMP file.
        /// </summary>
        public static bool IsImage(byte[] data)
        {
            if (data == null || data.Length < 4)
            {
                return false;
            }
            // PNG: 89 50 4E 47
            if (data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
            {
                return true;
            }
            // JPEG: FF D8 FF
            if (data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF)
            {
                return true;
            }
            // GIF: "GIF8"
            if (data[0] == 'G' && data[1] == 'I' && data[2] == 'F' && data[3] == '8')
            {
                return true;
            }
            // BMP: "BM"
            if (data[0] == 'B' && data[1] == 'M')
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the UI language is German.
        /// </summary>
        public static bool IsGerman
        {
            get
            {
                return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de";
            }
        }

        #endregion

        #region Dates

        /// <summary>
        /// Local time as "yyyyMMdd_HHmmss", usable in file names.
        /// </summary>
        public static string NowToString()
        {
            return Units.NowToString();
        }

        /// <summary>
        /// Local date as "yyyyMMdd".
        /// </summary>
        public static string TodayToString()
        {
            return DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public static string DateToString(DateTime date)
        {
            return Units.DateToString(date);
        }

        #endregion

        #region Exceptions

        /// <summary>
        /// The message of ex followed by those of its inner exceptions, one per line.
        /// </summary>
        public static string ExeptionMessage(Exception ex)
        {
            if (ex == null)
            {
                return "";
            }
            string message = ex.Message;
            var inner = ex.InnerException;
            while (inner != null)
            {
                message += "\n" + inner.Message;
                inner = inner.InnerException;
            }
            return message;
        }

        #endregion

        #region Serialisation

        /// <summary>
        /// Reads a T from XML text with XmlSerializer. On failure the result is default(T) and
        /// the exception is returned in ex; on success ex is null.
        /// </summary>
        public static T DeserialiseXmlString<T>(string xml, out Exception ex)
        {
            ex = null;
            try
            {
                var serializer = new XmlSerializer(typeof(T));
                using (var reader = new StringReader(xml ?? ""))
                {
                    return (T)serializer.Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                ex = e;
                return default(T);
            }
        }

        /// <summary>
        /// Reads a T from JSON text with Newtonsoft.Json. Errors are thrown to the caller.
        /// </summary>
        public static T DeserialiseJsonString<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        #endregion
    }
}
