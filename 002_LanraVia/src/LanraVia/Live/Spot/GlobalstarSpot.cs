/*
 * Fetches a SPOT device's public message feed for the span from a given UTC time up to now and
 * turns it into ResponseRoot objects. GetMessages lets no error escape: download failures, API
 * error replies and exceptions all end up as text in lasterror. TestConnection checks lasterror
 * before building a short summary.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LanraVia.Live.Spot.Json;


namespace LanraVia.Live.Spot
{
    public class GlobalstarSpot
    {
        public static async Task<ResponseRoot> GetMessages(string glid, DateTime from_utc)
        {
            ResponseRoot json;
            try
            {
                string url = "https://api.findmespot.com/spot-main-web/consumer/rest-api/2.0/public/feed/{0}/message.json?startDate={1}-0000&endDate={2}-0000";
                // The "s" format gives yyyy-MM-ddTHH:mm:ss with no zone, and the URL appends -0000
                // to mark both times as UTC.
                string sfrom = from_utc.ToString("s");
                var to = DateTime.UtcNow;
                string sto = to.ToString("s");
                string query = string.Format(url, glid, sfrom, sto);

                var xresult = await HelperWeb.DownloadAsyncResult(query, HelperWeb.eWhat.text);
                if (xresult.IsOk)
                {
                    json = HelperX.DeserialiseJsonString<ResponseRoot>(xresult.ResultAsString);
                    if (json.response.errors != null)
                    {
                        json.lasterror = json.response.errors.error.ToString();
                    }
                    else
                    {
                        // Reverses the message array in place, so callers see the entries in the
                        // opposite order to the one in the reply.
                        Array.Reverse(json.response.feedMessageResponse.messages.message);
                    }
                }
                else
                {
                    json = new ResponseRoot { lasterror = xresult.ErrorMessage };
                }
            }
            catch (Exception exc) 
            {
                json = new ResponseRoot { lasterror = exc.Message };
            }
            return json;
        }

        public static async Task<string> TestConnection(string glid, DateTime from_utc)
        {
            var json = await GetMessages(glid, from_utc);

            string result;
            if (string.IsNullOrEmpty(json.lasterror))
            {
                // Reached only when lasterror is empty, meaning the reply parsed without an errors
                // block.
                result = json.response.feedMessageResponse.count.ToString() + " messages found for \n" +
                                   json.response.feedMessageResponse.feed.name + "\n" +
                                   json.response.feedMessageResponse.feed.description;
            }
            else
            {
                result = json.lasterror;
            }
            return result;
        }
    }
}
