// Stand-in for OsmSharp 4 OsmSharp.IO.Xml (IXmlSource) and OsmSharp.IO.Xml.Sources.
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace OsmSharp.IO.Xml
{
    /// <summary>Something XML can be read from or written to.</summary>
    public interface IXmlSource
    {
        XmlReader Reader { get; }
        XmlWriter Writer { get; }
        void Close();
    }
}

namespace OsmSharp.IO.Xml.Sources
{
    /// <summary>XML in a stream; closing the source leaves the stream open.</summary>
    public class XmlStreamSource : IXmlSource
    {
        private readonly Stream _stream;
        private XmlReader _reader;
        private XmlWriter _writer;

        public XmlStreamSource(Stream stream)
        {
            _stream = stream;
        }

        public XmlReader Reader
        {
            get
            {
                if (_reader == null)
                    _reader = XmlReader.Create(_stream, new XmlReaderSettings { CloseInput = false, DtdProcessing = DtdProcessing.Ignore });
                return _reader;
            }
        }

        public XmlWriter Writer
        {
            get
            {
                if (_writer == null)
                    _writer = XmlWriter.Create(_stream, new XmlWriterSettings { CloseOutput = false, Indent = true, Encoding = new UTF8Encoding(false) });
                return _writer;
            }
        }

        public void Close()
        {
            _writer?.Dispose();
            _reader?.Dispose();
            _writer = null;
            _reader = null;
        }
    }

    /// <summary>XML held in a string; it can only be read.</summary>
    public class XmlStringSource : IXmlSource
    {
        private readonly string _xml;
        private XmlReader _reader;

        public XmlStringSource(string xml)
        {
            _xml = xml;
        }

        public XmlReader Reader
        {
            get
            {
                if (_reader == null)
                    _reader = XmlReader.Create(new StringReader(_xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore });
                return _reader;
            }
        }

        public XmlWriter Writer
        {
            get { throw new NotSupportedException("An XmlStringSource cannot be written."); }
        }

        public void Close()
        {
            _reader?.Dispose();
            _reader = null;
        }
    }
}
