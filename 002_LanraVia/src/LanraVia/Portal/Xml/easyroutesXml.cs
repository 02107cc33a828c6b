/*
 * Plain data classes whose public fields mirror portal responses for System.Xml.Serialization,
 * which by default maps each public field to an element of the same name. Renaming a field or
 * class therefore changes the XML it reads. gpsies and easyroutes have the same shape: a meta
 * block describing the request and result page, plus a list of tracks.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LanraVia.Portal.Xml
{
    public class gpsies
    {
        public meta meta;
        public List<track> tracks;
    }
    public class easyroutes
    {
        public meta meta;
        public List<track> tracks;
    }
    public class meta
    {
        public string requestUrl;
        public string downloadBaseUrl;
        public double lat;
        public double lon;
        public double perimeter;
        public string trackType;
        public int resultPage;
        public int limit;
        public int resultSize;
        /// <summary>
        /// The north-west and south-east corners give the bounding box of the area searched.
        /// </summary>
        public double northWestLat;
        public double northWestLon;
        public double southEastLat;
        public double southEastLon;
    }
    public class track
    {
        public string title;
        public string fileId;
        public string downloadLink;
        // easyroutes extension
        public string description;
        /// <summary>
        /// Unlike trackLengthM, the approximate length is kept as raw text.
        /// </summary>
        public string approxLength;
        public int countTrackpoints;
        public int altitudeMinHeightM;
        public int altitudeMaxHeightM;
        public int altitudeDifferenceM;
 
        public string externalLink;
        public double startPointLat;
        public double startPointLon;
        public double endPointLat;
        public double endPointLon;
        public string startPointCountry;
        public string endPointCountry;

        /// <summary>
        /// Fields missing from a response keep their default values, such as 0 or null.
        /// </summary>
        public double trackLengthM;
        public int totalAscentM;
        public int totalDescentM;
        public string duration;

        public string tourStatus;
        public string tourMessage;
        public string image;
    }
}
