/*
 * Turns a server name into a portal search object and the place it searches. It also completes
 * marks whose full data still has to be downloaded. DownloadFullData checks the mark's flags and
 * source, and skips the download if the view model already holds a mark with the same name and
 * data type. Otherwise it fetches the source as text and passes it to FullDataDownloaded. That
 * method picks the parser by the host text found in the source URL.
 */
using LanraVia.Db;
using LanraVia.Geo;
using System;
using System.Threading.Tasks;

namespace LanraVia.Portal
{
    public class OnlinePortal
    {
        public enum eServer { easyROUTES, OSM_Pois, GPSies };
        /// <summary>
        /// Enum.GetNames orders the names by value, which here is declaration order: easyROUTES,
        /// OSM_Pois, GPSies.
        /// </summary>
        public static string[] Servers
        {
            get
            {
                return Enum.GetNames(typeof(eServer));
            }
        }
        public static IOnlinePortal CreateInstance(string server, out eSearchWhere searchwhere)
        {
            IOnlinePortal result = null;
            // This default only survives when no case matches, e.g. the string "5" parses to an
            // undeclared eServer value, leaving result null.
            searchwhere = eSearchWhere.Nominatim;
            // The parse ignores case, so "gpsies" yields GPSies; a name that is neither a member
            // nor a number throws.
            eServer e = (eServer)Enum.Parse(typeof(eServer), server, true);
            switch (e)
            {
                case eServer.OSM_Pois: result = new OsmPoisOverpass(); searchwhere = eSearchWhere.OsmOverpass; break;
                case eServer.GPSies: result = new GPSies(); searchwhere = eSearchWhere.GPSies; break;
                case eServer.easyROUTES: result = new EasyRoutes(); searchwhere = eSearchWhere.easyROUTES; break;
            }
            return result;
        }
        public static async Task<bool> DownloadFullData(IMarkEx markex, ViewModel viewmodel, Action<string>reportaction)
        {
            bool result = true;
            // Work happens only when the flags equal FullHasPointsNeedsDownload exactly and a
            // source is set; otherwise the method returns true at once.
            if (markex.Mark.Flags == EnumsConsts.FullHasPointsNeedsDownload && ! string.IsNullOrEmpty(markex.Mark.Source))
            {
                IMarkEx mm = viewmodel.FindFirstMark(markex.Mark.Name, markex.Datatype);
                if (mm == null)
                {
                    reportaction(Localization.AppResources.MessageDownloadFull + " " + markex.Mark.Name + " ...");
                    // With no matching mark loaded, the source URL is fetched as text.
                    HelperWeb.DownloadResult r = await HelperWeb.DownloadAsyncResult(markex.Mark.Source, HelperWeb.eWhat.text);
                    if (r.IsOk)
                    {
                        markex.Viewmodel = viewmodel;
                        // The view model and default category are set before parsing, so the
                        // parser sees a mark that is bound to the view model.
                        markex.Viewmodel.SetDefaultCategorieIfNull(markex.Mark);// set default if first is null
                        FullDataDownloaded(markex, r.ResultAsString);
                        reportaction("");
                    }
                    else 
                    {
                        reportaction(r.ErrorMessage);
                        // Only a failed download makes the method return false; the error text
                        // goes to the caller's report action.
                        result = false;
                    }
                }
                else markex = mm;
            }
            return result;
        }
        public static void FullDataDownloaded(IMarkEx markex, string data)
        {
            // Source must be non-null here, since ToLower is called on it; DownloadFullData
            // guarantees this.
            if (markex.Mark.Source.ToLower().Contains("gpsies.com"))
            {
                GPSies.FullDataDownloaded(markex, data);
                // Clearing Source and Flags means the check in DownloadFullData no longer matches
                // this mark.
                markex.Mark.Source = null; // avoid downloading a second time
                markex.Mark.Flags = 0;
            }
            else if (markex.Mark.Source.ToLower().Contains("tourenfahrer.de"))
            {
                // This branch leaves Source and Flags as they were; the cast gives null when the
                // mark is not a RouteEx.
                EasyRoutes.FullDataDownloaded(markex as RouteEx, data);
            }
        }
    }
}
