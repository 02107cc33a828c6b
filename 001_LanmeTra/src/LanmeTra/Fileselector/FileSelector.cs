/*
 * Implements a dialog activity that lets the user walk the file system and pick one file,
 * returning its full path as a result extra. FileSelector reads a title, a start directory and an
 * extension filter from the intent built by CreateIntent. RefreshFilesList builds the entries for
 * the current directory and hands them to FileListAdapter, which renders each row through a
 * FileListRowViewHolder kept in the row view's tag. The list starts with the root and, when it
 * differs from the root, the parent directory, which the adapter labels "..". Tapping a directory
 * opens it; tapping a file enables OK.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using LanraVia.Localization;
using Android.Support.V4.App;

namespace LanmeTra.Fileselector
{
    public class FileListAdapter : ArrayAdapter<FileSystemInfo>
    {

        // http://androidcookbook.com/Recipe.seam?recipeId=2207

        #region constructor

        private readonly Context _context;
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="context"></param>
        /// <param name="fsi"></param>
        public FileListAdapter(Context context, IList<FileSystemInfo> fsi)
            : base(context, Resource.Layout.OpenFileListRow, Android.Resource.Id.Text1, fsi)
        {
            // The context is kept for inflating row layouts in GetView.
            _context = context;
        }

        /// <summary>
        /// True when the list holds both the root and the parent, at positions 0 and 1; it is set
        /// again by every AddDirectoryContents call.
        /// </summary>
        private bool level2;
        #endregion

        #region methods

        /// <summary>
        /// Add a collection of files and folders into the adapter
        /// </summary>
        /// <param name="directoryContents"> </param>
        /// <param name="level2"></param>
        public void AddDirectoryContents(IEnumerable<FileSystemInfo> directoryContents, bool level2)
        {
            // The flag is stored before the entries change, so rows drawn after the notification
            // read the matching value; on empty input the adapter ends up cleared and reports its
            // data as invalidated instead of changed.
            this.level2 = level2;
            // Clear the existing entries
            Clear();
            // And add the given ones
            if (directoryContents.Any())
            {
                // most efficient method to add multiple items
                lock (this)
                {
                    // Items are added one by one while holding a lock on the adapter instance.
                    foreach (FileSystemInfo fsi in directoryContents)
                        Add(fsi);
                }
                //press AddAll (not used):
                // http://stackoverflow.com/questions/3287357/how-to-pass-an-ienumerable-to-an-net-java-binding
                NotifyDataSetChanged();
            }
            else
                NotifyDataSetInvalidated();
        }
        #endregion

        #region override method
        /// <summary>
        /// This method is fired when the list attempts to populate a single row.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="convertView"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Item for this row; when the directory has a parent, position 0 is the root entry.
            var fsi = GetItem(position);

            FileListRowViewHolder holder;

            View view;

            // A null convertView means no recycled row is available, so a new row is inflated and
            // its holder attached as the tag; otherwise the recycled row's holder is reused.
            if (convertView == null)
            {
                view = _context.GetLayoutInflater().Inflate(Resource.Layout.OpenFileListRow, parent, false);

                // Create our helper class to contain the UI for this row, we want
                // our UI bits to stick around inside the convertView
                holder = new FileListRowViewHolder(
                    view.FindViewById<TextView>(Resource.Id.listTextView),
                    view.FindViewById<ImageView>(Resource.Id.fileImageView));

                // Replace the convertView tag with our new holder class
                view.Tag = holder;
            }
            else
            {
                // convertView.Tag contains the row's UI data so we don't have to inflate or findViewById all over
                view = convertView;
                holder = (FileListRowViewHolder)view.Tag;
            }

            // With level2, position 1 is the parent directory, shown as .. instead of its name.
            // Example: in /a/b the list starts with / and /a, so /a appears as ...
            if (position == 1 && level2)
                holder.Update("..", Resource.Drawable.folder);
            else
                holder.Update(fsi.Name, (fsi.IsDirectory() ? Resource.Drawable.folder : Resource.Drawable.file));

            return view;
        }
        #endregion
    }

    /// <summary>
    /// This is my own implementation of the ViewHolder pattern
    /// </summary>
    public class FileListRowViewHolder : Java.Lang.Object
    {
        #region constructor

        /// <summary>
        /// Holds the row's text and image views so a recycled row needs no new view lookups; it
        /// derives from Java.Lang.Object so it can be stored in a view's Tag.
        /// </summary>
        public FileListRowViewHolder(TextView textView, ImageView imageView)
        {
            TextView = textView;
            ImageView = imageView;
        }
        #endregion

        #region properties
        public ImageView ImageView { get; private set; }

        public TextView TextView { get; private set; }
        #endregion
        
        #region methods
        /// <summary>
        /// Sets the name and icon together; GetView calls it for every row it returns, whether new
        /// or recycled.
        /// </summary>
        public void Update(string fileName, int fileImageResourceId)
        {
            TextView.Text = fileName;
            ImageView.SetImageResource(fileImageResourceId);
        }
        #endregion
    }

    [Activity(ExcludeFromRecents = true, Theme = "@android:style/Theme.Holo.Light.Dialog")]
    public class FileSelector : FragmentActivity
    {
        #region fields
        /// <summary>
        /// Lowercased file-name ending that files must have to be listed, or * for all files.
        /// </summary>
        private string _filter;
        /// <summary>
        /// Directory being listed; changed by taps on directories and by the error path in
        /// RefreshFilesList.
        /// </summary>
        private string _currentDir;
        /// <summary>
        /// Full path returned by OK; empty while no file is chosen.
        /// </summary>
        private string _selectedFile;
        private ListView lstFiles;
        private Button btnOk;
        private TextView txtCurrdir;
        private FileListAdapter _adapter;
        /// <summary>
        /// Last directory that was listed without error; assigned in RefreshFilesList.
        /// </summary>
        private DirectoryInfo _directory;
        #endregion

        #region static
        /// <summary>
        /// Builds the intent that starts this activity; OnCreate reads the extras back, and a null
        /// or empty value keeps the default.
        /// </summary>
        public static Intent CreateIntent(Context context, string title, string startdir, string filter)
        {
            var i = new Intent(context, typeof(FileSelector));
            i.PutExtra("title", title);
            i.PutExtra("startdir", startdir);
            i.PutExtra("filter", filter);
            return i;
        }
        #endregion

        #region override methods
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Fileselector);

            // Defaults used when an extra is missing or empty: all files, the root directory and
            // no selection.
            _filter = "*";
            _currentDir = "/";
            _selectedFile = "";

            // intent extars
            string title = Intent.GetStringExtra("title");
            if (!string.IsNullOrEmpty(title)) Title = title;

            string startdir = Intent.GetStringExtra("startdir");
            if (!string.IsNullOrEmpty(startdir)) _currentDir = startdir;

            string filter = Intent.GetStringExtra("filter");
            // Lowercased once here so RefreshFilesList can compare it with lowercased file names.
            if (!string.IsNullOrEmpty(filter)) _filter = filter.ToLower();

            // find objects
            txtCurrdir = FindViewById<TextView>(Resource.Id.txtCurrdir);

            btnOk = FindViewById<Button>(Resource.Id.fileselect_ok);
            btnOk.Click += btnOk_Click;
            // OK stays disabled until a file, not a directory, is tapped.
            btnOk.Enabled = false;

            FindViewById<Button>(Resource.Id.fileselect_cancel).Click += btnCancel_Click;
            FindViewById<Button>(Resource.Id.fileselect_cancel).Text = AppResources.AppBarCancelText;


            // The adapter starts with an empty array; RefreshFilesList, called from OnResume,
            // fills in the entries.
            _adapter = new FileListAdapter(this, new FileSystemInfo[] { });

            lstFiles = FindViewById<ListView>(Resource.Id.fileselect_files);
            lstFiles.ChoiceMode = ChoiceMode.Single;
            lstFiles.Adapter = _adapter;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The click handler is attached only while the activity is resumed and detached in
            // OnPause, so it is never added twice; the list is rebuilt on each resume.
            lstFiles.ItemClick += lstFiles_ItemClick;
            RefreshFilesList();
        }

        protected override void OnPause()
        {
            base.OnPause();
            lstFiles.ItemClick -= lstFiles_ItemClick;
        }
        #endregion

        #region member methods

        private void lstFiles_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            FileSystemInfo fsi = _adapter.GetItem(e.Position);
            // IsFile is true for any entry without the Directory attribute.
            if (fsi.IsFile())
            {
                _selectedFile = fsi.FullName;
                btnOk.Enabled = true;
            }
            else
            {
                // Entering a directory clears the checked row and the selection, because positions
                // now refer to the new listing, and then scrolls back to the top.
                lstFiles.ClearChoices();
                btnOk.Enabled = false;
                _selectedFile = "";
                _currentDir = fsi.FullName;
                RefreshFilesList();
                lstFiles.SetSelection(0);
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // The chosen path goes back to the caller under the selectedfileobject extra.
            var data = new Intent();
            data.PutExtra("selectedfileobject", _selectedFile);
            SetResult(Result.Ok, data);
            Finish();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            var data = new Intent();
            // Cancel returns an empty intent with the canceled result.
            SetResult(Result.Canceled, data);
            Finish();
        }

        private void RefreshFilesList()
        {
            IList<FileSystemInfo> items = new List<FileSystemInfo>();
            var diCurrent = new DirectoryInfo(_currentDir);
            txtCurrdir.Text = _currentDir;

            // Stays false when the directory is the root or a direct child of it.
            var level2 = false;
            // add up nav fici
            if (diCurrent.Parent != null)
            {
                // root == parent
                if (diCurrent.Parent.FullName == diCurrent.Root.FullName)
                {
                    // A direct child of the root gets only the root entry, which then also serves
                    // as its parent.
                    items.Add(diCurrent.Root);
                }
                else
                {
                    items.Add(diCurrent.Root);
                    items.Add(diCurrent.Parent);
                    level2 = true;
                }
            }
            
            try
            {

                // Hidden entries are skipped; GetFileSystemInfos can throw, for example on a
                // directory without read access, and that exception is caught below.
                IEnumerable<FileSystemInfo> directoryContents = from fsi in diCurrent.GetFileSystemInfos()
                                                                where fsi.IsVisible()
                                                                select fsi;

                foreach (FileSystemInfo fsi in directoryContents)
                {
                    if (!items.Contains(fsi))
                    {
                        // Directories are always listed so the user can navigate; files must end
                        // with the filter unless it is *. Example: filter .txt keeps Notes.TXT and
                        // drops a.csv.
                        if (fsi.IsDirectory())
                            items.Add(fsi);
                        else if (_filter == "*" || fsi.Name.ToLower().EndsWith(_filter))
                            items.Add(fsi);
                    }
                }
                // _directory and the adapter change only after the listing has succeeded.
                _directory = diCurrent;
                _adapter.AddDirectoryContents(items, level2);
                lstFiles.RefreshDrawableState();
            }
            catch (Exception e)
            {
                HelperExceptions.ExeptionMessage(e, true);
                // The failed directory is replaced by its parent, so the next RefreshFilesList,
                // for example on the next resume, lists the parent instead.
                if (diCurrent.Parent != null)
                    _currentDir = diCurrent.Parent.FullName;
                //do not refresh - because it call itself
            }
        }
        #endregion
    }

    /// <summary>
    /// this helpers support the package extension
    /// </summary>
    public static class Helpers
    {
        #region extensions

        /// <summary>
        /// return a layout inflater extension of a context
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static LayoutInflater GetLayoutInflater(this Context context)
        {
            // Fetches the inflater system service by name and casts the returned Java object to
            // LayoutInflater.
            return context.GetSystemService("layout_inflater").JavaCast<LayoutInflater>();
        }

        /// <summary>
        /// return true if fsi is an Directory
        /// </summary>
        /// <param name="fsi"></param>
        /// <returns></returns>
        public static bool IsDirectory(this FileSystemInfo fsi)
        {
            if (fsi == null) return false;
            // Tests the Directory bit of the attributes; a null entry counts as not a directory,
            // so IsFile returns true for null.
            return ((int)fsi.Attributes & (int)FileAttributes.Directory) == (int)FileAttributes.Directory;
        }

        /// <summary>
        /// return true if fsi is a file
        /// </summary>
        /// <param name="fsi"></param>
        /// <returns></returns>
        public static bool IsFile(this FileSystemInfo fsi)
        {
            return !IsDirectory(fsi);
        }

        /// <summary>
        /// return true if file is visibile
        /// </summary>
        /// <param name="fsi"></param>
        /// <returns></returns>
        public static bool IsVisible(this FileSystemInfo fsi)
        {
            if (fsi == null) return false;
            // Only the Hidden attribute is checked; a null entry counts as not visible.
            var hidden = ((int)fsi.Attributes & (int)FileAttributes.Hidden) == (int)FileAttributes.Hidden;
            return !hidden;
        }
        #endregion
    }
}
