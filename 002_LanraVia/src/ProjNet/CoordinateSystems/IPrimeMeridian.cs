using System.Linq;

namespace ProjNet.CoordinateSystems
{
    /// <summary>
    /// Prime meridian.
    /// </summary>
    public interface IPrimeMeridian : IInfo
    {
        /// <summary>
        /// Gets the longitude of the prime meridian, measured from Greenwich. 
        /// </summary>
        /// <remarks>
        /// Positive longitudes are East of Greenwich. 
        /// </remarks>
        double Longitude
        {
            // Longitude is expressed in AngularUnit, not necessarily in degrees, so read the two
            // together.
            get;set;
        }

        /// <summary>
        /// The angular units used for the longitude.
        /// </summary>
        IAngularUnit AngularUnit
        {
            get;set;
        }
    }
}
