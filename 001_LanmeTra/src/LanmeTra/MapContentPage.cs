/*
 * Lets the user choose one main map and one first overlay from the maps held in AllMyData.AllDBs,
 * and lists the current map content in an expandable list. The caller must set the static
 * MarksInMapInstance before starting the activity, because OnCreate and its Init methods read the
 * current main map, first overlay and content from it. Choosing a spinner entry makes that map
 * visible, hides every other visible entry, saves each changed mark through its own view model,
 * and raises MapPage.NeedMapsRecreate when the position changed. The info buttons open whatever
 * editor MarkInfo.EditMark returns, and the cache button hands the same MarksInMap on to
 * CacheFiller.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Android.Content.PM;

namespace LanmeTra
{
    [Activity]
    public class MapContentPage : Activity
    {
        /// <summary>
        /// Must be assigned before this activity starts, since OnCreate reads it directly; the
        /// fill-cache button passes the same instance on to CacheFiller.
        /// </summary>
        internal static MarksInMap MarksInMapInstance;
        private Button btnMainMapInfo;
        private Button btnMainMapFillCache;
        private Button btnOverlayInfo;
        private Button btnOverlayFillCache;
        MapContentAdapter adpMapContent;
        ExpandableListView lstMapContent;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Appends the activation expiry text and the page title to the title the activity
            // already has.
            this.Title += App.UserActivation.TitleExpire + " - " + LanraVia.Localization.AppResources.MapSettingsPageTitle;

            SetTheme(App.Settings.LightTheme ? Resource.Style.QvLightTheme : Resource.Style.QvDarkTheme);
            SetContentView(Resource.Layout.MapContentPage);

            btnMainMapInfo = FindViewById<Button>(Resource.Id.btnMainMapInfo);
            btnMainMapFillCache = FindViewById<Button>(Resource.Id.btnMainMapFill);
            btnMainMapFillCache.Text = LanraVia.Localization.AppResources.TextCacheFill;
            // Starts disabled; the main-map ItemSelected handler enables it only for a MapItem
            // whose UseCache is set.
            btnMainMapFillCache.Enabled = false;
            btnMainMapFillCache.Click += (s, e) =>
            {
                // CacheFiller gets its map context through its static field rather than the
                // intent, so it is assigned right before the activity is started.
                CacheFiller.MarksInMapInstance = MarksInMapInstance;
                StartActivity(typeof(CacheFiller));
            };

            FindViewById<TextView>(Resource.Id.txtMainMap).Text = LanraVia.Localization.AppResources.TextMainMap;
            FindViewById<TextView>(Resource.Id.txtOverlayFirst).Text = LanraVia.Localization.AppResources.TextOverlayFirst;
            FindViewById<TextView>(Resource.Id.txtMarks).Text = LanraVia.Localization.AppResources.TextMarks;

            InitMainMap();
            InitFirstOverlay();
            InitPM();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        private void InitMainMap()
        {
            // Stays 0 when no entry's key matches the current main map; the lambdas below capture
            // this local, so it keeps tracking the selected position after InitMainMap returns.
            int idx_currentmap = 0;
            string idx_currentmap_str = LanraVia.Db.DbHelper.GetUniqueKey(MarksInMapInstance.CurrentMainmap);
            var alldata = new List<LanraVia.Db.MapEx>();
            // Placeholder entry with a null view model; the selection code treats index 0 as
            // "none", never showing it and disabling the info button for it.
            alldata.Add(new LanraVia.Db.MapEx(new LanraVia.Db.MapItem() { Name = "- " + LanraVia.Localization.AppResources.TextNone + " -" }, null));
            foreach (LanraVia.Db.ViewModel vm in AllMyData.AllDBs)
                foreach (var map in vm.MainMaps())
                    alldata.Add(new LanraVia.Db.MapEx(map, vm));
            // Sorted before the key search so the index found below is the spinner position.
            alldata.Sort();
            // Matches by DbHelper.GetUniqueKey because the MapEx objects here are freshly built
            // and cannot be compared by reference with the current main map.
            for (int i = 0; i < alldata.Count; i++)
                if (LanraVia.Db.DbHelper.GetUniqueKey(alldata[i]) == idx_currentmap_str)
                {
                    idx_currentmap = i;
                    break;
                }

            Spinner lstMainMaps = FindViewById<Spinner>(Resource.Id.spinnerMainMaps);
            ArrayAdapter<LanraVia.Db.MapEx> adapter = new ArrayAdapter<LanraVia.Db.MapEx>(this, Android.Resource.Layout.SimpleSpinnerItem, alldata);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            lstMainMaps.Adapter = adapter;
            lstMainMaps.ItemSelected += (object sender, Spinner.ItemSelectedEventArgs e) =>
            {
                // Compares against the previous position, so it must run before idx_currentmap is
                // overwritten.
                MapPage.NeedMapsRecreate = idx_currentmap != e.Position;
                idx_currentmap = e.Position;
                // Leaves only the chosen entry visible and saves only marks whose flag actually
                // changes; for example, moving from position 3 to 5 hides and saves entry 3 and
                // shows and saves entry 5.
                for (int i = 0; i < alldata.Count; i++)
                    if (i == idx_currentmap)
                    {
                        if (i > 0 && !alldata[i].Mark.Visible)
                        {
                            alldata[i].Mark.Visible = true;
                            alldata[i].Viewmodel.SaveMark(alldata[i].Mark);
                        }
                    }
                    else
                    {
                        if (alldata[i].Mark.Visible)
                        {
                            alldata[i].Mark.Visible = false;
                            alldata[i].Viewmodel.SaveMark(alldata[i].Mark);
                        }
                    }
                // The cast gives null for marks that are not MapItem, which keeps the cache button
                // disabled.
                var map = alldata[idx_currentmap].Mark as LanraVia.Db.MapItem;
                btnMainMapFillCache.Enabled = map != null && map.UseCache;
                btnMainMapInfo.Enabled = idx_currentmap > 0; ;
            };
            // Preselects the stored map; the ItemSelected handler then sets the button states.
            lstMainMaps.SetSelection(idx_currentmap);

            btnMainMapInfo.Click += (s, e) =>
            {
                // Index 0 is the placeholder and has nothing to edit; a null type from EditMark
                // starts nothing.
                if (idx_currentmap > 0)
                {
                    Type actType = MarkInfo.EditMark(alldata[idx_currentmap]);
                    if (actType != null)
                        StartActivity(new Intent(this, actType));
                }
            };
        }

        /// <summary>
        /// Follows the same scheme as InitMainMap for the first overlay, except that overlays offer
        /// no cache fill, so that button is hidden and a selection only changes visibility and the
        /// info button.
        /// </summary>
        private void InitFirstOverlay()
        {
            btnOverlayInfo = FindViewById<Button>(Resource.Id.btnOverlayInfo);
            btnOverlayFillCache = FindViewById<Button>(Resource.Id.btnOverlayFill);
            btnOverlayFillCache.Visibility = ViewStates.Gone;

            int idx_currentoverlay = 0;
            string idx_currentoverlay_str = LanraVia.Db.DbHelper.GetUniqueKey(MarksInMapInstance.CurrentFirstOverlay);
            var allovs = new List<LanraVia.Db.MapEx>();
            allovs.Add(new LanraVia.Db.MapEx(new LanraVia.Db.MapItem() { Name = "- " + LanraVia.Localization.AppResources.TextNone + " -" }, null));
            foreach (LanraVia.Db.ViewModel vm in AllMyData.AllDBs)
                foreach (var overlay in vm.Overlays())
                    allovs.Add(new LanraVia.Db.MapEx(overlay, vm));
            allovs.Sort();
            for (int i = 0; i < allovs.Count; i++)
                if (LanraVia.Db.DbHelper.GetUniqueKey(allovs[i]) == idx_currentoverlay_str)
                {
                    idx_currentoverlay = i;
                    break;
                }

            Spinner lstOverlays = FindViewById<Spinner>(Resource.Id.spinnerOverlayFirst);
            ArrayAdapter<LanraVia.Db.MapEx> adaptero = new ArrayAdapter<LanraVia.Db.MapEx>(this, Android.Resource.Layout.SimpleSpinnerItem, allovs);
            adaptero.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            lstOverlays.Adapter = adaptero;
            lstOverlays.ItemSelected += (object sender, Spinner.ItemSelectedEventArgs e) =>
            {
                MapPage.NeedMapsRecreate = idx_currentoverlay != e.Position;
                idx_currentoverlay = e.Position;
                // Same rule as for main maps: only the chosen overlay stays visible, and only
                // changed marks are saved.
                for (int i = 0; i < allovs.Count; i++)
                    if (i == idx_currentoverlay)
                    {
                        if (i > 0 && !allovs[i].Mark.Visible)
                        {
                            allovs[i].Mark.Visible = true;
                            allovs[i].Viewmodel.SaveMark(allovs[i].Mark);
                        }
                    }
                    else
                    {
                        if (allovs[i].Mark.Visible)
                        {
                            allovs[i].Mark.Visible = false;
                            allovs[i].Viewmodel.SaveMark(allovs[i].Mark);
                        }
                    }
                btnOverlayInfo.Enabled = idx_currentoverlay > 0;
            };
            lstOverlays.SetSelection(idx_currentoverlay);

            btnOverlayInfo.Click += (s, e) =>
            {
                if (idx_currentoverlay > 0)
                {
                    Type actType = MarkInfo.EditMark(allovs[idx_currentoverlay]);
                    if (actType != null)
                        StartActivity(new Intent(this, actType));
                }
            };
        }

        private void InitPM()
        {
            // The nested list of marks goes to MapContentAdapter, which feeds the expandable list
            // view.
            List<List<LanraVia.Db.IMarkEx>> items = MarksInMapInstance.CurrentContent();
            adpMapContent = new MapContentAdapter(this, items);
            lstMapContent = FindViewById<ExpandableListView>(Resource.Id.lstMapContent);
            lstMapContent.SetAdapter(adpMapContent);
        }
    }
}
