using System.Collections.Generic;

namespace ProjNet.CoordinateSystems
{
    /// <summary>
    /// Translations, scales, or combination thereof.
    /// </summary>
    public interface IGeographicTransform : IInfo
    {

        /// <summary>
        /// Gets/Sets source geographic coordinate system for transform;
        /// </summary>
        IGeographicCoordinateSystem SourceGCS
        {
            get;
            // Forward maps SourceGCS to TargetGCS and Inverse maps back, so swapping these two
            // properties reverses the meaning of both calls.
            set;
        }

        /// <summary>
        /// Gets/Sets the target geographic coordinate system for transform.
        /// </summary>
        IGeographicCoordinateSystem TargetGCS
        {
            get;
            set;
        }

        /// <summary>
        /// Gets information about the parameters and default values of a Geographic Transformation.
        /// </summary>
        IParameterInfo ParameterInfo
        {
            // Read-only, but the parameter list it exposes has its own setter.
            get;
        }

        /// <summary>
        /// Gets copy of points after they have been transformed to target GCS.
        /// </summary>
        List<double[]> Forward(List<double[]> points);

        /// <summary>
        /// Gets copy of points after they have been transformed to the source GCS.
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        List<double[]> Inverse(List<double[]> points);
    }
}
