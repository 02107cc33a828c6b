using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using LanraVia.Db;
using LanraVia.Geo;

namespace LanraVia.Portal
{
    //http://wiki.openstreetmap.org/wiki/Nominatim
    //http://open.mapquestapi.com/nominatim/

    public class Nominatim : IOnlinePortal
    {
        private const string UrlApi = "http://nominatim.openstreetmap.org/";
        private bool _reverseGeocoding;

        public List<Category> Categories
        {
            get { return null; }
        }

        private void FillCategoryList(object cmbactivity, object value)
        {
        }

        public Nominatim(bool reversegeocoding)
        {
            _reverseGeocoding = reversegeocoding;
        }

        /// <summary>
        /// The mode is fixed at construction: reverse geocoding uses only Center, forward search
        /// uses Phrase and the optional area.
        /// </summary>
        async Task<SearchResults> IOnlinePortal.Search(SearchJob thissearch)
        {
            if(_reverseGeocoding)
                return await Reverse(thissearch);
            else
                return await FindAddress(thissearch);
        }

        async Task<SearchResults> FindAddress(SearchJob thissearch)
        {
            // Only spaces become '+'; the whole url is escaped with EscapeUriString before
            // download, which leaves characters such as '&' or '#' in the phrase unescaped.
            var url = UrlApi + "search?q=" + thissearch.Phrase.Replace(" ", "+") +
                      "&format=xml&limit=" + thissearch.MaxResults;
            // The area filter is added only with a positive radius and a valid center; otherwise
            // the search runs over the whole map.
            if (thissearch.Radius_meter > 0 && thissearch.Center.IsOk)
            {
                // http://wiki.openstreetmap.org/wiki/DE:Nominatim
                // &viewbox=[left],[top],[right],[bottom]

                var area = new LocationArea(thissearch.Center, thissearch.Radius_meter);
                // Nominatim expects the viewbox as left, top, right, bottom, which is West, North,
                // East, South here; bounded=1 limits hits to that box instead of only preferring
                // it.
                url += String.Format("&viewbox={0},{1},{2},{3}&bounded=1",
                    Units.FormatDouble5US(area.West),
                    Units.FormatDouble5US(area.North),
                    Units.FormatDouble5US(area.East),
                    Units.FormatDouble5US(area.South));
            }
            var retry = false;
            var all = new SearchResults();
            // Only the url built here is escaped; the server's more_url comes escaped already.
            url = Uri.EscapeUriString(url);
            do
            {
                HelperWeb.DownloadResult downloadres = await HelperWeb.DownloadAsyncResult(url,HelperWeb.eWhat.xml);
                if (downloadres.IsOk)
                {
                    // ParseAddress overwrites url with the server's more_url and sets retry only
                    // if at least one place parsed, so a page with no places ends the loop.
                    ParseAddress(downloadres.ResultAsXml, thissearch, all, out url, out retry);
                    // Stop paging once more marks than MaxResults have arrived, or when the
                    // follow-up url is no longer bounded, so an unbounded search only ever makes
                    // one request.
                    if (all.Marks.Count > thissearch.MaxResults || !url.Contains("bounded=1"))
                        retry = false;
                }
                else
                {
                    // A failed download replaces everything gathered from earlier pages, so the
                    // caller gets only the error, never a partial list.
                    all = new SearchResults { ErrorMessage = downloadres.ErrorMessage };
                    retry = false;
                }
            } while (retry == true);

            return all;
        }


        /// <summary>
        /// Appends one waypoint per place element to results. check_more turns true only when at
        /// least one place parsed, which drives paging in FindAddress.
        /// </summary>
        private void ParseAddress(XElement allData, SearchJob thissearch, SearchResults results, out string more_url, out bool check_more)
        {
            more_url = HelperXml.XeAttribute(allData, "more_url");
            check_more = false;
            var items = allData.Elements("place");
            if (items != null)
            {
                foreach (XElement item in items)
                {
                    // A place that fails to parse, such as one with no display_name, is skipped
                    // without stopping the rest.
                    try
                    {
                        var w = new Waypoint
                        {
                            Lat = HelperXml.XeAttributeDouble(item, "lat"),
                            Lon = HelperXml.XeAttributeDouble(item, "lon")
                        };

                        var name = HelperXml.XeAttribute(item, "display_name");
                        var place_id = HelperXml.XeAttribute(item, "place_id");
                        var osm_id = HelperXml.XeAttribute(item, "osm_id");
                        var osm_type = HelperXml.XeAttribute(item, "osm_type");
                        // Prefer a link to the OSM object page; fall back to the Nominatim details
                        // page by place_id, and to the plain name when neither id is present.
                        if (!string.IsNullOrEmpty(osm_id) && !string.IsNullOrEmpty(osm_type))
                        {
                            const string t = @"<html>{0}<p><a href=""http://www.openstreetmap.org/{1}/{2}"" target=""_blank"">{3}</a></html>";
                            // Every inserted value is HTML-encoded because the Info text is built
                            // as HTML.
                            w.Info = string.Format(t, WebUtility.HtmlEncode(name), WebUtility.HtmlEncode(osm_type), WebUtility.HtmlEncode(osm_id),
                                WebUtility.HtmlEncode("OSM " + osm_type + " " + osm_id));
                        }
                        else if (!string.IsNullOrEmpty(place_id))
                        {
                            const string t = @"<html>{0}<p><a href=""{1}"" target=""_blank"">{2}</a></html>";
                            w.Info = string.Format(t, WebUtility.HtmlEncode(name),
                                WebUtility.HtmlEncode(UrlApi + "details.php?place_id=" + Uri.EscapeDataString(place_id)),
                                WebUtility.HtmlEncode("Nominatim place_id " + place_id));
                        }
                        else
                        {
                            w.Info = name;
                        }
                        // The first comma-separated part of display_name becomes the short name,
                        // for example "Main Street" from "Main Street, Springfield, ...".
                        var split = name.Split(',');
                        if (split != null && split.Length > 0)
                            w.Name = split[0];

                        results.Marks.Add(new WaypointEx(w));
                        check_more = true;
                    }
                    catch (Exception)
                    {
                    }

                }
            }
        }

        #region Nominatim reverse

        async Task<SearchResults> Reverse(SearchJob thissearch)
        {
            var url = string.Format(UrlApi + "reverse?format=xml&lat={0}&lon={1}&addressdetails=1",
                Units.FormatDouble5US(thissearch.Center.Latitude),
                Units.FormatDouble5US(thissearch.Center.Longitude));
            // The escaped url is stored on the job so an error reported by the service can quote
            // it.
            thissearch.Url = Uri.EscapeUriString(url);
            HelperWeb.DownloadResult res = await HelperWeb.DownloadAsyncResult(thissearch.Url, HelperWeb.eWhat.xml);
            if (res.IsOk)
            {
                return ParseReverse(res.ResultAsXml, thissearch);
            }
            SearchResults sr = new SearchResults();
            sr.ErrorMessage = res.ErrorMessage;
            return sr;
        }

        /// <summary>
        /// Address is always created, even when the service reports an error, so callers can read
        /// it without a null check.
        /// </summary>
        private SearchResults ParseReverse(XElement allData, SearchJob thissearch)
        {
            var results = new SearchResults();
            results.Address = new Address();
            var ele = allData.Element("error");
            var resultplace = allData.Element("result");
            var addressparts = allData.Element("addressparts");
            if (ele != null)
            {
                results.ErrorMessage = ele.Value + "\n" + thissearch.Url;
            }
            else
            {
                if (resultplace != null)
                {
                    try
                    {
                        if (resultplace.Attribute("ref") != null)
                            results.Address.Default = resultplace.Attribute("ref").Value;
                        // Coordinates left unparsed stay at their default; a missing lat or lon
                        // attribute throws and is swallowed, leaving Default as already set.
                        Double.TryParse(resultplace.Attribute("lat").Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out results.Address.Lat);
                        Double.TryParse(resultplace.Attribute("lon").Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out results.Address.Lon);
                    }
                    catch (Exception)
                    {
                    }
                }
                if (addressparts != null)
                {
                    var list = addressparts.Elements();
                    foreach (XElement item in list)
                    {
                        try
                        {
                            if (item.Name == "building")
                            { /*The house/building number associated.*/ results.Address.Building = item.Value; }
                            else if (item.Name == "road")
                            { /*The road associated with the address. This can be a pedestrian path as well.*/ results.Address.Road = item.Value; }
                            else if (item.Name == "residential")
                            { /*An additional address tag. Typically, it is an area that cannot be further specified. It can be used to store the name of the housing estate or the name of the district or if there is an ‘addr:street’ tag, this tag can also be used to store additional information.*/ results.Address.Residential = item.Value; }
                            else if (item.Name == "suburb")
                            { /*An additional address tag. Typically, the name of the suburb or district. Only used if there is an ‘addr:street’ tag.*/ results.Address.Suburb = item.Value; }
                            else if (item.Name == "city")
                            { /*The city name as per OpenStreetMap. This can be the name of a neighborhood in some situations.*/ results.Address.City = item.Value; }
                            else if (item.Name == "state")
                            { /*The state or province name as per OpenStreetMap.*/ results.Address.Region = item.Value; }
                            else if (item.Name == "postcode")
                            { /*The postcode as per OpenStreetMap. Note that this is the post code of the relevant result and may be missing or misleading in some cases. In these cases use the calculated_postcode field if available.*/ results.Address.Postcode = item.Value; }
                            else if (item.Name == "country")
                            { /*The full name of the country name. Only available for the address type ‘country’.*/ results.Address.Country = item.Value; }
                            else if (item.Name == "country_code")
                            { /*The 2-letter ISO code of the country. Also part of type ‘country’.*/ results.Address.CountryCode = item.Value; }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            return results;
        }
        #endregion
    }
}
