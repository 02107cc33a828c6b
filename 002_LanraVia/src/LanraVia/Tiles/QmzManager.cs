/*
 * Serves map tiles out of a zip archive. The constructor opens the archive and learns the tile
 * path layout. If no MapItem was supplied, it reads one from the archive's webtileinfo.xml, then
 * sets up decryption when the map is flagged as encrypted. GetTile maps a zoom, x and y to an
 * entry name, reads that entry's bytes and restores them if a decrypter exists. Two cases end as
 * QmzKeyNoMatchException after the archive is closed: a serial whose checksum does not match the
 * map, or a "decryption not supported" error from the zip library.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using LanraVia.Db;
using LanraVia.Localization;

using System.Security;

namespace LanraVia.Tiles
{
    public class QmzManager :IDisposable, ITileLoader
    {
        private ZipFile zip;
        /// <summary>
        /// Static, so tile reads are serialised across every QmzManager instance, not just within
        /// one archive.
        /// </summary>
        static private object _locker = new object();
        private bool _isOpen = false;
        private TileSimpleCrypter _deCrypter = null;
        /// <summary>
        /// Format template for entry names, filled with zoom, x and y; it is set while the archive
        /// is scanned.
        /// </summary>
        private string _tilePath = null;
        private MapItem _map = null;
        private ReportProgress _reportProgress;

        public MapItem MapInfo { get{ return _map;}}
        public ReportProgress ReportProgress  { get{ return _reportProgress;} }

        public QmzManager(Stream qmzstream, MapItem map, string serial, ReportProgress reportprogress)
        {
            try
            {
                _reportProgress = reportprogress;
                zip = new ZipFile(qmzstream);
                _isOpen = (zip != null);
                _map = map;
                ReadQmzInfos();
                CheckCrypt(serial);
            }
            catch (Exception exc)
            {
                // Closes the archive before rethrowing, so a failed construction leaves no open
                // zip behind.
                Dispose();
                throw exc;
            }
        }

        public void Dispose()
        {
            if (zip != null)
                zip.Close();
            _isOpen = false;
        }

        private void CheckCrypt(string serial)
        {
            // The decrypter is created before the check, but a mismatch throws, so construction
            // fails and the constructor closes the archive.
            if (_map.Crypted_1) //Params is checksum of serial
            {
                _deCrypter = new TileSimpleCrypter(serial, 1);
                string sSum = TileSimpleCrypter.CheckSum(serial);
                string sParam = _map.Params;
                if (sSum != sParam)
                    throw new QmzKeyNoMatchException(); //need this for android to refresh
            }
        }

        private void ReadQmzInfos()
        {
            try
            {
                if (_isOpen)
                {
                    int nTiles = 0;
                    // Only what is still unknown is searched for. A MapItem passed to the
                    // constructor is kept, and the XML in the archive is ignored.
                    bool getTilePath = (_tilePath == null);
                    bool getmapinfo = (_map == null);

                    foreach (ZipEntry entry in zip)
                    {
                        nTiles++;
                        if (entry.IsFile)
                        {
                            string sinternalname = entry.Name.ToLower();
                            if (getmapinfo && (sinternalname.EndsWith("webtileinfo.xml")))
                            {
                                Stream stream = zip.GetInputStream(entry);
                                try
                                {
                                    var serializer
                                        = new XmlSerializer(typeof(MapItem));
                                    _map = (MapItem)serializer.Deserialize(stream);
                                }
                                finally
                                {
                                    if (stream != null)
                                        stream.Dispose();
                                }
                                // Area bounds are rounded to five decimals; zero values are left
                                // as they are.
                                if (_map.AreaEast != 0)
                                    _map.AreaEast = Math.Round(_map.AreaEast, 5);
                                if (_map.AreaWest != 0)
                                    _map.AreaWest = Math.Round(_map.AreaWest, 5);
                                if (_map.AreaNorth != 0)
                                    _map.AreaNorth = Math.Round(_map.AreaNorth, 5);
                                if (_map.AreaSouth != 0)
                                    _map.AreaSouth = Math.Round(_map.AreaSouth, 5);
                                getmapinfo = false;
                            }
                            else if (getTilePath)
                            {
                                string ext = null;
                                if (sinternalname.EndsWith(".png"))
                                    ext = ".png";
                                else if (sinternalname.EndsWith(".jpg"))
                                    ext = ".jpg";
                                if (ext != null)
                                {
                                    // The template uses the top-level folder of the first png or
                                    // jpg entry. For example, "tiles/5/17/11.png" gives
                                    // "tiles/{0}/{1}/{2}.png". An entry with no '/' in its name
                                    // makes Substring throw.
                                    int ndir = entry.Name.IndexOf("/");
                                    string sdir = entry.Name.Substring(0, ndir);
                                    _tilePath = sdir + "/{0}/{1}/{2}" + ext;
                                    getTilePath = false;
                                }
                            }
                            if (!getTilePath && !getmapinfo)
                                break; //from foreach loop
                        }
                    } //end foreach
                }
            }
            catch (Exception exc)
            {
                // A zip error whose message mentions unsupported decryption is reported as a key
                // mismatch after the archive is closed. Any other exception is rethrown.
                if (exc.Message.Contains("decryption not supported"))
                {
                    Dispose();
                    throw new QmzKeyNoMatchException();
                }
                else
                    throw exc;
            }
        }

        public async Task<byte[]> GetTile(int x, int y, int zoom)
        {
            try
            {
                // Returns null when the archive is closed, the zoom is outside the map's range, or
                // the entry is missing or empty.
                if (!_isOpen || !IsInside(x, y, zoom))
                    return null;
                byte[] array = null;
                lock (_locker)
                {
                    // With the template "tiles/{0}/{1}/{2}.png", zoom 12, x 2150 and y 1400 give
                    // "tiles/12/2150/1400.png".
                    string strFilename = string.Format(_tilePath, zoom, x, y);
                    ZipEntry tile = zip.GetEntry(strFilename);
                    if (tile != null && tile.Size > 0)
                    {
                        using (Stream stream = zip.GetInputStream(tile))
                        {
                            array = new byte[tile.Size];
                            stream.Read(array, 0, (int)tile.Size);
                        }

                        // Only maps flagged Crypted_1 have a decrypter; their tile bytes go
                        // through RestoreImage before the array is returned.
                        if (_deCrypter != null)
                            _deCrypter.RestoreImage(array);
                    }
                }
                return array;
            }
            catch (Exception exc)
            {
                if (exc.Message.Contains("decryption not supported"))
                {
                    Dispose();
                    throw new QmzKeyNoMatchException();
                }
                else
                    throw exc;
            }
        }

        private bool IsInside(int x, int y, int zoom) //ruls out tiles not on qmz map
        {
            // If both levels are zero, the map gives no zoom range and every zoom is accepted.
            // Only the zoom is tested; x and y play no part.
            if (_map.MaxZoomLevel == 0 && _map.MinZoomLevel == 0)
                return true;
            if (zoom < _map.MinZoomLevel || zoom > _map.MaxZoomLevel)
                return false;
            return true;
        }
    }

    public class QmzKeyNoMatchException : Exception
    {
        /// <summary>
        /// The message comes from localised resources rather than from the base Exception text.
        /// </summary>
        public override string Message
        {
            get
            {
                return AppResources.QmzKeyNoMatch;  //"Qmz Key does not match"
            }
        }

        public override string StackTrace
        {
            get
            {
                // The stack trace is reported as null wherever it is read.
                return null;
            }
        }
    }
}
