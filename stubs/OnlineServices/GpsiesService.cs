// Stand-in for GPSies (www.gpsies.com): /api.do lists the tracks of Data/gpsies-tracks.xml that
// start within perimeter km of lat/lon, filtered by trackTypes and searchText, up to limit, in
// GPSies' result XML; /download.do?fileId=... gives a track's points, "lat,lon,alt" a line
// (filetype kompass).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace OnlineServices
{
    public sealed class GpsiesService : IService
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        List<XElement> _tracks;

        public bool Handles(Request request)
        {
            return request.Host.EndsWith("gpsies.com", StringComparison.OrdinalIgnoreCase) &&
                   (request.Path == "/api.do" || request.Path == "/download.do");
        }

        public Response Handle(Request request)
        {
            if (_tracks == null)
                _tracks = XElement.Load(Path.Combine(Server.DataFolder, "gpsies-tracks.xml")).Elements("track").ToList();
            if (request.Path == "/download.do")
            {
                // The filetype parameter is ignored and every download is plain "lat,lon,alt"
                // lines, whereas GPSies serves the file in the format that filetype asks for.
                XElement track = _tracks.FirstOrDefault(t => (string)t.Attribute("fileId") == request.Query("fileId"));
                if (track == null) return Response.NotFound();
                return Response.Text(string.Join("\n", track.Elements("pt").Select(p =>
                    (string)p.Attribute("lat") + "," + (string)p.Attribute("lon") + "," + (string)p.Attribute("alt"))) + "\n");
            }
            return Response.Xml(Search(request).ToString());
        }

        XElement Search(Request request)
        {
            double lat, lon, perimeter;
            int limit;
            if (!double.TryParse(request.Query("lat"), NumberStyles.Float, Inv, out lat) || !double.TryParse(request.Query("lon"), NumberStyles.Float, Inv, out lon))
                return new XElement("gpsies", new XElement("meta"), new XElement("tracks"));
            if (!double.TryParse(request.Query("perimeter"), NumberStyles.Float, Inv, out perimeter) || perimeter <= 0) perimeter = 10;
            if (!int.TryParse(request.Query("limit"), out limit) || limit <= 0) limit = 20;
            string[] types = (request.Query("trackTypes") ?? "").ToLowerInvariant().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string[] words = (request.Query("searchText") ?? "").Split(new[] { ' ', '+' }, StringSplitOptions.RemoveEmptyEntries);

            var hits = _tracks.Where(t =>
            {
                XElement start = t.Element("pt");
                string text = (string)t.Attribute("title") + " " + (string)t.Attribute("description");
                return DistanceMeter(lat, lon, (double)start.Attribute("lat"), (double)start.Attribute("lon")) <= perimeter * 1000 &&
                       (types.Length == 0 || types.Contains(((string)t.Attribute("trackType")).ToLowerInvariant())) &&
                       words.All(w => text.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0);
            }).Take(limit).ToList();

            var tracks = new XElement("tracks");
            foreach (XElement t in hits)
                tracks.Add(TrackHeader(t, request));
            return new XElement("gpsies",
                new XElement("meta",
                    new XElement("requestUrl", request.Url.ToString()),
                    new XElement("lat", lat.ToString(Inv)), new XElement("lon", lon.ToString(Inv)),
                    new XElement("perimeter", perimeter.ToString(Inv)),
                    new XElement("trackType", string.Join(",", types)),
                    new XElement("resultPage", 1), new XElement("limit", limit), new XElement("resultSize", hits.Count)),
                tracks);
        }

        /// <summary>The track's summary as GPSies lists it: length, heights and ascent worked out from its points.</summary>
        static XElement TrackHeader(XElement t, Request request)
        {
            List<XElement> pts = t.Elements("pt").ToList();
            double length = 0, ascent = 0, descent = 0;
            for (int i = 1; i < pts.Count; i++)
            {
                length += DistanceMeter((double)pts[i - 1].Attribute("lat"), (double)pts[i - 1].Attribute("lon"), (double)pts[i].Attribute("lat"), (double)pts[i].Attribute("lon"));
                double climb = (double)pts[i].Attribute("alt") - (double)pts[i - 1].Attribute("alt");
                if (climb > 0) ascent += climb; else descent -= climb;
            }
            double min = pts.Min(p => (double)p.Attribute("alt")), max = pts.Max(p => (double)p.Attribute("alt"));
            string fileId = (string)t.Attribute("fileId");
            return new XElement("track",
                new XElement("title", (string)t.Attribute("title")),
                new XElement("fileId", fileId),
                new XElement("downloadLink", "http://" + request.Host + "/download.do?fileId=" + fileId + "&filetype=kompass"),
                new XElement("description", (string)t.Attribute("description")),
                new XElement("countTrackpoints", pts.Count),
                new XElement("altitudeMinHeightM", (int)Math.Round(min)),
                new XElement("altitudeMaxHeightM", (int)Math.Round(max)),
                new XElement("altitudeDifferenceM", (int)Math.Round(max - min)),
                new XElement("startPointLat", (string)pts[0].Attribute("lat")),
                new XElement("startPointLon", (string)pts[0].Attribute("lon")),
                new XElement("endPointLat", (string)pts[pts.Count - 1].Attribute("lat")),
                new XElement("endPointLon", (string)pts[pts.Count - 1].Attribute("lon")),
                new XElement("startPointCountry", (string)t.Attribute("startCountry")),
                new XElement("endPointCountry", (string)t.Attribute("endCountry")),
                new XElement("trackLengthM", Math.Round(length, 1).ToString(Inv)),
                new XElement("totalAscentM", (int)Math.Round(ascent)),
                new XElement("totalDescentM", (int)Math.Round(descent)));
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
