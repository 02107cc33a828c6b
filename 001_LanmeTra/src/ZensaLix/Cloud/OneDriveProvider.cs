/*
 * Stores and retrieves files in one OneDrive folder through an OAuth login and Microsoft Graph
 * REST calls. Connect authenticates, then CreateRoot finds or creates the folder and caches its
 * id, and only after both is Status set to Connected. GetFiles, Upload, Download and Delete each
 * build an HttpClient from the account token and put an id into the URL, so they rely on a prior
 * successful Connect. Send and Remove map the IExternalDataProvider interface onto Upload and
 * Delete. Listing and account lookup report errors through Status and StatusText, while the
 * transfer methods and folder creation throw them to the caller.
 */
using Newtonsoft.Json;
using LanraVia;
using LanraVia.Declares;
using LanraVia.Db;
using LanraVia.Files;
using LanraVia.Live.Cloud;
using SimpleAuth;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace ZensaLix.Cloud
{
    public class OneDriveProvider : ICloudServices, IExternalDataProvider {

        /// <summary>
        /// The login and logout endpoint; any failed Connect other than a cancel sets it to null.
        /// </summary>
        OAuthApi _provider = null;
        /// <summary>
        /// Holds the token that every request is built from; Disconnect empties its refresh token.
        /// </summary>
        OAuthAccount _account = null;

        /// <summary>
        /// Send checks for Connected to decide whether it must log in first.
        /// </summary>
        public ConnectionStatus Status { get; private set; } = ConnectionStatus.Disconnected;

        /// <summary>
        /// Empty after a successful Connect; otherwise it holds the error or cancel text, or, after
        /// Upload, the name of the uploaded item.
        /// </summary>
        public string StatusText { get; private set; } = "";

        public string Name { get; set; }

        public string Info { get; }

        public object SendParameterControl => null; // no additional settings

        /// <summary>
        /// Shape of the /me answer; GetAccountInfo reads only name.
        /// </summary>
        public class Rootobject_me
        {
            public string id { get; set; }
            public string name { get; set; }
            public string first_name { get; set; }
            public string last_name { get; set; }
            public object gender { get; set; }
            public string locale { get; set; }
        }

        public class Rootobject_files
        {
            public class Datum
            {
                public string id { get; set; }
                public From from { get; set; }
                public string name { get; set; }
                public string description { get; set; }
                public string parent_id { get; set; }
                public long size { get; set; }
                public string upload_location { get; set; }
                public int comments_count { get; set; }
                public bool comments_enabled { get; set; }
                public bool is_embeddable { get; set; }
                public int count { get; set; }
                public string link { get; set; }
                public string type { get; set; }
                public Shared_With shared_with { get; set; }
                public DateTime created_time { get; set; }
                public DateTime updated_time { get; set; }
                public DateTime client_updated_time { get; set; }

                //added manually
                public string source { get; set; }
		}

            public class From
            {
                public string name { get; set; }
                public string id { get; set; }
            }

            public class Shared_With
            {
                public string access { get; set; }
            }

            public Datum[] data { get; set; }
        }

        public class create_folder_request
        {
            public string name { get; set; }
        }

        public class upload_file_answer
        {
            public string id { get; set; }
            public string name { get; set; }
            public string  source { get; set; }
        }
        /// <summary>
        /// Id of the app folder, set by CreateRoot and emptied by Disconnect. GetFiles and Upload
        /// paste it directly into the URL path.
        /// </summary>
        string _idQvmdata;

        /// <summary>
        /// Returns true only when login and folder setup both succeed. A cancelled login keeps
        /// _provider for another attempt and sets Disconnected. Any other error, including one
        /// thrown by CreateRoot, drops _provider and sets Failed with the exception text.
        /// </summary>
        public async Task<bool> Connect() {
            bool success;
            try {
                var acc = await _provider.Authenticate();

                // If the result is not an OAuthAccount, _account becomes null; the token read in
                // CreateRoot then throws, and the general catch turns that into Failed.
                _account = acc as OAuthAccount;

                await CreateRoot(); //falls nicht da

                Status = ConnectionStatus.Connected;
                StatusText = "";

                success = true;
            }
            catch (TaskCanceledException) {
                Status = ConnectionStatus.Disconnected;
                StatusText = "User cancelled login.";
                success = false;
            }
            catch (Exception ex) {
                _provider = null;

                Status = ConnectionStatus.Failed;
                StatusText = HelperX.CreateExeptionMessage(ex);
                success = false;
            }

            return success;
        }
        /// <summary>
        /// Status is set before logout. The cleared folder id is restored only by the CreateRoot
        /// call inside the next Connect.
        /// </summary>
        public void Disconnect() {
                Status = ConnectionStatus.Disconnected;
                if (_account != null)
                    _account.RefreshToken = string.Empty;
                _idQvmdata= string.Empty;
                _provider?.Logout();
        }
        /// <summary>
        /// Lists the drive root, looks the folder up by path if it is not listed, and creates it if
        /// it is absent, reading the id from the answer. Errors are rethrown to Connect.
        /// </summary>
        async Task CreateRoot() {
            await Task.Run(async () => {
                try {
                    // A client carrying the account token is built for each call, as in every
                    // other request here.
                    HttpClient httpClient = HttpClientWithToken.GetWithToken(_account.Token);
                    string uri = "https://graph.microsoft.com/v1.0/me/drive/root/children";
                    var response = await httpClient.GetAsync(uri);

                    if (response.IsSuccessStatusCode) {
                        var content = await response.Content.ReadAsStringAsync();
                        var answer = JsonConvert.DeserializeObject<OneDriveJson.Rootobject>(content);

                        //JALSALIX_data existiert schon?
                        string qvmroot = "JALSALIX_Data";
                        // The name is matched case-insensitively against the root entries.
                        OneDriveJson.Value qvmdata = answer.value.FirstOrDefault(f => { return string.Equals(f.name, qvmroot, StringComparison.OrdinalIgnoreCase); });
                        if (qvmdata == null) {
                            // The listing may be paged, so the folder is also looked up by path.
                            var byPath = await httpClient.GetAsync("https://graph.microsoft.com/v1.0/me/drive/root:/" + qvmroot);
                            if (byPath.IsSuccessStatusCode)
                                qvmdata = JsonConvert.DeserializeObject<OneDriveJson.Value>(await byPath.Content.ReadAsStringAsync());
                        }
                        if (qvmdata == null) {
                            // conflictBehavior rename lets Graph store the folder under a changed
                            // name if one with this name appears meanwhile. The id is taken from
                            // the answer, so later calls still find the folder.
                            var content2 = new StringContent(@"{  ""name"": """+qvmroot+@""",  ""folder"": { },  ""@microsoft.graph.conflictBehavior"": ""rename"" }", System.Text.Encoding.UTF8, "application/json");

                            uri = "https://graph.microsoft.com/v1.0/me/drive/root/children";
                            response = await httpClient.PostAsync(uri, content2);
                            if (response.IsSuccessStatusCode)
                            {
                                // The POST answer is the created folder and supplies its id.
                                qvmdata = JsonConvert.DeserializeObject<OneDriveJson.Value>(await response.Content.ReadAsStringAsync());
                            }
                            else
                            {
                                throw new Exception(response.ToString());
                            }
                        }
                        // qvmdata cannot be null here: it came from the listing, the path lookup
                        // or the creation answer, and a failed creation has already thrown.
                        _idQvmdata = qvmdata.id;
                    }
                    else {
                        throw new Exception(response.ToString());
                    }
                }
                catch (Exception e) {
                    throw e;
                }
            });
        }

        Capabilities IExternalDataProvider.Capabilities => new Capabilities( Dirs.FileSelectOnly | Dirs.FolderSelectSupport | Dirs.OnlyOneSelectionAllowed );

        /// <summary>
        /// If not connected, Connect is tried once; when it fails, nothing is uploaded and no error
        /// is thrown, and Status tells why. Marks are uploaded in order, and the first failing
        /// Upload throws and skips the rest.
        /// </summary>
        async Task IExternalDataProvider.Send(List<IMarkEx> marks) {
            bool connected = Status==ConnectionStatus.Connected ? true : await Connect();

            if (connected) {
                foreach (var x in marks) {
                    // Each mark is read as a FileItem whose Source is the local file path.
                    await Upload(((x.Mark as FileItem).Source));
                }
            }
        }
        /// <summary>
        /// Delete needs FileProperties whose ForeignSource is the OneDriveJson.Value that GetFiles
        /// produced.
        /// </summary>
        async Task IExternalDataProvider.Remove(IMarkEx markex) {
            await Delete((markex.Mark as FileItem).Properties);
        }

        /// <summary>
        /// This interface cannot pull files; the call always throws.
        /// </summary>
        Task<List<IMarkEx>> IExternalDataProvider.Receive()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the account name from /me. On any error it sets Failed with the message and
        /// returns the initial string unchanged.
        /// </summary>
        public async Task<string> GetAccountInfo() {
            var accountinfo = "todo migrate ms-graph";
            try {
                    HttpClient httpClient = HttpClientWithToken.GetWithToken(_account.Token);
                    string uri = "https://graph.microsoft.com/v1.0/me";
                    var response = await httpClient.GetAsync(uri);

                    if (response.IsSuccessStatusCode) {
                        var content = await response.Content.ReadAsStringAsync();
                        var account = JsonConvert.DeserializeObject<Rootobject_me>(content);

                        accountinfo = account.name;

                    }
                    else {
                        throw new Exception(response.ToString());
                    }
                }
                catch (Exception e) {
                    Status = ConnectionStatus.Failed;
                    StatusText = HelperX.CreateExeptionMessage(e);
                }

                return accountinfo;

        }


        /// <summary>
        /// Lists the app folder and keeps entries whose name Filetypes.MatchContent accepts for the
        /// subtype, wrapping each with its Graph entry, name, change time and size. Errors set
        /// Failed and StatusText and return the list built so far, so callers get an empty or
        /// partial list rather than an exception.
        /// </summary>
        public async Task<List<FileProperties>> GetFiles(Subtype subtype) {
                List<FileProperties>  files = new List<FileProperties>();
                try {
                    HttpClient httpClient = HttpClientWithToken.GetWithToken(_account.Token);
                    // Only direct children of the app folder are listed, not the contents of
                    // subfolders.
                    string uri = "https://graph.microsoft.com/v1.0/me/drive/items/"+_idQvmdata+"/children";
                    var response = await httpClient.GetAsync(uri);

                    if (response.IsSuccessStatusCode) {
                        var content = await response.Content.ReadAsStringAsync();
                        var answer = JsonConvert.DeserializeObject<OneDriveJson.Rootobject>(content);

                        foreach (var entry in answer?.value)
                        {
                            if (Filetypes.MatchContent(entry.name, subtype))
                            {
                                var ito = new FileProperties(entry, entry.name, entry.lastModifiedDateTime, entry.size);
                                files.Add(ito);
                            }
                        }

                    }
                    else {
                        throw new Exception(response.ToString());
                    }
                }
                catch (Exception e) {
                    Status = ConnectionStatus.Failed;
                    StatusText = HelperX.CreateExeptionMessage(e);
                }

                return files;

        }
        /// <summary>
        /// Streams the item content into localpath joined with the item name, then marks the
        /// FileProperties as downloaded. Returns true on success and throws on any HTTP or file
        /// error, so false is never returned.
        /// </summary>
        public async Task<bool> Download(FileProperties file, string localpath) {
            try {
                    OneDriveJson.Value entry = file.ForeignSource as OneDriveJson.Value;

                    HttpClient httpClient = HttpClientWithToken.GetWithToken(_account.Token);
                    string uri = "https://graph.microsoft.com/v1.0/me/drive/items/" + entry.id + "/content";
                    var response = await httpClient.GetAsync(uri);

                    if (response.IsSuccessStatusCode)
                    {
                        using (var streamToReadFrom = await response.Content.ReadAsStreamAsync())
                        {
                            string destfile = Path.Combine(localpath, entry.name);
                            // The old file is removed first because File.OpenWrite does not
                            // truncate; writing 10 bytes over a 50-byte file would otherwise leave
                            // 40 stale bytes.
                            if (File.Exists(destfile))
                                File.Delete(destfile);

                            using (Stream streamToWriteTo = File.OpenWrite(destfile)) {
                                await streamToReadFrom.CopyToAsync(streamToWriteTo);
                            }
                            // This runs only after the write stream is closed, so the file is
                            // complete when it is reported.
                            file.SetDownloaded(destfile);
                        }
                    }
                    else {
                        throw new Exception(response.ToString());
                    }
                }
                catch (Exception e) {
                    throw e;
                }

            return true;

        }
        /// <summary>
        /// Uploads in two steps: createUploadSession for the file name under the app folder, then a
        /// single PUT of the whole file to the returned uploadUrl. On success StatusText gets the
        /// stored item's name and true is returned; otherwise an exception carries the response and
        /// its body.
        /// </summary>
        public async Task<bool> Upload(string localpathfile){
            try {

                HttpClient httpClient = HttpClientWithToken.GetWithToken(_account.Token);

                string fn = Path.GetFileName(localpathfile);

                // The items/{id}:/{name}: form addresses the file name inside the folder, and
                // conflictBehavior replace overwrites an item with the same name.
                string uri = "https://graph.microsoft.com/v1.0/me/drive/items/"+_idQvmdata+":/"+fn+":/createUploadSession";
                var content2 = new StringContent(@"{  ""item"": {  ""@microsoft.graph.conflictBehavior"": ""replace"" } }", System.Text.Encoding.UTF8, "application/json");

                var response0 = await httpClient.PostAsync(uri, content2);
                if (!response0.IsSuccessStatusCode) {
                    throw new Exception(response0.ToString());
                }
                var content0 = await response0.Content.ReadAsStringAsync();
                var answer0 = JsonConvert.DeserializeObject<OneDriveJson.createuploadsession_answer>(content0);

                using (var streamToReadFrom = File.OpenRead(localpathfile) ) {

                    using (StreamContent content = new StreamContent(streamToReadFrom)) {
                        // The range covers the whole file in one piece; for example, a 1000-byte
                        // file sends bytes 0-999/1000.
                        content.Headers.ContentRange = new ContentRangeHeaderValue(0, streamToReadFrom.Length - 1, streamToReadFrom.Length);
                        HttpResponseMessage response = await httpClient.PutAsync(answer0.uploadUrl, content);

                        // The body is read before the status check so that a failure message can
                        // include it.
                        string cont = await response.Content.ReadAsStringAsync();
                        if (response.IsSuccessStatusCode){
                            var answer1 = JsonConvert.DeserializeObject<OneDriveJson.Value>(cont);
                            StatusText = answer1.name;
                            return true;
                        }

                        throw new Exception(response.ToString()+"\n"+cont);
                    }
                }
            }
            catch (Exception e) {
                throw e;
            }
        }
        /// <summary>
        /// Sends DELETE for the item id taken from ForeignSource. Returns true on success and
        /// throws otherwise, so it never returns false.
        /// </summary>
        public async Task<bool> Delete(FileProperties file) {
            try {
                    OneDriveJson.Value entry = file.ForeignSource as OneDriveJson.Value;

                    HttpClient httpClient = HttpClientWithToken.GetWithToken(_account.Token);
                    string uri = "https://graph.microsoft.com/v1.0/me/drive/items/" + entry.id;
                    var response = await httpClient.DeleteAsync(uri);

                    if (response.IsSuccessStatusCode ) {
                        return true;
                    }
                    else {
                        throw new Exception(response.ToString());
                    }
                }
                catch (Exception e) {
                    throw e;
                }
        }

        /// <summary>
        /// These members always throw NotSupportedException, so callers must not reach the provider
        /// through them.
        /// </summary>
        public Task<bool> Init(Providers which_cloud, ReportProgressDelegate reportprogress) => throw new NotSupportedException();

        public Task<bool> Init(Clouds.eExport which_cloud, ReportProgressDelegate reportprogress) => throw new NotSupportedException();

        public LoginStatus CheckLoginSuccess(string received) => throw new NotSupportedException();

        public string RefreshToken => throw new NotSupportedException();

        public Providers Provider => throw new NotSupportedException();
    }
}
