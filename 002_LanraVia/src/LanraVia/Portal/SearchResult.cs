/*
 * Collects searches against online geocoding and POI services and against local databases, runs
 * them one after another and merges their hits into one result. Callers queue SearchJob objects on
 * a MultiSearch through its Add methods and then await AsyncSearchAllJobs. That method hands each
 * job to AsyncSearchJob, which picks a portal by the job's SearchWhere value. Each portal's
 * SearchResults is folded into the first one with Join, and returned marks get the shared center
 * as their vector start. The loop stops at the hit limit or on an error, and PrepareStatus then
 * turns the outcome into a localized status line.
 */
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Localization;
using LanraVia.Portal;

namespace LanraVia.Portal
{
  
  /// <summary>
  /// One unit of work for a single portal: online jobs use Phrase, Key, Center and Radius_meter,
  /// while database jobs use Viewmodel and Datatype, with Phrase holding a condition text.
  /// </summary>
  public class SearchJob  // multi serarch 
  {
    internal eSearchWhere SearchWhere; // enum on how to search Target 

    // online searches http 
    public string Phrase;     // needed for both, adresses and gpx/pois  (Phrase | (lat,lon))
    public string Key;        // for nelp pois, amenity, ... 
    
    internal string Url;
    public string UserId;

    public LanraVia.Geo.Coordinate Center;
    public double Radius_meter;
    /// <summary>
    /// Default 50; MultiSearch overwrites it with its own hit limit both when a job is queued and
    /// again before the job runs.
    /// </summary>
    public int MaxResults = 50;     
    
    // local database searches sqlite (Phrase) , osm (lat,lon), UserId 

    public LanraVia.Db.ViewModel Viewmodel; 
    public LanraVia.Db.EnumsConsts.eDatatypes Datatype;
    
    public SearchJob(eSearchWhere searchwhere)
    {
      SearchWhere = searchwhere;
    }
     

    
  }
  
  
  public class SearchResults
  {
    public string ErrorMessage;  // nativ error text
    public LanraVia.Geo.Address Address;
    /// <summary>
    /// Never null after construction; Join appends to this list, so the first job's list grows into
    /// the combined one.
    /// </summary>
    public System.Collections.Generic.List<LanraVia.Db.IMarkEx> Marks; // Treffer (Waypoints, Tracks, Pictures, All )
    public bool Done;
    public string Status;
    public LanraVia.Portal.eSortResult Sort;

    public bool NoError { get { return string.IsNullOrEmpty(this.ErrorMessage); }}
    public bool HasResult 
    { 
      get 
      { 
        if (Marks.Count > 0) 
          return true; 
        else if (Address != null)
          return true;
        else return false;
      } 
    }
    
    public SearchResults()
    {
      Sort = LanraVia.Portal.eSortResult.None;
      this.ErrorMessage = null;
      this.Address = null;
      this.Marks = new System.Collections.Generic.List<LanraVia.Db.IMarkEx>();
      Status = "";
    }
    
    /// <summary>
    /// Appends the other result's marks and takes its error text if it has one, so a later error
    /// replaces an earlier one; the other result's Address, Done and Status are not copied.
    /// </summary>
    internal void Join(SearchResults result)
    {
      if (result.Marks != null)
        Marks.AddRange(result.Marks);
      
      if (!string.IsNullOrEmpty(result.ErrorMessage))
        ErrorMessage = result.ErrorMessage;
    }

    /// <summary>
    /// The FindHits resource must hold at least five '|'-separated parts: in progress, none, one
    /// hit, several hits with {0} for the count, and a radius label.
    /// </summary>
    internal void PrepareStatus(int maxHits, int radius_meter)
    {
       var resultsn = LanraVia.Localization.AppResources.FindHits.Split(new char[] {'|'});
       if (!Done)
       {
         Status = resultsn[0];  // search in progress
         return;
       }
       
       // An error replaces any hit count in the status.
       if (!NoError)
       {
         Status = ErrorMessage;
         return;
       }
         
       // For example, three marks select part 3, formatted with 3.
       Status = (Marks.Count == 0) ? resultsn[1] : 
                string.Format(resultsn[(Marks.Count == 1) ? 2 : 3],  Marks.Count); // None | One Hit | multiple
       
       // Integer division truncates, so a radius of 2500 m shows as 2km and anything below 1000 m
       // shows as 0km.
       if (radius_meter > 0)
         Status += string.Format(" {0} {1}km", resultsn[4], (radius_meter / 1000).ToString()); // filter radius
         
       // Reaching the limit counts as too many, even when exactly maxHits marks came back.
       if (Marks.Count >= maxHits) 
         Status += string.Format(AppResources.FindTooMuch, ""); // too many results'
       
    }
  }

  public class MultiSearch
  {
    private System.Collections.Generic.List<SearchJob> _jobs;
    private int _maxHits;
    /// <summary>
    /// Last center given to AddRadiusSearch or AddDatabaseSearch; AsyncSearchAllJobs passes it to
    /// every returned mark, whichever job produced it.
    /// </summary>
    private LanraVia.Geo.Coordinate _center;
    /// <summary>
    /// Set only by AddRadiusSearch and read only for the status text.
    /// </summary>
    private int _radius_meter;

    public MultiSearch(int max_hits)
    {
      _jobs = new System.Collections.Generic.List<SearchJob>();
      _maxHits = max_hits;
      _center = null;
    }

    public void AddRadiusSearch(eSearchWhere where, 
      string query, 
      Coordinate center, 
      int radius_meter, 
      string categorie = null,
      string userid = null)
    {
      _radius_meter = radius_meter;
      _center = center;
      _jobs.Add(new SearchJob(where)
        {
         Key = categorie,
         Phrase = query,
         Center = _center,
         MaxResults = _maxHits,
         Radius_meter = radius_meter,
         UserId = userid
        });
    }
    
    public void AddSearch(eSearchWhere where, 
      string query)
    {
      _jobs.Add(new SearchJob(where)
        {
         Phrase = query,
         MaxResults = _maxHits,
        });
    }
     

    // -- Local Database Searches

    public void AddDatabaseSearch(System.Collections.Generic.List<ViewModel> dbs,
      string find, string andfilter, Coordinate center, int flags
                                 )
    {
      _center = center;

      var phase = "";
      if (!string.IsNullOrWhiteSpace(find)) 
      {
        // Doubling single quotes keeps the text inside the quoted LIKE literal, e.g. O'Hara
        // becomes O''Hara.
        var findsafe = find.Replace("'", "''");
        var cond_name = new System.Collections.Generic.List<string>();
        
        if (HelperX.IsFlagSet(flags, (int) eSearchWhat.Name))
          cond_name.Add(string.Format(" [name] LIKE '%{0}%' ", findsafe));
        
        if (HelperX.IsFlagSet(flags, (int) eSearchWhat.Text))
          cond_name.Add(string.Format(" [info] LIKE '%{0}%' ", findsafe));
        
        // With a search text but neither the Name nor the Text flag, no job is added at all and
        // andfilter is dropped too.
        if (cond_name.Count == 0)
          return;
        
        // With both flags and find "x": ( [name] LIKE '%x%'  OR  [info] LIKE '%x%' ).
        phase = "(" + string.Join(" OR ", cond_name.ToArray()) + ") "; 
      }

      if (!string.IsNullOrWhiteSpace(andfilter))
        phase = (phase == "") ? andfilter : phase + " AND " + andfilter;
      
      // Appended after the whole condition; with no find text and no andfilter the phrase is only
      // " COLLATE NOCASE".
      phase += " COLLATE NOCASE";
      
      // One database job per view model and selected data type, so two databases with the Waypoint
      // and Track flags give four jobs.
      foreach(var vm in dbs)
      {
        if (HelperX.IsFlagSet(flags, (int) eSearchWhat.Waypoint))
        _jobs.Add(new SearchJob(eSearchWhere.Database) { 
          Viewmodel = vm, 
          Datatype = LanraVia.Db.EnumsConsts.eDatatypes.Waypoint,
          MaxResults = _maxHits,
          Phrase = phase
        });
        if (HelperX.IsFlagSet(flags, (int) eSearchWhat.Route))
        _jobs.Add(new SearchJob(eSearchWhere.Database) { 
          Viewmodel = vm, 
          Datatype = LanraVia.Db.EnumsConsts.eDatatypes.Route,
          MaxResults = _maxHits,
          Phrase = phase
        });
        if (HelperX.IsFlagSet(flags, (int) eSearchWhat.Track))
        _jobs.Add(new SearchJob(eSearchWhere.Database) { 
          Viewmodel = vm, 
          Datatype = LanraVia.Db.EnumsConsts.eDatatypes.Track,
          MaxResults = _maxHits,
          Phrase = phase
        });
        
        if (HelperX.IsFlagSet(flags, (int) eSearchWhat.Map))
        _jobs.Add(new SearchJob(eSearchWhere.Database) { 
          Viewmodel = vm, 
          Datatype = LanraVia.Db.EnumsConsts.eDatatypes.Map,
          MaxResults = _maxHits,
          Phrase = phase
        });
      }      
    }
      
    // finally, do the search
    
    public async System.Threading.Tasks.Task<SearchResults> AsyncSearchAllJobs()
    {
      SearchResults results = null;
      
      foreach(var job in _jobs)
      {
        // Each job gets the full limit again, not what is left of it.
        job.MaxResults = _maxHits;  // remaining results 
        var nextresults = await MultiSearch.AsyncSearchJob(job);
        
        // The first job's result object itself becomes the accumulator.
        if (results == null)
          results = nextresults;
        else
          results.Join(nextresults);

        if (nextresults.HasResult)
          if (_center != null)
          {
            foreach(IMarkEx mark in nextresults.Marks)
              mark.SetVectorStart(_center);      
          }
        
        // Stops after the job that brings the total to the limit or that fails, so later jobs are
        // not run.
        if (results.Marks.Count >= _maxHits ||
          nextresults.NoError == false)
          break; 
      }

      // With no jobs queued the caller still gets an empty result without an error.
      if (results == null)
        results = new SearchResults();

      results.Done = true;
      results.PrepareStatus(_maxHits, _radius_meter);
      
      return results;
    }

    /// <summary>
    /// Creates a new portal for each job; a SearchWhere value without a case yields null instead of
    /// a result.
    /// </summary>
    public async static System.Threading.Tasks.Task<SearchResults> AsyncSearchJob(SearchJob job)
    {
    
       IOnlinePortal portal = null;
       
       switch (job.SearchWhere)
       {
         case eSearchWhere.NominatimForward:
           // The constructor flag is true only for the reverse case.
           portal = new Nominatim(false);
           break;
         
         case eSearchWhere.NominatimReverse:
           portal = new Nominatim(true);
           break;
           
         case eSearchWhere.Database: 
           portal = new LocalDatabaseSearch();
           break;  
         
         case eSearchWhere.OsmOverpass:
           portal = new OsmPoisOverpass();
           break;          
         
         case eSearchWhere.GPSies:
           portal = new GPSies();
           break;
           
         case eSearchWhere.easyROUTES:
           portal = new EasyRoutes();
           break;
           
         case eSearchWhere.HERE:
           portal = LanraVia.PlatformDependand.CreateHereGeocoder();
           break;
         
       }

       if (null != portal)
          return await portal.Search(job);
       else
          return null;
    }    
    
  }  
}
