/*
 * Shows the selected database's categories for one record type in a single-choice list and the
 * records of the chosen category in a multi-select list. Choosing a category stores its id in the
 * database and reloads the record list, and the stored category and record ids are used to restore
 * the position on the next reload. Menus add, rename and delete categories, add, paste and import
 * records, and act on selected records by deleting, showing on the map, copying or cutting, hiding
 * or exporting to GPX. Dialog results come back through OnActivityResult, keyed by the menu id
 * used as the request code. Four subclasses each fix the record type and title.
 */
using System;
using Android.Views;
using Android.Widget;
using System.IO;
using Android.Content;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Android.App;
using System.Collections.Generic;
using Android.Util;
using System.Diagnostics;
using LanmeTra.Fileselector;
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Xml;
using LanraVia;
using LanraVia.Localization;

namespace LanmeTra
{
	/// <summary>
	/// Base fragment for every record list; each subclass sets Datatype in its constructor, and
	/// this class serves as the selection listener for the record list.
	/// </summary>
	public class DbMarksFragment : FragmentPvi, AbsListView.IMultiChoiceModeListener
	{
		/// <summary>
		/// lstTables holds categories and lstMarks holds the records of selectedcat; both are found
		/// in OnActivityCreated, so they are null before that.
		/// </summary>
		ListView lstTables, lstMarks;
		ListRecordsAdapter adpTables, adpMarks;
		ActionMode mActionMode;
		Categorie selectedcat;
		/// <summary>
		/// Record type shown here; it picks which categories, records and stored selection ids the
		/// database calls use.
		/// </summary>
		internal LanraVia.Db.EnumsConsts.eDatatypes Datatype;

		// Menu ids for main menu
		const int menu_paste = 1008;
		/// <summary>
		/// Category menu ids, also passed as request codes to StartActivityForResult so
		/// OnActivityResult can tell the dialogs apart.
		/// </summary>
		const int menu_table_rename = 2001;
		const int menu_table_delete = 2002;
		const int menu_table_add = 2003;
		const int menu_table_copy = 2004;
		const int menu_table_cut = 2005;
		/// <summary>
		/// Record menu ids for the options menu; menu_record_import is also the file selector's
		/// request code.
		/// </summary>
		const int menu_record_selectall = 3006;
		const int menu_record_add = 3007;
		const int menu_record_import = 3008;
		// menu ids for selection menu
		const int menu_selection_delete = 4001;
		const int menu_selection_show = 4002;
		const int menu_selection_copy = 4003;
		const int menu_selection_cut = 4004;
		const int menu_selection_hide = 4005;
		const int menu_selection_exportgpx = 4006;
		const int menu_selection_exportgpx_email = 4007;
		static bool b = false;
		/// <summary>
		/// Snapshot of lstMarks.CheckedItemPositions taken in UpdateChecked; the action-mode
		/// commands index it by adapter position.
		/// </summary>
		SparseBooleanArray selectedrecords;
		/// <summary>
		/// Set by select-all to skip the per-item recount until the last item is checked.
		/// </summary>
		bool noitemcheck = false;
		/// <summary>
		/// Number of positions whose checked value is true, as counted in UpdateChecked.
		/// </summary>
		int CountChecked;


		/// <summary>
		/// Views are looked up here rather than in a constructor because View only exists once the
		/// layout has been inflated.
		/// </summary>
		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			lstTables = View.FindViewById<ListView>(Resource.Id.listview1);
			lstTables.ChoiceMode = ChoiceMode.Single;

			lstMarks = View.FindViewById<ListView>(Resource.Id.listview2);
			// MultipleModal starts an action mode on long press, which calls back into the
			// IMultiChoiceModeListener methods below.
			lstMarks.ChoiceMode = ChoiceMode.MultipleModal;
			lstMarks.SetMultiChoiceModeListener(this);
			lstMarks.FastScrollEnabled = true;
		}


		/// <summary>
		/// Handlers are attached here and removed in OnPause, so every pause and resume cycle
		/// leaves exactly one subscription per event.
		/// </summary>
		public override void OnResume()
		{
			base.OnResume();

			lstTables.ItemClick += lstTables_ItemClick;
			lstTables.ItemLongClick += lstTables_ItemLongClick;
			lstMarks.ItemClick += lstMarks_ItemClick;

			Update();

		}

		public override void OnPause()
		{
			base.OnPause();

			lstTables.ItemClick -= lstTables_ItemClick;
			lstTables.ItemLongClick -= lstTables_ItemLongClick;
			lstMarks.ItemClick -= lstMarks_ItemClick;
		}

		/// <summary>
		/// Reloads when the fragment becomes active again, so it picks up changes made on other
		/// pages.
		/// </summary>
		public override void OnActivated()
		{
			base.OnActivated();

			Update();
		}

		void Update()
		{
			SetDb();
		}


		/// <summary>
		/// Rebuilds both adapters from the database whenever this runs, which is how deletes,
		/// pastes and renames become visible. Nothing happens before the views exist or while no
		/// database is selected.
		/// </summary>
		void SetDb()
		{
			if (lstTables != null && AllMyData.SelectedDb != null)
			{
				adpTables = new ListRecordsAdapter(Activity, AllMyData.SelectedDb.GetCategories(Datatype), Resource.Layout.listitem_2l, null, true);
				lstTables.Adapter = adpTables;

				// Restores the category stored in the database; FindPositionFromId maps its id to
				// a list position for SelectTable.
				var id = AllMyData.SelectedDb.GetSelectedCategorieId(Datatype);
				var pos = adpTables.FindPositionFromId(id);

				SelectTable(pos);
			}

		}


		/// <summary>
		/// Any open selection action mode is closed first, because selectedrecords refers to
		/// positions in the old record list.
		/// </summary>
		void SelectTable(int pos)
		{
			// if selection mode then bye bye
			if (mActionMode != null)
				mActionMode.Finish();

			// select stuff
			selectedcat = (Categorie)(object)adpTables[pos];
			// A position with no Categorie leaves the record list unchanged.
			if (selectedcat != null)
			{
				lstTables.SetItemChecked(pos, true);
				lstTables.SmoothScrollToPosition(pos);

				// Stores the choice so SetDb can restore it on the next reload.
				AllMyData.SelectedDb.SetSelectedCategorieId(Datatype, selectedcat.Id);

				Debugger.Log(1, "DbMarksFragment.SelectTable", selectedcat.Name + " " + selectedcat.Info);

				adpMarks = new ListRecordsAdapter(Activity, AllMyData.SelectedDb.GetCategorieRecords(Datatype, selectedcat.Id), Resource.Layout.listitem_2m, AllMyData.SelectedDb, App.Settings.InfoInRecordlist);
				lstMarks.Adapter = adpMarks;

				// Scrolls to the last opened record without checking it, so no selection mode
				// starts.
				var id = AllMyData.SelectedDb.GetSelectedMarkId(Datatype);
				var p = adpMarks.FindPositionFromId(id);
				lstMarks.SetSelectionFromTop(p, 0);
			}

		}

		/// <summary>
		/// Stores the clicked record as the selected one, then opens the editor activity matching
		/// Datatype, wrapping the record in its Ex class together with the database.
		/// </summary>
		public void lstMarks_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			IMark mark = adpMarks[e.Position];

			if (mark != null)
			{
				Debugger.Log(1, "DbMarksFragment.SelectMark", mark.Name + " " + mark.Info);
				AllMyData.SelectedDb.SetSelectedMarkId(Datatype, mark.Id);

				if (Datatype == EnumsConsts.eDatatypes.Wps)
					StartActivity(new Intent(Activity, MarkInfo.EditMark(new WaypointEx(mark as Waypoint, AllMyData.SelectedDb)) ));

				else if (Datatype == EnumsConsts.eDatatypes.Routes)
					StartActivity(new Intent(Activity, MarkInfo.EditMark(new RouteEx(mark as Route, AllMyData.SelectedDb)) ));

				else if (Datatype == EnumsConsts.eDatatypes.Tracks)
					StartActivity(new Intent(Activity, MarkInfo.EditMark(new TrackEx(mark as Track, AllMyData.SelectedDb)) ));

				else if (Datatype == EnumsConsts.eDatatypes.Maps)
					StartActivity(new Intent(Activity, MarkInfo.EditMark(new MapEx(mark as MapItem, AllMyData.SelectedDb)) ));
			}
		}

		public void lstTables_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			SelectTable(e.Position);
		}


		/// <summary>
		/// Selects the long-pressed category first, so the popup's rename and delete act on that
		/// category.
		/// </summary>
		private void lstTables_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
		{
			SelectTable(e.Position);
			var menu = new PopupMenu(Activity, e.View);

			var m1 = menu.Menu.Add(0, DbMarksFragment.menu_table_rename, 0, AppResources.RenameText);
			m1.SetShowAsAction(ShowAsAction.Never);

			var m2 = menu.Menu.Add(0, DbMarksFragment.menu_table_delete, 0, AppResources.TableDelete);
			m2.SetShowAsAction(ShowAsAction.Never);

			// Popup clicks are routed to OnOptionsItemSelected, so popup and options menu share
			// one handler.
			menu.MenuItemClick += (s1, arg1) => OnOptionsItemSelected(arg1.Item);
			menu.DismissEvent += (s2, arg2) => Console.WriteLine("menu dismissed");

			menu.Show();
		}

		/// <summary>
		/// Items are added only when the selected database holds this Datatype; otherwise only the
		/// base menu shows.
		/// </summary>
		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			base.OnCreateOptionsMenu(menu, inflater);

			// if DB with this datatype
			if (AllMyData.SelectedDb.Has(Datatype))
			{
				// add table
				var m1 = menu.Add(0, DbMarksFragment.menu_table_add, 0, AppResources.TableAdd);
				m1.SetShowAsAction(ShowAsAction.IfRoom);
				m1.SetIcon(HelperAndroid.StyleId(Activity.Theme, (int)StyleId.menu_table_add));

				// add record
				var m99 = menu.Add(0, DbMarksFragment.menu_record_add, 0, DbHelper.NewRecord(Datatype));
				m99.SetShowAsAction(ShowAsAction.IfRoom);
				m99.SetIcon(HelperAndroid.StyleId(Activity.Theme, (int)StyleId.menu_record_add));

				// paste
				var m96 = menu.Add(0, DbMarksFragment.menu_paste, 0, AppResources.AppBarPaste);
				m96.SetShowAsAction(ShowAsAction.IfRoom);
				m96.SetIcon(HelperAndroid.StyleId(Activity.Theme, (int)StyleId.menu_paste));

				// sel all
				var m97 = menu.Add(0, DbMarksFragment.menu_record_selectall, 0, AppResources.SelectAll);
				m97.SetShowAsAction(ShowAsAction.Never);

				var m98 = menu.Add(0, DbMarksFragment.menu_record_import, 0, "Import");
				m98.SetShowAsAction(ShowAsAction.Never);
			}
		}


		/// <summary>
		/// Handles both the options menu and the category popup; each handled id returns true.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case DbMarksFragment.menu_table_add:
					// The list of existing names is passed to the naming dialog; the entered name
					// comes back as the "newname" extra in OnActivityResult.
					StartActivityForResult(NameDbObject.CreateIntentForReturn(View.Context, AppResources.TextNewTable, AppResources.MessageDatabaseName, "", AllMyData.SelectedDb.GetCategoriesNames(Datatype)), menu_table_add);
					return true;


				case DbMarksFragment.menu_table_rename:
					StartActivityForResult(NameDbObject.CreateIntentForReturn(View.Context, AppResources.RenameText, AppResources.MessageDatabaseName, selectedcat.Name, AllMyData.SelectedDb.GetCategoriesNames(Datatype)), menu_table_rename);
					return true;


				case DbMarksFragment.menu_table_delete:
					var s1 = String.Format(AppResources.TableDeleteMessage, selectedcat.Name);
					// The lambda runs only if the user confirms. After deleting, it flags the map
					// page for a delete check and reloads the lists.
					HelperAndroid.MessageBoxIfYes(s1, Activity, (s, ev) =>
												  {
						AllMyData.SelectedDb.DeleteCategorie(selectedcat.Id);
						HelperAndroid.ShowToast("Table deleted: " + selectedcat.Name, Activity);
						MapPage.NeedDeleteCheck = true;
						Update();
					});
					return true;


				case DbMarksFragment.menu_record_add:
					var type = MarkInfo.NewMark(selectedcat, Datatype, AllMyData.SelectedDb);
					if (type != null)
						StartActivity(new Intent(Activity, type));
					return true;

				// Pastes the clipboard into the selected category. The lists are reloaded only if
				// the paste returns a category, but the warning text is shown either way.
				case DbMarksFragment.menu_paste:
					var warntext = "";
					var copycat = CopyPaste.Paste(AllMyData.SelectedDb, selectedcat, out warntext);
					if (copycat != null)
						Update();
					HelperAndroid.ShowToast(warntext, Activity);
					return true;

				case DbMarksFragment.menu_table_copy:
					HelperAndroid.TodoToast("menu_table_copy " + selectedcat.Name, Activity);
					return true;

				case DbMarksFragment.menu_table_cut:
					HelperAndroid.TodoToast("menu_table_cut " + selectedcat.Name, Activity);
					return true;

				case DbMarksFragment.menu_record_import:

					// Map records are imported from qmz files and all other types from gpx files.
					var ext = Datatype == EnumsConsts.eDatatypes.Maps ? "qmz" : "gpx";
					var MyPath = App.Settings.LastImportPath;

					StartActivityForResult(FileSelector.CreateIntent(View.Context, "Select " + ext + "-file to import", MyPath, ext), DbMarksFragment.menu_record_import);
					return true;

				// With 3 records, noitemcheck is true while checking positions 0 and 1 and false
				// for position 2, so the count and title are updated once, on the last item.
				case DbMarksFragment.menu_record_selectall:
					var count = lstMarks.Adapter.Count;
					for (int i = 0; i < count; i++)
					{
						noitemcheck = (i < count - 1);
						lstMarks.SetItemChecked(i, true);
					}
					return true;

				default:
					return base.OnOptionsItemSelected(item);
			}
		}

		/// <summary>
		/// Only Ok results are handled; a cancelled dialog changes nothing.
		/// </summary>
		public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			if (resultCode == (int)Android.App.Result.Ok)
			{
				if (requestCode == DbMarksFragment.menu_table_add)
				{
					var newname = data.GetStringExtra("newname");

					AllMyData.SelectedDb.SaveCategorie(new Categorie { Name = newname, Datatype = Datatype });

					HelperAndroid.ShowToast(AppResources.TextNewTable + " -> OK\n" + newname, Activity);
				}

				else if (requestCode == menu_table_rename)
				{
					var newname = data.GetStringExtra("newname");

					// The toast is built before the name is changed, so it shows the old and the
					// new name.
					HelperAndroid.ShowToast(selectedcat.Name + " renamed to " + newname, Activity);

					selectedcat.Name = newname;
					AllMyData.SelectedDb.SaveCategorie(selectedcat);
				}

				else if (requestCode == menu_record_import)
				{
					// Remembers the chosen folder as the next start path, then hands an unstarted
					// import task to the ProgressInfo activity, with a callback that shows the
					// import's result text.
					var selectedfileobject = data.GetStringExtra("selectedfileobject");

					if (!string.IsNullOrWhiteSpace(selectedfileobject))
					{
						try
						{
							App.Settings.LastImportPath = Path.GetDirectoryName(selectedfileobject);
							Action<string> showresult = (result) => { ProgressInfo.ShowResult(result); };
							var task = new Task(() => Import.ImportFile(selectedcat, Datatype, AllMyData.SelectedDb, selectedfileobject, showresult));
							StartActivity(ProgressInfo.CreateIntent(View.Context, "importing", "is busy", task));
						}
						catch (Exception ex)
						{
							HelperExceptions.ExeptionMessage(ex, true);
						}
					} // file selected
				} // menu_record_import
			} // ok
		} // onActivityResult

		/// <summary>
		/// CheckedItemPositions can hold entries whose value is false for unchecked items, so only
		/// true values are counted rather than using Size().
		/// </summary>
		void UpdateChecked()
		{
			CountChecked = 0;
			selectedrecords = lstMarks.CheckedItemPositions;
			for (int i = 0; i < selectedrecords.Size(); i++)
				if (selectedrecords.ValueAt(i))
					CountChecked++;
		}

		/// <summary>
		/// Refreshes the count and the action mode title after each check change, except during
		/// select-all as described above.
		/// </summary>
		public void OnItemCheckedStateChanged(ActionMode mode, int position, long id, bool @checked)
		{
			if (noitemcheck)
				return;

			UpdateChecked();
			mode.Title = String.Format(AppResources.RecordsSelected, DbHelper.CountRecords(Datatype, CountChecked));
			Debugger.Log(1, "OnItemCheckedStateChanged", position.ToString() + " " + @checked);
		}


		/// <summary>
		/// Commands for the checked records. Each one walks the adapter positions and acts on those
		/// set in selectedrecords.
		/// </summary>
		public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
		{
			Debugger.Log(1, "OnActionItemClicked", item.TitleFormatted.ToString());

			switch (item.ItemId)
			{

				case menu_selection_delete:
					var s1 = String.Format(AppResources.MessageDeleteItems, DbHelper.CountRecords(Datatype, CountChecked));
					HelperAndroid.MessageBoxIfYes(s1, Activity, (s, ev) =>
												  {
						// Deletes by the adapter's item id cast to int. The toast reports
						// CountChecked, the count from the last UpdateChecked.
						for (int i = 0; i < adpMarks.Count; i++)
							if (selectedrecords.Get(i))
								AllMyData.SelectedDb.DeleteItem((int)adpMarks.GetItemId(i), Datatype);

						HelperAndroid.ShowToast(String.Format(AppResources.RecordsDeleted, DbHelper.CountRecords(Datatype, CountChecked)), Activity);

						mode.Finish();
						MapPage.NeedDeleteCheck = true;

						Update();
					});
					return true;



				// Makes any hidden selected record visible and saves it, merges every record's
				// area into one LocationArea, and opens the map on that area.
				case menu_selection_show:
					var la = new LocationArea();
					for (int i = 0; i < adpMarks.Count; i++)
					{
						if (selectedrecords.Get(i))
						{
							var mark = adpMarks[i];

							if (!mark.Visible)
							{
								mark.Visible = true;
								AllMyData.SelectedDb.SaveMark(mark);
							}
							la.Join(AllMyData.SelectedDb.GetArea(mark));
						}
					}
					mode.Finish();
					MapPage.Show(Activity, la, true);
					return true;



				case menu_selection_copy:
				case menu_selection_cut:
					// The last argument is true only for cut; every selected record is then added
					// to the clip. The toast counts the clip with type All.
					CopyPaste.InitCopy(AllMyData.SelectedDb, selectedcat, item.ItemId == menu_selection_cut);
					for (int i = 0; i < adpMarks.Count; i++)
						if (selectedrecords.Get(i))
							CopyPaste.AddToClip(adpMarks[i]);

					HelperAndroid.ShowToast(String.Format(AppResources.CopyPasteCopied, DbHelper.CountRecords(EnumsConsts.eDatatypes.All, CopyPaste.Count)), Activity);

					mode.Finish();
					return true;



				// Saves only records whose visibility changes, then refreshes the list. The action
				// mode stays open.
				case menu_selection_hide:
					for (int i = 0; i < adpMarks.Count; i++)
					{
						if (selectedrecords.Get(i))
						{
							var mark = adpMarks[i];
							if (mark.Visible)
							{
								mark.Visible = false;
								AllMyData.SelectedDb.SaveMark(mark);
							}
						}
					}
					adpMarks.NotifyDataSetChanged();

					return true;


				// Collects the selected records and exports them to one GPX file under GPX_ROOT.
				case menu_selection_exportgpx:
				case menu_selection_exportgpx_email:
					var marks = new List<IMark>();
					for (int i = 0; i < adpMarks.Count; i++)
						if (selectedrecords.Get(i))
							marks.Add(adpMarks[i]);

					string filename;

					// One record takes its own name as the file name. Several records get the
					// current time, the category name and the formatted count, for example 3
					// records in a category.
					if (marks.Count == 1)
						filename = System.IO.Path.Combine(HelperStorage.GPX_ROOT, marks[0].Name + ".gpx");
					else
						filename = System.IO.Path.Combine(HelperStorage.GPX_ROOT, HelperX.NowToString() + "_" + selectedcat.Name + "_" + DbHelper.CountRecords(Datatype, marks.Count) + ".gpx");
					try
					{

						// Called by the export with the exported count. Plain export reports the
						// path and announces the file when count is above zero. The email variant
						// sends the file only when count is above zero.
						Action<int> showresult = (count) =>
						{

							if( item.ItemId == DbMarksFragment.menu_selection_exportgpx)
							{
								ProgressInfo.ShowResult(String.Format("{0} exported to \n{1}", DbHelper.CountRecords(Datatype, count), filename));
								if (count > 0)
									HelperAndroid.BroadcastNewFile(filename);
							}

							else if (item.ItemId == DbMarksFragment.menu_selection_exportgpx_email && count > 0)
							{
								ProgressInfo.ShowResult(null);
								HelperAndroid.EmailFile(filename, Activity);
							}
						};

						// The FileStream is created inside the task, and the using block closes it
						// after Export returns.
						var task = new Task(() =>
						{
							using (var r = new FileStream(filename, FileMode.Create))
							{
								var gpx = new Gpx();
								gpx.Export(r, marks, AllMyData.SelectedDb, showresult);
							}
						});
						StartActivity(ProgressInfo.CreateIntent(View.Context, "exporting", "is busy", task));
					}
					catch (Exception ex)
					{
						HelperExceptions.ExeptionMessage(ex, true);
					}
					return true;

				default:
					return base.OnOptionsItemSelected(item);
			}
		}

		/// <summary>
		/// Built once per action mode. The first three items always show on the bar; the rest sit
		/// in the overflow.
		/// </summary>
		public bool OnCreateActionMode(ActionMode mode, IMenu menu)
		{
			var m1 = menu.Add(0, DbMarksFragment.menu_selection_delete, 0, AppResources.AppBarDeleteButtonText);
			m1.SetShowAsAction(ShowAsAction.Always);
			m1.SetIcon(HelperAndroid.StyleId(Activity.Theme, (int)StyleId.menu_records_delete));

			var m2 = menu.Add(0, DbMarksFragment.menu_selection_show, 0, AppResources.AppBarShowInMap);
			m2.SetShowAsAction(ShowAsAction.Always);
			m2.SetIcon(HelperAndroid.StyleId(Activity.Theme, (int)StyleId.menu_records_show));

			var m3 = menu.Add(0, DbMarksFragment.menu_selection_copy, 0, AppResources.AppBarCopy);
			m3.SetShowAsAction(ShowAsAction.Always);
			m3.SetIcon(HelperAndroid.StyleId(Activity.Theme, (int)StyleId.menu_copy));

			var m4 = menu.Add(0, DbMarksFragment.menu_selection_hide, 0, AppResources.HideAll);
			m4.SetShowAsAction(ShowAsAction.Never);

			var m5 = menu.Add(0, DbMarksFragment.menu_selection_cut, 0, AppResources.AppBarCut);
			m5.SetShowAsAction(ShowAsAction.Never);

			var m6 = menu.Add(0, DbMarksFragment.menu_selection_exportgpx, 0, "Export GPX");
			m6.SetShowAsAction(ShowAsAction.Never);

			var m7 = menu.Add(0, DbMarksFragment.menu_selection_exportgpx_email, 0, "Send eMail GPX");
			m7.SetShowAsAction(ShowAsAction.Never);

			return true;
		}

		/// <summary>
		/// Clears the stored mode so SelectTable does not finish a mode that has already ended.
		/// </summary>
		public void OnDestroyActionMode(ActionMode mode)
		{
			mActionMode = null;
		}

		/// <summary>
		/// Keeps the mode so SelectTable can finish it; returning false tells Android the menu was
		/// not changed.
		/// </summary>
		public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
		{
			mActionMode = mode;
			return false; // Return false if nothing is done
		}
	} // class


	// derived classes for each type (not optimal but ok)
	public class TrMarksFragment : DbMarksFragment
	{
		/// <summary>
		/// Each subclass sets the tab name, the record type and the shared two-list layout, and
		/// inherits all behavior.
		/// </summary>
		public TrMarksFragment()
		{
			this.Name = AppResources.TextDbTracks;
			this.Datatype = EnumsConsts.eDatatypes.Tracks;
			this.LayoutId = Resource.Layout.dblists_layout;
		}
	}

	public class RtMarksFragment : DbMarksFragment
	{
		public RtMarksFragment()
		{
			this.Name = AppResources.TextDbRoute;
			this.Datatype = EnumsConsts.eDatatypes.Routes;
			this.LayoutId = Resource.Layout.dblists_layout;
		}
	}

	public class WpMarksFragment : DbMarksFragment
	{
		public WpMarksFragment()
		{
			this.Name = AppResources.TextDbWps;
			this.Datatype = EnumsConsts.eDatatypes.Wps;
			this.LayoutId = Resource.Layout.dblists_layout;
		}
	}

	public class MapMarksFragment : DbMarksFragment
	{
		public MapMarksFragment()
		{
			this.Name = AppResources.TextDbMaps;
			this.Datatype = EnumsConsts.eDatatypes.Maps;
			this.LayoutId = Resource.Layout.dblists_layout;
		}
	}
} // namespace qvm 
