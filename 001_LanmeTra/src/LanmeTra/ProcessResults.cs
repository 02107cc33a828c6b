/*
 * Links a search screen's view to a FindResultListAdapter by wiring list clicks and an
 * options-panel toggle, receiving SearchResults and running menu actions on the chosen mark.
 * Busy(true) disables the find button and clears the list, selection and keyboard. SetResult posts
 * to the UI thread, appends any marks, and sets the status or shows the error.
 * OnOptionsItemSelected handles options and show-all directly. Every other action needs a selected
 * mark, first fetches full data when the mark is flagged for download, then opens the map, the
 * info page or navigation.
 */
using System;
using System.Threading.Tasks;
using LanraVia;
using LanraVia.Db;
using LanraVia.Portal;
using LanraVia.Localization;

using Android.Views;
using Android.Widget;
using Android.Content;

namespace LanmeTra
{
	public class ProcessResults
	{
		/// <summary>
		/// Menu item ids compared in OnOptionsItemSelected; a menu that triggers these actions must
		/// use the same numbers.
		/// </summary>
		internal const int menu_result_info = 1030;
		internal const int menu_result_show = 1031;
		internal const int menu_result_navi = 1032;
		internal const int menu_find_options = 1033; 
        internal const int menu_result_showall = 1034; 

		private Android.Views.View _view;
		private Android.App.Activity _activity; 
		private IMarkEx _selectedMark = null; 
		private Button _btnFind; 
		private EditText _txtFind; 
		private string[] _mess; 
		private bool _mapmode;
        private ExpandableListView lstResults;
		private FindResultListAdapter adpResults;

		public ProcessResults (Android.Views.View view, Android.App.Activity activity, Button btnFind, EditText txtFind, bool mapmode)
		{
			_view = view;
			_activity = activity;
			_btnFind = btnFind;
			_txtFind = txtFind;
			// Only the first '|'-separated part, _mess[0], is used, as the status text while a
			// search is busy.
			_mess = AppResources.FindHits.Split ('|');	
			_mapmode = mapmode;

			// Ergebnisliste initialisieren
			adpResults = new FindResultListAdapter (_activity, mapmode);
			adpResults.UpdateStatus ("");
            lstResults = _view.FindViewById<ExpandableListView>(Resource.Id.listfindresults);
            lstResults.ChoiceMode = Android.Widget.ChoiceMode.Single;
			lstResults.SetAdapter(adpResults); 
            
            lstResults.ChildClick += (object s, ExpandableListView.ChildClickEventArgs e) =>  
                {
                    // SetItemChecked expects a flat list position, which also counts the group
                    // row, so the child's packed position is converted first.
                    var cl = lstResults.GetFlatListPosition(ExpandableListView.GetPackedPositionForChild(e.GroupPosition, e.ChildPosition));
                    lstResults.SetItemChecked(cl, true);
                    var tmp = adpResults.SelectThis (e.ChildPosition);
                    // The object returned is compared by reference: a second click on the selected
                    // mark opens its info, and a first click only selects it.
                    if (tmp == _selectedMark)
                        OnOptionsItemSelected(menu_result_info);
                    else
                        _selectedMark = tmp;
    
                    // Wenn in Mapmode, dann die Karte bewegen
                    if (mapmode)
                    {
                        // Only marks that are IMarkPoint carry a coordinate; for any other mark
                        // the map stays where it is.
                        var m = _selectedMark.Mark as IMarkPoint;
                        if (m != null)
                        {
                            MapPage.MapPageInstance.SetCursor(m.Coordinate);
                            MapPage.MapPageInstance.CenterCursor();
                        }
                    }
                };
                

			// Event listener für Optionen
			var otherButton = _view.FindViewById<Button>(Resource.Id.btFindOptions);
			if (otherButton != null)
				otherButton.Click += (s, e) => 
					{
						var ly = _view.FindViewById<LinearLayout>(Resource.Id.viewOptions);
						// Each click toggles the options panel between visible and gone.
						ly.Visibility = (ly.Visibility == ViewStates.Visible) ? ViewStates.Gone : ViewStates.Visible; 
					};
		}

		internal void SetResult(SearchResults results)
		{
			// Adapter and list changes are posted to the UI thread, because Android views may only
			// be changed there.
			_activity.RunOnUiThread (() =>
			{
				if (results.HasResult)
				{
					adpResults.AddToList(results.Marks, results.Sort);
					// Group 0 is the only group; expanding it makes the added children visible.
					lstResults.ExpandGroup(0);
				}

				if (results.NoError)
					adpResults.UpdateStatus (results.Status); 
				else
				{
					// The status row gets the error shortened by Ellipse with limit 40, while the
					// message box shows the full text.
					adpResults.UpdateStatus (HelperX.Ellipse(results.ErrorMessage, 40));
					HelperAndroid.MessageBox (results.ErrorMessage, "");
				}
			});
		}

		internal void Busy(bool busy)
		{
			_btnFind.Enabled = !busy;
			if (busy)
			{
				// A new search drops the selection, so list actions need a fresh pick afterwards.
				_selectedMark = null;
				adpResults.ClearList();
				adpResults.UpdateStatus(_mess[0]);

				HelperAndroid.HideKeyboard (_activity, _txtFind); 
			}
			_view.Invalidate();
		}

		/// <summary>
		/// Being async void, this cannot be awaited by callers; it returns to them at the first
		/// await while a download is still running.
		/// </summary>
		internal async void OnOptionsItemSelected (int itemid)
		{
			if (itemid == ProcessResults.menu_find_options)
			{
				new FindOptions (_activity);
				return;
			}

            // Liste komplett anzeigen
            if (itemid == ProcessResults.menu_result_showall)
            {
                if (adpResults.GetChildrenCount(0) > 0)
                {
                    string text = string.Format(AppResources.MenuShowAllMap, adpResults.GetChildrenCount(0) + " ?"); 
                    HelperAndroid.MessageBoxIfYes(text, _activity, (s1, ev1) => 
                        {
                            MapPage.Show(_activity.BaseContext, adpResults.Results);
                        });
                }
                return;
            }


			// Aktion auf Liste: Daten runterladen, wenn nötig
			if (_selectedMark == null && itemid != ProcessResults.menu_find_options)
			{
				// The actions below all work on _selectedMark, so nothing runs without a
				// selection.
				HelperAndroid.ShowToast ("Please select one item first", _activity);
				return;
			}  

			// A failed download stops the action; on success _selectedMark may have been replaced
			// by a mark already in the database.
			if (await DownloadFullData () == false) 
				return; 
			// t is the activity type for the mark's info page and is used only by the info action.
			var t = MarkInfo.EditMark (_selectedMark);
			


			// Karte anzeigen
			if (itemid == ProcessResults.menu_result_show) 
			{
				var marks = new System.Collections.Generic.List<IMarkEx> ();
				marks.Add (_selectedMark);
				MapPage.Show (_activity.BaseContext, marks);
			}

			// Info anzeigen
			if (itemid == ProcessResults.menu_result_info) 
			{
				if (t != null)
					_activity.StartActivity (new Intent (_activity, t));
			}

			// Navigation zum ersten Wegpunkt
			if (itemid == ProcessResults.menu_result_navi) 
			{
				// Datensatz in DB holen und speichern, wenn nötig
				if (_selectedMark.Mark.Id == 0)
					_selectedMark.Save(true); // macht einen NewGuid, falls nötig

				// This runs after the Id == 0 check above, so a mark not yet in the database is
				// saved before navigation starts with the current NaviOptions.
				NaviStarter.Goto (_activity, new RouteEx (_selectedMark.Mark, _selectedMark.Viewmodel, App.Settings.NaviOptions), true);
			}
		}

		// On demand vom Server runterladen
		private async Task<bool> DownloadFullData ()
		{
			// Stays true when no download is needed, letting the caller go on.
			bool ret = true;

			// Route runterladen
            if (_selectedMark.Mark.Flags == EnumsConsts.FullHasPointsNeedsDownload && !string.IsNullOrEmpty(_selectedMark.Mark.Source))
            {
				// A mark with the same name and data type in the active database is used instead,
				// and no download happens.
				var exist = AllMyData.ActiveDb.FindFirstMark(_selectedMark.Mark.Name, _selectedMark.Datatype);
				if (exist != null)
				{
					_selectedMark = exist;
					return true;
				}

                // The progress activity starts before the await, and ShowResult then reports the
                // outcome to it: null on success, the error message on failure.
                _activity.StartActivity(ProgressInfo.CreateIntent(_activity, AppResources.MessageDownloadFull, _selectedMark.Mark.Name));

                var download = await HelperWeb.DownloadAsyncResult(_selectedMark.Mark.Source);
                if (download.IsOk)
                {
					// The downloaded text is passed to OnlinePortal to fill in the mark's full
					// data.
					OnlinePortal.FullDataDownloaded(_selectedMark, download.ResultAsString);
					ProgressInfo.ShowResult(null);
                }
                else
				{
					ProgressInfo.ShowResult(download.ErrorMessage);
					ret = false;
				}
            }
			return ret;
		}

	}
}
