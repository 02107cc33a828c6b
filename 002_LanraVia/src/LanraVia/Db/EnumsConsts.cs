/*
 * Bit-flag enums and integer constants for data kinds, mark and navigation flags, map options and
 * search targets. Values are combined with bitwise OR and tested with AND. Many members are
 * aliases that reuse another member's bit, so testing any alias tests the same bit. Several enums
 * place the same kind on the same bit, so casts between them keep the meaning.
 */
using System;

namespace LanraVia.Db
{
   public class EnumsConsts
    {
       [Flags]
       public enum eDatatypes
       {
          /// <summary>
          /// Named kinds begin at bit 1, so the value 1 belongs to no kind here.
          /// </summary>
          None=0,
          Waypoint = 1 << 1, 
          Route = 1 << 2, 
          RouteWP = 1 << 3,   
          Track = 1 << 4,
          Trackpoint = 1 << 5,
          Map = 1 << 6, 
          Database = 1 << 7, 
          MapTile = 1 << 8, 
          Record = 1 << 9, 

          /// <summary>
          /// Waypoint|Route|Track|Map = 2+4+16+64 = 86; RouteWP, Trackpoint and the other kinds are
          /// not included, so (All &amp; RouteWP) is 0.
          /// </summary>
          All = Waypoint | Route | Track | Map,

          // the kinds under the names the app uses
          Wps = Waypoint,
          WP = Waypoint,
          Routes = Route,
          Tracks = Track,
          TrackLog = Track,
          Maps = Map,
          RWP = RouteWP,
          RWp = RouteWP,
          WpRt = RouteWP,
          Wp_rt = RouteWP,
          MapCache = MapTile,
          Marks = All,
          /// <summary>
          /// Xy has its own bit (1024) and is not an alias.
          /// </summary>
          Xy = 1 << 10,
          Media = RouteWP,   // the app edits route points as Media (RWpInfoPage)
          ImagesCompressed = 1 << 12,
          // the tables of the editable system databases (shared locations, online log)
          XyEdit = Waypoint | Route | Track,
          LogOnline = Track
       };
       [Flags]
       public enum eFlags
       {
          None = 0,
          SharedLocation = 1 << 1,
          SaveTracklog = 1 << 2,
          CenterLocation = 1 << 3,
          NaviOffroad = 1 << 4,
          NaviOnroadGoogle = 1 << 5,
          NaviOnroadBing = 1 << 22,
          NaviOnroadOsm = 1 << 20,
          NaviOnroadOsmLocal = 1 << 21,
          NaviOnroadHere = 1 << 26,
          NaviWalking = 1 << 6,
          NaviDriving = 1 << 7,
          NaviFastest = 1 << 8,
          NaviShortest = 1 << 9,
          NaviBicycle = 1 << 10,
          NaviFollowTrack = 1 << 17,
          NaviIsTour = 1 << 23,
          Destination = 1 << 11,
          TrackbackRoute = 1 << 25,
          HideName = 1 << 12,
          RouteWPDontShow = 1 << 18,
          ViaPoint = 1 << 22,
          AstroInfos = 1 << 15,
          OnlineDataSource = 1 << 16,

          // the same bits under the names the callers use
          Friends = SharedLocation,
          SharingTarget = SaveTracklog,
          Selected = Destination,
          Hidden = RouteWPDontShow,
          routepoint_adeviate = RouteWPDontShow,
          Rte_Is_Pedestrian = NaviOffroad,
          Rte_Is_Car = NaviDriving,
          Rte_Is_Bicyclist = NaviBicycle,
          /// <summary>
          /// Mountainbike (bit 27) and Recumbent (bit 28) get bits of their own, unlike the other
          /// Rte_Is_ names, which reuse navigation bits.
          /// </summary>
          Rte_Is_Mountainbike = 1 << 27,
          Rte_Is_Recumbent = 1 << 28,
          RouteOnroad = NaviDriving,
          RouteFastest = NaviFastest,
          RouteLocalFollowTrack = NaviFollowTrack,
          navioption_opt_fast = NaviFastest,
          navioption_opt_foot = NaviWalking,
          GoogleMaps = NaviOnroadGoogle,
          BingMaps = NaviOnroadBing,
          HereMaps = NaviOnroadHere,
          LocalFast = NaviOnroadOsmLocal,
          BingConnected = 1 << 29,
          // map flags, as in eFlagsMap
          Use_Internet_Auto = (int)eFlagsMap.MapNeedsRegularyRefresh,
          Except_Cache = (int)eFlagsMap.MapDontUseCache,
          Except_Server = (int)eFlagsMap.MapDontUseServer,
          UseServerAuto = Use_Internet_Auto,
          UseServerAlways = Except_Cache,
          UseCacheAlways = Except_Server,
          // route points
          ThisIsAChangedAutoRWP = routepoint_adeviate,
          ThisIsAChangedViaPunt = ViaPoint,
          Enabled = 1 << 24,
          VisibleInRadar = 1 << 19,
          // shared locations: take updates
          ReadOnly = 1 << 30,
       };

       /// <summary>
       /// Display flags of the marks on the map.
       /// </summary>
       [Flags]
       public enum Flags
       {
          NoNameOnMap = eFlags.HideName,
          CursorRoute = 1 << 30,
       };

       [Flags]
       public enum eFlagsMap
       {
          None = 0,
          /// <summary>
          /// Crypted_1 is bit 0 (value 1), a bit the other enums here leave unused.
          /// </summary>
          Crypted_1 = 1 << 0,
          MapNeedsRegularyRefresh = 1 << 12,
          MapDontUseCache = 1 << 13,
          MapDontUseServer = 1 << 14,
       };

       [Flags]
       public enum eSearchDb
       {
          /// <summary>
          /// The kind bits match eDatatypes. Name and Info sit at bits 21 and 22, so one value can
          /// state both which kinds and which fields to search, e.g. Waypoint|Name = 2 + 2097152 =
          /// 2097154.
          /// </summary>
          Waypoint = 1 << 1,
          Route = 1 << 2,
          Track = 1 << 4,
          Map = 1 << 6,
          Name = 1 << 21,
          Info = 1 << 22,
       };

       // Flags of an online search hit: whole with its points, or still to be downloaded.
       public const int FullHasPoints = 1;
       public const int FullHasPointsNeedsDownload = 2;
       public const int HasPointsAndNavi = 3;

    }

    [Flags]
    public enum eSearchWhat
    {
       Waypoint = EnumsConsts.eSearchDb.Waypoint,
       Route = EnumsConsts.eSearchDb.Route,
       Track = EnumsConsts.eSearchDb.Track,
       Map = EnumsConsts.eSearchDb.Map,
       Name = EnumsConsts.eSearchDb.Name,
       Text = EnumsConsts.eSearchDb.Info,
    }

    public enum CrudFlags
    {
       StateInfo = EnumsConsts.FullHasPointsNeedsDownload
    }
}
