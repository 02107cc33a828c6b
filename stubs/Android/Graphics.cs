// Stand-in for Android (Mono.Android): Android.Graphics - colors, bitmaps held as ARGB pixels
// (PNG read and written for real), a canvas that draws lines, paths and bitmaps, drawables.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Android.StandIn;

namespace Android.Graphics
{
    /// <summary>
    /// Imitates Android.Graphics in memory. A Bitmap keeps one ARGB int per pixel. BitmapFactory
    /// turns PNG bytes into such bitmaps through the internal Png reader, and reads only the size
    /// of JPEG bytes. Compress writes bitmaps back out with the Png writer. A Canvas draws into the
    /// bitmap it was built with by blending each new pixel over the one below, after applying the
    /// paint's PorterDuffColorFilter if it has one. Paint, Rect and RectF hold the values that the
    /// canvas reads.
    /// </summary>
    public struct Color
    {
        uint _argb;
        public Color(int argb) { _argb = (uint)argb; }
        public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255) { }
        public Color(byte r, byte g, byte b, byte a) { _argb = ((uint)a << 24) | ((uint)r << 16) | ((uint)g << 8) | b; }
        public Color(int r, int g, int b) : this((byte)r, (byte)g, (byte)b, (byte)255) { }
        public Color(int r, int g, int b, int a) : this((byte)r, (byte)g, (byte)b, (byte)a) { }

        public byte A { get => (byte)(_argb >> 24); set => _argb = (_argb & 0x00FFFFFF) | ((uint)value << 24); }
        public byte R { get => (byte)(_argb >> 16); set => _argb = (_argb & 0xFF00FFFF) | ((uint)value << 16); }
        public byte G { get => (byte)(_argb >> 8); set => _argb = (_argb & 0xFFFF00FF) | ((uint)value << 8); }
        public byte B { get => (byte)_argb; set => _argb = (_argb & 0xFFFFFF00) | value; }
        public int ToArgb() => (int)_argb;

        public static implicit operator int(Color c) => (int)c._argb;
        public static bool operator ==(Color a, Color b) => a._argb == b._argb;
        public static bool operator !=(Color a, Color b) => a._argb != b._argb;
        public override bool Equals(object obj) => obj is Color c && c._argb == _argb;
        public override int GetHashCode() => (int)_argb;
        public override string ToString() => "#" + _argb.ToString("X8");



        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Green => new Color(unchecked((int)0xFF008000));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        public static Color Yellow => new Color(unchecked((int)0xFFFFFF00));
        public static Color Orange => new Color(unchecked((int)0xFFFFA500));
        public static Color Gray => new Color(unchecked((int)0xFF808080));
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object
    {
        public static Typeface Default { get; } = new Typeface();
        /// <summary>
        /// Family and style are ignored and a plain new typeface comes back; Android returns the
        /// family in the asked style.
        /// </summary>
        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface();
    }

    public class Point : Java.Lang.Object
    {
        public int X;
        public int Y;
        public Point() { }
        public Point(int x, int y) { X = x; Y = y; }
    }

    public class PointF : Java.Lang.Object
    {
        public float X;
        public float Y;
        public PointF() { }
        public PointF(float x, float y) { X = x; Y = y; }
    }

    public sealed class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;
        public Rect() { }
        public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
    }

    public class RectF : Java.Lang.Object
    {
        public float Left, Top, Right, Bottom;
        public RectF() { }
        public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public float Width() => Right - Left;
        public float Height() => Bottom - Top;
    }

    public class Path : Java.Lang.Object
    {
        internal readonly List<List<(float x, float y)>> Contours = new List<List<(float, float)>>();
        public void MoveTo(float x, float y) => Contours.Add(new List<(float, float)> { (x, y) });
        public void Reset() => Contours.Clear();
        public bool IsEmpty => Contours.Count == 0;
    }

    public class Paint : Java.Lang.Object
    {
        public Paint() { }
        /// <summary>
        /// The flags are dropped, so AntiAlias stays false; on Android, Paint(PaintFlags.AntiAlias)
        /// starts with anti-aliasing on.
        /// </summary>
        public Paint(PaintFlags flags) { }
        public Color Color { get; set; } = Color.Black;
        public float StrokeWidth { get; set; }
        public float TextSize { get; set; } = 12;
        public bool AntiAlias { get; set; }
        public int Alpha { get => Color.A; set { var c = Color; c.A = (byte)value; Color = c; } }
        internal Style PaintStyle = Style.Fill;
        public ColorFilter ColorFilter { get; private set; }
        public ColorFilter SetColorFilter(ColorFilter filter) { ColorFilter = filter; return filter; }
        /// <summary>
        /// The typeface is not kept; Android's Paint stores it for measuring and drawing text.
        /// </summary>
        public void SetTypeface(Typeface tf) { }

        public sealed class Style : Java.Lang.Object
        {
            readonly string _n; Style(string n) { _n = n; }
            public static Style Fill { get; } = new Style("FILL");
            public static Style Stroke { get; } = new Style("STROKE");
            public override string ToString() => _n;
        }

        public sealed class Align : Java.Lang.Object
        {
            readonly string _n; Align(string n) { _n = n; }
            public static Align Left { get; } = new Align("LEFT");
            public static Align Center { get; } = new Align("CENTER");
            public static Align Right { get; } = new Align("RIGHT");
            public override string ToString() => _n;
        }
    }

    [Flags] public enum PaintFlags { AntiAlias = 1 }

    public sealed class Bitmap : Java.Lang.Object
    {
        readonly int[] _pixels;

        Bitmap(int width, int height, Config config)
        {
            Width = width; Height = height; BitmapConfig = config;
            // A zero or negative size gives an empty bitmap here; Android's CreateBitmap throws
            // for a width or height of zero or less.
            _pixels = new int[Math.Max(0, width) * Math.Max(0, height)];
        }

        public int Width { get; }
        public int Height { get; }
        public Config BitmapConfig { get; }
        public bool IsMutable { get; internal set; } = true;
        public bool IsRecycled { get; private set; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height, config);

        /// <summary>
        /// Always a new, mutable copy; Android returns an immutable bitmap, which may be the source
        /// itself.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source) => CreateScaledBitmap(source, source.Width, source.Height, false);

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var b = new Bitmap(dstWidth, dstHeight, src.BitmapConfig);
            // Nearest-pixel sampling whatever filter says, where Android smooths when filter is
            // true: scaling a width of 4 to 2, destination x 1 reads source x 1*4/2 = 2.
            for (int y = 0; y < dstHeight; y++)
                for (int x = 0; x < dstWidth; x++)
                    b._pixels[y * dstWidth + x] = src._pixels[(y * src.Height / dstHeight) * src.Width + (x * src.Width / dstWidth)];
            return b;
        }

        /// <summary>
        /// The config is ignored and the copy keeps the source's; Android converts to the asked
        /// config.
        /// </summary>
        public Bitmap Copy(Config config, bool isMutable) { var b = CreateScaledBitmap(this, Width, Height, false); b.IsMutable = isMutable; return b; }

        /// <summary>
        /// No bounds check: an x past the row end reads the next row, e.g. x = Width at y = 0 gives
        /// pixel (0, 1); Android throws IllegalArgumentException for any point outside the bitmap.
        /// </summary>
        public int GetPixel(int x, int y) => _pixels[y * Width + x];
        /// <summary>
        /// This works on immutable bitmaps too, as does EraseColor, where Android throws
        /// IllegalStateException.
        /// </summary>
        public void SetPixel(int x, int y, Color color) => _pixels[y * Width + x] = color.ToArgb();
        public void EraseColor(int color) => Array.Fill(_pixels, color);
        /// <summary>
        /// Only sets the flag: the pixels stay readable and drawable, where Android throws when a
        /// recycled bitmap is used.
        /// </summary>
        public void Recycle() => IsRecycled = true;

        internal void Blend(int x, int y, int argb)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height) return;
            uint a = (uint)argb >> 24;
            if (a == 255) { _pixels[y * Width + x] = argb; return; }
            if (a == 0) return;
            uint d = (uint)_pixels[y * Width + x];
            uint da = d >> 24;
            uint oa = a + da * (255 - a) / 255;
            uint Mix(int shift) { uint s = ((uint)argb >> shift) & 0xff, t = (d >> shift) & 0xff; return oa == 0 ? 0 : (s * a + t * da * (255 - a) / 255) / oa; }
            _pixels[y * Width + x] = (int)((oa << 24) | (Mix(16) << 16) | (Mix(8) << 8) | Mix(0));
        }

        /// <summary>Writes the bitmap. PNG is real; JPEG is written as PNG data (no JPEG codec here).</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var bytes = Png.Encode(Width, Height, _pixels);
            stream.Write(bytes, 0, bytes.Length);
            return true;
        }

        internal static Bitmap FromPixels(int w, int h, int[] pixels)
        {
            var b = new Bitmap(w, h, Config.Argb8888);
            Array.Copy(pixels, b._pixels, pixels.Length);
            b.IsMutable = false;
            return b;
        }

        /// <summary>The camera's photo: a blank placeholder image written where it was asked to.</summary>
        internal static void WritePlaceholderPhoto(string path)
        {
            if (string.IsNullOrEmpty(path)) return;
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
            var b = new Bitmap(640, 480, Config.Argb8888);
            b.EraseColor(unchecked((int)0xFFFFFFFF));
            using var f = File.Create(path);
            b.Compress(CompressFormat.Jpeg, 90, f);
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            readonly string _n; CompressFormat(string n) { _n = n; }
            public static CompressFormat Png { get; } = new CompressFormat("PNG");
            public static CompressFormat Jpeg { get; } = new CompressFormat("JPEG");
            public override string ToString() => _n;
        }

        public sealed class Config : Java.Lang.Object
        {
            readonly string _n; Config(string n) { _n = n; }
            public static Config Argb8888 { get; } = new Config("ARGB_8888");
            public override string ToString() => _n;
        }
    }

    public class BitmapFactory : Java.Lang.Object
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds;
            public bool InMutable;
            public int OutWidth;
            public int OutHeight;
            public string OutMimeType;
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            if (data == null || length <= 0) return null;
            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            return Decode(bytes, opts);
        }

        public static Bitmap DecodeStream(Stream stream) => DecodeStream(stream, null, null);
        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            return Decode(ms.ToArray(), opts);
        }

        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);
        public static Bitmap DecodeFile(string pathName, Options opts)
            => File.Exists(pathName) ? Decode(File.ReadAllBytes(pathName), opts) : null;

        /// <summary>A drawable of the app's Resources (its file if it decodes, else a blank placeholder).</summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => DecodeResource(res, id, null);
        /// <summary>
        /// No density scaling is done, where Android scales a drawable from its density folder to
        /// the screen's; Android also returns null where this falls back to the placeholder.
        /// </summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id, Options opts)
        {
            var name = Device.Resources.NameOf("drawable", id) ?? Device.Resources.NameOf("mipmap", id);
            if (name == null) return null;
            var file = Device.FindResourceFile("drawable", name, ".png", ".jpg", ".gif") ?? Device.FindResourceFile("mipmap", name, ".png");
            var b = file != null ? Decode(File.ReadAllBytes(file), opts) : null;
            if (b == null && (opts == null || !opts.InJustDecodeBounds)) b = Bitmap.CreateBitmap(48, 48, Bitmap.Config.Argb8888);
            return b;
        }

        static Bitmap Decode(byte[] bytes, Options opts)
        {
            int w, h; string mime;
            int[] pixels = null;
            // Only PNG and JPEG are recognised: GIF, BMP or WebP data gives null although Android
            // decodes them, so a .gif resource still ends as DecodeResource's placeholder.
            if (Png.IsPng(bytes))
            {
                mime = "image/png";
                if (!Png.ReadSize(bytes, out w, out h)) return null;
                if (opts == null || !opts.InJustDecodeBounds) { pixels = Png.Decode(bytes, out w, out h); if (pixels == null) return null; }
            }
            else if (bytes.Length > 3 && bytes[0] == 0xFF && bytes[1] == 0xD8)
            {
                // JPEG: size is read from the frame header; the picture itself stays blank (no JPEG codec here)
                mime = "image/jpeg";
                if (!JpegSize(bytes, out w, out h)) return null;
                pixels = new int[w * h];
                Array.Fill(pixels, unchecked((int)0xFFFFFFFF));
            }
            else return null;
            if (opts != null)
            {
                opts.OutWidth = w; opts.OutHeight = h; opts.OutMimeType = mime;
                if (opts.InJustDecodeBounds) return null;
            }
            var b = Bitmap.FromPixels(w, h, pixels);
            if (opts != null && opts.InMutable) b.IsMutable = true;
            return b;
        }

        static bool JpegSize(byte[] b, out int w, out int h)
        {
            w = h = 0;
            int i = 2;
            while (i + 9 < b.Length)
            {
                if (b[i] != 0xFF) return false;
                int marker = b[i + 1];
                int len = (b[i + 2] << 8) | b[i + 3];
                if (marker >= 0xC0 && marker <= 0xC3)
                {
                    h = (b[i + 5] << 8) | b[i + 6];
                    w = (b[i + 7] << 8) | b[i + 8];
                    return w > 0 && h > 0;
                }
                i += 2 + len;
            }
            return false;
        }
    }

    /// <summary>PNG reading (8-bit, non-interlaced) and writing.</summary>
    internal static class Png
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static readonly uint[] CrcTable = MakeCrcTable();

        static uint[] MakeCrcTable()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[n] = c;
            }
            return t;
        }

        static uint Crc(byte[] type, byte[] data)
        {
            uint c = 0xFFFFFFFF;
            foreach (var b in type) c = CrcTable[(c ^ b) & 0xff] ^ (c >> 8);
            foreach (var b in data) c = CrcTable[(c ^ b) & 0xff] ^ (c >> 8);
            return c ^ 0xFFFFFFFF;
        }

        public static bool IsPng(byte[] b)
        {
            if (b.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (b[i] != Signature[i]) return false;
            return true;
        }

        static int BE(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];

        public static bool ReadSize(byte[] b, out int w, out int h)
        {
            w = h = 0;
            if (b.Length < 24) return false;
            w = BE(b, 16); h = BE(b, 20);
            return w > 0 && h > 0;
        }

        public static byte[] Encode(int w, int h, int[] argb)
        {
            var raw = new byte[h * (1 + w * 4)];
            int p = 0;
            for (int y = 0; y < h; y++)
            {
                raw[p++] = 0;
                for (int x = 0; x < w; x++)
                {
                    int c = argb[y * w + x];
                    raw[p++] = (byte)(c >> 16); raw[p++] = (byte)(c >> 8); raw[p++] = (byte)c; raw[p++] = (byte)(c >> 24);
                }
            }
            byte[] idat;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Fastest, true)) z.Write(raw, 0, raw.Length);
                idat = ms.ToArray();
            }
            using var o = new MemoryStream();
            o.Write(Signature, 0, 8);
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, w); WriteBE(ihdr, 4, h);
            ihdr[8] = 8; ihdr[9] = 6; ihdr[10] = 0; ihdr[11] = 0; ihdr[12] = 0;
            Chunk(o, "IHDR", ihdr);
            Chunk(o, "IDAT", idat);
            Chunk(o, "IEND", Array.Empty<byte>());
            return o.ToArray();
        }

        static void WriteBE(byte[] b, int i, int v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }

        static void Chunk(Stream o, string type, byte[] data)
        {
            var len = new byte[4]; WriteBE(len, 0, data.Length);
            var t = System.Text.Encoding.ASCII.GetBytes(type);
            o.Write(len, 0, 4); o.Write(t, 0, 4); o.Write(data, 0, data.Length);
            var crc = new byte[4]; WriteBE(crc, 0, (int)Crc(t, data));
            o.Write(crc, 0, 4);
        }

        public static int[] Decode(byte[] b, out int w, out int h)
        {
            w = h = 0;
            int bitDepth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, trns = null;
            var idat = new MemoryStream();
            int i = 8;
            while (i + 8 <= b.Length)
            {
                int len = BE(b, i);
                string type = System.Text.Encoding.ASCII.GetString(b, i + 4, 4);
                int d = i + 8;
                if (d + len > b.Length) return null;
                switch (type)
                {
                    case "IHDR": w = BE(b, d); h = BE(b, d + 4); bitDepth = b[d + 8]; colorType = b[d + 9]; interlace = b[d + 12]; break;
                    case "PLTE": palette = new byte[len]; Array.Copy(b, d, palette, 0, len); break;
                    case "tRNS": trns = new byte[len]; Array.Copy(b, d, trns, 0, len); break;
                    case "IDAT": idat.Write(b, d, len); break;
                }
                if (type == "IEND") break;
                i = d + len + 4;
            }
            // Interlaced images and 16-bit colour images give null here; Android's BitmapFactory
            // decodes both.
            if (w <= 0 || h <= 0 || interlace != 0) return null;
            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0) return null;
            if (bitDepth != 8 && !(colorType == 3 || colorType == 0) ) return null;
            int bitsPerPixel = channels * bitDepth;
            int stride = (w * bitsPerPixel + 7) / 8;
            int bpp = Math.Max(1, bitsPerPixel / 8);
            byte[] raw;
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
            using (var ms = new MemoryStream()) { z.CopyTo(ms); raw = ms.ToArray(); }
            if (raw.Length < h * (stride + 1)) return null;
            var cur = new byte[stride];
            var prev = new byte[stride];
            var result = new int[w * h];
            for (int y = 0; y < h; y++)
            {
                int filter = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);
                for (int x = 0; x < stride; x++)
                {
                    int a = x >= bpp ? cur[x - bpp] : 0, up = prev[x], c = x >= bpp ? prev[x - bpp] : 0;
                    switch (filter)
                    {
                        case 1: cur[x] = (byte)(cur[x] + a); break;
                        case 2: cur[x] = (byte)(cur[x] + up); break;
                        case 3: cur[x] = (byte)(cur[x] + ((a + up) >> 1)); break;
                        case 4:
                            int pp = a + up - c, pa = Math.Abs(pp - a), pb = Math.Abs(pp - up), pc = Math.Abs(pp - c);
                            cur[x] = (byte)(cur[x] + (pa <= pb && pa <= pc ? a : pb <= pc ? up : c));
                            break;
                    }
                }
                for (int x = 0; x < w; x++)
                {
                    int r, g, bl, al = 255;
                    switch (colorType)
                    {
                        case 0:
                        {
                            int v = Sample(cur, x, bitDepth);
                            v = bitDepth == 8 ? v : v * 255 / ((1 << bitDepth) - 1);
                            r = g = bl = v; break;
                        }
                        case 2: r = cur[x * 3]; g = cur[x * 3 + 1]; bl = cur[x * 3 + 2]; break;
                        case 3:
                        {
                            int idx = Sample(cur, x, bitDepth);
                            if (palette == null || idx * 3 + 2 >= palette.Length) return null;
                            r = palette[idx * 3]; g = palette[idx * 3 + 1]; bl = palette[idx * 3 + 2];
                            if (trns != null && idx < trns.Length) al = trns[idx];
                            break;
                        }
                        case 4: r = g = bl = cur[x * 2]; al = cur[x * 2 + 1]; break;
                        default: r = cur[x * 4]; g = cur[x * 4 + 1]; bl = cur[x * 4 + 2]; al = cur[x * 4 + 3]; break;
                    }
                    result[y * w + x] = (al << 24) | (r << 16) | (g << 8) | bl;
                }
                var t = prev; prev = cur; cur = t;
            }
            return result;
        }

        static int Sample(byte[] row, int x, int depth)
        {
            if (depth == 8) return row[x];
            int bit = x * depth;
            return (row[bit / 8] >> (8 - depth - bit % 8)) & ((1 << depth) - 1);
        }
    }

    public abstract class ColorFilter : Java.Lang.Object { }

    public class PorterDuffColorFilter : ColorFilter
    {
        readonly int _color;
        readonly PorterDuff.Mode _mode;
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode) { _color = color.ToArgb(); _mode = mode; }

        /// <summary>The filter's colour (source) composed with a bitmap pixel (destination).</summary>
        internal int Apply(int dst)
        {
            int sa = (_color >> 24) & 0xff, da = (dst >> 24) & 0xff;
            int C(int sh) => (_color >> sh) & 0xff;
            int D(int sh) => (dst >> sh) & 0xff;
            int a, r, g, b;
            if (_mode == PorterDuff.Mode.SrcIn) { a = sa * da / 255; r = C(16); g = C(8); b = C(0); }
            else if (_mode == PorterDuff.Mode.Multiply) { a = sa * da / 255; r = C(16) * D(16) / 255; g = C(8) * D(8) / 255; b = C(0) * D(0) / 255; }
            else if (_mode == PorterDuff.Mode.Src) { a = sa; r = C(16); g = C(8); b = C(0); }
            else
            {
                // SrcAtop: keeps the pixel's alpha, lays the colour over it
                a = da;
                int Mix(int sh) => (C(sh) * sa + D(sh) * (255 - sa)) / 255;
                r = Mix(16); g = Mix(8); b = Mix(0);
            }
            return (a << 24) | (r << 16) | (g << 8) | b;
        }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            readonly string _n; Mode(string n) { _n = n; }
            public static Mode Src { get; } = new Mode("SRC");
            public static Mode SrcIn { get; } = new Mode("SRC_IN");
            public static Mode SrcAtop { get; } = new Mode("SRC_ATOP");
            public static Mode Multiply { get; } = new Mode("MULTIPLY");
            public override string ToString() => _n;
        }
    }

    public class Canvas : Java.Lang.Object
    {
        readonly Bitmap _bitmap;
        public Canvas() { }
        public Canvas(Bitmap bitmap) { _bitmap = bitmap; }

        public int Width => _bitmap?.Width ?? 0;
        public int Height => _bitmap?.Height ?? 0;

        public virtual void DrawColor(Color color)
        {
            if (_bitmap == null) return;
            for (int y = 0; y < _bitmap.Height; y++) for (int x = 0; x < _bitmap.Width; x++) _bitmap.Blend(x, y, color.ToArgb());
        }

        public virtual void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
            => DrawBitmap(bitmap, new Rect(0, 0, bitmap.Width, bitmap.Height), new RectF(left, top, left + bitmap.Width, top + bitmap.Height), paint);

        public virtual void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
            => DrawBitmap(bitmap, src, new RectF(dst.Left, dst.Top, dst.Right, dst.Bottom), paint);

        public virtual void DrawBitmap(Bitmap bitmap, Rect src, RectF dst, Paint paint)
        {
            if (_bitmap == null || bitmap == null) return;
            src ??= new Rect(0, 0, bitmap.Width, bitmap.Height);
            int x0 = (int)Math.Round(dst.Left), y0 = (int)Math.Round(dst.Top), x1 = (int)Math.Round(dst.Right), y1 = (int)Math.Round(dst.Bottom);
            int dw = Math.Max(1, x1 - x0), dh = Math.Max(1, y1 - y0);
            for (int y = Math.Max(0, y0); y < Math.Min(_bitmap.Height, y1); y++)
                for (int x = Math.Max(0, x0); x < Math.Min(_bitmap.Width, x1); x++)
                {
                    int sx = src.Left + (x - x0) * src.Width() / dw, sy = src.Top + (y - y0) * src.Height() / dh;
                    if (sx < 0 || sy < 0 || sx >= bitmap.Width || sy >= bitmap.Height) continue;
                    int px = bitmap.GetPixel(sx, sy);
                    // Only the paint's PorterDuffColorFilter is applied; the paint's alpha, which
                    // Android multiplies into the drawn bitmap, is ignored.
                    if (paint?.ColorFilter is PorterDuffColorFilter f) px = f.Apply(px);
                    _bitmap.Blend(x, y, px);
                }
        }

        public virtual void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
            if (_bitmap == null) return;
            int argb = paint.Color.ToArgb();
            // A square of side 2r+1 is stamped at each step, so stroke width 4 gives r = 2, a
            // 5-pixel line reaching 2 pixels past each end; Android strokes 4 pixels with flat
            // ends by default.
            int r = Math.Max(0, (int)(paint.StrokeWidth / 2));
            float dx = stopX - startX, dy = stopY - startY;
            int steps = (int)Math.Max(1, Math.Max(Math.Abs(dx), Math.Abs(dy)));
            for (int i = 0; i <= steps; i++)
            {
                int cx = (int)Math.Round(startX + dx * i / steps), cy = (int)Math.Round(startY + dy * i / steps);
                for (int oy = -r; oy <= r; oy++) for (int ox = -r; ox <= r; ox++) _bitmap.Blend(cx + ox, cy + oy, argb);
            }
        }



        public virtual void DrawRect(float left, float top, float right, float bottom, Paint paint)
        {
            if (_bitmap == null) return;
            if (paint.PaintStyle == Paint.Style.Stroke)
            {
                DrawLine(left, top, right, top, paint); DrawLine(right, top, right, bottom, paint);
                DrawLine(right, bottom, left, bottom, paint); DrawLine(left, bottom, left, top, paint);
                return;
            }
            for (int y = (int)top; y < (int)bottom; y++) for (int x = (int)left; x < (int)right; x++) _bitmap.Blend(x, y, paint.Color.ToArgb());
        }

        public virtual void DrawRect(RectF rect, Paint paint) => DrawRect(rect.Left, rect.Top, rect.Right, rect.Bottom, paint);

        /// <summary>Text is not rasterised (no fonts here); the call is accepted.</summary>

        public int Save() => 0;
        /// <summary>
        /// Rotate, Translate and Scale do nothing, so later draws land untransformed; on Android
        /// they change the matrix used by every following draw.
        /// </summary>
        public void Rotate(float degrees) { }
        public void Rotate(float degrees, float px, float py) { }
        public void Translate(float dx, float dy) { }
        public void Scale(float sx, float sy) { }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public virtual int IntrinsicWidth => -1;
        public virtual int IntrinsicHeight => -1;
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
        public override int IntrinsicWidth => Bitmap?.Width ?? -1;
        public override int IntrinsicHeight => Bitmap?.Height ?? -1;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; }
    }
}
