// Stand-in for the tourenfahrer.de tour database (www.tourenfahrer.de/motorrad-reisen/
// tour-datenbank/api/): action=header lists the tours of Data/tourenfahrer-tours.xml that start in
// bbox=west,south,east,north, filtered by searchText, cat or mytours (with username/password), up
// to limit, in the portal's XML; action=download&tourId=... gives a tour as GPX, one route and one
// track. Premium tours can only be downloaded after login.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace OnlineServices
{
    public sealed class TourenfahrerService : IService
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly XNamespace Gpx = "http://www.topografix.com/GPX/1/1";
        XElement _data;

        public bool Handles(Request request)
        {
            return request.Host.EndsWith("tourenfahrer.de", StringComparison.OrdinalIgnoreCase) &&
                   request.Path.StartsWith("/motorrad-reisen/tour-datenbank/api");
        }

        public Response Handle(Request request)
        {
            if (_data == null)
                _data = XElement.Load(Path.Combine(Server.DataFolder, "tourenfahrer-tours.xml"));
            if (request.Query("action") == "download")
            {
                XElement tour = _data.Elements("tour").FirstOrDefault(t => (string)t.Attribute("id") == request.Query("tourId"));
                if (tour == null || (string)tour.Attribute("status") == "package" ||
                    ((string)tour.Attribute("status") == "premium" && !LoggedIn(request)))
                    return Response.NotFound();
                return Response.Text(ToGpx(tour).ToString(), "application/gpx+xml; charset=utf-8");
            }
            if (request.Query("action") == "header")
                return Response.Xml(Header(request).ToString());
            return Response.Text("unknown action", status: 400);
        }

        bool LoggedIn(Request request)
        {
            return _data.Elements("user").Any(u => (string)u.Attribute("name") == request.Query("username") &&
                                                   (string)u.Attribute("password") == request.Query("password"));
        }

        XElement Header(Request request)
        {
            double[] box = (request.Query("bbox") ?? "").Split(',').Select(s => { double d; return double.TryParse(s, NumberStyles.Float, Inv, out d) ? d : double.NaN; }).ToArray();
            int limit;
            if (!int.TryParse(request.Query("limit"), out limit) || limit <= 0) limit = 20;
            string[] words = (request.Query("searchText") ?? "").Split(new[] { ' ', '+' }, StringSplitOptions.RemoveEmptyEntries);
            bool login = LoggedIn(request);
            string base_ = "http://" + request.Host + request.Path;

            var hits = _data.Elements("tour").Where(t =>
            {
                XElement start = t.Element("pt");
                double lat = (double)start.Attribute("lat"), lon = (double)start.Attribute("lon");
                string text = (string)t.Attribute("title") + " " + (string)t.Attribute("description");
                return box.Length == 4 && lon >= box[0] && lat >= box[1] && lon <= box[2] && lat <= box[3] &&
                       words.All(w => text.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0) &&
                       (request.Query("cat") == null || (string)t.Attribute("cat") == request.Query("cat")) &&
                       (request.Query("mytours") != "true" || (login && (string)t.Attribute("owner") == request.Query("username")));
            }).Take(limit).ToList();

            var tracks = new XElement("tracks");
            foreach (XElement t in hits)
            {
                List<XElement> pts = t.Elements("pt").ToList();
                string id = (string)t.Attribute("id"), status = (string)t.Attribute("status");
                string info = "http://" + request.Host + "/motorrad-reisen/tour-datenbank/tour/" + id + "/";
                string download = status == "package" ? "http://" + request.Host + "/motorrad-reisen/tourenpakete/" + (string)t.Attribute("cat") + "/"
                                : status == "premium" && !login ? info
                                : base_ + "?action=download&tourId=" + id + (login ? "&username=" + request.Query("username") + "&password=" + request.Query("password") : "");
                double min = pts.Min(p => (double)p.Attribute("alt")), max = pts.Max(p => (double)p.Attribute("alt"));
                tracks.Add(new XElement("track",
                    new XElement("title", (string)t.Attribute("title")),
                    new XElement("fileId", info),
                    new XElement("downloadLink", download),
                    new XElement("description", (string)t.Attribute("description")),
                    new XElement("approxLength", (string)t.Attribute("approxLength")),
                    new XElement("countTrackpoints", pts.Count),
                    new XElement("altitudeMinHeightM", (int)min),
                    new XElement("altitudeMaxHeightM", (int)max),
                    new XElement("altitudeDifferenceM", (int)(max - min)),
                    new XElement("startPointLat", (string)pts[0].Attribute("lat")),
                    new XElement("startPointLon", (string)pts[0].Attribute("lon")),
                    new XElement("duration", (string)t.Attribute("duration")),
                    new XElement("tourStatus", status),
                    new XElement("tourMessage", (string)t.Attribute("message"))));
            }
            return new XElement("easyroutes",
                new XElement("meta", new XElement("requestUrl", request.Url.ToString()), new XElement("resultSize", hits.Count), new XElement("limit", limit)),
                tracks);
        }

        static XElement ToGpx(XElement tour)
        {
            Func<string, XElement, XElement> point = (name, p) => new XElement(Gpx + name,
                new XAttribute("lat", (string)p.Attribute("lat")), new XAttribute("lon", (string)p.Attribute("lon")),
                new XElement(Gpx + "ele", (string)p.Attribute("alt")));
            string title = (string)tour.Attribute("title");
            return new XElement(Gpx + "gpx", new XAttribute("version", "1.1"), new XAttribute("creator", "tourenfahrer.de"),
                new XElement(Gpx + "rte", new XElement(Gpx + "name", title), tour.Elements("pt").Select(p => point("rtept", p))),
                new XElement(Gpx + "trk", new XElement(Gpx + "name", title),
                    new XElement(Gpx + "trkseg", tour.Elements("pt").Select(p => point("trkpt", p)))));
        }
    }
}
