/*
 * Turns a record into its kind by testing its runtime type, and that kind then picks the texts,
 * the menu label and the wrapper class for the record. It also builds keys and names for records
 * across databases and fills style values that are still unset. Most callers start with Datatype,
 * and NewMarkEx relies on it to choose a cast that matches.
 */
using LanraVia.Localization;
using LanraVia.Navi;

namespace LanraVia.Db
{
    /// <summary>
    /// Helpers around the records: their kind, names, texts and default styles.
    /// </summary>
    public static class DbHelper
    {
        /// <summary>
        /// The first matching type test wins. Only Waypoint, Route, RouteWP, Track, Map or None can
        /// come back, so Trackpoint, Database and Record never come from this method.
        /// </summary>
        public static EnumsConsts.eDatatypes Datatype(IMark mark)
        {
            if (mark is Waypoint) return EnumsConsts.eDatatypes.Waypoint;
            if (mark is Route) return EnumsConsts.eDatatypes.Route;
            if (mark is RouteWaypoint) return EnumsConsts.eDatatypes.RouteWP;
            if (mark is Track) return EnumsConsts.eDatatypes.Track;
            if (mark is MapItem) return EnumsConsts.eDatatypes.Map;
            return EnumsConsts.eDatatypes.None;
        }

        /// <summary>
        /// The count with the kind's name, e.g. "3 Waypoints".
        /// </summary>
        public static string CountRecords(EnumsConsts.eDatatypes datatype, int count)
        {
            // The count is put before the kind's list name, e.g. count 3 with Route gives "3 "
            // followed by TextDbRoutes.
            return count + " " + CategorieDefaultName(datatype);
        }

        /// <summary>
        /// None and any kind without its own case get the same records text as Record.
        /// </summary>
        public static string CategorieDefaultName(EnumsConsts.eDatatypes datatype)
        {
            switch (datatype)
            {
                case EnumsConsts.eDatatypes.Waypoint: return AppResources.TextDbWps;
                case EnumsConsts.eDatatypes.Route: return AppResources.TextDbRoutes;
                case EnumsConsts.eDatatypes.RouteWP: return AppResources.TextDbRouteWPs;
                case EnumsConsts.eDatatypes.Track: return AppResources.TextDbTracks;
                case EnumsConsts.eDatatypes.Trackpoint: return AppResources.TextDbTrackpoints;
                case EnumsConsts.eDatatypes.Map: return AppResources.TextDbMaps;
                case EnumsConsts.eDatatypes.Database: return AppResources.DatabasesText;
                case EnumsConsts.eDatatypes.Record: return AppResources.TextDbRecords;
                default: return AppResources.TextDbRecords;
            }
        }

        /// <summary>
        /// The menu text for a new record of the kind.
        /// </summary>
        public static string NewRecord(EnumsConsts.eDatatypes datatype)
        {
            // RouteWP, Trackpoint, Database, Record and None fall back to the generic new-item
            // text of the app bar.
            switch (datatype)
            {
                case EnumsConsts.eDatatypes.Waypoint: return AppResources.TextNewWp;
                case EnumsConsts.eDatatypes.Route: return AppResources.TextNewRoute;
                case EnumsConsts.eDatatypes.Track: return AppResources.TextNewTrack;
                case EnumsConsts.eDatatypes.Map: return AppResources.TextNewMap;
                default: return AppResources.AppBarNewText;
            }
        }

        /// <summary>
        /// Each case casts to the type that Datatype has just confirmed, so the cast cannot fail.
        /// Route points and unknown marks give null, and callers must handle that.
        /// </summary>
        public static IMarkEx NewMarkEx(IMark mark, ViewModel viewmodel)
        {
            switch (Datatype(mark))
            {
                case EnumsConsts.eDatatypes.Waypoint: return new WaypointEx((Waypoint)mark, viewmodel);
                case EnumsConsts.eDatatypes.Route: return new RouteEx((Route)mark, viewmodel);
                case EnumsConsts.eDatatypes.Track: return new TrackEx((Track)mark, viewmodel);
                case EnumsConsts.eDatatypes.Map: return new MapEx((MapItem)mark, viewmodel);
                default: return null;
            }
        }

        /// <summary>
        /// The record as it is stored now, or null.
        /// </summary>
        public static IMark ReadMarkFromDb(IMarkEx markex)
        {
            // Reads the record again by id and kind through its ViewModel, so changes that are in
            // memory but not saved are not part of the result.
            if (markex == null || markex.Viewmodel == null || markex.Mark == null)
                return null;
            return markex.Viewmodel.GetMark(markex.Mark.Id, markex.Datatype);
        }

        /// <summary>
        /// Identifies a map across the databases: database path and map id.
        /// </summary>
        public static string GetUniqueKey(MapEx map)
        {
            // Without a map or a record the key is empty. Example: path "/x/a.db" with id 7 gives
            // "/x/a.db|7", and a map without a ViewModel gives "|7".
            if (map == null || map.Mark == null)
                return "";
            return (map.Viewmodel != null ? map.Viewmodel.Path : "") + "|" + map.Mark.Id;
        }

        public static string GetDatabaseName(IMarkEx markex)
        {
            // Returns an empty name when there is no record or no ViewModel.
            return markex != null && markex.Viewmodel != null ? markex.Viewmodel.Name : "";
        }

        /// <summary>
        /// Fills the style values that are not set; with_symbol also a missing symbol.
        /// </summary>
        public static void SetDefaultStyle(IMarkStyle style, bool with_symbol)
        {
            // Zero means unset, so a value of zero that was set on purpose is replaced as well.
            // Both sizes default to 100.
            if (style.Size1 == 0) style.Size1 = 100;
            if (style.Size2 == 0) style.Size2 = 100;
            // A track's first colour defaults to alpha 255 with red 255; every other style gets
            // alpha 255 with blue 255.
            if (style.Color1 == 0) style.Color1 = style is Track ? HelperX.Argb2Color(255, 255, 0, 0) : HelperX.Argb2Color(255, 0, 0, 255);
            // The second colour defaults to alpha 255 with all channels at 255.
            if (style.Color2 == 0) style.Color2 = HelperX.Argb2Color(255, 255, 255, 255);
            // A route point gets the circle symbol and any other style gets the square, but only
            // when with_symbol is set.
            if (with_symbol && string.IsNullOrEmpty(style.Symbol))
                style.Symbol = style is RouteWaypoint ? "g16a_circle.png" : "g16a_square.png";
        }

        public static void SetViaPoint(RouteWaypoint rwp)
        {
            // The OR adds the via-point bit and keeps every other flag bit as it was.
            rwp.Flags |= (int)EnumsConsts.eFlags.ViaPoint;
            rwp.Maneuver = (int)eManeuver.ViaPoint;
        }
    }
}
