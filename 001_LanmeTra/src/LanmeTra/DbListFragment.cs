/*
 * Shows every database from AllMyData in a single-choice list. It keeps AllMyData.SelectedDb, the
 * checked row and the hosting pivot's tab titles in step. A tap or a long-press goes through
 * SelectDb, which writes SelectedDb and renames tabs 1 to 4 of the PivotControl to match what the
 * database holds. The long-press popup and the options menu both feed one OnOptionsItemSelected
 * switch, which acts on SelectedDb. Adding and renaming open NameDbObject with the menu id as
 * request code, and OnActivityResult applies the returned "newname". Actions that change the set
 * of databases rebuild the adapter through GetDbList.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Diagnostics;
using Android.Support.V4.App;

using LanraVia;
using LanraVia.Db;
using LanraVia.Localization;
using LanraVia.Navi;

namespace LanmeTra
{
	internal class DbListFragment : FragmentPvi
	{
		public DbListFragment()
			: base()
		{
			Name = AppResources.DatabasesText;
			LayoutId = Resource.Layout.DatabaseSelect;
		}

		ListView lstDBs;
		ListDbAdapter adpDBs;

		/// <summary>
		/// These ids serve both as menu item ids and, for add and rename, as the request codes that
		/// OnActivityResult matches.
		/// </summary>
		const int menu_db_rename = 1001;
		const int menu_db_delete = 1002;
		const int menu_db_add = 1003;
		const int menu_db_setactive = 1004;
		const int menu_db_changepath = 1005;
		const int menu_db_exportgpx = 1006;

		#region  ---  OnEvents --------------------------------------------------

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);
			// The view exists only after base.OnActivityCreated, so the list is looked up and
			// filled here once; later changes call GetDbList again.
			lstDBs = View.FindViewById<ListView>(Resource.Id.lstDBs);
			lstDBs.ChoiceMode = ChoiceMode.Single;
			GetDbList();
		}

		public override void OnResume()
		{
			base.OnResume();
			// Handlers are attached on resume and detached on pause so repeated resume cycles do
			// not stack duplicate subscriptions; removal with a new delegate works because C#
			// matches delegates by target and method.
			lstDBs.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(lstDBs_ItemClick);
			lstDBs.ItemLongClick += new EventHandler<AdapterView.ItemLongClickEventArgs>(lstDBs_ItemLongClick);
			// Re-applies the current selection, which may have changed while another screen was
			// shown.
			Update();
		}

		public override void OnPause()
		{
			base.OnPause();
			lstDBs.ItemClick -= new EventHandler<AdapterView.ItemClickEventArgs>(lstDBs_ItemClick);
			lstDBs.ItemLongClick -= new EventHandler<AdapterView.ItemLongClickEventArgs>(lstDBs_ItemLongClick);
		}

		private void GetDbList()
		{
			// A fresh adapter is built each time from AllDBsFileObjects, so additions, renames and
			// deletions show up; callers follow with Update where the checked row must be
			// restored.
			adpDBs = new ListDbAdapter(Activity, AllMyData.AllDBsFileObjects(), Resource.Layout.DatabaseItemLine);
			lstDBs.Adapter = adpDBs;
		}

		private void Update()
		{
			// Maps the selected database to its list position and selects it again, so the checked
			// row, scroll position and tab titles match SelectedDb.
			SelectDb(AllMyData.DbIdx(AllMyData.SelectedDb));
		}

		private void SelectDb(int pos)
		{
			// AllDBs is indexed by list position, so list rows and AllDBs must stay in the same
			// order.
			AllMyData.SelectedDb = AllMyData.AllDBs[pos];
			lstDBs.SetItemChecked(pos, true);
			lstDBs.SmoothScrollToPosition(pos);
			Debugger.Log(1, "DbListFragment.SelectDb", AllMyData.SelectedDb.Name);
      PivotControl pc = (PivotControl)this.Activity;
      // Slot 0 is unused; slots 1 to 4 line up with pivot fragments 1 to 4. A data type the
      // database lacks gets an empty title, e.g. a database with only tracks and routes leaves
      // fragments 3 and 4 titled "".
      string[] newname = new string[5];
      newname[1] = AllMyData.SelectedDb.HasTracks ? LanraVia.Localization.AppResources.TextDbTracks : ""; 
      newname[2] = AllMyData.SelectedDb.HasRoutes ? LanraVia.Localization.AppResources.TextDbRoute : ""; 
      newname[3] = AllMyData.SelectedDb.HasWps ? LanraVia.Localization.AppResources.TextDbWps : ""; 
      newname[4] = AllMyData.SelectedDb.HasMaps ? LanraVia.Localization.AppResources.TextDbMaps : "";
      bool doupdate = false;
      for (int i = 1; i <= 4; i++)
      {
        if (newname[i] != pc.FragmentsPvi[i].Name)
        {
          pc.FragmentsPvi[i].Name = newname[i];
          doupdate = true;
        }
      }
      // The indicator is refreshed only when at least one title really changed.
      if (doupdate)
      {
        pc.Indicator.NotifyDataSetChanged();
      }
      
    }

		public void lstDBs_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			SelectDb(e.Position);
		}

		void lstDBs_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
		{
			// Selecting first makes the menu's enabled states and the later OnOptionsItemSelected
			// call act on the pressed row.
			SelectDb(e.Position);

			PopupMenu pop = new PopupMenu(Activity, e.View);

			// set as active db needs to be standard db
			IMenuItem menu_active = pop.Menu.Add(0, menu_db_setactive, 0, AppResources.DbActivate);
			// Activation is blocked for the database that is already active and for GpsOnlineLogs
			// and SharedLocations.
			menu_active.SetEnabled(AllMyData.SelectedDb != AllMyData.ActiveDb 
																																			&& AllMyData.SelectedDb != AllMyData.GpsOnlineLogs
																																			&& AllMyData.SelectedDb != AllMyData.SharedLocations);

			IMenuItem menu_rename = pop.Menu.Add(0, menu_db_rename, 0, AppResources.RenameText);
			// The active database can be neither renamed nor deleted.
			menu_rename.SetEnabled(AllMyData.SelectedDb != AllMyData.ActiveDb);

			IMenuItem menu_delete = pop.Menu.Add(0, menu_db_delete, 0, AppResources.DatabaseDelete);
			menu_delete.SetEnabled(AllMyData.SelectedDb != AllMyData.ActiveDb);

			pop.Menu.Add(0, menu_db_exportgpx, 0, "Export GPX");

			{
				pop.MenuItemClick += delegate (object s1, PopupMenu.MenuItemClickEventArgs arg1)
				{
					// Popup choices reuse the options-menu switch, so both menus share one set of
					// actions.
					OnOptionsItemSelected(arg1.Item);
				};

				pop.DismissEvent += (s2, arg2) => { System.Console.WriteLine("menu dismissed"); };

				pop.Show();
			}
		}

		#endregion

		#region  ---  Menu --------------------------------------------------
		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			base.OnCreateOptionsMenu(menu, inflater);
			IMenuItem menu_add = menu.Add(0, menu_db_add, 0, AppResources.DatabaseAdd);
			// Add always shows as a toolbar icon; the path entry stays in the overflow menu.
			menu_add.SetShowAsAction(ShowAsAction.Always);
			menu_add.SetIcon(HelperAndroid.StyleId(Activity.Theme, Resource.Attribute.add));
			IMenuItem menu_changepath = menu.Add(0, menu_db_changepath, 0, "Change db-path");
			menu_changepath.SetShowAsAction(ShowAsAction.Never);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case menu_db_setactive:
					AllMyData.ActiveDb = AllMyData.SelectedDb;
					// The list is rebuilt after the active database changes, and Update checks the
					// selected row again in the new adapter.
					GetDbList();
					Update();
					return true;
				case menu_db_add:
					// Existing names are passed so NameDbObject can reject a duplicate before
					// returning.
					StartActivityForResult(NameDbObject.CreateIntentForReturn(this.View.Context, AppResources.MessageNewDatabase, AppResources.MessageDatabaseName, "", AllMyData.AllDBsNames()), menu_db_add);
					return true; //handled
				case menu_db_rename:
					StartActivityForResult(NameDbObject.CreateIntentForReturn(this.View.Context, AppResources.RenameText, AppResources.MessageDatabaseName, AllMyData.SelectedDb.Name, AllMyData.AllDBsNames()), menu_db_rename);
					return true; //handled
				case menu_db_changepath:
					HelperAndroid.TodoToast("menu_db_changepath ", Activity);
					return true; //handled
				case menu_db_exportgpx:
					HelperAndroid.TodoToast("menu_db_exportgpx ", Activity);
					return true; //handled
				case menu_db_delete:
					string msg = string.Format(AppResources.DatabaseDeleteMessage, AllMyData.SelectedDb.Name);
					HelperAndroid.MessageBoxIfYes(msg, Activity,
						delegate (object s, DialogClickEventArgs ev)
						{
							// The list is rebuilt and MapPage is told to check for removed data
							// only when the delete succeeds.
							if (AllMyData.Delete(AllMyData.SelectedDb))
							{
								HelperAndroid.ShowToast("Db deleted: " + AllMyData.SelectedDb.Name, Activity);
								GetDbList();
								MapPage.NeedDeleteCheck = true;
								Update();
							}
						}
					  );
					return true;  //handled
			}
			return base.OnOptionsItemSelected(item);
		}

		public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			// A cancelled dialog returns Result.Canceled and is ignored here.
			if (resultCode == (int)Result.Ok)
			{
				if (requestCode == menu_db_add)
				{
					string newname = data.GetStringExtra("newname");
					// The new database is created for routes, waypoints, tracks and maps together;
					// a null result means creation failed.
					var newDb = AllMyData.CreateStandardDb(newname, EnumsConsts.eDatatypes.Route| EnumsConsts.eDatatypes.WP | EnumsConsts.eDatatypes.Track | EnumsConsts.eDatatypes.Maps);
					if (newDb != null)
					{
						HelperAndroid.ShowToast("New db created: " + newname, Activity);
						AllMyData.SelectedDb = newDb;

						GetDbList();
					}
					else
					{
						HelperAndroid.TodoToast("Error creating " + newname, Activity);
					}
				}
				else if (requestCode == menu_db_rename)
				{
					string newname = data.GetStringExtra("newname");
					// RenameDb returns the renamed database object, which replaces SelectedDb;
					// null means the rename failed and the old selection stays.
					var tn = AllMyData.RenameDb(AllMyData.SelectedDb, newname);
					if (tn != null)
					{
						HelperAndroid.ShowToast(AllMyData.SelectedDb.Name + " renamed to " + newname, Activity);
						AllMyData.SelectedDb = tn;
						GetDbList();
					}
					else
					{
						HelperAndroid.TodoToast("Error renaming " + newname, Activity);
					}
				}
				else if (requestCode == menu_db_changepath)
				{
					string newname = data.GetStringExtra("selectedfileobject");
					HelperAndroid.TodoToast("menu_db_changepath " + newname, Activity);
				}
			}
		}
		#endregion



		internal static int lastpos = -1;
	}
}
