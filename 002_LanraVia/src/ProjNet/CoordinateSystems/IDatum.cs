namespace ProjNet.CoordinateSystems
{
    /// <summary>
    /// Base interface for all datums.
    /// </summary>
    public interface IDatum : IInfo
    {
        /// <summary>
        /// Gets the datum type.
        /// </summary>
        DatumType DatumType
        {
            // DatumType has a setter, so a shared datum's type can change.
            get;set;
        }
    }
}
