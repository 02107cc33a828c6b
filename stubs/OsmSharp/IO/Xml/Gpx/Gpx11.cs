// Stand-in for OsmSharp 4 OsmSharp.IO.Xml.Gpx.v1_1 (the GPX 1.1 schema classes, fields LanraVia uses).
using System;
using System.Xml.Serialization;

namespace OsmSharp.IO.Xml.Gpx.v1_1
{
    [XmlType(Namespace = GpxDocument.Ns11)]
    [XmlRoot("gpx", Namespace = GpxDocument.Ns11, IsNullable = false)]
    public class gpxType
    {
        [XmlElement("wpt")]
        public wptType[] wpt;

        [XmlElement("rte")]
        public rteType[] rte;

        [XmlElement("trk")]
        public trkType[] trk;

        [XmlAttribute]
        public string version = "1.1";

        [XmlAttribute]
        public string creator;
    }

    /// <summary>
    /// Declares fewer children than the GPX 1.1 wptType (no link, magvar or fix), so XmlSerializer
    /// skips the others when reading and Save does not write them back.
    /// </summary>
    [XmlType(Namespace = GpxDocument.Ns11)]
    public class wptType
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
        public string sym;
        public string type;
        [XmlAttribute]
        public decimal lat;
        [XmlAttribute]
        public decimal lon;
    }

    [XmlType(Namespace = GpxDocument.Ns11)]
    public class rteType
    {
        public string name;
        public string cmt;
        public string desc;
        public string src;
        [XmlElement(DataType = "nonNegativeInteger")]
        public string number;
        [XmlElement("rtept")]
        public wptType[] rtept;
    }

    [XmlType(Namespace = GpxDocument.Ns11)]
    public class trkType
    {
        public string name;
        public string cmt;
        public string desc;
        public string src;
        [XmlElement(DataType = "nonNegativeInteger")]
        public string number;
        [XmlElement("trkseg")]
        public trksegType[] trkseg;
    }

    [XmlType(Namespace = GpxDocument.Ns11)]
    public class trksegType
    {
        [XmlElement("trkpt")]
        public wptType[] trkpt;
    }
}
