// Stand-in for OsmSharp 4 OsmSharp.UI.Renderer.Primitives and .Images (what a layer hands out to draw).
using System;
using OsmSharp.UI.Renderer.Images;

namespace OsmSharp.UI.Renderer.Primitives
{
    /// <summary>Something a layer draws.</summary>
    public abstract class Primitive2D
    {
    }

    /// <summary>An image stretched over a scene rectangle (a map tile).</summary>
    public class Image2D : Primitive2D, IDisposable
    {
        public Image2D(double left, double top, double bottom, double right, INativeImage nativeImage)
        {
            Left = left; Top = top; Bottom = bottom; Right = right;
            NativeImage = nativeImage;
        }

        public double Left { get; private set; }
        public double Top { get; private set; }
        public double Bottom { get; private set; }
        public double Right { get; private set; }
        public INativeImage NativeImage { get; private set; }

        public void Dispose()
        {
            NativeImage?.Dispose();
            NativeImage = null;
        }
    }
}

namespace OsmSharp.UI.Renderer.Images
{
    /// <summary>Image data ready to draw.</summary>
    public interface INativeImage : IDisposable
    {
    }

    /// <summary>Turns encoded image bytes into native images.</summary>
    public abstract class NativeImageCacheBase
    {
        public abstract INativeImage Obtain(byte[] data);
    }

    public static class NativeImageCacheFactory
    {
        public static NativeImageCacheBase Create()
        {
            return new ByteImageCache();
        }

        private class ByteImageCache : NativeImageCacheBase
        {
            public override INativeImage Obtain(byte[] data)
            {
                return new ByteImage { Data = data };
            }
        }

        private class ByteImage : INativeImage
        {
            public byte[] Data;

            public void Dispose()
            {
                Data = null;
            }
        }
    }
}
