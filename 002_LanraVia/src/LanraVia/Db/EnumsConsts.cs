using System;

namespace LanraVia.Db
{
   public class EnumsConsts
    {
       /// <summary>
       /// Bit values so kinds OR into one mask. All holds only Waypoint, Route, Track and Map.
       /// </summary>
       [Flags]
       public enum eDatatypes
       {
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

          All = Waypoint | Route | Track | Map 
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
       };

       [Flags]
       public enum eFlagsMap
       {
          None = 0,
          Crypted_1 = 1 << 0,
          MapNeedsRegularyRefresh = 1 << 12,
          MapDontUseCache = 1 << 13,
          MapDontUseServer = 1 << 14,
       };

       /// <summary>
       /// Kind bits equal those in eDatatypes (Waypoint 2, Route 4, Track 16, Map 64), so keep them
       /// in step. Name and Info pick the fields searched.
       /// </summary>
       [Flags]
       public enum eSearchDb
       {
          Waypoint = 1 << 1,
          Route = 1 << 2,
          Track = 1 << 4,
          Map = 1 << 6,
          Name = 1 << 21,
          Info = 1 << 22,
       };

    }
}
