namespace ProjNet.CoordinateSystems
{
    /// <summary>
    /// Heights are measured from VerticalDatum in VerticalUnit; MetersPerUnit converts them to
    /// meters.
    /// </summary>
    public interface IVerticalCoordinateSystem : ICoordinateSystem
    {
        /// <summary>
        /// Gets the vertical origin of <see cref="IVerticalCoordinateSystem"/>.
        /// </summary>
        IVerticalDatum VerticalDatum
        {
            get;set;
        }

        /// <summary>
        /// Gets the units for the vertical axis of <see cref="IVerticalCoordinateSystem"/>.
        /// </summary>
        ILinearUnit VerticalUnit
        {
            get;set;
        }
    }
}
