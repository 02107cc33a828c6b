// Stand-in for OsmSharp 4 OsmSharp.IO.Xml.Gpx.v1_0 (the GPX 1.0 schema classes, fields LanraVia uses).
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace OsmSharp.IO.Xml.Gpx.v1_0
{
    [XmlType(AnonymousType = true, Namespace = GpxDocument.Ns10)]
    [XmlRoot("gpx", Namespace = GpxDocument.Ns10, IsNullable = false)]
    public class gpx
    {
        [XmlElement("wpt")]
        public gpxWpt[] wpt;

        [XmlElement("rte")]
        public gpxRte[] rte;

        [XmlElement("trk")]
        public gpxTrk[] trk;

        [XmlAttribute]
        public string version = "1.0";

        [XmlAttribute]
        public string creator;
    }

    /// <summary>
    /// Declares fewer children than a GPX 1.0 wpt (no magvar, fix or sat), so XmlSerializer skips
    /// the others when reading and Save does not write them back.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = GpxDocument.Ns10)]
    public class gpxWpt
    {
        public decimal ele;
        [XmlIgnore]
        public bool eleSpecified;
        public DateTime time;
        [XmlIgnore]
        public bool timeSpecified;
        public string name;
        public string cmt;
        public string desc;
        public string src;
        [XmlElement(DataType = "anyURI")]
        public string url;
        public string urlname;
        public string sym;
        public string type;
        [XmlAttribute]
        public decimal lat;
        [XmlAttribute]
        public decimal lon;
    }

    [XmlType(AnonymousType = true, Namespace = GpxDocument.Ns10)]
    public class gpxRteRtept
    {
        public decimal ele;
        [XmlIgnore]
        public bool eleSpecified;
        public DateTime time;
        [XmlIgnore]
        public bool timeSpecified;
        public string name;
        public string cmt;
        public string desc;
        public string src;
        [XmlElement(DataType = "anyURI")]
        public string url;
        public string urlname;
        public string sym;
        public string type;
        [XmlAttribute]
        public decimal lat;
        [XmlAttribute]
        public decimal lon;
    }

    [XmlType(AnonymousType = true, Namespace = GpxDocument.Ns10)]
    public class gpxTrkTrksegTrkpt
    {
        public decimal ele;
        [XmlIgnore]
        public bool eleSpecified;
        public DateTime time;
        [XmlIgnore]
        public bool timeSpecified;
        public string name;
        public string cmt;
        public string desc;
        public string src;
        [XmlElement(DataType = "anyURI")]
        public string url;
        public string urlname;
        public string sym;
        public string type;
        [XmlAttribute]
        public decimal lat;
        [XmlAttribute]
        public decimal lon;
    }

    [XmlType(AnonymousType = true, Namespace = GpxDocument.Ns10)]
    public class gpxRte
    {
        public string name;
        public string cmt;
        public string desc;
        public string src;
        [XmlElement(DataType = "anyURI")]
        public string url;
        public string urlname;
        [XmlElement(DataType = "nonNegativeInteger")]
        public string number;
        [XmlElement("rtept")]
        public gpxRteRtept[] rtept;
    }

    /// <summary>A track; its points are one flat list, written as a single trkseg. Reading
    /// joins the points of all trksegs into that list.</summary>
    [XmlType(AnonymousType = true, Namespace = GpxDocument.Ns10)]
    public class gpxTrk
    {
        public string name;
        public string cmt;
        public string desc;
        public string src;
        [XmlElement(DataType = "anyURI")]
        public string url;
        public string urlname;
        [XmlElement(DataType = "nonNegativeInteger")]
        public string number;
        [XmlIgnore]
        public gpxTrkTrksegTrkpt[] trkseg;

        /// <summary>The trkseg elements as the serializer sees them.</summary>
        [XmlElement("trkseg")]
        public gpxTrkTrkseg[] trksegElements
        {
            get { return trkseg == null ? null : new[] { new gpxTrkTrkseg { trkpt = trkseg } }; }
            set
            {
                var all = new List<gpxTrkTrksegTrkpt>();
                if (value != null)
                    foreach (var seg in value)
                        if (seg.trkpt != null) all.AddRange(seg.trkpt);
                trkseg = all.ToArray();
            }
        }
    }

    [XmlType(AnonymousType = true, Namespace = GpxDocument.Ns10)]
    public class gpxTrkTrkseg
    {
        [XmlElement("trkpt")]
        public gpxTrkTrksegTrkpt[] trkpt;
    }
}
