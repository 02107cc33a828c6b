/*
 * Computes a route through the yournavigation.org service for just a start and an end station.
 * CalcRoute checks the count, and DoCalcRoute builds the KML request and downloads it. Parse keeps
 * the first distance, travel time, description and coordinate text from the reply and marks the
 * result ok. ResultTrack rebuilds the track from the stored coordinate text on each get, and
 * ResultDirectons returns the stations unchanged. NewLocation gives no on-road guidance and only
 * reports the current status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Localization;
using static LanraVia.Db.EnumsConsts;

namespace LanraVia.Navi
{
    public class NaviYours : INavi
    {
        List<RouteWaypoint> stations;
        /// <summary>
        /// Filled by Parse and null until a reply is parsed. ResultTrack reads coordinates_string
        /// each time it is asked.
        /// </summary>
        string directions_string = null;
        string coordinates_string = null;
        NaviStatus status = new NaviStatus();

        public Action<NaviStatus> StatusAction { get; set; }
        public NaviStatus Status { get { return status; } }

        public void NewLocation(Coordinate newlocation, Action<NaviStatus> locationaction)
        {
            // No guidance runs here; the current status is only passed back.
            locationaction(status);
        }

        public void CalcRoute(List<RouteWaypoint> rwps, eFlags navioptions)
        {
            status = new NaviStatus { ResultOk = false };
            stations = rwps;

            // Only a start and an end are supported; there are no intermediate waypoints.
            int maxpointsroute = 2;
            if (rwps.Count == 0)
            {
                // An empty list reports an empty summary and leaves ResultOk false.
                status.ResultSummary = "";
                StatusAction(status);
                return;
            }
            
            if (rwps.Count == 1)
            {
                status.ResultSummary = DbHelper.CountRecords(eDatatypes.RouteWP, rwps.Count);
                status.ResultOk = true;
                StatusAction(status);
                return;
            }
            
            if (rwps.Count <= maxpointsroute)
            {
                status.IsBusy = true;
                status.ResultSummary = "Calculating " + rwps.Count.ToString() + " stations at Yours...";
                StatusAction(status);

                DoCalcRoute(rwps, navioptions);
            }
            else
            {
                status.ResultSummary = "not more then 2 stations with your.";
                StatusAction(status);
            }
        }

        void DoCalcRoute(List<RouteWaypoint> rwps, eFlags navioptions)
        {
            try
            {
                string request_string = "http://www.yournavigation.org/api/1.0/gosmore.php?format=kml&instructions=1&geometry=1&layer=mapnik";
                int last = rwps.Count - 1;

                // Only the first and last index add parameters, as flat/flon and tlat/tlon. With
                // the two-station limit, these are all the stations there are.
                for (int i = 0; i <= last; i++)
                {
                    if (i == 0)
                        request_string += "&flat=" + Units.FormatDouble5US(rwps[0].Lat) + "&flon=" + Units.FormatDouble5US(rwps[0].Lon);
                    else if (i == last)
                        request_string += "&tlat=" + Units.FormatDouble5US(rwps[last].Lat) + "&tlon=" + Units.FormatDouble5US(rwps[last].Lon);
                }

                request_string += HelperX.IsFlagSet((int)navioptions, (int)eFlags.navioption_opt_foot) ? "&v=foot" : "&v=motorcar";

                // With the fast option set, fast=1 is sent; without it, fast=0.
                request_string += HelperX.IsFlagSet((int)navioptions, (int)eFlags.navioption_opt_fast) ? "&fast=1" : "&fast=0";
                request_string += "&lang=" + AppResources.ResourceLanguage;

                // Runs after the download. On success Parse fills the result. Either way IsBusy is
                // cleared and StatusAction is called.
                HelperWeb.DownloadAsync(request_string, HelperWeb.eWhat.xml, delegate (HelperWeb.DownloadResult response) {
                    if (response.IsOk)
                    {
                        Parse(response.ResultAsXml);
                    }
                    else
                    {
                        status.ResultSummary = response.ErrorMessage;
                    }
                    status.IsBusy = false;
                    StatusAction(status);
                });
            }
            catch (Exception exp)
            {
                status.Error = exp;
                StatusAction(status);
            }
        }

        /// <summary>
        /// Walks the reply and every descendant in document order, keeping the first value of each
        /// wanted element. Distance and time are guarded by == 0, so a zero value is overwritten by
        /// a later non-zero one.
        /// </summary>
        void Parse(XElement allData)
        {
            double distance = 0;
            double seconds = 0;
            directions_string = null;
            coordinates_string = null;

            foreach (XElement element in allData.DescendantsAndSelf())
            {
                // The distance text is taken as kilometres and stored in meters: "12.5" becomes
                // 12500.
                if (element.Name.LocalName == "distance" && distance == 0)
                    distance = Units.StringToDouble(element.Value) * 1000;
                else
                if (element.Name.LocalName == "traveltime" && seconds == 0)
                    seconds = Units.StringToDouble(element.Value);
                else
                if (element.Name.LocalName == "description" && directions_string == null)
                    directions_string = element.Value;
                else
                if (element.Name.LocalName == "coordinates" && coordinates_string == null)
                    coordinates_string = element.Value;

            }
            // The third format argument is the station count, so a two-station route formats 2.
            status.ResultSummary = string.Format(AppResources.TextRouteSummary, Units.ToStringDist(distance),
                                                Units.ToStringDuration(new TimeSpan(0, 0, (int)seconds)), stations.Count);
            status.ResultOk = true;

        }

        public Segment ResultTrack
        {
            get {
                Segment result = new Segment();
                if (coordinates_string != null)
                {
                    // Each line is "lon,lat[,…]", so values[0] is longitude. Lines with fewer than
                    // two parts and coordinates failing IsOk are skipped, and the points carry
                    // only a coordinate.
                    string[] allCoordinates = coordinates_string.Split('\n');
                    foreach (string strCoord in allCoordinates)
                    {
                        string[] values = strCoord.Split(',');
                        if (values.Length >= 2)
                        {
                            double lat = Units.StringToDouble(values[1]);
                            double lon = Units.StringToDouble(values[0]);

                            Coordinate coordinate = new Coordinate(lat, lon);
                            if (coordinate.IsOk)
                            {
                                result.Add(new Trackpoint { Coordinate = coordinate });
                            }
                        }
                    }
                }
                return result;
            }
        }

        public List<RouteWaypoint> ResultDirectons
        {
            get {
                // A new list holding the same station objects, so changes to an entry show up in
                // stations.
                List<RouteWaypoint> rwps = new List<RouteWaypoint>();
                foreach (RouteWaypoint p in stations)
                {
                    rwps.Add(p);
                }
                return rwps;
            }
            // Assigned values are discarded; the getter always rebuilds from stations.
            set { }
        }
    }
}
