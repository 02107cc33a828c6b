/*
 * Maps a maneuver code to the name of the symbol image drawn for it. Many maneuvers share one
 * symbol: sharp and plain turns share a turn arrow, and keep and fork moves share the half-turn
 * arrow. Any maneuver with no case of its own falls back to the grey symbol.
 */
using LanraVia.Db;

namespace LanraVia.Navi
{
    public class ManeuverSymbols
    {
        public static string GetSymbol(int maneuver)
        {
            // The int is cast without a range check. A value that matches no enum member reaches
            // the default case and yields "navdir_grey".
            return GetSymbol((eManeuver)maneuver);
        }

        public static string GetSymbol(eManeuver maneuver)
        {
            switch (maneuver)
            {
                case eManeuver.Straight: return "navdir_straight";
                // A via point along the way is drawn with the straight-ahead arrow.
                case eManeuver.ViaPoint: return "navdir_straight";
                case eManeuver.Start: return "fahne_gruen";
                case eManeuver.IntermidiateDest: return "fahne_blau";
                case eManeuver.Destination: return "fahne_ziel";
                case eManeuver.Left: return "navdir_left";
                case eManeuver.SharpLeft: return "navdir_left";
                case eManeuver.HalfLeft: return "navdir_halfleft";
                case eManeuver.KeepLeft: return "navdir_halfleft";
                case eManeuver.ForkLeft: return "navdir_halfleft";
                case eManeuver.Right: return "navdir_right";
                case eManeuver.SharpRight: return "navdir_right";
                case eManeuver.HalfRight: return "navdir_halfright";
                case eManeuver.KeepRight: return "navdir_halfright";
                case eManeuver.ForkRight: return "navdir_halfright";
                case eManeuver.UTurnRight: return "navdir_uturn_r";
                case eManeuver.UTurnLeft: return "navdir_uturn_l";
                case eManeuver.RoundAbout: return "navdir_round";
                case eManeuver.RoundAboutLeft1: return "navdir_round1_l";
                case eManeuver.RoundAboutLeft2: return "navdir_round2_l";
                case eManeuver.RoundAboutLeft3: return "navdir_round3_l";
                case eManeuver.RoundAboutRight1: return "navdir_round1_r";
                case eManeuver.RoundAboutRight2: return "navdir_round2_r";
                case eManeuver.RoundAboutRight3: return "navdir_round3_r";
                case eManeuver.RampLeft: return "navdir_exit_l";
                case eManeuver.RampRight: return "navdir_exit_r";

                // The four compass colours have their own symbols. CompassGrey gives the same name
                // as the default case.
                case eManeuver.CompassGrey: return "navdir_grey";
                case eManeuver.CompassRed: return "navdir_red";
                case eManeuver.CompassYellow: return "navdir_yellow";
                case eManeuver.CompassGreen: return "navdir_green";

                // Covers every member not listed above. Merge, Ferry and FerryTrain, which
                // GetManeuverSymbol in NaviGoogle can return, all show the grey symbol.
                default: return "navdir_grey";
            }
        }
    }
}
