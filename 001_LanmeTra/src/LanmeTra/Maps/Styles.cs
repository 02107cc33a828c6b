/*
 * Computes on-screen sizes for map marks and builds tinted, scaled waypoint symbol bitmaps. Every
 * size multiplies a base pixel constant by a percentage and the user's mark scale factor, and
 * symbol and font sizes also multiply by the display density. GetWpSymbol loads a drawable by name
 * with a fallback, optionally recolours it pixel by pixel, draws it into a size by size square and
 * caches the result under its arguments. Any exception while building a symbol yields null.
 */
using System;
using LanraVia.Maps;
using LanraVia.Geo;
using LanmeTra.Maps;
using System.Collections.Generic;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace LanmeTra.Maps
{
    internal class Styles
    {
        /// <summary>
        /// Base sizes before percentage, scale factor and density are applied.
        /// </summary>
        private const float SYMBOL_SIZE_PIXEL = 26;
        private const float LINE_WIDTH_PIXEL = 4;
        private const float FONT_SIZE_PIXEL = 16f;

        /// <summary>
        /// A percentage of 0 means 100. For example, 50 percent with factor 1 and density 2 gives
        /// 26 * 50 / 100 * 1 * 2 = 26.
        /// </summary>
        static public float SymbolSize(int size_percent)
        {
            if (size_percent == 0) size_percent = 100;
            return SYMBOL_SIZE_PIXEL * size_percent / 100f * App.Settings.MarkScaleFactorF * App.HelperOS.DisplayDensity;
        }
        /// <summary>
        /// Unlike the other two sizes, this is not multiplied by display density; for example, 200
        /// percent with factor 1 gives 8.
        /// </summary>
        static public float LineWidth(int size_percent)
        {
            if (size_percent == 0) size_percent = 100;
            return LINE_WIDTH_PIXEL * size_percent / 100f * App.Settings.MarkScaleFactorF;
        }
        static public float FontSize()
        {
            return FONT_SIZE_PIXEL * App.Settings.MarkScaleFactorF * App.HelperOS.DisplayDensity;
        }


        /// <summary>
        /// Names are lowercased before lookup, and a missing drawable falls back to a fixed symbol.
        /// </summary>
        internal static Bitmap SymbolFromFile(String sym_name)
        {
            Bitmap bitmap = null;

            bitmap = HelperAndroid.BitmapFromDrawable(sym_name.ToLower());

            if (bitmap == null)
                bitmap = HelperAndroid.BitmapFromDrawable("g16a_square");
            return bitmap;
        }

        /// <summary>
        /// Entries are added and never removed in this class, so each distinct argument set keeps
        /// its bitmap.
        /// </summary>
        static Dictionary<string, Bitmap> _imageCache = new Dictionary<string, Bitmap>();

        public static Bitmap GetWpSymbol(String filename, float size, int color_fore = 0, int color_back = 0)
        {
            try
            {
                // The key combines all four arguments, so a given name, size and colour pair is
                // rendered only once.
                String cacheKey = filename + size.ToString() + color_fore.ToString() + color_back.ToString();
                #region Prüfen, ob das Symbol schon im Cache liegt.

                if (_imageCache.ContainsKey(cacheKey))
                    return _imageCache[cacheKey];

                #endregion

                Bitmap originalBitmap = SymbolFromFile(filename);
                if (originalBitmap == null) return null;

                int x_offset = 0;

                var width = (int)size;
                var height = (int)size;

                Bitmap tempBitmap;

                Paint paint = new Paint();
                // With both colours 0 the source bitmap is drawn unchanged.
                if (color_fore == 0 && color_back == 0)
                    tempBitmap = originalBitmap;
                else
                {
                    paint.Color = new Color(color_fore);
                    // The paint's alpha modulates the drawn bitmap, so a foreground colour with
                    // alpha 0 would make the symbol invisible; it is forced opaque.
                    if (paint.Alpha == 0) paint.Alpha = 255;

                    tempBitmap = Bitmap.CreateBitmap(originalBitmap.Width, originalBitmap.Height, Bitmap.Config.Argb8888);

                    Color c_back = new Color(color_back);
                    // Transparent pixels are filled only when the background colour has a non-zero
                    // alpha; otherwise they stay transparent in the new bitmap.
                    bool bg = (c_back.A != 0);
                    for (int y=0; y < tempBitmap.Height; y++)
                        for (int x = 0; x < tempBitmap.Width; x++)
                        {
                            int px = originalBitmap.GetPixel(x, y);
                            Color c = new Color(px);
                            if (c.A != 0)           // alpha chanell
                            {                       // draw symbol
                                // OR only sets bits. For example, opaque black 0xFF000000 with
                                // foreground 0x00FF0000 becomes 0xFFFF0000, so dark pixels take
                                // the tint and already light pixels stay light.
                                tempBitmap.SetPixel(x, y, new Color(px | color_fore));
                            } else if (bg)
                            {
                                tempBitmap.SetPixel(x, y, c_back);
                            }
                        }
                }


                // The size is truncated to whole pixels, and the symbol is stretched into a square
                // regardless of its aspect ratio.
                Bitmap newBitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);

                Canvas canvas = new Canvas(newBitmap);

                canvas.DrawBitmap(
                        tempBitmap,
                        new Rect(0, 0, tempBitmap.Width, tempBitmap.Height),
                        new Rect(x_offset, 0, (int)size + x_offset, (int)size),
                        paint
                    );
                _imageCache.Add(cacheKey, newBitmap);
                return newBitmap;
            } catch (Exception)
            {
            }
            // Reached only after an exception; nothing is cached, so a later call tries again.
            return null;
        }
    }
}
