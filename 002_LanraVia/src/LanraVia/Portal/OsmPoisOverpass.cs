/*
 * Queries an Overpass interpreter for OpenStreetMap points of interest around a centre point and
 * turns them into waypoints. A caller picks a key from Categories, whose keys match the cases in
 * BuildNodeQuery. Search turns that key and an optional phrase into a tag filter, sends one
 * request each for ways, nodes and relations, and passes each XML reply to Parse. Parse adds
 * named, located elements to one shared SearchResults, so marks from all three element types build
 * up in a single list.
 */
namespace LanraVia.Portal
{
  public class OsmPoisOverpass : IOnlinePortal
  {
    /// <summary>
    /// Search appends the whole query to this prefix as a data= query-string parameter.
    /// </summary>
    private const string UrlApi = "http://overpass.osm.rambler.ru/cgi/interpreter?"; 
    //  see 'http://overpass-api.de/'; 
    
    public System.Collections.Generic.List<Category> Categories
    {
      // Builds a fresh list on every read. Keys ending in 00 are groups whose filter covers their
      // indented sub-items; 996 and 997 take their filter from the search phrase instead of a
      // fixed tag.
      get
      {
        var items = new System.Collections.Generic.List<Category>();
        items.Add(new Category { Key= "100", Label="Accomodation"});
        items.Add(new Category { Key= "101", Label="   Campsite"});
        items.Add(new Category { Key= "102", Label="   Caravansite"});
        items.Add(new Category { Key= "103", Label="   Guesthouse"});
        items.Add(new Category { Key= "104", Label="   Hostel"});
        items.Add(new Category { Key= "105", Label="   Hotel"});
        items.Add(new Category { Key= "106", Label="   Motel"});
        items.Add(new Category { Key= "107", Label="   Information"});

        items.Add(new Category { Key= "200", Label="Eating"});
        items.Add(new Category { Key= "201", Label="   Restaurant"});
        items.Add(new Category { Key= "202", Label="   Fastfood"});
        items.Add(new Category { Key= "203", Label="   Bar"});
        
        items.Add(new Category { Key= "300", Label="Shopping"});
        items.Add(new Category { Key= "301", Label="   Do it yourself"});
        items.Add(new Category { Key= "302", Label="   Food"});
      
        items.Add(new Category { Key= "400", Label="Driving"});
        items.Add(new Category { Key= "401", Label="   Fuel"});
        items.Add(new Category { Key= "402", Label="   Parking"});
      
        items.Add(new Category { Key= "500", Label="Health"});
        items.Add(new Category { Key= "501", Label="   Doctors"});
        items.Add(new Category { Key= "502", Label="   Dentist"});
        items.Add(new Category { Key= "503", Label="   Hospital"});
        items.Add(new Category { Key= "504", Label="   Pharmacy"});
        items.Add(new Category { Key= "505", Label="   Clinic"});
        
        
        
        items.Add(new Category { Key= "996", Label="Key-Value"});
        items.Add(new Category { Key= "997", Label="NameKey-Value"});
        return items;
      }
    }


    /// <summary>
    /// Explicit interface implementation, so it can only be called through IOnlinePortal.
    /// </summary>
    async System.Threading.Tasks.Task<SearchResults> IOnlinePortal.Search(SearchJob thissearch)
    {
      // Each of these checks returns an error result before any network call is made.
      if (thissearch.Center == null)
        return new SearchResults {ErrorMessage="Center must not be 0"};
      
      if (thissearch.Radius_meter == 0)
        return new SearchResults {ErrorMessage="Radius must not be 0"};
      
      if (thissearch.MaxResults == 0)
        return new SearchResults {ErrorMessage="MaxResults must not be 0"};
          
      
      var results = new SearchResults();
      
      // The filter is empty only for an unknown key with no phrase, or for key 996 with a blank
      // phrase.
      var query = this.BuildNodeQuery(thissearch.Key, thissearch.Phrase);
      if (string.IsNullOrEmpty(query))
      {
        results.ErrorMessage = "Please specify query.";
        return results;
      }
      
      // Placeholders: {5} element type, {0} tag filter, {1} radius in metres, {2}/{3}
      // latitude/longitude, {4} result limit. 'out center' makes the server add a center child to
      // ways and relations, which Parse reads for their position. Example: node, key 201, phrase
      // pizza, radius 500, limit 20 gives
      // data=(node[amenity=restaurant][name~'pizza',i](around:500,lat,lon););out center 20;
      var body_template = @"data=({5}{0}(around:{1},{2},{3}););out center {4};"; 
      // define query all key-value-pairs 
      
      var orgarr = new System.Collections.Generic.List<string>();
      orgarr.Add("way");
      orgarr.Add("node"); 
      orgarr.Add("relation");
      
      // One request per element type, and the limit applies to each request, so up to three times
      // MaxResults marks can be returned.
      foreach (string organizer in orgarr)
      {

      
      var url = UrlApi;
      var body = string.Format(body_template,
        query, 
        thissearch.Radius_meter, 
        LanraVia.Geo.Units.FormatDouble5US(thissearch.Center.Latitude), 
        LanraVia.Geo.Units.FormatDouble5US(thissearch.Center.Longitude), 
        thissearch.MaxResults, 
        organizer);

      url += body;
      

      // Escaping turns spaces and similar characters in the filter into percent escapes so the
      // query stays valid inside the URL.
      var response = await HelperWeb.DownloadAsyncResult(System.Uri.EscapeUriString(url), HelperWeb.eWhat.xml);

      // Parse gets the element type so it reads only the matching children of the reply's root.
      Parse(response, thissearch, results, organizer);
      }   
      
      return results;
    }


//    XML like 
//
//    <osm version="0.6" generator="Overpass API">
//    <note>The data included in this document is from www.openstreetmap.org. It has there been collected by a large group of contributors. For individual attribution of each item please refer to http://www.openstreetmap.org/api/0.6/[node|way|relation]/#id/history</note>
//    <meta osm_base="2014-07-09T22:06:02Z"/>
//    <node id="367043439" lat="50.0585224" lon="8.5343671">
//      <tag k="amenity" v="restaurant"/>
//      <tag k="cuisine" v="german;bavarian"/>
//      <tag k="tourism" v="guest_house"/>
//      <tag k="building" v="yes"/>
//      <tag k="opening_hours" v="24/7"/>
//      <tag k="wheelchair" v="yes"/>
//      <tag k="check_date" v="2013-08-09"/>
//      <tag k="source" v="openstreetmap.org"/>
//      <tag k="shop" v="beverages"/>
//    </node>  
//
//    EOXML



    private void  Parse(
        HelperWeb.DownloadResult response,
        SearchJob thissearch, 
        SearchResults results, 
        string osm_type)
    {
        // A failed download leaves no XML. The error text is copied and this element type adds
        // nothing, while marks from earlier types stay in the results.
        if (response.ResultAsXml == null)
        {
          results.ErrorMessage = response.ErrorMessage; 
          return;
        }

        
        System.Xml.Linq.XElement e1 = response.ResultAsXml;
        // Only direct children of the root named after the requested type are read, so note and
        // meta elements are skipped.
        System.Collections.Generic.IEnumerable<System.Xml.Linq.XElement> node_items = e1.Elements(osm_type);
        
        foreach(System.Xml.Linq.XElement elem in node_items )
        {
            LanraVia.Db.Waypoint g = new LanraVia.Db.Waypoint();
            System.Collections.Generic.List<string> linklist = new System.Collections.Generic.List<string>();

            System.Collections.Generic.IEnumerable<System.Xml.Linq.XElement> t1 = elem.Elements("tag");
            
            // Tags fold into the waypoint: name becomes Name, amenity values become lines of Info,
            // and any other tag becomes a link if the helper returns one for its value, otherwise
            // a k=v line. A repeated name tag overwrites the earlier one.
            foreach(System.Xml.Linq.XElement xle in t1)
            {
                var k = (string)xle.Attribute("k");
                var v = (string)xle.Attribute("v");
                
                if (k == "name")
                {
                  g.Name = v;
                }
                else if (k == "amenity")
                {
                  g.Info += v + "\n"; 
                }
                else
                {

                  var htmllink = HelperX.HtmlLink(v);
                  if (htmllink != null)
                  {
                    linklist.Add(htmllink);
                  }
                  else 
                  {
                    g.Info += k + "=" + v + "\n"; 
                  }
                }
            }


            // Nodes carry lat/lon themselves; ways and relations get a position only from the
            // center child requested by 'out center'.
            if (osm_type == "node")
            {
              g.Lat = HelperXml.XeAttributeDouble(elem, "lat");
              g.Lon = HelperXml.XeAttributeDouble(elem, "lon");
            }
            else
            {
              var r1 = elem.Element("center");
              g.Lat = HelperXml.XeAttributeDouble(r1, "lat");
              g.Lon = HelperXml.XeAttributeDouble(r1, "lon");
            }
            
            
            /*
              node id=34123859 lat=57.7011379 lon=11.8545202
              way  id=41282559
              relation id=1022559
              http://www.openstreetmap.org/relation/1022559
            */
            
            string osm_id = HelperXml.XeAttribute(elem, "id");
            // Every element with an id gets a link to its page on the OpenStreetMap site, built
            // from type and id, so linklist is non-empty whenever an id is present.
            if (!string.IsNullOrEmpty(osm_id))
              linklist.Add(HelperX.HtmlLink("http://www.openstreetmap.org/" + osm_type + "/" + osm_id, "Link to OSM data"));
            
            // When links exist, Info is wrapped as HTML: the text lines first, then the links
            // separated by <p>. Newlines in Info are left as they are.
            if (linklist.Count > 0)
            {
                var links = string.Join("<p>", linklist.ToArray());
                var h = "<html>{0}<p>{1}</html>";
                g.Info = string.Format(h, g.Info, links);
            }

            
            // Elements without a name or a usable coordinate are dropped, so unnamed matches never
            // reach the results, even for tag-only filters.
            if (!string.IsNullOrEmpty(g.Name) && g.Coordinate.IsOk)
            {              
              results.Marks.Add(new LanraVia.Db.WaypointEx(g, null));
            }            
            
        }
        
    }



// build a queyr template for various categories 
    private string BuildNodeQuery(string key, string phrase)
    {

      // An empty result means no filter, and Search rejects it.
      string query = "";
      switch (key)
      {
        case "100": // accomodation
          // Group keys use the ~ regex operator to match any of their sub-items' values; single
          // items use exact =.
          query = "[tourism~'camp_site|caravan_site|chalet|guest_house|hostel|hotel|motel|information']";
          break;        
        case "101": query = "[tourism='camp_site']"; break;
        case "102": query = "[tourism='caravan_site']"; break;
        case "103": query = "[tourism='guest_house']"; break;
        case "104": query = "[tourism=hostel]"; break;
        case "105": query = "[tourism=hotel]"; break;
        case "106": query = "[tourism=motel]"; break;
        case "107": query = "[tourism=information]"; break;
        
        case "200": // eating
          query = "[amenity~'restaurant|fast_food|bar']";
          break;
        case "201": query = "[amenity=restaurant]"; break;
        case "202": query = "[amenity='fast_food']"; break; 
        case "203": query = "[amenity=bar]"; break;
        
        case "400": // driving
          query = "[amenity~'fuel|parking']";
          break;
        case "401": query = "[amenity=fuel]"; break;
        case "402": query = "[amenity=parking]"; break;
        
        // Matches any element with a shop tag, whatever its value.
        case "300": query = "[shop]"; break;
        
        case "301": query = "[shop=doityourself]"; break;
        case "302": query = "[shop=food]"; break;

        case "500": // health
          query = "[amenity~'doctors|dentist|hospital|pharmacy|clinic']";
          break;
        case "501": query = "[amenity=doctors]"; break;
        case "502": query = "[amenity=dentist]"; break;
        case "503": query = "[amenity=hospital]"; break;
        case "504": query = "[amenity=pharmacy]"; break;
        case "505": query = "[amenity=clinic]"; break;
        
        
        // "996", Label="Key-Value"
        // "997", Label="NameKey-Value"
        case "997": // name value
          // The phrase becomes a case-insensitive name regex and is cleared so it is not appended
          // a second time below.
          query = "[name~'" + phrase + "',i]";
          phrase = "";
          break;
        
        case "996":  // key-vlaue
         // The phrase is used verbatim as a raw filter, for example cuisine=pizza gives
         // [cuisine=pizza]; a blank phrase leaves the query empty.
         if (!string.IsNullOrWhiteSpace(phrase))
           query = "[" + phrase + "]";
         phrase = "";
          break;  
      }

      
      
      // regexp 'i' indicates case-insesitive, 
      if (!string.IsNullOrWhiteSpace(phrase))              
         query += string.Format("[name~'{0}',i]", phrase);

      // For other keys, a non-blank phrase adds a name filter, for example key 201 with phrase
      // pizza gives [amenity=restaurant][name~'pizza',i]; an unknown key with a phrase filters by
      // name alone.
      return query;
      
    }
  }
  
}
