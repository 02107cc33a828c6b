/*
 * Shows a search tab for addresses and runs the query against OpenStreetMap. OnActivityCreated
 * wires the shared TabFind layout: it restores the last query text, binds three radio buttons to
 * App.Settings.FindRegionFilter and registers a ProcessResults list in slot 0 of FindPage.Results.
 * Find_Click checks the text and builds one search job whose area depends on the filter. It then
 * stores the query, marks the page busy and awaits the results before handing them to the list.
 * The filter value and the last query live in App.Settings, so the other find tabs that read them
 * share them.
 */
using System;

using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using LanraVia;
using LanraVia.Localization;
using LanraVia.Portal;

namespace LanmeTra
{
    class FindAddressFragment : FragmentPvi
    {
        private EditText txtFind;
        private Button btnFind;

        /// <summary>
        /// Created once in OnActivityCreated and reused for every search, since Find_Click writes
        /// each new result set into it.
        /// </summary>
        private ProcessResults _processResult;

        /// <summary>
        /// Construct
        /// </summary>
        public FindAddressFragment()
        {
            Name = AppResources.TextAddress;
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
            // Pressing Done on the keyboard goes through PerformClick, so it takes the same checks
            // as a tap on the button.
            txtFind.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Done)
                {
                    btnFind.PerformClick();
                }
            };

            // hide Radio group linear layout
            View.FindViewById<LinearLayout>(Resource.Id.TabFind_LinearLayout_Area).Visibility = ViewStates.Gone;

            // Filter Radio buttons 
            View.FindViewById<TextView>(Resource.Id.TabFind_Hint).Text = AppResources.FindAddressHint;

            RadioButton rb0 = View.FindViewById<RadioButton>(Resource.Id.TabFind_Radio0);
            rb0.Text = AppResources.FindAreaWorld;
            // Checked is set before CheckedChange is attached, so restoring the saved filter does
            // not write it back to the settings.
            rb0.Checked = App.Settings.FindRegionFilter == 0;
            rb0.CheckedChange += (s, e) =>
            {
                // Only the button that becomes checked writes the setting; the event raised for
                // the button losing its check is ignored.
                if ((s as RadioButton).Checked)
                {
                    App.Settings.FindRegionFilter = 0;
                }
            };
            RadioButton rb1 = View.FindViewById<RadioButton>(Resource.Id.TabFind_Radio1);
            rb1.Text = AppResources.FindAreaCursor;
            rb1.Checked = App.Settings.FindRegionFilter == 1;
            rb1.CheckedChange += (s, e) =>
            {
                if ((s as RadioButton).Checked)
                {
                    App.Settings.FindRegionFilter = 1;
                }
            };

            RadioButton rb2 = View.FindViewById<RadioButton>(Resource.Id.TabFind_Radio2);
            rb2.Text = AppResources.FindAreaLocation;
            rb2.Checked = App.Settings.FindRegionFilter == 2;
            rb2.CheckedChange += (s, e) =>
            {
                if ((s as RadioButton).Checked)
                {
                    App.Settings.FindRegionFilter = 2;
                }
            };

            // Find result list
            _processResult = new ProcessResults(View, Activity, btnFind, txtFind, false);
            
            // Slot 0 belongs to this tab; the database and online tabs fill slots 1 and 2.
            FindPage.Results[0] = _processResult;
        }

        /// <summary>
        /// Find button click
        /// </summary>
        private async void Find_Click(object sender, EventArgs e)
        {
            // Blank or whitespace-only text is rejected with a toast before any search job is
            // built.
            if (string.IsNullOrWhiteSpace(txtFind.Text))
            {
                HelperAndroid.ShowToast(AppResources.FindSpecFilter, Activity);
                return;
            }

            MultiSearch search = new MultiSearch(50);

            // Filter 0 searches with no area limit, while 1 and 2 need a valid reference point and
            // stop with a toast without one. Any other value adds no job, but the search still
            // runs.
            if (App.Settings.FindRegionFilter == 0) // everywhere
            {
                search.AddSearch(eSearchWhere.OpenStreetMap, txtFind.Text);
            }
            else if (App.Settings.FindRegionFilter == 1) // at cursor position
            {
                if (App.Settings.CursorLocation.IsOk)
                {
                    // The two null arguments fill the places where the online tab passes its
                    // category and bereichId.
                    search.AddRadiusSearch(eSearchWhere.OpenStreetMap, txtFind.Text, App.Settings.CursorLocation, App.Settings.FindRadiusMeter, null, null);
                }
                else
                {
                    HelperAndroid.ShowToast(AppResources.MessageSetCursor, Activity);
                    return;
                }
            }
            else if (App.Settings.FindRegionFilter == 2) // from actual gps position
            {
                if (App.GpsHelper.MyLocation.IsOk)
                {
                    search.AddRadiusSearch(eSearchWhere.OpenStreetMap, txtFind.Text, App.GpsHelper.MyLocation.Location, App.Settings.FindRadiusMeter, null, null);
                }
                else
                {
                    HelperAndroid.ShowToast(AppResources.TextNoGpsPosition, Activity);
                    return;
                }
            }

            // The query is stored only after the checks pass, so rejected input never replaces the
            // saved text.
            App.Settings.SearchLast = txtFind.Text;
            (Activity as FindPage).Busy(true);
            SearchResults results = await search.AsyncSearchAllJobs();
            // The fragment may lose its activity while awaiting. In that case the results are
            // dropped and Busy is not called.
            if (Activity != null)
            {
                results.Sort = eSortResult.Distance;
                _processResult.SetResult(results);
                // Busy is cleared only when the results report Done; otherwise the page stays
                // marked busy.
                if (results.Done)
                {
                    (Activity as FindPage).Busy(false);
                }
            }
        }
    }
}
