/*
 * A page renderer that starts the device camera app and hands the resulting JPEG to a callback.
 * TakePhoto stores the target file in RootFolderPic and the callback in static fields, then
 * launches the capture intent with REQUEST_CODE_PICTURE. ProcessActivityResult reads those statics
 * when the activity result arrives. Because the state is static, only one capture can be pending,
 * and a second TakePhoto replaces the first one's file and callback.
 */
using System;
using Android;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Support.V4.Content;
using Android.App;
using Android.Net;
using Java.IO;
using Android.Graphics;
using Android.Hardware.Camera2;
using Android.Graphics.Drawables;
using System.IO;
using Environment = Android.OS.Environment;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using LanraVia;
using LanraVia.Sketch;
using QvmXF.Db;

namespace LanmeTra.Helper
    {
    public class CameraTakePic : PageRenderer
        {
        static Java.IO.File _file;
        public const int REQUEST_CODE_PICTURE = 1234;

        static Action<byte[]> _processImage;

        protected override void OnElementChanged ( Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Page> e )
            {
            base.OnElementChanged ( e );

            SketchControlCamera eo = e.NewElement as SketchControlCamera;
            // Registers this renderer on the Forms element so shared code can call TakePhoto
            // through it.
            if ( eo != null ) eo.Native = this;

            }


        public void TakePhoto( string name, Action<byte[]> ProcessImage)
            {
            _processImage = ProcessImage;

            Intent intent = new Intent ( MediaStore.ActionImageCapture );
            _file = new Java.IO.File ( App.AllMyData.RootFolderPic, name + ".jpg" );

            // ExtraOutput makes the camera app write the full-size image to _file instead of
            // returning a thumbnail.
            intent.PutExtra ( MediaStore.ExtraOutput, Android.Net.Uri.FromFile ( _file ) );

            var activity = (Android.App.Activity)App.Instance;
            activity.StartActivityForResult ( intent, REQUEST_CODE_PICTURE );
            }


        private bool IsThereAnAppToTakePictures ( Android.Content.Context context )
            {
            Intent intent = new Intent ( MediaStore.ActionImageCapture );
            var availableActivities = context.PackageManager.QueryIntentActivities ( intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly );
            // True only when at least one activity can handle the capture intent.
            return availableActivities != null && availableActivities.Count > 0;
            }



        public async static void ProcessActivityResult ( Android.App.Result resultCode )
            {
            // Cancelled or failed captures do nothing, and the callback is never invoked.
            if ( resultCode == Result.Ok)
                {
                string filename = _file.ToString();

                // return full image
                App.AllMyData.BroadcastNewFile ( filename ) ;
                // The file is broadcast first so the new picture gets indexed, then its bytes are
                // read in one Read call and passed to the stored callback.
                using ( Stream s = await App.AllMyData.GetReadFileStream(filename))
                    {
                    var b = new byte[s.Length];
                    s.Read(b,0,(int)s.Length);
                    _processImage ( b );
                    }
                }

            }
        }
    }
