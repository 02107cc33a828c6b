/*
 * Declares a coordinate system tied to a base system, with ToBase returning a string.
 */
using System;

namespace ProjNet.CoordinateSystems
{
    public interface IFittedCoordinateSystem :ICoordinateSystem
    {
        ICoordinateSystem BaseCoordinateSystem
        {
            get;
        }

        String ToBase();
    }
}
