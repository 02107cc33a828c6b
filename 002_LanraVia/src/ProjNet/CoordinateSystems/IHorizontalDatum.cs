using System.Linq;

namespace ProjNet.CoordinateSystems
{
    /// <summary>
    /// Abstract base class for different types of horizontal datum in ProjNET.
    /// horizontal datums are defined by a reference ellipsoid, which models the
    /// shape of the earth. 
    /// <para>
    /// The horizontal datum class can also optionally provide information
    /// about how to shift from one horizontal datum to another. This can be done by
    /// providing optional wgs84Parameters, which describes a simple
    /// affine shift from this datum to the Wgs84 datum.
    /// </para>
    /// </summary>
    public interface IHorizontalDatum : IDatum
    {
        /// <summary>
        /// The reference ellipsoid for the datum.
        /// </summary>
        IEllipsoid Ellipsoid
        {
            // The ellipsoid fixes the earth shape that positions in this datum refer to.
            get;set;
        }

        /// <summary>
        /// The reference ellipsoid for the datum.
        /// </summary>
        Wgs84ConversionInfo Wgs84Parameters
        {
            // Optional shift from this datum to WGS84, as described in the summary above; a datum
            // need not supply one.
            get;
            set;
        }
    }
}
