/*
 * Builds an encrypted map archive in memory. Checks that the reader recovers the map info and tile
 * bytes with the right serial, refuses other serials, and returns null for tiles it cannot serve.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using LanraVia.Db;
using LanraVia.Tiles;
using Xunit;

namespace LanraVia.Tests
{
    public class QmzManagerTests
    {
        const string Serial = "AB12-CD34-EF56";

        /// <summary>
        /// Seed 7 makes every call return the same bytes, so a tile read back can be compared with
        /// a fresh one.
        /// </summary>
        static byte[] Tile()
        {
            var tile = new byte[3000];
            new Random(7).NextBytes(tile);
            return tile;
        }

        // Encrypted .qmz: webtileinfo.xml (Params = checksum of the serial), tiles dir/z/x/y.png.
        static MemoryStream MakeQmz()
        {
            var map = new MapItem { Name = "Alps", MinZoomLevel = 10, MaxZoomLevel = 12, AreaNorth = 47.123456789, AreaSouth = 47.0, AreaWest = 11.0, AreaEast = 11.5, Params = TileSimpleCrypter.CheckSum(Serial) };
            map.Crypted_1 = true;

            var result = new MemoryStream();
            // IsStreamOwner false leaves the memory stream open after the zip is disposed, so its
            // position can be reset and the stream returned.
            using (var zip = new ZipOutputStream(result) { IsStreamOwner = false })
            {
                zip.PutNextEntry(new ZipEntry("webtileinfo.xml"));
                new XmlSerializer(typeof(MapItem)).Serialize(zip, map);
                zip.CloseEntry();

                var tile = new MemoryStream();
                tile.Write(Tile());
                new TileSimpleCrypter(Serial, 1).ScrambleImage(tile);
                zip.PutNextEntry(new ZipEntry("alps/11/1088/709.png"));
                tile.CopyTo(zip);
                zip.CloseEntry();
            }
            result.Position = 0;
            return result;
        }

        [Fact]
        public void ReadsMapInfoAndRestoresTiles()
        {
            using var qmz = new QmzManager(MakeQmz(), null, Serial, null);
            Assert.Equal("Alps", qmz.MapInfo.Name);
            // AreaNorth is written with nine decimals and comes back as 47.12346.
            Assert.Equal(47.12346, qmz.MapInfo.AreaNorth, 10);

            Assert.Equal(Tile(), qmz.GetTile(1088, 709, 11).Result);
            Assert.Null(qmz.GetTile(1088, 710, 11).Result);       // not in the archive
            // 4352/2836 at z 13 is a child of the stored tile (1088 * 4, 709 * 4), but z 13 is
            // past MaxZoomLevel 12.
            Assert.Null(qmz.GetTile(4352, 2836, 13).Result);      // above the zoom range
        }

        [Theory]
        [InlineData("AB12-CD34-EF57")]
        [InlineData("")]
        public void RefusesAWrongKey(string serial)
        {
            Assert.Throws<QmzKeyNoMatchException>(() => new QmzManager(MakeQmz(), null, serial, null));
        }
    }
}
