/*
 * Searches online portals for points of interest and tours around the map cursor or the GPS
 * position. OnActivityCreated restores the query, binds two visible radio buttons to
 * App.Settings.FindRegionFilter and fills a server spinner. Choosing a server creates the portal,
 * sets _server and _searchWhere, and refills a category spinner whose choice sets _categorie. The
 * chosen category is remembered per server inside a semicolon-separated settings string.
 * Find_Click reads these fields to build one radius search, stores the query, and hands the
 * awaited results to the ProcessResults list in slot 2 of FindPage.Results.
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
    class FindOnlineFragment : FragmentPvi
    {
        private EditText txtFind;
        private Button btnFind;

        private ProcessResults _processResult;

        /// <summary>
        /// These three fields are set only by the spinner handlers, and Find_Click passes them to
        /// the search, so a server must have been selected before a search.
        /// </summary>
        private IOnlinePortal _server;
        private string _categorie;
        private eSearchWhere _searchWhere;

        /// <summary>
        /// Construct
        /// </summary>
        public FindOnlineFragment()
        {
            Name = "Pois/Tours";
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
                    btnFind.PerformClick();
                }
            };

            // Radio buttons filter search 
            TextView txtHint = View.FindViewById<TextView>(Resource.Id.TabFind_Hint);
            txtHint.Text = AppResources.FindPoiHint;

            RadioButton rbRegion = View.FindViewById<RadioButton>(Resource.Id.TabFind_Radio0);
            // With the first button hidden, filter 0 cannot be chosen here. The cursor button and
            // Find_Click treat 0 like 1, so a world filter saved by the address tab acts as a
            // cursor search.
            rbRegion.Visibility = ViewStates.Gone; // no effect for poi search

            RadioButton rbCursor = View.FindViewById<RadioButton>(Resource.Id.TabFind_Radio1);
            rbCursor.Text = AppResources.FindAreaCursor;
            // Set before the handler is attached, so a saved 0 stays 0 in the settings until the
            // user taps a button.
            rbCursor.Checked = App.Settings.FindRegionFilter <= 1;
            rbCursor.CheckedChange += (s, e) =>
            {
                if ((s as RadioButton).Checked)
                {
                    App.Settings.FindRegionFilter = 1;
                }
            };

            RadioButton rbPosition = View.FindViewById<RadioButton>(Resource.Id.TabFind_Radio2);
            rbPosition.Text = AppResources.FindAreaLocation;
            rbPosition.Checked = App.Settings.FindRegionFilter == 2;
            rbPosition.CheckedChange += (s, e) =>
            {
                if ((s as RadioButton).Checked)
                {
                    App.Settings.FindRegionFilter = 2;
                }
            };

            // Radio group linear layout
            View.FindViewById<LinearLayout>(Resource.Id.TabFind_LinearLayout_Area).Visibility = ViewStates.Visible;

            // Spinner categories
            Spinner spnCat = View.FindViewById<Spinner>(Resource.Id.TabFind_Spinner_Categories);
            // This spinner gets its adapter only inside the server handler, after _server is
            // assigned, so _server is set whenever this runs.
            spnCat.ItemSelected += (s, e) =>
            {
                // rewrite categorie string
                _categorie = _server.Categories[e.Position].Key;
                // The setting holds one category key per server position. For example, with
                // "a;b;c", server 1 and key x, index 1 is replaced and "a;x;c" is saved.
                string[] catLast = App.Settings.OnlineSearchPortalCategories.Split(';');
                catLast[App.Settings.OnlineSearchPortalServer] = _categorie;
                App.Settings.OnlineSearchPortalCategories = String.Join(";", catLast);
            };

            // Spinner server
            Spinner spnServer = View.FindViewById<Spinner>(Resource.Id.TabFind_Spinner_Server);
            string[] servers = OnlinePortal.Servers;            
            var sl = System.Linq.Enumerable.ToList(servers);
            // Positions in this filtered array, not in OnlinePortal.Servers, are what get stored
            // as OnlineSearchPortalServer.
            sl.Remove("easyROUTES");  // not supported with a pvi-search
            servers = sl.ToArray();
            var adapterSrv = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, servers);
            adapterSrv.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spnServer.Adapter = adapterSrv;

            spnServer.ItemSelected += (s, e) =>
            {
                App.Settings.OnlineSearchPortalServer = e.Position;
                // The portal is created from the displayed server name and also yields the
                // eSearchWhere value that Find_Click passes to the search.
                _server = OnlinePortal.CreateInstance((e.View as TextView).Text, out _searchWhere);

                // fill spinnerCategories with categories of new server
                var adapterCat = new ArrayAdapter<Category>(Activity, Android.Resource.Layout.SimpleSpinnerItem, _server.Categories);
                adapterCat.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                spnCat.Adapter = adapterCat;

                // Falls back to the first category when no key matches the saved entry for this
                // server; the loop has no break, so the last match wins.
                int pos = 0;
                string[] catLast = App.Settings.OnlineSearchPortalCategories.Split(';');
                for (int i = 0; i < _server.Categories.Count; i++)
                {
                    if (_server.Categories[i].Key == catLast[App.Settings.OnlineSearchPortalServer])
                        pos = i;
                }
                // Selecting the restored category lets the category handler set _categorie and
                // write its entry back.
                spnCat.SetSelection(pos);
            };

            // The handlers are attached before this call, so restoring the saved server goes
            // through the same setup as a choice made by the user.
            spnServer.SetSelection(App.Settings.OnlineSearchPortalServer);

            // Find result list
            _processResult = new ProcessResults(View, Activity, btnFind, txtFind, false);

            FindPage.Results[2] = _processResult;
        }

        /// <summary>
        /// Find button click
        /// </summary>
        private async void Find_Click(object sender, EventArgs e)
        {
            MultiSearch search = new MultiSearch(50);

            // The area id is passed only for the easyRoutes_ target; every other portal gets null.
            string bereichId = _searchWhere == eSearchWhere.easyRoutes_ ? App.Settings.FindEasyroutesAbos : null;

            // Values 0 and 1 both mean a cursor search, matching the radio setup. Unlike the
            // address tab, empty text is not rejected here.
            if (App.Settings.FindRegionFilter <= 1) // at cursor position
            {
                if (App.Settings.CursorLocation.IsOk)
                {
                    search.AddRadiusSearch(_searchWhere, txtFind.Text, App.Settings.CursorLocation, App.Settings.FindRadiusMeter, _categorie, bereichId);
                }
                else
                {
                    HelperAndroid.ShowToast(AppResources.MessageSetCursor, Activity);
                    return;
                }
            }
            else if (App.Settings.FindRegionFilter == 2) // from actual gps position
            {
                // A GPS search needs a valid fix; without one a toast is shown and neither the
                // query nor a search goes ahead.
                if (App.GpsHelper.MyLocation.IsOk)
                {
                    search.AddRadiusSearch(_searchWhere, txtFind.Text, App.GpsHelper.MyLocation.Location, App.Settings.FindRadiusMeter, _categorie, bereichId);
                }
                else
                {
                    HelperAndroid.ShowToast(AppResources.TextNoGpsPosition, Activity);
                    return;
                }
            }

            App.Settings.SearchLast = txtFind.Text;
            (Activity as FindPage).Busy(true);
            SearchResults results = await search.AsyncSearchAllJobs();
            // UI updates are skipped if the fragment was detached during the await, and Busy is
            // then not cleared here.
            if (Activity != null)
            {
                results.Sort = eSortResult.Distance;
                _processResult.SetResult(results);
                if (results.Done)
                {
                    (Activity as FindPage).Busy(false);
                }
            }
        }
    }
}
