/*
 * Searches the app's local databases from the second find tab, optionally narrowed to destinations
 * or to rated entries. Setup mirrors the address tab: the last query is restored, three radio
 * buttons bind to App.Settings.FindDbFilter, and the ProcessResults list goes into slot 1 of
 * FindPage.Results. Find_Click turns the filter into a where fragment and a sort order, then runs
 * one database job over AllMyData.AllDBs. It passes the awaited results to the list.
 */
using System;

using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using LanraVia;
using LanraVia.Geo;
using LanraVia.Localization;
using LanraVia.Portal;

namespace LanmeTra
{
    class FindDbFragment : FragmentPvi
    {
        private EditText txtFind;
        private Button btnFind;

        private ProcessResults _processResult;

        /// <summary>
        /// Construct
        /// </summary>
        public FindDbFragment()
        {
            Name = AppResources.DatabasesText;
            LayoutId = Resource.Layout.TabFind;
        }

        /// <summary>
        /// OnActivityCreated
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // Find button
            btnFind = View.FindViewById<Button>(Resource.Id.TabFind_Button_Find);

            btnFind.Click += Find_Click;

            btnFind.Text = AppResources.TextSearch;

            // Find text
            txtFind = View.FindViewById<EditText>(Resource.Id.EditText_Find);
            txtFind.Text = App.Settings.SearchLast;
            txtFind.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Done)
                {
                    // The keyboard Done action reuses the button's click path, including its
                    // empty-text check.
                    btnFind.PerformClick();
                }
            };

            // hide Radio group linear layout
            View.FindViewById<LinearLayout>(Resource.Id.TabFind_LinearLayout_Area).Visibility = ViewStates.Gone;

            // Filter Radio buttons 
            View.FindViewById<TextView>(Resource.Id.TabFind_Hint).Text = AppResources.FindDbHint;

            RadioButton rb0 = View.FindViewById<RadioButton>(Resource.Id.TabFind_Radio0);
            rb0.Text = AppResources.TextAll;
            // Checked is set before the handler is attached, so restoring the selection does not
            // write FindDbFilter.
            rb0.Checked = App.Settings.FindDbFilter == 0;
            rb0.CheckedChange += (s, e) =>
            {
                if ((s as RadioButton).Checked)
                {
                    // The setting is written only for the newly checked button, never for the one
                    // being unchecked.
                    App.Settings.FindDbFilter = 0;
                }
            };

            RadioButton rb1 = View.FindViewById<RadioButton>(Resource.Id.TabFind_Radio1);
            rb1.Text = AppResources.NaviTextDests;
            rb1.Checked = App.Settings.FindDbFilter == 1;
            rb1.CheckedChange += (s, e) =>
            {
                if ((s as RadioButton).Checked)
                {
                    App.Settings.FindDbFilter = 1;
                }
            };

            RadioButton rb2 = View.FindViewById<RadioButton>(Resource.Id.TabFind_Radio2);
            rb2.Text = AppResources.TextFavourites;
            rb2.Checked = App.Settings.FindDbFilter == 2;
            rb2.CheckedChange += (s, e) =>
            {
                if ((s as RadioButton).Checked)
                {
                    App.Settings.FindDbFilter = 2;
                }
            };

            // Find result list
            _processResult = new ProcessResults(View, Activity, btnFind, txtFind, false);
            
            FindPage.Results[1] = _processResult;
        }

        /// <summary>
        /// Find button click
        /// </summary>
        private async void Find_Click(object sender, EventArgs e)
        {
            // add where to text query
            string where = "";
            // The trimmed text is what gets searched, while SearchLast later stores the untrimmed
            // input.
            string searchWhat = txtFind.Text.Trim();
            eSortResult sort = eSortResult.NoSort;

            // Empty text is rejected only when there is no filter; with filter 1 or 2 the where
            // fragment narrows the search, so an empty query is still sent.
            if (App.Settings.FindDbFilter == 0 && String.IsNullOrEmpty(searchWhat))
            {
                HelperAndroid.ShowToast(AppResources.FindSpecFilter, Activity);
                return;
            }
            
            // For a flag value of 4 the fragment becomes ([flags]&4)=4, which matches rows whose
            // flags contain every bit of the Destination flag. These results sort by time.
            if (App.Settings.FindDbFilter == 1)
            {
                where = String.Format(" ([flags]&{0})={0} ", (int)LanraVia.Db.EnumsConsts.eFlags.Destination);
                sort = eSortResult.Time;
            }
            else if (App.Settings.FindDbFilter == 2)
            {
                where += " [rating]>0 ";
                // Appending to the empty string leaves only this fragment; entries with a rating
                // above zero are sorted as favourites.
                sort = eSortResult.Fav;
            }

            App.Settings.SearchLast = txtFind.Text;

            (Activity as FindPage).Busy(true);
            MultiSearch search = new MultiSearch(int.MaxValue);
            // The cast gives the null argument the Coordinate type, so no reference point is
            // passed to the database search.
            search.AddDatabaseSearch(AllMyData.AllDBs, searchWhat, where, (Coordinate)null, App.Settings.SearchDbFlags);

            SearchResults results = await search.AsyncSearchAllJobs();
            // UI work is skipped if the fragment was detached during the await; Busy is then left
            // as it was.
            if (Activity != null)
            {
                results.Sort = sort;
                _processResult.SetResult(results);
                if (results.Done)
                {
                    (Activity as FindPage).Busy(false);
                }
            }
        }
    }
}
