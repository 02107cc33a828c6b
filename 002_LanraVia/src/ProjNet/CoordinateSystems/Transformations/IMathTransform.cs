using System.Collections.Generic;

namespace ProjNet.CoordinateSystems.Transformations
{
    /// <summary>
    /// Determines if points are inside or outside transform's domain.
    /// </summary>
    public enum DomainFlags
    {
        /// <summary>
        /// Values are distinct bits, so a result can combine them, e.g. Inside | Discontinuous = 5.
        /// </summary>
        Inside = 1,
        Outside = 2,
        Discontinuous = 4
    } ;

    /// <summary>
    /// Specifies type of transformation. This type is used to specify the type of 
    /// transformation expected by the CoordinateTransformationFactory, but it
    /// can also be interrogated from supplied transforms.
    /// </summary>
    /// <remarks>
    /// This enumeration duplicates the similar enumeration in Esri's Coordinate System Objects
    /// </remarks>
    public enum TransformType
    {
        /// <summary>
        /// Unknown transform type
        /// </summary>
        Other,
        /// <summary>
        /// Conversion - change of units, axes or coordinates 
        /// </summary>
        Conversion,
        /// <summary>
        /// Simple transformation
        /// </summary>
        Transformation,
        /// <summary>
        /// Conversion followed by a transformation. It is effectively a transformation
        /// where its parameters can be derived exactly from the defining parameters.
        /// A conversion rarely involves an observation and therefore has no accuracy 
        /// estimate.
        /// </summary>
        ConversionAndTransformation
    };

    /// <summary>
    /// Builds the transformation between two coordinate systems; the argument order decides its
    /// direction.
    /// </summary>
    public interface ICoordinateTransformationFactory
    {
        /// <summary>
        /// Input points are taken to be in sourceCS, and results are expressed in targetCS.
        /// </summary>
        ICoordinateTransformation CreateFromCoordinateSystems(
            ICoordinateSystem sourceCS, ICoordinateSystem targetCS);
    }

    /// <summary>
    /// Transform contract over points held as double arrays. Source points have DimSource values
    /// and results have DimTarget values. Inverse returns a separate transform, while Invert
    /// changes this instance. Callers that share an instance should prefer Inverse so other holders
    /// are not reversed.
    /// </summary>
    public interface IMathTransform
    {
        /// <summary>
        /// Dimensionality of source points.
        /// </summary>
        int DimSource { get; }

        /// <summary>
        /// Dimensionality of target points.
        /// </summary>
        int DimTarget { get; }

        /// <summary>
        /// True if transformation is identity transformation.
        /// </summary>
        /// <returns></returns>
        bool Identity();

        /// <summary>
        /// Well-Known-Text description of transformation.
        /// </summary>
        string WKT { get; }

        /// <summary>
        /// XML description of transformation.
        /// </summary>
        string XML { get; }

        /// <summary>
        /// Return the derivative of a transformation at specified point, i.e., a matrix for
        /// the jacobian of the transform with respect to the parameters.
        /// </summary>
        double[,] Derivative(double[] point);

        /// <summary>
        /// Snap a set of points to the bounding polygon for the transformation's codomain.
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        List<double> GetCodomainConvexHull(List<double> points);

        /// <summary>
        /// Return a mask indicating whether a set of points belongs inside the 
        /// transformation domain and whether they are continuous in the domain.
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        DomainFlags GetDomainFlags(List<double> points);

        /// <summary>
        /// Compute values of inverse transformation at specified location.
        /// </summary>
        /// <returns></returns>
        IMathTransform Inverse();

        /// <summary>
        /// Transform point to destination CoordinateSystem.
        /// </summary>
        /// <param name="point"></param>
        double[] Transform(double[] point);

        /// <summary>
        /// Transform multiple points (batch mode).
        /// </summary>
        List<double[]> TransformList(List<double[]> points);

        /// <summary>
        /// Inverts the MathTransform.  Normally Inverse() should be used, unless
        /// you really want to change the MathTransform.
        /// </summary>
        void Invert();
    }
}
