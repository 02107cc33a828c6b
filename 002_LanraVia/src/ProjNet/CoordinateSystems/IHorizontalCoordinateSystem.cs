/*
 * Declares a coordinate system carrying a settable horizontal datum.
 */
namespace ProjNet.CoordinateSystems
{
    public interface IHorizontalCoordinateSystem : ICoordinateSystem
    {
        IHorizontalDatum HorizontalDatum
        {
            get;set;
        }
    }
}
