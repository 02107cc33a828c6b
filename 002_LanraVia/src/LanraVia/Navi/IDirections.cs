/*
 * Enumerates maneuver kinds for direction steps, such as turns, roundabout exits, compass states
 * and LOST, and declares an interface fed with new locations.
 */
using LanraVia.Geo;

namespace LanraVia.Navi {
    public enum eManeuver {
        Straight,
        Start,
        IntermidiateDest,
        Destination,
        Left,
        SharpLeft,
        HalfLeft,
        KeepLeft,
        ForkLeft,
        Right,
        SharpRight,
        HalfRight,
        KeepRight,
        ForkRight,
        UTurnRight,
        UTurnLeft,
        RoundAbout,
        RoundAboutLeft1,
        RoundAboutLeft2,
        RoundAboutLeft3,
        RoundAboutRight1,
        RoundAboutRight2,
        RoundAboutRight3,
        RampLeft,
        RampRight,
        Merge,
        FerryTrain,
        Ferry,
        CompassGrey,
        CompassRed,
        CompassYellow,
        CompassGreen,
        ViaPoint,
        LOST,
        /// <summary>
        /// UTurn shares the value of UTurnLeft, so the two compare equal and a switch cannot treat
        /// them as separate cases.
        /// </summary>
        UTurn = UTurnLeft
    }

    public interface IDirections {
        void NewLocation(Coordinate newlocation);
    }
}
