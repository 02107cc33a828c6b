/*
 * Searches the GPSies track portal around a centre point and turns the returned XML into track
 * marks. Search builds the query URL, downloads it and hands the text to ParseResult, which builds
 * one TrackEx per track with an HTML info block. FullDataDownloaded is a separate entry point that
 * turns downloaded point text into the geometry of an existing mark.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Portal.Xml;

namespace LanraVia.Portal
{
    //API: http://www.gpsies.com/api.do?action=recent&key=xxx
    //Info: http://www.gpsies.com/help.do?ref=rest
    //Credentials: register and take the key

    public class GPSies : IOnlinePortal
    {
        /// <summary>
        /// The track's fileId is escaped and appended to this in ParseResult to link to its map
        /// page.
        /// </summary>
        private const string UrlMap = "http://www.gpsies.com/map.do?fileId=";

        private const string ApiKey = "YOUR_GPSIES_API_KEY"; //register, copy & paste
        /// <summary>
        /// The query already starts here, so every parameter Search appends begins with '&amp;'.
        /// </summary>
        private const string UrlApi = "http://www.gpsies.com/api.do?key=YOUR_GPSIES_API_KEY";

        public List<Category> Categories
        {
            get
            {
                // A fresh list is built on each get. The "All" entry has a null Key, so Search
                // adds no trackTypes filter for it.
                var list = new List<Category>
                           {
                               new Category {Key = null, Label = "All"},
                               new Category {Key = "Trekking"},
                               new Category {Key = "Walking"},
                               new Category {Key = "Jogging"},
                               new Category {Key = "Skating"},
                               new Category {Key = "Crossskating"},
                               new Category {Key = "Biking"},
                               new Category {Key = "Racingbike"},
                               new Category {Key = "Mountainbiking"},
                               new Category {Key = "Motorbiking"},
                               new Category {Key = "Car"},
                               new Category {Key = "Riding"},
                               new Category {Key = "Canoeing"},
                               new Category {Key = "Boating"},
                               new Category {Key = "Climbing"},
                               new Category {Key = "Flying"},
                               new Category {Key = "Train"},
                               new Category {Key = "SkiingAlpine"},
                               new Category {Key = "SkiingNordic"},
                               new Category {Key = "Wintersports"},
                               new Category {Key = "Geocaching"},
                               new Category {Key = "Miscellaneous"}
                           };
                return list;
            }
        }

        /// <summary>
        /// On a failed download the result carries only the download's error message; otherwise
        /// parsing decides the result.
        /// </summary>
        async Task<SearchResults> IOnlinePortal.Search(SearchJob thissearch)
        {
            string url = "&lat={0}&lon={1}&perimeter={2}&limit={3}&filetype=kompass";
            // The API's perimeter parameter is in kilometres, so the job's metre radius is divided
            // by 1000.
            var rad = thissearch.Radius_meter / 1000; //km
            url = UrlApi + string.Format(url, 
                Units.FormatDouble5US(thissearch.Center.Latitude),
                Units.FormatDouble5US(thissearch.Center.Longitude),
                Units.FormatDouble5US(rad),
                thissearch.MaxResults);
            // Category keys are sent in lower case, e.g. "SkiingAlpine" becomes "skiingalpine".
            if (!string.IsNullOrEmpty(thissearch.Key))
                url+= "&trackTypes=" + thissearch.Key.ToLower();
            if (!string.IsNullOrEmpty(thissearch.Phrase))
                url += "&searchText=" + thissearch.Phrase;
            // The whole URL is escaped once at the end, which also escapes spaces in the search
            // phrase. The escaped URL is stored back on the job.
            thissearch.Url = Uri.EscapeUriString(url);

            HelperWeb.DownloadResult res = await HelperWeb.DownloadAsyncResult(thissearch.Url, HelperWeb.eWhat.text);
            if (res.IsOk)
            {
                return ParseResult(res.ResultAsString, thissearch);
            }
            SearchResults sr = new SearchResults();
            sr.ErrorMessage = res.ErrorMessage;
            return sr;
        }

        /// <summary>
        /// Any failure, including a null track list, is caught below. Tracks added before the
        /// failure stay in Marks alongside the error message.
        /// </summary>
        private SearchResults ParseResult(string xml, SearchJob thissearch)
        {
            SearchResults r = new SearchResults();
            r.Marks = new List<IMarkEx>();
            try
            {
                Exception ex;
                gpsies gp = HelperX.DeserialiseXmlString<gpsies>(xml, out ex);
                // The deserialiser reports errors through the out parameter, so rethrowing routes
                // them to the catch block.
                if(ex!=null)
                    throw ex;

                foreach (track t in gp.tracks)
                {
                    var txt = Units.ToStringDist(t.trackLengthM, false, false, false, false);
                    var track = new Track()
                    {
                        Name = t.title,
                        Flags = (int)CrudFlags.StateInfo,
                        Source = t.downloadLink,
                    };
                    // Portal text is HTML-encoded because it goes into an HTML block. The end
                    // country is added only when it differs from the start, e.g. "DE-AT".
                    var info = "TrackLength: " + txt + " / #" + t.countTrackpoints +
                               "\nDescription: " + WebUtility.HtmlEncode(t.description) +
                               "\nCountry: " + WebUtility.HtmlEncode(t.startPointCountry) + (t.startPointCountry != t.endPointCountry ? ("-" + WebUtility.HtmlEncode(t.endPointCountry)) : "") +
                               "\nAlt min/max/diff: " + t.altitudeMinHeightM + "m / " + t.altitudeMaxHeightM + "m / " + t.altitudeDifferenceM + "m" +
                               "\nAscent/decent: " + t.totalAscentM + "m / " + t.totalDescentM + "m" +
                               "\nGPSies Info: " + HelperX.HtmlLink(UrlMap + Uri.EscapeDataString(t.fileId ?? ""));
                    // Only absolute http or https links become clickable; any other external link
                    // is left out.
                    if (!string.IsNullOrEmpty(t.externalLink) && IsWebLink(t.externalLink))
                        info += "\nExternal Info: " + HelperX.HtmlLink(WebUtility.HtmlEncode(t.externalLink));

                    // Summary holds just the length text, while Info holds the full HTML block.
                    track.Info = "<html>" + info + "</html>";
                    track.Summary = txt;
                    r.Marks.Add(new TrackEx(track));
                }
            }
            catch (Exception ex)
            {
                r.ErrorMessage = HelperX.ExeptionMessage(ex);
            }
            return r;
        }

        private static bool IsWebLink(string link)
        {
            Uri uri;
            return Uri.TryCreate(link, UriKind.Absolute, out uri) &&
                   (uri.Scheme == "http" || uri.Scheme == "https");
        }

        /// <summary>
        /// Expects one "lat,lon,alt" triple per line, e.g. "48.1,11.5,520". The mark's track is
        /// replaced by a single segment holding every parsed point.
        /// </summary>
        internal static void FullDataDownloaded(IMarkEx markex, string data)
        {
            Segment s = new Segment();
            var trp = data.Split(new[]{'\n'});
            foreach (var x in trp)
            {
                var oneTrp = x.Split(new[] {','});
                // Lines without exactly three comma-separated fields, such as an empty trailing
                // line, are skipped. Empty data therefore still yields one empty segment.
                if (oneTrp != null && oneTrp.Length == 3)
                {
                    Trackpoint p = new Trackpoint
                    {
                        Lat = Units.StringToDouble(oneTrp[0]),
                        Lon = Units.StringToDouble(oneTrp[1]),
                        Alt = Units.StringToDouble(oneTrp[2])
                    };
                    s.Add(p);
                }
            }
            markex.Track = new Segments { s };
        }
    }
}
