/*
 * Lets the user draw freehand on a bitmap shown in an ImageView, or replace it with a camera
 * photo, and stores the compressed image bytes in the waypoint's Sketch. OnResume loads the stored
 * bytes through Mark2Form. Touches draw line segments onto a canvas that is created on the first
 * touch. OnPause writes the image back through Form2Mark and then releases the bitmap. Three flags
 * carry state between these steps: dirty means there are unsaved strokes, cleared means the sketch
 * should be removed, and nomark2form tells the next load not to overwrite a photo that was just
 * taken.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Locations;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using CtlSwipeView;
using OsmSharp.Tools.Math.Geo;
using OsmSharp.UI.Map;
using LanraVia;
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Live.Azure;
using LanraVia.Localization;
using System;
using System.Diagnostics;

namespace LanmeTra
{
    class InfoSketchFragment : FragmentPvi, View.IOnTouchListener
    {
        private IMark thismark;
        private IMarkStyle style;
        /// <summary>
        /// Format used when compressing back into the mark. It is PNG for drawings started on a
        /// blank bitmap, JPEG after a camera photo, and for a stored sketch the format its bytes
        /// were in, so resaving keeps that format.
        /// </summary>
        Bitmap.CompressFormat bmpformat = Bitmap.CompressFormat.Png;

        private Bitmap bitmap;
        /// <summary>
        /// Form2Mark writes bytes only while this is set; a stroke or a camera photo sets it and a
        /// successful store resets it.
        /// </summary>
        private bool dirty;
        /// <summary>
        /// Set by a confirmed clear so that Form2Mark stores null instead of bytes; any later
        /// stroke resets it.
        /// </summary>
        private bool cleared;
        /// <summary>
        /// Set after a camera result so the next Mark2Form skips loading the stored sketch and
        /// keeps the photo.
        /// </summary>
        private bool nomark2form;
        private ImageView imageView;
        private Canvas canvas;
        private Paint paint;
        private ImageButton btnColor;

        Android.Graphics.Color col_draw = Android.Graphics.Color.Black;

        static readonly int InvalidPointerId = -1;
        /// <summary>
        /// Id of the pointer whose movement draws strokes; it is reset to -1 when the gesture ends.
        /// </summary>
        private int _activePointerId = InvalidPointerId;
        private float _lastTouchX;
        private float _lastTouchY;

        public InfoSketchFragment()
        {
            this.Name = "Sketch";
            this.LayoutId = Resource.Layout.FragmentInfoSketch;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // The hosting activity must be a PivotControl whose _thismarkex was set before this
            // fragment is created.
            this.thismark = ((PivotControl)this.Activity)._thismarkex.Mark;
            this.style = (IMarkStyle)thismark;

            imageView = this.View.FindViewById<ImageView>(Resource.Id.imageView1);
            imageView.SetOnTouchListener(this);

            var bu_clear = this.View.FindViewById<ImageButton>(Resource.Id.button1);
            bu_clear.Click += (s, ev) =>
            {
                // Asks only when there is a bitmap. Confirming disposes it and sets cleared, so
                // the next save removes the stored sketch.
                if (bitmap != null)
                    HelperAndroid.MessageBoxIfYes("Clear sketch?", this.Activity, (s1, ev1) =>
                    {
                        this.ClearBitmap();
                        imageView.Invalidate();
                        cleared = true;
                    });

            };

            //if there is no 'action available' response, it's better to disable the Take A Picture buttons
            if (HelperCamera.IsThereAnAppToTakePictures(this.Activity))
            {
                var c_btnTakePicture = this.View.FindViewById<ImageButton>(Resource.Id.button2);
                c_btnTakePicture.Enabled = true;
                c_btnTakePicture.Click += (s, ev) => HelperCamera.TakeAPicture(this, thismark.Name);
            }

            btnColor = this.View.FindViewById<ImageButton>(Resource.Id.button3);

            // Shows the picked colour on the button as a 40-pixel symbol built from the asset
            // image, saves it in the settings and makes it the colour of the following strokes.
            Action<int> picked_action = col =>
            {
                var dim = 40;
                var bmp0 = HelperAndroid.BitmapFromAssetFile("images/colortest.png");

                var bmpout = HelperAndroid.GetWpSymbol(bmp0, dim, col, 0);
                btnColor.SetImageBitmap(bmpout);

                App.Settings.SketchColor = col;
                col_draw = new Android.Graphics.Color(col);
            };

            var bu_color = this.View.FindViewById<ImageButton>(Resource.Id.button3);
            bu_color.Click += (s, ev) =>
            {
                new DialogColorPicker(AppResources.ColorPickerTitle, this.Activity, picked_action);
            };
            //display recent color
            picked_action(App.Settings.SketchColor);
        }


        public bool OnTouch(View v, MotionEvent ev)
        {
            // Masking removes the pointer-index bits, so a PointerUp from any finger lands in the
            // same case.
            var action = ev.Action & MotionEventActions.Mask;
            int pointerIndex;
            float x;
            float y;
            switch (action)
            {
                case MotionEventActions.Down:
                    // Stops parent views from taking over the rest of the gesture, so a stroke is
                    // not treated as a scroll or a swipe.
                    imageView.Parent.RequestDisallowInterceptTouchEvent(true);
                    // The bitmap is created on the first touch, when the ImageView has been laid
                    // out and has a real size. A sketch that was already loaded is drawn on
                    // further.
                    CreateBitmap();
                    this._activePointerId = ev.GetPointerId(0);
                    HelperAndroid.ToBitmapCoords(imageView, bitmap, ev.GetX(_activePointerId), ev.GetY(_activePointerId), out _lastTouchX, out _lastTouchY);
                    break;

                case MotionEventActions.Move:
                    pointerIndex = ev.FindPointerIndex(this._activePointerId);
                    // Touch positions are converted to bitmap coordinates. Each Move draws a
                    // segment from the previous point to the current one, for example from (10,10)
                    // to (14,12), and that end point becomes the start of the next segment.
                    HelperAndroid.ToBitmapCoords(imageView, bitmap, ev.GetX(pointerIndex), ev.GetY(pointerIndex), out x, out y);
                    paint.Color = col_draw;
                    paint.StrokeWidth = 10;
                    canvas.DrawLine(x, y, _lastTouchX, _lastTouchY, paint);
                    imageView.Invalidate();

                    _lastTouchX = x;
                    _lastTouchY = y;
                    cleared = false;
                    dirty = true;
                    break;

                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    _activePointerId = InvalidPointerId;
                    break;

                // The pointer index is taken from the action bits. If the drawing finger is
                // lifted, the other finger at index 1 or 0 takes over, so a stroke continues
                // without a jump.
                case MotionEventActions.PointerUp:
                    var pointerIndex2 = ((int)ev.Action & (int)MotionEventActions.PointerIndexMask) >> (int)MotionEventActions.PointerIndexShift;
                    var pointerId = ev.GetPointerId(pointerIndex2);

                    if (pointerId == _activePointerId)
                    {
                        var newPointerIndex = pointerIndex2 == 0 ? 1 : 0;
                        _lastTouchX = ev.GetX(newPointerIndex);
                        _lastTouchY = ev.GetY(newPointerIndex);
                        _activePointerId = ev.GetPointerId(newPointerIndex);
                    }
                    break;
            }

            // Every event is consumed, so this view keeps receiving Move and Up events for the
            // whole gesture.
            return true;
        }

        public override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // REQUEST_CODE_PICTURE is the camera request; other results and cancelled captures are
            // ignored.
            if ((requestCode == HelperCamera.REQUEST_CODE_PICTURE) && resultCode == Result.Ok)
            {
                // The old bitmap and canvas are released first. With the canvas null, the next
                // touch wraps the photo in a new canvas.
                ClearBitmap();
                //decode to a fixed size

                bitmap = HelperCamera.ProcessPicture(imageView.Width, imageView.Height, true);
                bmpformat = Bitmap.CompressFormat.Jpeg;

                imageView.SetImageBitmap(bitmap);
                dirty = true;
                nomark2form = true;
            }
        }

        /// <summary>
        /// Disposes the canvas before the bitmap it draws on, and detaches the bitmap from the view
        /// so nothing shows the disposed image.
        /// </summary>
        private void ClearBitmap()
        {
            if (canvas != null)
            {
                canvas.Dispose();
                canvas = null;
            }
            if (bitmap != null)
            {
                bitmap.Dispose();
                bitmap = null;
            }
            imageView.SetImageBitmap(null);
        }

        private void CreateBitmap()
        {
            if (bitmap == null)
            {
                // The format is reset to PNG only for a new blank bitmap; a loaded or photographed
                // bitmap keeps its own format.
                bmpformat = Bitmap.CompressFormat.Png;
                var w = imageView.Width;
                var h = imageView.Height;
                bitmap = Bitmap.CreateBitmap(w, h, Bitmap.Config.Argb8888);
                imageView.SetImageBitmap(bitmap);
            }
            if (canvas == null)
            {
                // A new canvas and paint are made whenever the canvas is null, as after
                // ClearBitmap or after loading a sketch.
                canvas = new Canvas(bitmap);
                paint = new Paint();
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            Mark2Form();
        }

        public override void OnPause()
        {
            base.OnPause();
            Save();
            // The bitmap is released after saving to free its memory; OnResume decodes it again
            // from the mark.
            ClearBitmap();
        }

        public override void Save()
        {
            base.Save();
            Form2Mark();
        }

        private void Mark2Form()
        {
            if (nomark2form)
            {
                nomark2form = false; return;
            }
            var sketchbytes = ((Waypoint)thismark).Sketch;
            if (sketchbytes != null)
            {
                // The first decode reads only the header, which yields the MIME type without
                // allocating pixels.
                var opt = new BitmapFactory.Options { InJustDecodeBounds = true, InMutable = true };
                BitmapFactory.DecodeByteArray(sketchbytes, 0, sketchbytes.Length, opt);

                bmpformat = opt.OutMimeType.Contains("png") ? Bitmap.CompressFormat.Png : Bitmap.CompressFormat.Jpeg;

                // Decoded as mutable so that CreateBitmap can put a Canvas on it and strokes can
                // be added.
                this.bitmap = BitmapFactory.DecodeByteArray(sketchbytes, 0, sketchbytes.Length, new BitmapFactory.Options { InMutable = true });
            }
            // When the mark has no sketch, this shows the current bitmap, which is null after the
            // ClearBitmap in OnPause.
            imageView.SetImageBitmap(this.bitmap);
        }

        internal void Form2Mark()
        {
            // A clear takes precedence over strokes, but a stroke after the clear has already
            // reset cleared.
            if (cleared)
            {
                ((Waypoint)thismark).Sketch = null;
                cleared = false;
            }
            else
                if ((bitmap != null) && dirty)
                {
                    var memStream = new System.IO.MemoryStream();
                    // The quality of 80 applies to JPEG; Android ignores it for lossless PNG.
                    var dataarray = bitmap.Compress(bmpformat, 80, memStream);

                    var bytearray = memStream.ToArray();
                    ((Waypoint)thismark).Sketch = bytearray;
                    dirty = false;
                }
        }
    }
}
