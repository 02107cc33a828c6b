// Stand-in for OsmSharp 4 OsmSharp.IO.Xml.Gpx (GpxDocument, GpxVersion).
using System.Xml;
using System.Xml.Serialization;

namespace OsmSharp.IO.Xml.Gpx
{
    public enum GpxVersion
    {
        Unknown,
        Gpxv1_0,
        Gpxv1_1,
    }

    /// <summary>A GPX document over an XML source. Reading happens on first access to Gpx or
    /// Version; the version comes from the root element's namespace. Save writes Gpx to the
    /// source: GPX 1.0 for a v1_0.gpx, GPX 1.1 for a v1_1.gpxType.</summary>
    public class GpxDocument
    {
        internal const string Ns10 = "http://www.topografix.com/GPX/1/0";
        internal const string Ns11 = "http://www.topografix.com/GPX/1/1";

        private IXmlSource _source;
        private object _gpx;
        private GpxVersion _version;
        private bool _read;

        public GpxDocument(IXmlSource source)
        {
            _source = source;
        }

        public object Gpx
        {
            get
            {
                Read();
                return _gpx;
            }
            set
            {
                _gpx = value;
                _version = value is v1_0.gpx ? GpxVersion.Gpxv1_0 : value is v1_1.gpxType ? GpxVersion.Gpxv1_1 : GpxVersion.Unknown;
                _read = true;
            }
        }

        public GpxVersion Version
        {
            get
            {
                Read();
                return _version;
            }
        }

        private void Read()
        {
            if (_read) return;
            _read = true;
            XmlReader reader = _source.Reader;
            reader.MoveToContent();
            if (reader.LocalName != "gpx") return;
            if (reader.NamespaceURI == Ns10)
            {
                _gpx = new XmlSerializer(typeof(v1_0.gpx)).Deserialize(reader);
                _version = GpxVersion.Gpxv1_0;
            }
            else if (reader.NamespaceURI == Ns11)
            {
                _gpx = new XmlSerializer(typeof(v1_1.gpxType)).Deserialize(reader);
                _version = GpxVersion.Gpxv1_1;
            }
        }

        public void Save()
        {
            bool v10 = _gpx is v1_0.gpx;
            var names = new XmlSerializerNamespaces();
            names.Add("", v10 ? Ns10 : Ns11);
            XmlWriter writer = _source.Writer;
            new XmlSerializer(v10 ? typeof(v1_0.gpx) : typeof(v1_1.gpxType)).Serialize(writer, _gpx, names);
            writer.Flush();
        }

        public void Close()
        {
            _source = null;
        }
    }
}
