/*
 * Searches for the typed text in all loaded databases and by a radius search around the centre of
 * the visible map, and shows the combined results through ProcessResults. The owner must set
 * MarksInMapInstance before a search, since Find_Click reads the visible map detail from it. The
 * last search text is saved in App.Settings.SearchLast and put back into the box when the view is
 * created.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Portal;
using Android.Preferences;

namespace LanmeTra
{
    class SearchInfoFragment : Android.App.Fragment
    {
        EditText txtFind;
        Button btnFind;
        LinearLayout layoutResults;
        ProcessResults _processResult;
        static string searchstring;
        internal MarksInMap MarksInMapInstance;

        public override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // retain this fragment
            RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            if (container == null)
                // we currently return null, since we don't need this to work when our
                // Activity isn't visible/active.
                return null;

            View view = inflater.Inflate(Resource.Layout.SearchInfoFragment, container, false);

            btnFind = view.FindViewById<Button>(Resource.Id.btnFind);
            btnFind.Click += Find_Click;
            btnFind.Text = LanraVia.Localization.AppResources.TextSearch;

            txtFind = view.FindViewById<EditText>(Resource.Id.txtFind);
            txtFind.Text = App.Settings.SearchLast;
            txtFind.TextChanged += (s, e) => { btnFind.Text = LanraVia.Localization.AppResources.TextSearch; };
            txtFind.EditorAction += (object sender, TextView.EditorActionEventArgs e) =>
            {
                // The keyboard's Done action runs the same path as tapping the button.
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
                {
                    btnFind.PerformClick();
                }
            };

            layoutResults = view.FindViewById<LinearLayout>(Resource.Id.layoutresults);
            _processResult = new ProcessResults(view, Activity, btnFind, txtFind, true);

            view.FindViewById<ImageButton>(Resource.Id.buttonsearchdown).Click += (s, e) => _processResult.OnOptionsItemSelected(1030);
            view.FindViewById<ImageButton>(Resource.Id.buttonsearchup).Click += (s, e) => _processResult.OnOptionsItemSelected(1032);
            return view;
        }

        private async void Find_Click(object sender, EventArgs e)
        {
            // Blank input, after trimming, only shows a hint toast and starts no search.
            string s = txtFind.Text.Trim();
            if (string.IsNullOrWhiteSpace(s))
            {
                HelperAndroid.ShowToast(LanraVia.Localization.AppResources.FindSpecFilter, Activity);
                return;
            }
            Coordinate center = MarksInMapInstance.CurrentVisibleMapDetail.Center;
            layoutResults.Visibility = ViewStates.Visible;
            _processResult.Busy(true);
            // The untrimmed text is stored for next time, while both searches use the trimmed s.
            App.Settings.SearchLast = txtFind.Text;
            MultiSearch ms = new LanraVia.Portal.MultiSearch(10);
            ms.AddDatabaseSearch(AllMyData.AllDBs, s, "", center, App.Settings.SearchDbFlags);
            // The radius is the visible width plus height in meters, truncated to int; for
            // example, a 3000 m by 5000 m view searches 8000 m around the centre.
            int m = (int)(MarksInMapInstance.CurrentVisibleMapDetail.WidthInMeter + MarksInMapInstance.CurrentVisibleMapDetail.HeightInMeter);
            ms.AddRadiusSearch(eSearchWhere.INIT, s, center, m, null, null);
            // Waits for both added jobs; the results are then sorted by name similarity before
            // display.
            SearchResults rr = await ms.AsyncSearchAllJobs();
            SearchResults results = rr;
            results.Sort = eSortResult.SORT_BY_NAME_SIMILARITY;
            _processResult.SetResult(results);
            // The busy indicator is cleared only when the results report Done.
            if (results.Done)
            {
                Activity.RunOnUiThread(() => _processResult.Busy(false));
            }
        }
    }
}
