/*
 * Uploads the caller's position to a mobile-app table service over REST and reads positions that
 * others shared under a key. Each public method replaces LastResult with a fresh AzureResult, may
 * report it through a status delegate, then calls QueryRecords (a GET with $filter and $select) or
 * InsertOrUpdate (a POST for a new record, a PATCH for an existing id). Those two helpers write
 * the status text, the location list or a new record id into LastResult. The instance keeps state
 * between calls: the time of the last automatic upload, used for throttling, and the last select
 * time, used to fetch only newer records. Every request sends the application key in the
 * X-ZUMO-APPLICATION header and builds its URL from appUrl, "tables/" and appTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json;
using LanraVia.Localization;
using LanraVia.Db;

namespace LanraVia.Azure
{
    public class AzureRestClient
    {
        /// <summary>
        /// Defaults used by the parameterless constructor; the two-argument constructor replaces
        /// only the URL and key and keeps this table name.
        /// </summary>
        const string appUrlQvmDefault = "https://locationshare.example/";
        const string appKeyQvmDefault = "***";
        const string tableQvmDefault  = "SharedLocations";

        /// <summary>
        /// The base URL is joined directly with "tables/", so it must end with a slash, as the
        /// default does.
        /// </summary>
        private string appUrl;
        private string appKey;
        private string appTable;

        public AzureRestClient() { 
            appUrl = appUrlQvmDefault; 
            appKey = appKeyQvmDefault;
            appTable = tableQvmDefault;
        }

        /// <summary>
        /// This starts at construction time, so the throttled ShareMyLocation overload skips
        /// uploads until the first interval has passed.
        /// </summary>
        private DateTime _lastautoupload = DateTime.Now;
        /// <summary>
        /// Starting two days back makes the first new-records-only query return records updated
        /// within the last two days; each successful such query moves it forward.
        /// </summary>
        private DateTime _lastselect = DateTime.Now.AddDays(-2);

        /// <summary>
        /// Replaced at the start of every public call that goes on to send a request; callers read
        /// Status, Ok, Done, Locations and NewRecordId from it.
        /// </summary>
        public AzureResult LastResult = new AzureResult();

        public AzureRestClient(string appurl, string appkey) { 
            appUrl = appurl; 
            appKey = appkey;
            appTable = tableQvmDefault;
        }

        #region PUBLIC UPLOAD-MY-LOCATION

        /// <summary>
        /// Updates my location in table - outdated method
        /// </summary>
        public async Task<bool> ShareMyLocation(string uid, Geo.Coordinate location, int intervall_seconds)
        {
            TimeSpan sec;
            
            // An interval of zero disables throttling. With 60 seconds and the last upload 45
            // seconds ago, the call returns true without sending anything.
            if (intervall_seconds != 0) {
                sec = DateTime.Now - _lastautoupload;
                if (sec.TotalSeconds <= intervall_seconds)
                    return true;
            }

            // The timestamp is set before the await, so calls that overlap within the interval are
            // throttled as well.
            _lastautoupload = DateTime.Now;
            LastResult = new AzureResult();
            LastResult.Status = "Uploading..";
            AzureResult r = LastResult;

            r.Ok = await InsertOrUpdate(uid, location);
            LastResult.Done = true;
            // On failure the timestamp is moved back by one interval, so the next call is not
            // throttled: with 60 seconds, a failed upload at time T counts as T-60s, and a call at
            // T+5s is already 65 seconds later.
            if (!LastResult.Ok) _lastautoupload = _lastautoupload.AddSeconds(-intervall_seconds);
            
            // The result is true on every path; success is reported only through LastResult.Ok.
            return true;;
        }

        /// <summary>
        /// statusaction is required here. It is called once before the upload and once after it
        /// with Done set. Only the short record is sent, so an empty uid ends in InsertOrUpdate
        /// with a hint as status and Ok false.
        /// </summary>
        public async Task<bool> ShareMyLocation(string uid, Geo.Coordinate location, Action<AzureResult> statusaction)
        {
            LastResult = new AzureResult();
            LastResult.Status = "Uploading..";
            statusaction(LastResult);
            AzureResult r = LastResult; // assign, cause if a second call is made in between we loose our status and the action call does not suffice

            r.Ok = await InsertOrUpdate(uid, location);
            
            LastResult.Done = true;
            statusaction(LastResult);
            
            return true;
        }

        /// <summary>
        /// Insert new record of update
        /// </summary>
        /// <param name="uid">If null than it is a new</param>
        public async Task<bool> ShareMyLocation(string uid, Geo.Coordinate location, 
                                                string myname, string sharedwith,
                                                Action<AzureResult> statusaction)
        {
            // Full-data upload. InsertOrUpdate checks the name and the shared-with key list, then
            // POSTs a new record when uid is null or empty (its id goes to LastResult.NewRecordId)
            // or PATCHes record uid otherwise.
            LastResult = new AzureResult();
            LastResult.Status = "Uploading..";
            statusaction(LastResult);
            AzureResult r = LastResult; // assign, cause if a second call is made in between we loose our status and the action call does not suffice

            r.Ok = await InsertOrUpdate(uid, location, true, myname, sharedwith);

            LastResult.Done = true;
            statusaction(LastResult);
            
            return true;
        }

        #endregion

        #region PUBLIC GET-SHARED-LOCATIONS

        /// <summary>
        /// Gets all (new) shared or my own locations from Azure
        /// </summary>
        public async Task<bool> GetAllShared(string shared_key, bool new_records_only = false, Action<AzureResult> statusaction = null)
        {
            LastResult = new AzureResult();
            LastResult.Status = "Reading..";
            // statusaction is optional and is invoked only when a delegate is passed.
            if (statusaction != null) statusaction(LastResult);

            // An invalid key ends the call before any request, with AppResources.ShareKeyHint as
            // status; this is the only path here that returns false.
            if (!HelperAzure.IsProperKey(shared_key))
            {
                LastResult.Status = AppResources.ShareKeyHint;
                if (statusaction != null) statusaction(LastResult);
                return false;
            }
            
            string filter, select;
            if (new_records_only) // new means greater than last select time
            {
                // The key is lower-cased to match sharedwith, which InsertOrUpdate stores
                // lower-cased, and substringof matches it anywhere inside the stored list.
                // _lastselect is written in the sortable "s" pattern with Z appended to form the
                // datetime literal.
                filter = string.Format("$filter=substringof('{0}',sharedwith) and __updatedat gt datetime'{1}Z'", shared_key.ToLower(), _lastselect.ToString("s"));
            }
            else
            {
                filter = string.Format("$filter=substringof('{0}',sharedwith) ", shared_key.ToLower());
            }

            // __updatedat is selected so that new-records-only calls can advance _lastselect from
            // the returned rows.
            select = "$select=id,location,name,message,__updatedat";
            AzureResult r = LastResult;
            r.Ok = await QueryRecords(filter, select);
            // If the newest returned update time is 10:15:30, _lastselect becomes 10:15:31, and
            // the next "gt" query leaves that record out.
            if (LastResult.Ok && new_records_only) // all new lastselect:
                foreach (var l in LastResult.Locations)
                    if (l.__updatedAt > _lastselect) _lastselect = l.__updatedAt.AddSeconds(1); // plus 1 to avoid double entries
            LastResult.Done = true;
            if (statusaction != null) statusaction(LastResult);

            // Returns true even when the query fails; LastResult.Ok carries the outcome.
            return true;
        }

        #endregion

        #region PUBLIC QUERY-SINGLE-LOCATION

        /// <summary>
        /// Refreshes one waypoint from its record. The record id and share key are parsed from
        /// wp.Source, and only a record updated after wp.Datetime is requested, so an unchanged
        /// record comes back as an empty list.
        /// </summary>
        public async Task<bool> UpdateLocation(Waypoint wp, Action<AzureResult> statusaction)
        {
            string id, key;
            id = HelperAzure.GetId(wp.Source);
            key = HelperAzure.GetKey(wp.Source);

            // Without an id or key nothing is sent, no status is reported, and LastResult still
            // holds the previous call's result.
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(key))
                return false;

            string filter, select;
            // Single quotes in id and key are doubled, which is how a quote is written inside an
            // OData string literal.
            filter = string.Format("$filter=id eq '{0}' and substringof('{1}',sharedwith) and __updatedat gt datetime'{2}Z'", 
                                    id.Replace("'", "''"), key.Replace("'", "''"), wp.Datetime.ToString("s"));
            select = "$select=location,name,message,__updatedat";
            
            LastResult = new AzureResult();
            LastResult.Status = "Updating " + wp.Name + "..";
            if (statusaction != null) statusaction(LastResult);
            AzureResult r = LastResult; // assign, cause if a second call is made in between we loose our status and the action call does not suffice
            r.Ok = await QueryRecords(filter, select);
            LastResult.Done = true;
            if (LastResult.Ok)
            {
                // Exactly one record means there is newer data. Zero records (not updated since
                // wp.Datetime) or more than one fall to the no-new-data branch.
                if (LastResult.Locations.Count == 1)
                {
                    HelperAzure.UpdateWpFromRecord(wp, LastResult.Locations[0]);
                    LastResult.Status = wp.Name + " was updated " + wp.DatetimeLocal;
                }
                else
                {
                    LastResult.Status = "No new data for " + wp.Name;
                    LastResult.Ok = false; // trick activity so that the reported waypoint is not automatically updated
                }
            }
            if (statusaction != null) statusaction(LastResult);
            
            return true;
        }
        #endregion

        #region INTERNAL AZURE-REST-API

        /// <summary>
        /// Queries the records
        /// </summary>
        async Task<bool> QueryRecords(string filter, string select)
        {
            // Sends a GET with the filter URI-escaped and the select appended unchanged. On
            // success the JSON array becomes LastResult.Locations and the status counts it: 1
            // gives "1 shared location", 3 gives "3 shared locations". On an error status the
            // response body becomes the status, and an exception puts its message there. Returns
            // true only on success, so Locations is set only when Ok is true.
            try
            {
                string query = Uri.EscapeUriString(filter);
                string url = appUrl + "tables/" + appTable + "?" + query + "&" + select;
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("X-ZUMO-APPLICATION", appKey);
                    using (HttpResponseMessage webResp = await client.GetAsync(url))
                    {
                        if (webResp != null)
                        {
                            using (Stream stream = await webResp.Content.ReadAsStreamAsync())
                            {
                                if (stream != null)
                                {
                                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                                    {
                                        string str = reader.ReadToEnd();
                                        if (webResp.IsSuccessStatusCode)
                                        {
                                            // TypeNameHandling.None makes the serializer ignore
                                            // any type names in the response and build only
                                            // LocationRecordFull items.
                                            var varr = JsonConvert.DeserializeObject<List<LocationRecordFull>>(str,
                                                                            new JsonSerializerSettings
                                                                            {
                                                                                TypeNameHandling = TypeNameHandling.None
                                                                            });
                                            LastResult.Status = varr.Count + " shared location" + (varr.Count == 1 ? "" : "s");
                                            LastResult.Locations = varr;
                                            return true;
                                        }
                                        else // not a status ok
                                        {
                                            LastResult.Status = str;
                                        }
                                    }
                                }
                            }
                        }
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                LastResult.Status = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// see https://azure.microsoft.com/nb-NO/documentation/articles/app-service-mobile-html5-rest-api/
        /// </summary>
        async Task<bool> InsertOrUpdate(string uid, Geo.Coordinate location, bool update_full_data = false, string myname = null, string sharedwith = null)
        {
            // The body is built first. With update_full_data it is the long record: location, name
            // and lower-cased shared-with list, after checking the name and key list. Otherwise it
            // is the short record with only the location, which requires a non-empty uid.
            try
            {
                string json = "";
                if (update_full_data)
                {
                    if (string.IsNullOrWhiteSpace(myname))
                    {
                        LastResult.Status = "Please specify your name.";
                        return false;
                    }

                    if (!HelperAzure.IsProperKeyList(sharedwith))
                    {
                        LastResult.Status = AppResources.ShareKeyHint;
                        return false;
                    }

                    LocationRecordLong lr = new LocationRecordLong();
                    lr.Location = HelperAzure.LocationToString(location);
                    lr.Name = myname;
                    lr.SharedWith = sharedwith.ToLower();
                    json = JsonConvert.SerializeObject(lr);
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(uid))
                    {
                        LastResult.Status = "Please configure first on the Live-Share-Page.";
                        return false;
                    }

                    LocationRecordShort lr = new LocationRecordShort();
                    lr.Location = HelperAzure.LocationToString(location);
                    json = JsonConvert.SerializeObject(lr);
                }

                string url = appUrl + "tables/" + appTable;
                // A non-empty uid selects PATCH on tables/appTable/uid. Otherwise a POST on the
                // table creates a record, and its reply is read for the new id.
                bool exists = !(string.IsNullOrEmpty(uid));
                if (exists) url += "/" + uid;
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("X-ZUMO-APPLICATION", appKey);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");
                    using (HttpResponseMessage webResp = exists ? await client.SendAsync(new HttpRequestMessage(new HttpMethod("PATCH"), url) { Content = content })
                                                                : await client.PostAsync(url, content))
                    {
                        if (webResp != null)
                        {
                            using (Stream stream = await webResp.Content.ReadAsStreamAsync())
                            {
                                if (stream != null)
                                {
                                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                                    {
                                        string str = reader.ReadToEnd();
                                        if (webResp.IsSuccessStatusCode)
                                        {
                                            if (!exists)
                                            {
                                                var varr = JsonConvert.DeserializeObject<LocationRecordFull>(str,
                                                                            new JsonSerializerSettings
                                                                            {
                                                                                TypeNameHandling = TypeNameHandling.None
                                                                            });
                                                LastResult.NewRecordId = varr.Id;
                                            } // otherwise no need to get data - but status may be passed with ok.Body
                                            // On success the status becomes the local time of the
                                            // upload.
                                            LastResult.Status = DateTime.Now.ToString();
                                        }
                                        else
                                        {
                                            // An error body containing "404" is taken as an
                                            // unknown id: NewRecordId is set to empty and the
                                            // status says a new id comes on the next call.
                                            if (str.Contains("404"))
                                            {
                                                LastResult.NewRecordId = ""; // means id is wrong
                                                LastResult.Status = "New id on next call";
                                            }
                                            else
                                                LastResult.Status = str; // normally this is not a good result
                                        }
                                    }
                                }
                            }
                        }
                        // Reaching this point returns true whether or not the server accepted the
                        // request; false comes only from the input checks or an exception.
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LastResult.Status = ex.Message;
                return false;
            }
        }

        #endregion
    }
}
