/*
 * Fetches a five-day daily forecast for a coordinate from the OpenWeatherMap XML API and turns it
 * into a Weather holding one Forecast per time element. Both GetWeather variants build the same
 * URL, adding German language output when the resource language is "de", download through
 * HelperWeb and hand the XML root to Parse. Parse reads attributes through GetAttributeValue,
 * which cuts numbers to their integer part, and it rewrites wind text in German when
 * HelperX.IsGerman holds. Forecast.ToString then formats one day relative to today's date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using LanraVia.Db;
 

namespace LanraVia
{

    public class WeatherOnline
    {


        public WeatherOnline()
        {
        }

        public class Weather
        {
            /// <summary>
            /// One line per forecast, in download order.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                foreach (var f in forecasts)
                    sb.AppendLine(f.ToString());

                return sb.ToString();
            }
            public List<Forecast> forecasts = new List<Forecast>();
            public bool ok;
            public string place;
            public string datum;
            public string error;

            public Geo.Coordinate location;

            public class Forecast
            {
                public string condition;
                public string humidity;
                public byte[] icon;
                public string iconname;
                public string wind;
                public string dayofweek;
                public string temp_low;
                public string temp_high;
                public string press;
                public string rain;


                public string Full { get { return ToString(); } }
                public string ImageUrl { get { return iconname; } }

                /// <summary>
                /// Without a day value only the short current-conditions form is produced.
                /// Otherwise the day is named relative to DateTime.Today: offset 0 is "today", 1 is
                /// "tomorrow" and anything else is a full weekday and date; a day string that does
                /// not parse is shown unchanged.
                /// </summary>
                public override string ToString()
                {
                    if (string.IsNullOrEmpty(dayofweek))
                        return $"{temp_low}°C, {rain} {condition}, {humidity}%, Wind {wind}";
                    DateTime dt = new DateTime();
                    string dow = null;

                    if (DateTime.TryParse(dayofweek, out dt))
                    {
                        // TotalDays is truncated toward zero by the cast, so only whole-day
                        // differences select today or tomorrow.
                        int offset = (int)(dt - DateTime.Today).TotalDays;
                        switch (offset)
                        {
                            case 0:
                                dow = $"{Localization.AppResources.TextToday}, {dt.ToString("dddd")}";
                                break;
                            case 1:
                                dow = $"{Localization.AppResources.TextTomorrow}, {dt.ToString("dddd")}";
                                break;
                            default:
                                dow = dt.ToString("dddd, dd. MMM");
                                break;
                        }
                    }
                    else
                        dow = dayofweek;

                    return $"{dow}\n{temp_low}/{temp_high}°C, {press}, {humidity}\n{(rain + " " + condition).Trim()}" +
                            (string.IsNullOrEmpty(wind) ? "" : ", " + wind);
                }

            }
        }


        public class OpenWeathermapOrg
        {
            // http://openweathermap.org/forecast5#grid
            // http://api.openweathermap.org/data/2.5/forecast/daily?lat={36.73}&lon={14.88}&cnt=5&units=metric&mode=xml&appid=YOUR_APP_ID&mode=xml

            public static async Task<Weather> GetWeather(Geo.Coordinate location)
            {
                string url = $"http://api.openweathermap.org/data/2.5/forecast/daily?lat={Geo.Units.FormatDouble5US(location.Latitude)}&lon={Geo.Units.FormatDouble5US(location.Longitude)}&cnt=5&units=metric&mode=xml";
                if (Localization.AppResources.ResourceLanguage == "de")
                    url += $"&lang=de";

                HelperWeb.DownloadResult down = await HelperWeb.DownloadAsyncResult(url, HelperWeb.eWhat.xml);


                // Any failure returns an empty Weather carrying only the download error message,
                // never null.
                if (down.IsOk && down.ResultAsXml != null)
                {
                    Weather w = Parse(down.ResultAsXml);
                    w.location = location;
                    return w;

                }
                else
                    return new Weather() { error = down.ErrorMessage };

            }

            /// <summary>
            /// Callback form for callers that cannot await. It reports null instead of an error
            /// object whenever no XML came back, and because it is async void, exceptions thrown
            /// after the await are not returned to the caller.
            /// </summary>
            public static async void GetWeather(Geo.Coordinate location, Action<Weather> resultWeather)
            {

                string url = $"http://api.openweathermap.org/data/2.5/forecast/daily?lat={Geo.Units.FormatDouble5US(location.Latitude)}&lon={Geo.Units.FormatDouble5US(location.Longitude)}&cnt=5&units=metric&mode=xml";
                if (Localization.AppResources.ResourceLanguage == "de")
                    url += $"&lang=de";

                HelperWeb.DownloadResult dl = await HelperWeb.DownloadAsyncResult(url, HelperWeb.eWhat.xml);
                if (dl.ResultAsXml != null)
                {
                    Weather w = Parse(dl.ResultAsXml);
                    w.location = location;
                    resultWeather(w);
                }
                else
                    resultWeather(null);

            }


            static Weather Parse(XElement allData)
            {
                Weather wr = new Weather();
                var xn = allData.GetDefaultNamespace();

                // DescendantsAndSelf starts with allData itself, so FirstOrDefault is never null
                // here and times.Forecasts holds every time element under the root, in the
                // document's default namespace.
                var times = allData.DescendantsAndSelf().Select(e => new { Forecasts = e.Descendants(xn + "time") }).FirstOrDefault();
                foreach (XElement xe_time in times.Forecasts)
                {
                    Weather.Forecast fc = new Weather.Forecast();
                    fc.dayofweek = GetAttributeValue(xe_time, "day"); ;


                    string wind = null;
                    string wind_winkel = null;
                    foreach (XElement el in xe_time.Elements())
                    {
                        switch (el.Name.LocalName)
                        {
                            case "symbol":
                                string isym = GetAttributeValue(el, "var");
                                if (!string.IsNullOrEmpty(isym))
                                    fc.iconname = $"http://openweathermap.org/img/w/{isym.Trim()}.png";
                                fc.condition = GetAttributeValue(el, "name");
                                break;

                            case "precipitation":
                                string rain = GetAttributeValue(el, "value");
                                // An empty precipitation value leaves rain unset; continue moves
                                // on to the next child element.
                                if (string.IsNullOrEmpty(rain))
                                    continue;
                                fc.rain = $"{rain}mm";

                                break;
                            case "windDirection":
                                wind_winkel = GetAttributeValue(el, "code");
                                // Compass codes are localized by replacing E with O, for example
                                // "ENE" becomes "ONO".
                                if (HelperX.IsGerman)
                                    wind_winkel = wind_winkel.Replace("E", "O");
                                break;
                            case "windSpeed":
                                wind = GetAttributeValue(el, "name");
                                if (HelperX.IsGerman)
                                    wind = ToGerman(wind);
                                break;
                            case "temperature":
                                fc.temp_low = GetAttributeValue(el, "min");
                                fc.temp_high = GetAttributeValue(el, "max");
                                break;
                            case "pressure":
                                fc.press = $"{GetAttributeValue(el, "value")}{GetAttributeValue(el, "unit")}";
                                break;
                            case "humidity":
                                fc.humidity = $"{GetAttributeValue(el, "value")}{GetAttributeValue(el, "unit")}";
                                break;
                            case "clouds":
                                break;

                            default:
                                break;
                        }
                    }
                    // Non-short-circuit |; wind text is set when either the speed name or the
                    // direction code is non-empty, and may then have a leading or trailing space.
                    if (!string.IsNullOrEmpty(wind) | !string.IsNullOrEmpty(wind_winkel))
                        fc.wind = $"{wind} {wind_winkel}";

                    wr.forecasts.Add(fc);


                }
                return wr;

            }
            /// <summary>
            /// Returns "" when the attribute is missing or reading it throws. Values are cut at
            /// their first '.', so "12.7" becomes "12", while ".5" is kept because p &gt; 0 fails
            /// at index 0.
            /// </summary>
            static string GetAttributeValue(XElement xe, string attribute)
            {
                string ret = null;
                try
                {
                    ret = "";
                    XAttribute a_ref = xe.Attribute(attribute);
                    if (a_ref != null)
                    {
                        string val = a_ref.Value;
                        int p = val.IndexOf(".");
                        if (p > 0)
                            return val.Substring(0, p);
                        else
                            return val;
                    }
                }
                catch (Exception) { }
                return ret;
            }
            static string ToGerman(string w)
            {
                // Matches are exact and case-sensitive, so any wording not listed is returned
                // unchanged in English.
                switch (w)
                {
                    case "Setting":
                        return "Einstellung";
                    case "Calm":
                        return "Windstille";
                    case "Light breeze":
                        return "leichte Brise";
                    case "Gentle Breeze":
                        return "schwache Brise";
                    case "Moderate breeze":
                        return "mäßige Brise";
                    case "Fresh Breeze":
                        return "frische Brise";
                    case "Strong breeze":
                        return "Starke Brise";
                    case "High wind, near gale":
                        return "starker Wind";
                    case "Gale":
                        return "Sturm";
                    case "Severe Gale":
                        return "schwerer Sturm";
                    case "Storm":
                        return "Sturm";
                    case "Violent Storm":
                        return "gewaltiger Sturm";
                    case "Hurricane":
                        return "Hurrikan";
                    default:
                        return w;

                }
            }
        }





    }
}
