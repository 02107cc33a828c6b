// Stand-in for the Overpass API (overpass*.../cgi/interpreter?data=...): runs the query's
// statements "(type[tag filters](around:radius,lat,lon);...);out center N;" over a small POI file
// (Data/overpass-pois.osm) and answers in Overpass's XML, ways and relations with their center.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace OnlineServices
{
    public sealed class OverpassService : IService
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly Regex Statement = new Regex(@"(node|way|relation|nwr)((?:\[[^\]]*\])*)\(around:([\d.]+),([-\d.]+),([-\d.]+)\)");
        static readonly Regex Filter = new Regex(@"\[\s*([^=!~\]\s]+)\s*(?:(!=|=|~)\s*(?:'([^']*)'|""([^""]*)""|([^,\]]*))\s*(,\s*i)?)?\s*\]");
        static readonly Regex Out = new Regex(@"out\s+center\s+(\d+)");
        List<XElement> _elements;

        public bool Handles(Request request)
        {
            return request.Host.StartsWith("overpass", StringComparison.OrdinalIgnoreCase) && request.Path.EndsWith("/interpreter");
        }

        public Response Handle(Request request)
        {
            if (_elements == null)
                _elements = XElement.Load(Path.Combine(Server.DataFolder, "overpass-pois.osm")).Elements().ToList();
            string data = request.Query("data") ?? request.BodyText;
            if (data.StartsWith("data=")) data = data.Substring(5);
            MatchCollection statements = Statement.Matches(data);
            // Queries without an around filter, such as the bbox or area queries Overpass runs,
            // are refused with 400 here.
            if (statements.Count == 0)
                return Response.Text("Error: line 1: parse error: no statement with (around:...) in query", status: 400);
            Match limit = Out.Match(data);
            int max = limit.Success ? int.Parse(limit.Groups[1].Value) : int.MaxValue;

            var hits = new List<XElement>();
            foreach (Match s in statements)
            {
                string type = s.Groups[1].Value;
                // A negated-key filter such as [!amenity] does not fit the Filter pattern and is
                // dropped, whereas Overpass leaves out elements having that tag.
                var filters = Filter.Matches(s.Groups[2].Value).Cast<Match>().ToList();
                double radius = double.Parse(s.Groups[3].Value, Inv), lat = double.Parse(s.Groups[4].Value, Inv), lon = double.Parse(s.Groups[5].Value, Inv);
                foreach (XElement e in _elements)
                {
                    if (type != "nwr" && e.Name.LocalName != type) continue;
                    if (hits.Contains(e) || !filters.All(f => Matches(e, f))) continue;
                    XElement at = e.Name.LocalName == "node" ? e : e.Element("center");
                    if (at == null || DistanceMeter(lat, lon, (double)at.Attribute("lat"), (double)at.Attribute("lon")) > radius) continue;
                    hits.Add(e);
                }
            }
            var root = new XElement("osm", new XAttribute("version", "0.6"), new XAttribute("generator", "Overpass API"),
                new XElement("note", "The data included in this document is from www.openstreetmap.org."),
                new XElement("meta", new XAttribute("osm_base", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", Inv))));
            // Elements are copied whole as XML whatever out mode or [out:json] the query names;
            // Overpass shapes its output by those.
            root.Add(hits.Take(max).Select(e => new XElement(e)));
            return Response.Xml(root.ToString());
        }

        /// <summary>[k], [k=v], [k!=v], [k~regex] and [k~regex,i] against the element's tags.</summary>
        static bool Matches(XElement e, Match f)
        {
            string key = f.Groups[1].Value;
            string op = f.Groups[2].Value;
            string value = f.Groups[3].Success ? f.Groups[3].Value : f.Groups[4].Success ? f.Groups[4].Value : f.Groups[5].Value.Trim();
            string tag = e.Elements("tag").Where(t => (string)t.Attribute("k") == key).Select(t => (string)t.Attribute("v")).FirstOrDefault();
            switch (op)
            {
                case "": return tag != null;
                case "=": return tag == value;
                case "!=": return tag != value;
                default: return tag != null && Regex.IsMatch(tag, value, f.Groups[6].Success ? RegexOptions.IgnoreCase : RegexOptions.None);
            }
        }

        static double DistanceMeter(double lat1, double lon1, double lat2, double lon2)
        {
            double r = Math.PI / 180;
            double a = Math.Sin((lat2 - lat1) * r / 2), b = Math.Sin((lon2 - lon1) * r / 2);
            double h = a * a + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * b * b;
            return 2 * 6371000 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }
    }
}
