using Newtonsoft.Json;
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace LanraVia.Live.Azure
{
    public class AzureRestClient
    {
        //Constants
        const string appUrlQvmDefault = "https://shared-locations.example/";
        const string appKeyQvmDefault = "YOUR_APP_KEY";
        const string tableQvmDefault = "SharedLocations";

        //Variablen
        string appUrl, appKey, appTable;
        /// <summary>
        /// Starting at the construction time means the first throttled upload waits one full
        /// interval.
        /// </summary>
        DateTime _lastautoupload = DateTime.Now; 
        /// <summary>
        /// Starting two days back means the first query for new records also returns everything
        /// updated in the last two days.
        /// </summary>
        DateTime _lastselect = DateTime.Now.AddDays(-2); //Läd auch alle vorhandenen Daten auf initial load

        public AzureResult LastResult = new AzureResult();


        public AzureRestClient()
        {
            appUrl = appUrlQvmDefault;
            appKey = appKeyQvmDefault;
            appTable = tableQvmDefault;
        }

        public AzureRestClient(string appurl, string appkey)
        {
            appUrl = appurl;
            appKey = appkey;
            appTable = tableQvmDefault;
        }

        /// <summary>
        /// Upload auf Azure auf Basis der eigenen Benutzerid (Daten müssen einmalig mit InsertOrUpdate auf dem Gerät aktualisiert sein)
        /// </summary>
        /// <param name="uid">Benutzerid (wird von Azure erstellt beim initalen Insert)</param>
        /// <param name="location">Coordinate mit Position</param>
        /// <param name="message">Kurze Nachricht zur Position</param>
        /// <param name="intervall_seconds">Mindestzeit bis zum nächsten Upload, passt ggfs. nach Fehler automatisch an.</param>
        /// <returns></returns>
        public async Task<bool> ShareMyLocation(string uid, Coordinate location, int intervall_seconds, string message)
        {
            // An interval of 0 turns off throttling, so every call uploads.
            if (intervall_seconds != 0)
            {
                var myTimeSpan = DateTime.Now - _lastautoupload;
                // Uses <=, so a call exactly one interval after the last upload is still skipped.
                // A skipped call returns true without touching LastResult.
                if (myTimeSpan.TotalSeconds <= intervall_seconds)
                {
                    //Darf noch nicht
                    return true;
                }
            }
            // The time is stamped before the await, so further calls during a running upload fall
            // inside the interval and are skipped.
            _lastautoupload = DateTime.Now;

            LastResult = new AzureResult() { Status = "Uploading.." };
            // ar keeps the object created here, so the outcome is written to it even if another
            // call replaces LastResult during the await. Done is set on whatever LastResult is
            // afterwards.
            var ar = LastResult;
            ar.Ok = await InsertOrUpdate(uid, location, false,  null, null, message);
            LastResult.Done = true;
            if (!LastResult.Ok)
            {
                //Einstellung zurück für nächsten Versuch
                _lastautoupload = _lastautoupload.AddSeconds(-intervall_seconds);
            }
            // Always true. The real outcome is in LastResult.Ok and LastResult.Status.
            return true;
        }


        /// <summary>
        /// Aufruf für InsertOrUpdate mit Status Event
        /// </summary>
        /// <param name="uid">Benutzerid (wird von Azure erstellt beim initalen Insert)</param>
        /// <param name="location">Coordinate mit Position</param>
        /// <param name="statusaction">Eventhandler für Statusbericht (z.B. an UI Element im UI Thread übergeben).</param>
        /// <param name="message">Kurze Nachricht zur Position</param>
        /// <returns></returns>
        public async Task<bool> ShareMyLocation(string uid, Coordinate location,  Action<AzureResult> statusaction, string message = null)
        {
            LastResult = new AzureResult() { Status = "Uploading.." };
            // statusaction is called without a null check, so it must not be null.
            statusaction(LastResult);
            var ar = LastResult;
            ar.Ok = await InsertOrUpdate(uid, location, false, null, null, message);
            LastResult.Done = true;
            statusaction(LastResult);
            return true;
        }


        /// <summary>
        /// Aufruf für InsertOrUpdate mit Status Event und Alternativen
        /// </summary>
        /// <param name="uid">Benutzerid (wird von Azure erstellt beim initalen Insert)</param>
        /// <param name="location">Coordinate mit Position</param>
        /// <param name="myname">Alternative Benutzername; wird im Suchdialog angezeigt</param>
        /// <param name="sharedwith">Alternative Freigabe des Datensatzes (Komma-getrennter Schlüssel der Partner für die Freigabe)</param>
        /// <param name="statusaction">Eventhandler für Statusbericht (z.B. an UI Element im UI Thread übergeben).</param>
        /// <param name="message">Kurze Nachricht zur Position</param>
        /// <returns></returns>
        public async Task<bool> ShareMyLocation(string uid, Coordinate location, string myname, string sharedwith,  Action<AzureResult> statusaction, string message)
        {
            LastResult = new AzureResult() { Status = "Uploading.." };
            // statusaction must not be null here either.
            statusaction(LastResult);
            var ar = LastResult;
            // Full data needs a non-blank name and a valid key list. Otherwise InsertOrUpdate
            // returns false and no request is sent.
            ar.Ok = await InsertOrUpdate(uid, location, true, myname, sharedwith, message);
            LastResult.Done = true;
            statusaction(LastResult);
            return true;
        }



        /// <summary>
        /// Fragt alle vorhandenen External-Datensätze zu den sharedkeys ab
        /// </summary>
        /// <param name="shared_key">Person 1 = Mein Schlüssel; Person 2 = der freigegebene Schlüssel</param>
        /// <param name="new_records_only">Bei true werden nur neue Datensätze bzw. Datensätze nach der letzten Kontrolle zurückgegeben</param>
        /// <param name="statusaction">Aufruf mit Status (LastAzureStatus mit Ende-Flag)</param>
        /// <returns>Abgrufen Datensätze unter AzureRestClient.LastResult.LocationRecordFull[]</returns>
        public async Task<bool> GetAllShared(string shared_key, bool new_records_only,  Action<AzureResult> statusaction)
        {
            string filter;
            LastResult = new AzureResult() { Status = "Reading.." };
            var ar = LastResult;
            statusaction(LastResult);

            // An invalid key stops the call before any request, and returns false after reporting
            // the hint.
            if (!HelperAzure.IsProperKey(shared_key) )
            {
                LastResult.Status = AppResources.ShareKeyHint;
                statusaction(LastResult);
                return false;
            }

            //Abfragen alle Sätze (ohne Benutzerid) bei denen der Schlüssel im Feld SharedWith vorhanden ist
            //und Updated nach dem letzten Update

            if (new_records_only)
            {
                // The key is lowercased because sharedwith is stored lowercased by InsertOrUpdate.
                // substringof matches the key anywhere in the comma-separated list.
                filter = "$filter=substringof('{0}',sharedwith) and __updatedat gt datetime'{1}Z'";
                // Format "s" gives yyyy-MM-ddTHH:mm:ss with no fraction and no zone, and the
                // appended Z marks it as UTC for the service.
                filter = string.Format(filter, shared_key.ToLower(), _lastselect.ToString("s"));
            }
            else
            {
                filter = "$filter=substringof('{0}',sharedwith) ";
                filter = string.Format(filter, shared_key.ToLower());
            }
            // id and __updatedat are selected so callers can tell records apart and so the next
            // query point can be worked out.
            string select = "$select=id,location,name,message,__updatedat";

            ar.Ok = await QueryRecords(filter, select);

            // The query point only moves after a successful new-records query. A full query leaves
            // it unchanged.
            if (ar.Ok && new_records_only)
            { 
                //nächsten Abruf auf max(updated) setzen
                foreach(var i in ar.Locations)
                    if (i.__updatedAt > _lastselect)
                        _lastselect = i.__updatedAt.AddSeconds(Convert.ToDouble(1)); 
            }
            ar.Done = true;
            statusaction(ar);
            return true;
        }



        /// <summary>
        /// Sucht Locations updated after local date, returns updated local waypoint, acitvates UI update in calling method
        /// </summary>
        /// <param name="wp"></param>
        /// <param name="statusaction"></param>
        /// <returns></returns>
        public async Task<bool> UpdateLocation(Waypoint wp, Action<AzureResult> statusaction)
        {
            string uid = HelperAzure.GetId(wp.Source);
            string shared_key = HelperAzure.GetKey(wp.Source);

            // Waypoints whose source has no id or key were not fetched from this service, so
            // nothing is queried and no status is reported.
            if ((string.IsNullOrEmpty(uid)) || (string.IsNullOrEmpty(shared_key)))
            { //not a regular waypoint to update
                return false ;
            }

            // Returns the record only if the server copy is newer than the waypoint's own time. An
            // empty result means nothing changed.
            string filter = "$filter=id eq '{0}' and substringof('{1}',sharedwith) and __updatedat gt datetime'{2}Z'";
            filter = string.Format(filter, uid, shared_key, wp.Datetime.ToString("s"));

            string select = "$select=location,name,message,__updatedat";

            LastResult = new AzureResult() { Status = "Updating " + wp.Name + ".." };
            // statusaction is optional here, unlike in the other public methods.
            if (statusaction != null)
                statusaction(LastResult);

            var ar = LastResult;

            ar.Ok = await QueryRecords(filter, select);

            ar.Done = true;

            if (ar.Ok)
            {
                // Only exactly one match counts as an update, since the id is unique. Zero matches
                // means no newer data.
                if (ar.Locations.Count == 1)
                {
                    HelperAzure.UpdateWpFromRecord(wp, ar.Locations[0]);
                    ar.Status = wp.Name + " was updated " + wp.DatetimeLocal;
                }
                else
                {
                    ar.Status = "No new data for " + wp.Name;
                    // Ok is cleared so callers can skip refreshing the UI when nothing changed,
                    // even though the query itself succeeded.
                    ar.Ok = false;
                }
            }

            if (statusaction != null)
                statusaction(ar);

            // Always true once a query was attempted. The result is in LastResult.
            return true;
        }



        /// <summary>
        /// Führt die REST-Abfrage durch
        /// </summary>
        /// <param name="filter">REST-Filter für den Aufruf</param>
        /// <returns>Ergebnis: Locations oder Fehlertext unter AzureRestClient.LastResult.someThing</returns>
        async Task<bool> QueryRecords(string filter, string select)
        {

            //Aufruf über REST-Api  
            var result = LastResult;
            string filterEncoded = System.Uri.EscapeUriString(filter);
            // Only the filter is escaped. The select part is appended as given, so it must contain
            // only URL-safe characters.
            string url = appUrl + "tables/" + appTable + "?" + filterEncoded + "&" + select;

            try
            {
                // The application key goes in the X-ZUMO-APPLICATION header on every request.
                using (var client = new HttpClient())
                {
                    //Header hinzufügen für den Schlüssel
                    client.DefaultRequestHeaders.Add("X-ZUMO-APPLICATION", appKey);

                    //Ausführung
                    var response = await client.GetAsync(url);

                    //Resultset als JSON holen
                    if (response != null)
                        using (var contentStream = await response.Content.ReadAsStreamAsync())
                            if (contentStream != null)
                                using (var sr = new StreamReader(contentStream, Encoding.UTF8))
                                {
                                    var responseStr = sr.ReadToEnd();
                                    // The body is read before the status is checked, so on failure
                                    // the server's error text becomes the status.
                                    if (response.IsSuccessStatusCode)
                                    {
                                        // TypeNameHandling.None keeps type names inside the
                                        // response from choosing which .NET types are created.
                                        var locs = JsonConvert.DeserializeObject<List<LocationRecordFull>>(responseStr, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.None }); //Deserialisieren
                                        //Stat
                                        result.Status = locs.Count + " shared location" +  (locs.Count==1 ? "" : "s") ;
                                        result.Locations = locs;
                                        return true;
                                    }
                                    else
                                    {
                                        //Bei Fehler keine Ergebnisliste, Fehlerstatus
                                        result.Status = responseStr;
                                    }
                                }
                }
            }
            catch (Exception e)
            {
                // Network and parse failures end up as status text and a false result. They are
                // not rethrown.
                result.Status = e.Message;
            }
            return false;
        }


        /// <summary>
        /// Schreibzugriff auf Azure oder SQL Standard: UPSERT auf Basis von UID (wird vergeben beim initial Insert), wenn Daten freigegeben, sind diese öffentlich
        /// </summary>
        /// <param name="uid">Benutzerid oder leer bei initialem Insert.In diesem Fall wird eine neue Id mit dem Datensatz erzeugt.</param>
        /// <param name="location">Position als LanraVia-Coordinate.</param>
        /// <param name="update_full_data">Store and shared all fields (not for every position updates)</param>
        /// <param name="myname">Alternative Benutzername; wird im Suchdialog angezeigt</param>
        /// <param name="sharedwith">Alternative Freigabe des Datensatzes (Komma-getrennter Schlüssel der Partner für die Freigabe)</param>
        /// <param name="message">Kurze Nachricht zur Position</param>
        /// <returns></returns>
        async Task<bool> InsertOrUpdate(string uid, Coordinate location, bool update_full_data, string myname, string sharedwith, string message)
        {
            //Fehler aus Exceptions
            try
            {
                //Json zum Schreiben 
                string json = "";
                // A full record carries name, message and partner keys. A short record carries
                // only the position, for frequent updates.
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

                    LocationRecordLong mypos = new LocationRecordLong()
                    {
                        Location = HelperAzure.LocationToString(location),
                        Name = myname,
                        Message = message,
                        SharedWith = sharedwith.ToLower()
                    };
                    json = JsonConvert.SerializeObject(mypos); //Serialisieren
                }
                else
                {
                    // Position-only updates need an existing id. A record without name or keys
                    // cannot be created this way.
                    if (string.IsNullOrWhiteSpace(uid))
                    {
                        LastResult.Status = "Please configure first on the Live-Share-Page.";
                        return false;
                    }

                        LocationRecordShort mypos = new LocationRecordShort()
                    {
                        Location = HelperAzure.LocationToString(location)
                    };

                    json = JsonConvert.SerializeObject(mypos); //Serialisieren
                }

                //Aufruf als REST-api
                string url = appUrl + "tables/" + appTable;
                // An empty uid means POST creates a new record and the server assigns its id.
                // Otherwise PATCH changes only the sent fields of that id.
                bool create_new = string.IsNullOrEmpty(uid);
                if (!create_new)
                {
                    url = url + "/" + uid; //Id ist festgelegt
                }

                using (var client = new HttpClient())
                {
                    //Authorisieren über Api, Felder lesen...
                    client.DefaultRequestHeaders.Add("X-ZUMO-APPLICATION", appKey);

                    //Daten
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    //Ausführung
                    HttpResponseMessage responseMsg;
                    if (create_new)
                    {
                        responseMsg = await client.PostAsync(url, content);
                    }
                    else
                    {
                        HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("PATCH"), url);
                        request.Content = content;
                        responseMsg = await client.SendAsync(request);
                    }

                    if (responseMsg != null)
                        using (var contentStream = await responseMsg.Content.ReadAsStreamAsync())
                            if (contentStream != null)
                                using (var sr = new StreamReader(contentStream, Encoding.UTF8))
                                {
                                    var responseJson = sr.ReadToEnd();
                                    if (responseMsg.IsSuccessStatusCode)
                                    {
                                        // Einstellung verarbeiten
                                        if (create_new)
                                        {
                                            var myrecord = JsonConvert.DeserializeObject<LocationRecordFull>(responseJson, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.None }); //Deserialisieren
                                            // The new id is handed to the caller through
                                            // LastResult, and must be passed as uid on later
                                            // calls.
                                            LastResult.NewRecordId = myrecord.Id;
                                        }
                                        // On success the status is the local time of the upload.
                                        LastResult.Status = DateTime.Now.ToString();
                                    }
                                    else if (responseJson.Contains("404"))
                                    {
                                        LastResult.NewRecordId = "";
                                        LastResult.Status = "New id on next call";
                                        
                                    }

                                    else
                                    {
                                        //Fehlerstatus
                                        LastResult.Status = responseJson;

                                    }
                                }
                }
                // True means the request finished without an exception. It is true even when the
                // server answered with an error, whose text is then in Status.
                return true;
            }
            catch (Exception e)
            {
                LastResult.Status = e.Message;
            }
            return false;
        }


    }

}
