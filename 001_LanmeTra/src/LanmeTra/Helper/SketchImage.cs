/*
 * Android renderer for the sketch image control. It draws an optional background bitmap, scaled to
 * fit and centred, and overlays the shapes of Sketch on it. Touch input is converted to pan and
 * tap events, and the view's current rendering can be exported as image bytes. Touch coordinates
 * are divided by the display density and drawing multiplies by it, so Sketch points and sizes are
 * in density-independent units. For example, at density 2 a touch at x=300 px is reported as 150,
 * and a point at 150 is drawn at 300 px.
 */
using Android;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using System;
using Xamarin.Forms.Platform.Android;
using LanraVia.Sketch;
using LanraVia;
using System.Threading.Tasks;

namespace LanmeTra.Helper
    {
    public class SketchImage : ImageRenderer, View.IOnTouchListener, LanraVia.Sketch.ISketchRenderer
        {

        private static int InvalidPointerId = -1;
        private int _activePointerId = InvalidPointerId;

        Bitmap _img;
        Color _fill;
        bool _listeners = false;

        /// <summary>
        /// Display density, fixed at construction and used for every coordinate conversion in both
        /// directions.
        /// </summary>
        float _dr;
        /// <summary>
        /// Down position of a possible tap, compared on Up.
        /// </summary>
        float _x0, _y0;

        public SketchImage() : base()
            {
            SetWillNotDraw(false);
            _dr = App.HelperOS.DisplayDensity;
            }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Image> e)
            {
            base.OnElementChanged(e);
            QvmXF.Helper.SketchImage eo = e.NewElement as QvmXF.Helper.SketchImage;
            if ( eo != null )
                {
                eo.Renderer = this;

                // A Fillcolor of 0 leaves _fill unchanged.
                if ( eo.Fillcolor != 0 ) _fill = new Color ( eo.Fillcolor );
                // The touch listener is chosen only once, on the first element that arrives. Later
                // element changes do not switch it.
                if ( !_listeners )
                    {
                    if ( eo.NeedPan || eo.NeedTap )
                        {
                        SetOnTouchListener ( this );
                        }
                    else
                        {
                        SetOnTouchListener ( null );
                        }

                    _listeners = true;
                    }
                }
            }

        public bool OnTouch ( View v, MotionEvent ev )
            {
            switch ( ev.Action & MotionEventActions.Mask )
                {
                case MotionEventActions.Down:
                    _activePointerId = ev.GetPointerId ( 0 );
                    if ( OnPanned != null )
                        {
                        // Stops parent views such as scroll containers from taking over the
                        // gesture while panning. The true flag passed with this first point marks
                        // a pan start.
                        v.Parent.RequestDisallowInterceptTouchEvent ( true );

                        OnPanned ( ev.GetX ( _activePointerId ) / _dr, ev.GetY ( _activePointerId ) / _dr, true );
                        }
                    else if ( OnTapped != null )
                        {
                        _x0 = ev.GetX ( _activePointerId ) / _dr;
                        _y0 = ev.GetY ( _activePointerId ) / _dr;
                        }
                    break;

                case MotionEventActions.Move:
                    if ( OnPanned != null )
                        {
                        // Move events index pointers by position, so the stored pointer id is
                        // mapped to its current index.
                        int index = ev.FindPointerIndex( _activePointerId );
                        OnPanned ( ev.GetX ( index ) / _dr, ev.GetY ( index ) / _dr, false );
                        }
                    break;

                case MotionEventActions.Up:
                    if ( OnTapped != null )
                        {
                        var x = ev.GetX ( 0 ) / _dr;
                        var y = ev.GetY ( 0 ) / _dr;

                        // A tap fires only when the Up coordinates exactly equal the Down ones.
                        // Any movement, even one pixel, suppresses it.
                        if ( x == _x0 && y == _y0 ) OnTapped ( x, y );
                        }
                    break;


                case MotionEventActions.Cancel:
                    _activePointerId = InvalidPointerId;
                    break;
                case MotionEventActions.Outside:
                    break;
                case MotionEventActions.Pointer1Down:
                    break;
                case MotionEventActions.Pointer1Up:
                    // When the active pointer lifts, a remaining pointer takes over.
                    if ( ev.GetPointerId ( ev.ActionIndex ) == _activePointerId )
                        _activePointerId = ev.GetPointerId ( ev.ActionIndex == 0 ? 1 : 0 );
                    break;

                }
            // Every event is consumed, so this view keeps receiving the rest of each gesture.
            return true;
            }


        public event TappedDelegate OnTapped;
        public event PannedDelegate OnPanned;

        public Sketch Sketch
            {
            get;
            set;
            }

        public void Clear()
            {
            // Clears the sketch first. The background image is dropped only when the sketch is
            // already empty, so two calls clear both.
            if ( Sketch.Count > 0 )
                {
                Sketch.Clear();
                }
            else if ( _img != null )
                {
                _img.Dispose();
                _img = null;
                }
            Refresh();
            }


        public void Refresh()
            {
            this.Invalidate();
            }




        protected override void OnDraw(Canvas canvas)
            {
            Paint paint = new Paint();

            if (_img != null)
                {
                float lx, ly, lfx, lfy;

                // CenterFitImage gives the offset and scaled size that fit the bitmap into the
                // view while keeping it centred. Those values form the destination rectangle.
                HelperX.CenterFitImage(_img.Width, _img.Height, Width, Height, out lx, out ly, out lfx, out lfy);

                canvas.DrawBitmap(_img ,new Rect(0, 0, _img.Width, _img.Height),
                    new RectF(lx, ly, lx + lfx, ly + lfy), paint);
                }

            if ( Sketch != null)
                {
                Path path;
                foreach (var sk in Sketch)
                    {
                    if (sk.Points.Count > 0)
                        {
                        paint.Color = new Color(sk.Color);
                        switch (sk.Type)
                            {
                            // Multilines draws one connected polyline through all points.
                            case eSketchType.Multilines:
                                paint.StrokeWidth = sk.Size * _dr;
                                paint.SetStyle(Paint.Style.Stroke);
                                path = new Path();
                                path.MoveTo((float)sk.Points[0].X * _dr, (float)sk.Points[0].Y * _dr);
                                for (int q = 1; q < sk.Points.Count; q++)
                                    {
                                    path.LineTo((float)sk.Points[q].X * _dr, (float)sk.Points[q].Y * _dr);
                                    }
                                canvas.DrawPath(path, paint);
                                break;

                            case eSketchType.Separatelines:
                                paint.StrokeWidth = sk.Size * _dr;
                                paint.SetStyle(Paint.Style.Stroke);
                                path = new Path();

                                // Separatelines treats the points as independent pairs. With 5
                                // points it draws 0–1 and 2–3, and the unpaired last point is
                                // ignored.
                                for (int q = 0; q < sk.Points.Count - 1; q += 2)
                                    {
                                    path.MoveTo((float)sk.Points[q].X * _dr, (float)sk.Points[q].Y * _dr);
                                    path.LineTo((float)sk.Points[q + 1].X * _dr, (float)sk.Points[q + 1].Y * _dr);
                                    }
                                canvas.DrawPath(path, paint);
                                break;

                            case eSketchType.Text:

                                float fontheight = sk.Size * _dr;
                                paint.TextSize = fontheight;
                                paint.SetStyle(Paint.Style.Fill);
                                var align = paint.TextAlign;

                                // Labels are indexed in parallel with Points. Adding the font
                                // height to y puts the text below the point rather than having the
                                // point on the baseline.
                                for (int q = 0; q < sk.Points.Count; q++)
                                    {
                                    canvas.DrawText(sk.Labels[q],
                                        (float)sk.Points[q].X * _dr, (float)sk.Points[q].Y*_dr + fontheight, paint);
                                    }

                                break;
                            }

                        }
                    }
                }
            }


        public async Task<byte[]> GetBackgroundImage()
            {
            return BackgroundImage;
            }

        public byte[] BackgroundImage 
            {
            get
                {
                try
                    {
                    this.DrawingCacheEnabled = true;
                    Bitmap bit = this.DrawingCache;
                    using ( System.IO.MemoryStream ms = new System.IO.MemoryStream () )
                        {
                        // The rendered view is encoded both as PNG and as JPEG at quality 80, and
                        // whichever is smaller is returned. Any failure yields null.
                        bit.Compress ( Bitmap.CompressFormat.Png, 100, ms );
                        using ( System.IO.MemoryStream ms2 = new System.IO.MemoryStream () )
                            {
                            bit.Compress ( Bitmap.CompressFormat.Jpeg, 80, ms2 );
                            if ( ms.Length < ms2.Length ) return ms.ToArray ();
                            return ms2.ToArray ();
                            }
                        }
                    }
                catch ( Exception )
                    {
                    return null;
                    }
                }

            set
                {
                // A null value keeps the current image. Decode errors are swallowed, so an
                // unreadable array also leaves the previous image in place.
                if ( value == null ) return;
                try
                    {
                    _img = BitmapFactory.DecodeByteArray ( value, 0, value.Length );
                    Invalidate ();
                    }
                catch ( Exception )
                    {
                    }

                }
            }


        }
    }
