namespace ProjNet.CoordinateSystems
{
    /// <summary>
    /// Local coordinate system.
    /// </summary>
    public interface ILocalCoordinateSystem : ICoordinateSystem
    {
        /// <summary>
        /// Local datum.
        /// </summary>
        ILocalDatum LocalDatum
        {
            get;
            // LocalDatum is settable and can be replaced after construction.
            set;
        }
    }
}
