/*
 * Queries an online tour database for motorcycle routes inside a circular area and turns its XML
 * answer into route marks. Search builds the request URL from the job's center, radius, result
 * limit, phrase, category key and optional login. It stores that URL on the job without the login,
 * downloads the text and passes it to ParseResult. ParseResult makes one RouteEx per track: tours
 * with a usable download link keep it as Source and wait for their full data, while the rest get
 * only a start waypoint. When that GPX data arrives, FullDataDownloaded copies its route points
 * and track into the mark and names the points.
 */
using System;
using System.Collections.Generic;
using LanraVia.Db;
using LanraVia.Geo;
using System.Threading.Tasks;

namespace LanraVia.Portal
{
    public class EasyRoutes : IOnlinePortal
    {
        /// <summary>
        /// Base request that already carries a query string, so Search appends every further
        /// parameter with a leading ampersand.
        /// </summary>
        private const string UrlApi="https://www.tourenfahrer.de/motorrad-reisen/tour-datenbank/api/?key=YOUR_API_KEY&action=header";
        /// <summary>
        /// A new list is built on each get. A null Key means no category filter at all. Labels that
        /// begin with spaces and a dash are sub-entries of the nearest heading above them. Key "2"
        /// is not sent as a category but turned into a separate flag by Search.
        /// </summary>
        public List<Category> Categories
        {
            get
            {
                List<Category> categories = new List<Category>();
                categories.Add(new Category { Key = null, Label = "Alle Touren" });
                categories.Add(new Category { Key = "2", Label = "Meine Touren" });
                categories.Add(new Category { Key = "6", Label = "Insidertouren" });
                categories.Add(new Category { Key = "62", Label = "Traumstraßen - Deutschland Nord" });
                categories.Add(new Category { Key = "63", Label = "             - Deutschland Süd" });
                categories.Add(new Category { Key = "80", Label = "TF-Spezial - Frankreich" });
                categories.Add(new Category { Key = "81", Label = "           - Italien" });
                categories.Add(new Category { Key = "82", Label = "           - Österreich" });
                categories.Add(new Category { Key = "83", Label = "           - Schweiz" });
                categories.Add(new Category { Key = "84", Label = "           - Skandinavien" });
                categories.Add(new Category { Key = "85", Label = "           - Frühlingstouren Deutschland" });
                categories.Add(new Category { Key = "86", Label = "           - Frühlingstouren Europa" });
                categories.Add(new Category { Key = "87", Label = "           - Küstenstraßen Europa" });
                categories.Add(new Category { Key = "123", Label = "TF-Reisereportagen" });
                categories.Add(new Category { Key = "129", Label = "Museumstouren" });
                categories.Add(new Category { Key = "139", Label = "easyROUTES - Franken" });
                categories.Add(new Category { Key = "140", Label = "           - Schwarzwald" });
                categories.Add(new Category { Key = "141", Label = "           - Odenwald" });
                categories.Add(new Category { Key = "142", Label = "           - Allgäu/Oberbayern/Tirol" });
                categories.Add(new Category { Key = "143", Label = "           - Eifel/Ardennen" });
                categories.Add(new Category { Key = "144", Label = "           - Vogesen/Elsass" });
                categories.Add(new Category { Key = "145", Label = "           - Pfälzer Wald / Saarland" });
                categories.Add(new Category { Key = "146", Label = "           - Westalpen" });
                categories.Add(new Category { Key = "150", Label = "Alpen - West" });
                categories.Add(new Category { Key = "151", Label = "      - Ost" });
                categories.Add(new Category { Key = "152", Label = "      - Mitte" });
                return categories;
            }
        }

        /// <summary>
        /// Download failures do not throw; they come back as a SearchResults whose ErrorMessage is
        /// set and whose Marks stays unset.
        /// </summary>
        async Task<SearchResults> IOnlinePortal.Search(SearchJob thissearch)
        {
            SearchResults result;
            // The area is squared into a bounding box sent as west, south, east, north. Each value
            // is formatted with five decimals in US style, so the separator is a point whatever
            // the device culture.
            LocationArea ll = new LocationArea(thissearch.Center, thissearch.Radius_meter);
            string ext = "&bbox={0},{1},{2},{3}&limit={4}";
            string url = UrlApi + string.Format(ext, Units.FormatDouble5US(ll.West), Units.FormatDouble5US(ll.South), Units.FormatDouble5US(ll.East), Units.FormatDouble5US(ll.North), thissearch.MaxResults);

            if (!string.IsNullOrEmpty(thissearch.Phrase))
            {
                url += "&searchText=" + thissearch.Phrase;
            }
            if (!string.IsNullOrEmpty(thissearch.Key))
            {
                // Key "2" becomes the mytours flag instead of a cat parameter; every other
                // non-empty key is sent as cat.
                if (thissearch.Key == "2")
                {
                    url += "&mytours=true";
                }
                else url += "&cat=" + thissearch.Key;
            }
            // UserId is expected as user name and password joined by one tab, for example
            // "name\tpw". Any other number of tab-separated parts sends no login.
            string login = null;
            if (!string.IsNullOrEmpty(thissearch.UserId))
            {
               string[] s = thissearch.UserId.Split('\t');
               if (s.Length == 2)
               {
                   login = "&username=" + s[0] +"&password="+ s[1];
               }
            }
            // The stored url leaves the login out.
            thissearch.Url = Uri.EscapeUriString(url);

            // Only the download request gets the login appended, and the whole string is escaped
            // once, login included.
            HelperWeb.DownloadResult r = await HelperWeb.DownloadAsyncResult(Uri.EscapeUriString(url + login), HelperWeb.eWhat.text);
            if (r.IsOk)
            {
                result = ParseResult(r.ResultAsString, thissearch);
            }
            else
            {
                SearchResults fix = new SearchResults();
                fix.ErrorMessage = r.ErrorMessage;
                result = fix;
            }
            return result;
        }
        /// <summary>
        /// Any failure, including a deserialising error, ends in the catch below. Marks then holds
        /// the tracks already built before the failure.
        /// </summary>
        private SearchResults ParseResult(string xml, SearchJob thissearch)
        {
            SearchResults result = new SearchResults();
            result.Marks = new List<IMarkEx>();
            try
            {
                // Every empty element gets a 0 as content, so a string element that arrived empty
                // reads as "0" afterwards.
                xml = xml.Replace("></", ">0</");// sonst failed current import object .../>
                // Escaped h1 tags inside the text are lowered to h2 before the text is shown as
                // HTML.
                xml = xml.Replace("h1&gt", "h2&gt");
                Exception ex;
                // The helper reports errors through the out parameter; rethrowing sends them to
                // the shared catch.
                Portal.Xml.easyroutes opx = HelperX.DeserialiseXmlString<Portal.Xml.easyroutes>(xml, out ex);
                if (ex != null)
                {
                    throw ex;
                }
                foreach (Portal.Xml.track p in opx.tracks)
                {
                    Route route = new Route();
                    route.Name = p.title;
                    route.Summary = p.approxLength;
                    route.Summary += ", " + p.tourMessage;
                    // The altitude block appears only when the difference is nonzero, the duration
                    // block only when it is non-empty. The closing link is built from fileId.
                    string des = route.Summary 
                                            + "<br>" + p.description 
                                            + "<br>"
                                            + (p.altitudeDifferenceM == 0 ? "" : "<b>Höhe min/max/diff:</b><br>" + p.altitudeMinHeightM + "m / " + p.altitudeMaxHeightM + "m / " + p.altitudeDifferenceM + "m<br>") 
                                            + (string.IsNullOrEmpty(p.duration) ? "" : ("<b>Dauer:</b><br>" + p.duration + "<br>"))
                                            + HelperX.HtmlLink(p.fileId, "<br>Mehr Online-Infos zu dieser Tour");

                    // A set Source marks the route as needing a later download of its full points.
                    // Premium tours qualify only when downloadLink differs from fileId.
                    if (p.tourStatus == "free")
                    {
                        route.Source = p.downloadLink;
                        route.Flags= EnumsConsts.FullHasPointsNeedsDownload;
                    }
                    else if (p.tourStatus == "premium" && p.downloadLink != p.fileId)
                    {
                        route.Source = p.downloadLink;
                        route.Flags = EnumsConsts.FullHasPointsNeedsDownload;
                    }
                    else if (p.tourStatus == "package")
                    {
                        des += "<br><br>" + HelperX.HtmlLink(p.downloadLink,  "Online-Infos zum Touren-Paket");
                        //status=package verweist auf ein Touren-paket,  welches mit dieser Tour in Verbindung steht
                    }
                    if (!string.IsNullOrEmpty(p.image))
                    {
                        des += "<br><br><img src=\"" + p.image + "\"  /><br><br><br><br><br><br><br><br>";
                    }
                    route.Info= "<html>" + des + "</html>";
                    RouteEx rte = new RouteEx(route,null);
                    // Without a download source, Flags is overwritten to FullHasPoints and the
                    // route holds just one waypoint taken from the track's start coordinates.
                    if (route.Source == null)
                    {
                        route.Flags = EnumsConsts.FullHasPoints;
                        // sonst nur Start  bei Premium Touren wenn anonymer Login
                        RouteWaypoint rwp = new RouteWaypoint();
                        rwp.Lat = p.startPointLat;
                        rwp.Lon = p.startPointLon;
                        SetStartPoint(rwp);
                        rte.RWPs.Add(rwp);
                    }
                    result.Marks.Add(rte);
                }
            }
            catch (Exception ex)
            {
                result.ErrorMessage = HelperX.ExeptionMessage(ex);
            }
            return result;
        }
        /// <summary>
        /// Shared by both paths, so the first point looks the same before and after the full
        /// download.
        /// </summary>
        private static void SetStartPoint(RouteWaypoint rwp)
        {
            rwp.Name = "Start";
            rwp.Symbol = "images/ermicon64.png";
            rwp.Color1= HelperX.Argb2Color(255, 1, 1, 1);
            rwp.Color2=0;
            rwp.Size1 = 200;
        }
        /// <summary>
        /// Takes the GPX text downloaded for a mark whose Source was set. It acts only when the GPX
        /// holds exactly two marks. The route supplies the waypoints, and the first segment of the
        /// track becomes the Navitrack blob. With empty data or any other mark count, the mark
        /// stays unchanged. Exceptions are caught here and not passed on to the caller.
        /// </summary>
        internal static void FullDataDownloaded(RouteEx markex, string data)
        {
            try
            {
                if (!string.IsNullOrEmpty(data))
                {
                    LanraVia.Xml.Gpx gpx = new LanraVia.Xml.Gpx(data);
                    if (gpx.Marks.Count == 2)
                    {
                        foreach (IMarkEx mx in gpx.Marks)
                        {
                            if (mx.Datatype == EnumsConsts.eDatatypes.Route)
                            {
                                markex.RWPs = (mx as RouteEx).RWPs;
                            }
                            else if (mx.Datatype == EnumsConsts.eDatatypes.Track)
                            {
                                (markex.Mark as Route).Navitrack = (mx as TrackEx).Track[0].ToBlob();
                            }
                        }
                        // Clearing Source and setting HasPointsAndNavi records that the download
                        // is done. NeedFullsave asks for the whole mark to be saved.
                        markex.Mark.Source = null;
                        markex.NeedFullsave = true;
                        markex.Mark.Flags= EnumsConsts.HasPointsAndNavi;
                        // The first point is named as start and the last gets the destination
                        // text. For a single point, maxi is 0, so it only becomes the start.
                        int maxi = markex.PointsCount -1 ;
                        // Every tenth intermediate point is named by its index instead of being
                        // set as a via point. For example, i 1 to 9 give r 1 to 9 and become via
                        // points. At i 10, r reaches 10, so the point is named "010" and r resets
                        // to 0. At i 11, r is 1 again.
                        int r = 0; // mod counter for naming
                        for (int i = 0; i <= maxi; i++)
                        {
                            if (i == 0)
                            {
                                SetStartPoint(markex.RWPs[i]);
                            }
                            else if (i == maxi)
                            {
                                markex.RWPs[i].Name = Localization.AppResources.NaviTextDest;
                            }
                            else
                            {
                                r++;
                                if (r < 10)
                                {
                                    DbHelper.SetViaPoint(markex.RWPs[i]);
                                }
                                else
                                {
                                    markex.RWPs[i].Name = i.ToString("000");
                                    r = 0;
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                HelperX.ExeptionMessage(ex);
            }
        }
    }
}
