/*
 * Searches the local database through the search job's view model for waypoints, routes, tracks or
 * maps matching the job's phrase. Each item found is wrapped in the extended type for its kind and
 * bound to that view model. The job's data type picks which lookup runs; any other data type adds
 * no marks. Exceptions are caught and their message is stored on the result instead of being
 * thrown, so callers must check ErrorMessage.
 */
using System;
using System.Collections.Generic;
using LanraVia.Db;
using System.Threading.Tasks;

namespace LanraVia.Portal
{
    class LocalDatabaseSearch : IOnlinePortal
    {
        /// <summary>
        /// Local search offers no categories, so this returns null rather than an empty list.
        /// </summary>
        public List<Category> Categories { get { return null; } }
        /// <summary>
        /// Implemented explicitly, so Search can only be called through an IOnlinePortal reference.
        /// </summary>
        async Task<SearchResults> IOnlinePortal.Search(SearchJob thissearch)
        {
            SearchResults result = new SearchResults();
            try
            {
                if (thissearch.Datatype == EnumsConsts.eDatatypes.Waypoint)
                {
                    foreach (Waypoint w in thissearch.Viewmodel.GetWaypoints(0, null, thissearch.Phrase))
                    {
                        result.Marks.Add(new WaypointEx(w, thissearch.Viewmodel));
                    }
                }
                else if (thissearch.Datatype == EnumsConsts.eDatatypes.Route)
                {
                    foreach (Route rr in thissearch.Viewmodel.GetRoutes(0, null, thissearch.Phrase))
                    {
                        result.Marks.Add(new RouteEx(rr, thissearch.Viewmodel));
                    }
                }
                else if (thissearch.Datatype == EnumsConsts.eDatatypes.Track)
                {
                    foreach (Track rr in thissearch.Viewmodel.GetTracks(0, null, thissearch.Phrase))
                    {
                        result.Marks.Add(new TrackEx(rr, thissearch.Viewmodel));
                    }
                }
                else if (thissearch.Datatype == EnumsConsts.eDatatypes.Map)
                {
                    foreach (MapItem mi in thissearch.Viewmodel.GetMaps(0, null, thissearch.Phrase))
                    {
                        result.Marks.Add(new MapEx(mi, thissearch.Viewmodel));
                    }
                }
            }
            catch (Exception ex)
            {
                result.ErrorMessage = ex.Message;
            }
            return result;
        }
    }
}
