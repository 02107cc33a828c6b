// Stand-in for Nominatim (nominatim.openstreetmap.org): /search finds the places of a small
// gazetteer (Data/gazetteer.tsv) whose name and address hold every word of q, limited to or
// preferring the viewbox; /reverse answers the nearest place with its address parts. Both in
// Nominatim's XML format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace OnlineServices
{
    public sealed class NominatimService : IService
    {
        sealed class Place
        {
            public string PlaceId, OsmType, OsmId, Class, Type, Name;
            public double Lat, Lon;
            // address parts in Nominatim's order, from the most local
            public List<KeyValuePair<string, string>> Address = new List<KeyValuePair<string, string>>();

            public string DisplayName
            {
                get
                {
                    // accept-language is not consulted: names and address parts come out as the
                    // gazetteer stores them.
                    var parts = new List<string> { Name };
                    foreach (var part in Address)
                        if (part.Key != "country_code" && !parts.Contains(part.Value))
                            parts.Add(part.Value);
                    return string.Join(", ", parts);
                }
            }
        }

        static readonly string[] AddressKeys = { "house_number", "road", "suburb", "city", "state", "postcode", "country", "country_code" };
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        List<Place> _places;

        public bool Handles(Request request)
        {
            return request.Host.StartsWith("nominatim.", StringComparison.OrdinalIgnoreCase) &&
                   (request.Path.StartsWith("/search") || request.Path.StartsWith("/reverse"));
        }

        public Response Handle(Request request)
        {
            if (_places == null)
                _places = Load(Path.Combine(Server.DataFolder, "gazetteer.tsv"));
            // Always XML: the format parameter (json, jsonv2, geojson and the like) is ignored,
            // unlike Nominatim.
            return Response.Xml((request.Path.StartsWith("/reverse") ? Reverse(request) : Search(request)).ToString());
        }

        static List<Place> Load(string file)
        {
            var places = new List<Place>();
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string[] f = line.Split('\t');
                var p = new Place
                {
                    PlaceId = f[0], OsmType = f[1], OsmId = f[2],
                    Lat = double.Parse(f[3], Inv), Lon = double.Parse(f[4], Inv),
                    Class = f[5], Type = f[6], Name = f[7]
                };
                for (int i = 0; i < AddressKeys.Length && 8 + i < f.Length; i++)
                    if (f[8 + i].Length > 0)
                        p.Address.Add(new KeyValuePair<string, string>(AddressKeys[i], f[8 + i]));
                places.Add(p);
            }
            return places;
        }

        XElement Search(Request request)
        {
            // Only free-form q is read; structured street, city, country and similar parameters
            // are ignored, so such a query with no q finds nothing.
            string q = request.Query("q") ?? "";
            string[] words = q.Split(new[] { ' ', ',', '+' }, StringSplitOptions.RemoveEmptyEntries);
            int limit;
            if (!int.TryParse(request.Query("limit"), out limit) || limit <= 0) limit = 10;
            var excluded = new List<string>((request.Query("exclude_place_ids") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            double[] box = ParseViewbox(request.Query("viewbox"));
            bool bounded = request.Query("bounded") == "1";

            IEnumerable<Place> hits = _places.Where(p => !excluded.Contains(p.PlaceId) &&
                words.All(w => p.DisplayName.IndexOf(w, StringComparison.CurrentCultureIgnoreCase) >= 0));
            if (box != null)
                hits = bounded ? hits.Where(p => InBox(p, box)) : hits.OrderBy(p => InBox(p, box) ? 0 : 1);
            List<Place> page = words.Length == 0 ? new List<Place>() : hits.Take(limit).ToList();
            excluded.AddRange(page.Select(p => p.PlaceId));

            string more = request.Url.Scheme + "://" + request.Url.Authority + "/search?q=" + WebUtility.UrlEncode(q) +
                          "&exclude_place_ids=" + string.Join(",", excluded) + "&format=xml";
            if (request.Query("viewbox") != null)
                more += "&viewbox=" + request.Query("viewbox") + (bounded ? "&bounded=1" : "");
            more += "&limit=" + limit;

            var root = new XElement("searchresults",
                new XAttribute("timestamp", DateTime.UtcNow.ToString("ddd, dd MMM yy HH:mm:ss +0000", Inv)),
                new XAttribute("querystring", q),
                new XAttribute("exclude_place_ids", string.Join(",", excluded)),
                new XAttribute("more_url", more));
            // Results never get addressdetails, extratags or namedetails children here, whatever
            // those parameters ask.
            foreach (Place p in page)
                root.Add(new XElement("place",
                    new XAttribute("place_id", p.PlaceId), new XAttribute("osm_type", p.OsmType),
                    new XAttribute("osm_id", p.OsmId),
                    new XAttribute("lat", p.Lat.ToString(Inv)), new XAttribute("lon", p.Lon.ToString(Inv)),
                    new XAttribute("display_name", p.DisplayName),
                    new XAttribute("class", p.Class), new XAttribute("type", p.Type)));
            return root;
        }

        /// <summary>left,top,right,bottom as min/max lon, min/max lat; null when absent or bad.</summary>
        static double[] ParseViewbox(string viewbox)
        {
            if (string.IsNullOrEmpty(viewbox)) return null;
            string[] f = viewbox.Split(',');
            double x1, y1, x2, y2;
            if (f.Length != 4 || !double.TryParse(f[0], NumberStyles.Float, Inv, out x1) || !double.TryParse(f[1], NumberStyles.Float, Inv, out y1) ||
                !double.TryParse(f[2], NumberStyles.Float, Inv, out x2) || !double.TryParse(f[3], NumberStyles.Float, Inv, out y2))
                return null;
            return new[] { Math.Min(x1, x2), Math.Max(x1, x2), Math.Min(y1, y2), Math.Max(y1, y2) };
        }

        static bool InBox(Place p, double[] box)
        {
            return p.Lon >= box[0] && p.Lon <= box[1] && p.Lat >= box[2] && p.Lat <= box[3];
        }

        /// <summary>
        /// zoom is ignored, so the answer is always the nearest gazetteer place rather than an
        /// object at the asked level of detail.
        /// </summary>
        XElement Reverse(Request request)
        {
            var root = new XElement("reversegeocode",
                new XAttribute("timestamp", DateTime.UtcNow.ToString("ddd, dd MMM yy HH:mm:ss +0000", Inv)),
                new XAttribute("querystring", request.Url.Query.TrimStart('?')));
            double lat, lon;
            if (!double.TryParse(request.Query("lat"), NumberStyles.Float, Inv, out lat) ||
                !double.TryParse(request.Query("lon"), NumberStyles.Float, Inv, out lon))
            {
                root.Add(new XElement("error", "Need coordinates"));
                return root;
            }
            Place nearest = _places.OrderBy(p => DistanceKm(lat, lon, p.Lat, p.Lon)).FirstOrDefault();
            // like Nominatim in the open sea: nothing within reach
            if (nearest == null || DistanceKm(lat, lon, nearest.Lat, nearest.Lon) > 100)
            {
                root.Add(new XElement("error", "Unable to geocode"));
                return root;
            }
            root.Add(new XElement("result",
                new XAttribute("place_id", nearest.PlaceId), new XAttribute("osm_type", nearest.OsmType),
                new XAttribute("osm_id", nearest.OsmId), new XAttribute("ref", nearest.Name),
                new XAttribute("lat", nearest.Lat.ToString(Inv)), new XAttribute("lon", nearest.Lon.ToString(Inv)),
                nearest.DisplayName));
            var parts = new XElement("addressparts");
            string kind = nearest.Class == "place" ? nearest.Type : nearest.Class;
            if (nearest.Address.All(part => part.Key != kind))
                parts.Add(new XElement(kind, nearest.Name));
            foreach (var part in nearest.Address)
                parts.Add(new XElement(part.Key, part.Value));
            root.Add(parts);
            return root;
        }

        static double DistanceKm(double lat1, double lon1, double lat2, double lon2)
        {
            double r = Math.PI / 180;
            double a = Math.Sin((lat2 - lat1) * r / 2), b = Math.Sin((lon2 - lon1) * r / 2);
            double h = a * a + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * b * b;
            return 2 * 6371 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }
    }
}
