/*
 * Shows guidance for App.NaviHelper.ActiveRoute as distance text, direction text and a rotated
 * maneuver symbol. While resumed it subscribes to GPS location updates and forwards each fix to
 * the route's Navi together with _updateAction, which calls back into UpdateNavi; OnPause
 * unsubscribes and clears the Navi's StatusAction. UpdateNavi ignores a status while the Navi is
 * busy or when it no longer equals the Navi's current status, and on a lost route it either
 * recalculates automatically or asks the user to. Tapping the panel opens a popup menu for
 * recalculating, listing stations, stopping, or navigating back along the route or the online GPS
 * track.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using LanraVia.Navi;
using LanraVia.Db;
using LanraVia.Geo;
using Android.Preferences;
using Android.Content.PM;
using Android.Graphics;

namespace LanmeTra
{
    class NaviInfoFragment : Android.App.Fragment
    {
        /// <summary>
        /// Item ids for the popup menu; menu_MenuItemClick switches on these values.
        /// </summary>
        const int menu_nav_recalc = 6201;
        const int menu_nav_skip = 6202;
        const int menu_nav_list = 6203;
        const int menu_nav_stop = 6204;
        const int menu_nav_goback = 6205;

        TextView txtNaviDist;
        TextView txtNaviDirection;
        ImageView imgNavi;
        /// <summary>
        /// Built once in OnCreateView and reused, so every NewLocation call is given the same
        /// delegate.
        /// </summary>
        Action<NaviStatus> _updateAction;
        View view;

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

            view = inflater.Inflate(Resource.Layout.NaviInfoFragment, container, false);

            txtNaviDist = view.FindViewById<TextView>(Resource.Id.txtNaviDist);
            txtNaviDist.Text = "";
            txtNaviDirection = view.FindViewById<TextView>(Resource.Id.txtNaviDirection);
            txtNaviDirection.Text = "";
            imgNavi = view.FindViewById<ImageView>(Resource.Id.imgNavi);
            // No symbol shown yet: UpdateNavi compares the tag with the maneuver.
            imgNavi.Tag = -1;
            // Sets SayitNow on the current status; UpdateNavi passes that flag by ref to
            // App.Speaker.Speak.
            imgNavi.Click += (s, e) => App.NaviHelper.ActiveRoute.Navi.Status.SayitNow = true;
            view.FindViewById<LinearLayout>(Resource.Id.layoutNavi).Click += Navi_Click;

            _updateAction = (status) => UpdateNavi(status);
            return view;
        }

        public override void OnPause()
        {
            base.OnPause();
            // Unsubscribing and clearing StatusAction keeps updates from reaching this fragment's
            // views while it is paused.
            App.GpsHelper.MyLocation.OnNewLocation -= LocationHelper_OnNewLocation;
            App.NaviHelper.ActiveRoute.Navi.StatusAction = null;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Subscribes again, then pushes the last known location at once so the display
            // refreshes without waiting for the next fix.
            App.GpsHelper.MyLocation.OnNewLocation += LocationHelper_OnNewLocation;
            InstallStatusUpdate();
        }

        private void LocationHelper_OnNewLocation(Coordinate newlocation)
        {
            App.NaviHelper.ActiveRoute.Navi.NewLocation(newlocation, _updateAction);
        }

        private void InstallStatusUpdate()
        {
            // Runs only when the GPS location is valid; otherwise the display waits for the next
            // OnNewLocation.
            if (App.GpsHelper.MyLocation.IsOk)
                App.NaviHelper.ActiveRoute.Navi.NewLocation(App.GpsHelper.MyLocation.Location, _updateAction);
        }

        private void UpdateNavi(NaviStatus status)
        {
            // Drops the update while the Navi is busy, and drops any status that no longer equals
            // the Navi's current one, so an older result cannot overwrite newer text.
            if (App.NaviHelper.ActiveRoute.Navi.Status.IsBusy) return;
            if (!status.Equals(App.NaviHelper.ActiveRoute.Navi.Status)) return;

            // With the route lost there is no route direction, so the symbol follows the GPS
            // course and the direction and destination lines are cleared; recalculation starts
            // only when NaviAutoRecalc is set and the status is ResultOk, otherwise the message
            // asks for it, and the chosen message is also what gets spoken.
            if (status.LostRoute)
            {
                status.Symbol = eManeuver.LOST;
                imgNavi.Rotation = (float) App.GpsHelper.MyLocation.Location.Course;
                status.NextDistanceText = LanraVia.Localization.AppResources.NaviMessRouteLost;
                status.NextDirectionText = null;
                status.DestDistanceText = null;
                if (App.Settings.NaviAutoRecalc && status.ResultOk)
                {
                    status.NextDistanceText = LanraVia.Localization.AppResources.NaviMessRecalc;
                    ReCalcRoute(false);
                }
                else
                {
                    status.NextDistanceText = LanraVia.Localization.AppResources.NaviMessRouteNeedRecalc;
                }
                status.SpeechText = status.NextDistanceText;
            }

            // With voice switched off, DontTalk is set instead of speaking.
            if (App.Settings.NaviVoice)
                App.Speaker.Speak(status.SpeechText, ref status.SayitNow);
            else
                status.DontTalk = true;

            txtNaviDist.Text = status.NextDistanceText;
            // The destination distance is put on a second line only when it is present, e.g.
            // "direction\ndestination".
            txtNaviDirection.Text = status.NextDirectionText + (status.DestDistanceText == null ? "" : "\n" + status.DestDistanceText);
            // The tag holds the maneuver now shown, so the bitmap is loaded from the navisym asset
            // folder only when the maneuver changes, while rotation is applied on every update.
            if ((int) imgNavi.Tag != (int) status.Symbol)
            {
                imgNavi.Tag = (int) status.Symbol;
                string symname = ManeuverSymbols.GetSymbol(status.Symbol);
                Bitmap b = HelperAndroid.BitmapFromAssetFile("navisym/" + symname);
                imgNavi.SetImageBitmap(b);
            }
            imgNavi.Rotation = (float) status.SymbolRotation;
        }

        /// <summary>
        /// Does nothing while the Navi is busy; otherwise it restarts navigation with the route
        /// from GetRecalcRoute. choose_options is true from the menu and false for automatic
        /// recalculation.
        /// </summary>
        private void ReCalcRoute(bool choose_options)
        {
            if (App.NaviHelper.ActiveRoute.Navi.Status.IsBusy) return;
            RouteEx route = App.NaviHelper.ActiveRoute.GetRecalcRoute();
            NaviStarter.Goto(Activity, route, choose_options);
        }

        private void Navi_Click(object sender, EventArgs e)
        {
            // While navigating, the menu offers recalc, station list, stop and go back; otherwise
            // it offers only go back, and only when an online GPS track exists. An empty menu is
            // not shown.
            PopupMenu menu = new PopupMenu(Activity, (View) sender);
            menu.MenuItemClick += menu_MenuItemClick;
            if (App.NaviHelper.IsNavigating)
            {
                menu.Menu.Add(0, menu_nav_recalc, 0, LanraVia.Localization.AppResources.NaviRecalc);
                menu.Menu.Add(0, menu_nav_list, 0, LanraVia.Localization.AppResources.NaviList);
                menu.Menu.Add(0, menu_nav_stop, 0, LanraVia.Localization.AppResources.NaviStop);
                menu.Menu.Add(0, menu_nav_goback, 0, LanraVia.Localization.AppResources.NaviGoBack);
            }
            else if (AllMyData.GpsOnlineLogs.GetOnlineTrack() != null)
            {
                menu.Menu.Add(0, menu_nav_goback, 0, LanraVia.Localization.AppResources.NaviGoBack);
            }
            if (menu.Menu.HasVisibleItems)
                menu.Show();
        }

        private void menu_MenuItemClick(object sender, PopupMenu.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case menu_nav_recalc:
                    ReCalcRoute(true);
                    break;
                case menu_nav_goback:
                    {
                        // Refused while the Navi is busy, and when the active route already
                        // carries the TrackbackRoute flag, so a back route cannot itself be
                        // reversed again.
                        if (App.NaviHelper.ActiveRoute.Navi.Status.IsBusy) break;
                        if (LanraVia.HelperX.IsFlagSet(App.NaviHelper.ActiveRoute.Mark.Flags, EnumsConsts.eFlags.TrackbackRoute))
                        {
                            HelperAndroid.ShowToast(LanraVia.Localization.AppResources.NaviBackAlready, Activity);
                            break;
                        }
                        RouteEx routeback = null;
                        // While navigating, the back route comes from the active route; otherwise
                        // it is built from the online GPS log track, reversed with
                        // GetBackRoute(true) and given the NaviTrackBack destination name.
                        if (App.NaviHelper.IsNavigating)
                        {
                            routeback = App.NaviHelper.ActiveRoute.GetBackRoute();
                        }
                        else if (AllMyData.GpsOnlineLogs.GetOnlineTrack() != null)
                        {
                            routeback = new RouteEx(AllMyData.GpsOnlineLogs.GetOnlineTrack(), AllMyData.GpsOnlineLogs, 0);
                            routeback = routeback.GetBackRoute(true);
                            routeback.Destination = LanraVia.Localization.AppResources.NaviTrackBack;
                        }
                        // The last waypoint of the back route is its goal; with no waypoints, or a
                        // goal under 100 m from the current location (for example 60 m), the user
                        // is told they are still at the start and nothing starts.
                        if (routeback.RWPs.Count == 0 || Calculations.CalcDistanceMeter(routeback.RWPs[routeback.RWPs.Count - 1].Coordinate, App.GpsHelper.MyLocation.Location) < 100)
                        {
                            HelperAndroid.ShowToast(LanraVia.Localization.AppResources.NaviBackStillAtStart, Activity);
                            break;
                        }
                        HelperAndroid.MessageBoxIfYes(routeback.Destination + "?", Activity, (s, ev) =>
                        {
                            // Flagging the new route is what makes the go-back check above refuse
                            // a second go-back.
                            routeback.Mark.Flags |= (int)EnumsConsts.eFlags.TrackbackRoute;
                            NaviStarter.Goto(Activity, routeback, true);
                        });
                    }
                    break;
                case menu_nav_skip:
                    HelperAndroid.TodoToast("menu_nav_skip", Activity);
                    break;
                case menu_nav_list:
                    new NaviStationList(App.NaviHelper.ActiveRoute, Activity);
                    break;
                case menu_nav_stop:
                    HelperAndroid.MessageBoxIfYes(LanraVia.Localization.AppResources.NaviStop, Activity, (s, ev) =>
                    {
                        // After confirmation the route is removed from the map, ActiveRoute is
                        // cleared, the info panel is restored and the status update runs again.
                        MapPage.MapPageInstance.DeleteMarkEx(App.NaviHelper.ActiveRoute);
                        App.NaviHelper.ActiveRoute = null;
                        MapPage.MapPageInstance.InfoVisible();
                        InstallStatusUpdate();
                    });
                    break;
            }
        }
    }
}
