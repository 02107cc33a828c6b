namespace ProjNet.CoordinateSystems
{
    /// <summary>
    /// Linear unit. Used to measure height above the ellipsoid or sea level.
    /// </summary>
    public interface ILinearUnit : IUnit
    {

        /// <summary>
        /// A value in this unit times MetersPerUnit gives meters; for a foot it is 0.3048.
        /// </summary>
        double MetersPerUnit
        {
            get;set;
        }
    }

    /// <summary>
    /// Angular units measure rotations about a point in a plane.
    /// </summary>
    public interface IAngularUnit : IUnit
    {
        double RadiansPerUnit
        {
            get;set;
        }
    }
}
