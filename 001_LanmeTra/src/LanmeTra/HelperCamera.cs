using System.IO;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Provider;
using Java.IO;
using Android.App;

namespace LanmeTra
{
    /// <summary>
    /// Wrapper fro implicite using the stock camera app
    /// http://developer.xamarin.com/recipes/android/media/camera/capture_a_picture_using_the_camera_application/
    /// http://stackoverflow.com/questions/11285258/getting-original-image-uri-and-filepath-as-in-gallery
    /// http://stackoverflow.com/questions/8680074/get-the-original-image-sent-to-the-onactivityresult-android
    /// </summary>
    class HelperCamera
    {
        /// <summary>
        /// REQUEST Code
        /// </summary>
        public const int REQUEST_CODE_PICTURE = 123;

        /// <summary>
        /// temp object where the the camera app saves the image
        /// </summary>
        private static Java.IO.File _file;

        /// <summary>
        /// check if there is a camera app
        /// </summary>
        /// <returns></returns>
        public static bool IsThereAnAppToTakePictures(Context context)
        {
            // MatchDefaultOnly limits the query to activities that accept implicit intents, which
            // is how TakeAPicture launches the camera.
            var intent = new Intent(MediaStore.ActionImageCapture);
            var availableActivities = context.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
            return availableActivities != null && availableActivities.Count > 0;
        }

        /// <summary>
        /// create pictures folders if not exits
        /// </summary>
        /// <returns></returns>
        private static bool CreateDirectoryForPictures()
        {
            // Any exception is reported and turned into false, so TakeAPicture does not launch the
            // camera.
            try
            {
                var dir = new Java.IO.File(HelperStorage.PIC_ROOT);
                if (!dir.Exists()) dir.Mkdirs();
                return true;
            }
            catch (System.Exception e)
            {
                HelperExceptions.ExeptionMessage(e,true);
                return false;
            }
        }

        /// <summary>
        /// call the camera app to take an jpg image
        /// Java.IO.File in memory. You have to save the image (resize and copy) into the new folder
        /// Use ContentResolver.QueryAsync with a Android.Net.Uri.Scheme.Content Uri to fetch the media scanner data for a public file.
        /// </summary>
        public static void TakeAPicture(FragmentPvi fragment, string filename)
        {
            if (CreateDirectoryForPictures())
            {
                var intent = new Intent(MediaStore.ActionImageCapture);
                _file = new Java.IO.File(HelperStorage.PIC_ROOT, filename + ".jpg");
                // The path is persisted before the camera starts, because the process may be
                // killed while the camera app is in front, losing the static _file. Commit writes
                // synchronously, so the value is stored before StartActivityForResult.
                Android.App.Application.Context.GetSharedPreferences("HelperCamera", FileCreationMode.Private).Edit().PutString("file", _file.AbsolutePath).Commit();
                // ExtraOutput makes the camera app write the full image to this file rather than
                // returning only a small thumbnail.
                intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(_file));
                // The result comes back to the fragment's OnActivityResult under
                // REQUEST_CODE_PICTURE.
                fragment.StartActivityForResult(intent, REQUEST_CODE_PICTURE);
            }
        }

        /// <summary>
        /// process after okay 
        /// </summary>
        public static Bitmap ProcessPicture(int preview_width=0, int preview_height=0, bool mutable = false)
        {
            // After a process restart the static is null, so the path is recovered from
            // preferences. If no picture was ever requested, the result is null.
            if (_file == null)
            {
                string saved = Android.App.Application.Context.GetSharedPreferences("HelperCamera", FileCreationMode.Private).GetString("file", null);
                if (saved == null) return null;
                _file = new Java.IO.File(saved);
            }
            string path = _file.ToString();

            // open gallery
            HelperAndroid.BroadcastNewFile(path);

            // process image
            
            if (preview_width > 0)
            {
                // Decoding only happens for a positive width. With the default 0, the file is
                // announced to the gallery and null is returned.
                return HelperAndroid.LoadAndResizeBitmap(@path, preview_width, preview_height, true);
            }
            else
                return null;
        }
    }
}
