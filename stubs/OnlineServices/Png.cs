// Stand-in helper for the online services: a blank placeholder PNG.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace OnlineServices
{
    public static class Png
    {
        /// <summary>A white, opaque PNG of the given size.</summary>
        public static byte[] Blank(int width, int height)
        {
            var raw = new MemoryStream();
            for (int y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width * 3; x++) raw.WriteByte(255);
            }
            var data = new MemoryStream();
            using (var z = new ZLibStream(data, CompressionLevel.Fastest, true))
                raw.WriteTo(z);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8; header[9] = 2;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", data.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            WriteInt(len, 0, data.Length);
            s.Write(len, 0, 4);
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = Crc(typeBytes, 0xffffffff);
            crc = Crc(data, crc) ^ 0xffffffff;
            var c = new byte[4];
            WriteInt(c, 0, (int)crc);
            s.Write(c, 0, 4);
        }

        static uint Crc(byte[] data, uint crc)
        {
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
            }
            return crc;
        }
    }
}
