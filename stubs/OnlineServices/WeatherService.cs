// Stand-in for OpenWeatherMap's daily forecast (api.openweathermap.org/data/2.5/forecast/daily,
// mode=xml) and its weather icons (openweathermap.org/img/w/<icon>.png). No weather model runs
// here: the forecast is made from the request (lat, lon, cnt days, units) and the climate of the
// nearest place of a small table (Data/weather-places.tsv): each day's temperatures follow the
// season between the place's January and July means, its sky and rain follow the place's share of
// wet days. The icons are blank placeholder PNGs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace OnlineServices
{
    public sealed class WeatherService : IService
    {
        sealed class Place
        {
            public string Name, Country;
            public double Lat, Lon, Altitude, JanMin, JanMax, JulMin, JulMax, WetPercent;
        }

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        List<Place> _places;

        public bool Handles(Request request)
        {
            return (request.Host.Equals("api.openweathermap.org", StringComparison.OrdinalIgnoreCase) && request.Path.StartsWith("/data/2.5/forecast/daily")) ||
                   (request.Host.Equals("openweathermap.org", StringComparison.OrdinalIgnoreCase) && request.Path.StartsWith("/img/w/") && request.Path.EndsWith(".png"));
        }

        public Response Handle(Request request)
        {
            if (request.Path.StartsWith("/img/w/"))
                return Response.Bytes(Png.Blank(50, 50), "image/png");
            if (_places == null)
                _places = Load(Path.Combine(Server.DataFolder, "weather-places.tsv"));

            double lat, lon;
            // No appid key is checked here. The real API refuses a request without a valid key
            // with 401.
            if (!double.TryParse(request.Query("lat"), NumberStyles.Float, Inv, out lat) || !double.TryParse(request.Query("lon"), NumberStyles.Float, Inv, out lon))
                return Response.Text("<ClientError><cod>400</cod><message>wrong latitude or longitude</message></ClientError>", "text/xml; charset=utf-8", 400);
            int days;
            if (!int.TryParse(request.Query("cnt"), out days) || days < 1) days = 7;
            days = Math.Min(days, 16);
            // Only units=metric gives Celsius. Any other value, imperial included, gives Kelvin
            // through the t helper below, whereas the real API answers imperial with Fahrenheit.
            bool metric = request.Query("units") == "metric";
            return Response.Xml(Forecast(Nearest(lat, lon), lat, lon, days, metric).ToString());
        }

        static List<Place> Load(string file)
        {
            var places = new List<Place>();
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string[] f = line.Split('\t');
                Func<int, double> d = i => double.Parse(f[i], Inv);
                places.Add(new Place { Name = f[0], Country = f[1], Lat = d(2), Lon = d(3), Altitude = d(4), JanMin = d(5), JanMax = d(6), JulMin = d(7), JulMax = d(8), WetPercent = d(9) });
            }
            return places;
        }

        Place Nearest(double lat, double lon)
        {
            return _places.OrderBy(p => Distance(lat, lon, p.Lat, p.Lon)).First();
        }

        static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            double p1 = lat1 * Math.PI / 180, p2 = lat2 * Math.PI / 180, dl = (lon2 - lon1) * Math.PI / 180;
            double c = Math.Sin(p1) * Math.Sin(p2) + Math.Cos(p1) * Math.Cos(p2) * Math.Cos(dl);
            return 6371000 * Math.Acos(Math.Max(-1, Math.Min(1, c)));
        }

        static XElement Forecast(Place place, double lat, double lon, int days, bool metric)
        {
            DateTime today = DateTime.UtcNow.Date;
            var forecast = new XElement("forecast");
            for (int i = 0; i < days; i++)
            {
                DateTime day = today.AddDays(i);
                // 0 in mid-January, 1 in mid-July
                double season = (1 - Math.Cos(2 * Math.PI * (day.DayOfYear - 15) / 365.25)) / 2;
                double min = place.JanMin + (place.JulMin - place.JanMin) * season;
                double max = place.JanMax + (place.JulMax - place.JanMax) * season;
                // a day is wet when its place in a fixed 100-day cycle falls within the wet share
                int cycle = (day.DayOfYear * 37 + place.Name.Length * 11) % 100;
                bool wet = cycle < place.WetPercent;
                bool cloudy = cycle < place.WetPercent + 25;
                double rain = wet ? Math.Round(0.5 + (place.WetPercent - cycle) / 5.0, 1) : 0;
                bool snow = wet && max < 1;
                string symbolVar = wet ? (snow ? "13d" : rain > 5 ? "10d" : "09d") : cloudy ? "03d" : "01d";
                string symbolName = wet ? (snow ? "light snow" : rain > 5 ? "moderate rain" : "light rain") : cloudy ? "scattered clouds" : "clear sky";
                int symbolNumber = wet ? (snow ? 600 : rain > 5 ? 501 : 500) : cloudy ? 802 : 800;
                double wind = 1.5 + (cycle % 7) * 0.9;
                double windDeg = (cycle * 47) % 360;
                double humidity = wet ? 85 : cloudy ? 70 : 55;
                double pressure = wet ? 1004 + cycle % 6 : 1016 + cycle % 9;
                Func<double, string> t = c => (metric ? c : c + 273.15).ToString("0.00", Inv);
                var time = new XElement("time", new XAttribute("day", day.ToString("yyyy-MM-dd", Inv)),
                    new XElement("symbol", new XAttribute("number", symbolNumber), new XAttribute("name", symbolName), new XAttribute("var", symbolVar)),
                    wet ? new XElement("precipitation", new XAttribute("value", rain.ToString("0.0", Inv)), new XAttribute("type", snow ? "snow" : "rain"))
                        : new XElement("precipitation"),
                    new XElement("windDirection", new XAttribute("deg", windDeg.ToString("0", Inv)), new XAttribute("code", Compass(windDeg)), new XAttribute("name", Compass(windDeg))),
                    new XElement("windSpeed", new XAttribute("mps", wind.ToString("0.0", Inv)), new XAttribute("name", Beaufort(wind))),
                    new XElement("temperature", new XAttribute("day", t(max - 1)), new XAttribute("min", t(min)), new XAttribute("max", t(max)),
                        new XAttribute("night", t(min + 1)), new XAttribute("eve", t((min + max) / 2)), new XAttribute("morn", t(min + 0.5))),
                    new XElement("pressure", new XAttribute("unit", "hPa"), new XAttribute("value", pressure.ToString("0.00", Inv))),
                    new XElement("humidity", new XAttribute("value", humidity.ToString("0", Inv)), new XAttribute("unit", "%")),
                    new XElement("clouds", new XAttribute("value", symbolName), new XAttribute("all", wet ? 90 : cloudy ? 40 : 0), new XAttribute("unit", "%")));
                forecast.Add(time);
            }
            return new XElement("weatherdata",
                new XElement("location",
                    new XElement("name", place.Name),
                    new XElement("type"),
                    new XElement("country", place.Country),
                    new XElement("timezone"),
                    new XElement("location", new XAttribute("altitude", place.Altitude.ToString("0", Inv)), new XAttribute("latitude", place.Lat.ToString("0.####", Inv)),
                        new XAttribute("longitude", place.Lon.ToString("0.####", Inv)), new XAttribute("geobase", "geonames"), new XAttribute("geobaseid", "0"))),
                new XElement("credit"),
                new XElement("meta", new XElement("lastupdate"), new XElement("calctime", "0"), new XElement("nextupdate")),
                forecast);
        }

        static string Compass(double deg)
        {
            string[] codes = { "N", "NNE", "NE", "ENE", "E", "ESE", "SE", "SSE", "S", "SSW", "SW", "WSW", "W", "WNW", "NW", "NNW" };
            return codes[(int)Math.Round(deg / 22.5) % 16];
        }

        static string Beaufort(double mps)
        {
            if (mps < 0.5) return "Calm";
            if (mps < 1.6) return "Light air";
            if (mps < 3.4) return "Light breeze";
            if (mps < 5.5) return "Gentle Breeze";
            if (mps < 8.0) return "Moderate breeze";
            return "Fresh Breeze";
        }
    }
}
