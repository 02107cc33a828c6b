/*
 * Describes a coordinate system built from two parts, exposed as a head and a tail
 * CoordinateSystem.
 */
namespace ProjNet.CoordinateSystems
{
    public interface ICompoundCoordinateSystem : ICoordinateSystem
    {
        CoordinateSystem HeadCS
        {
            get;
        }

        CoordinateSystem TailCS
        {
            get;
        }
    }
}
