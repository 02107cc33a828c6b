/*
 * Pairs two coordinates, then lazily computes and caches the distance in meters and the course
 * between them, which ToString formats for display.
 */
namespace LanraVia.Geo
{
    public class LocationVector
    {
        private double _dist;
        private double _course;
        public Coordinate Start{set;get;}
        public Coordinate End{set;get;}
        public LocationVector(Coordinate start, Coordinate end)
        {
            Start = start;
            End = end;
            _course = 0;
            _dist = 0;
        }
        public double Distance
        {
            get
            {
                // Zero doubles as the not-yet-computed marker, so a true zero distance is
                // recomputed on every read. If either end is null, the result stays 0.
                if (_dist == 0 && Start != null && End != null)
                    _dist = Calculations.CalcDistanceMeter(Start, End);
                return _dist;
            }
        }
        public double Course
        {
            get
            {
                if (_course == 0 && Start != null && End != null)
                    _course = Calculations.CalcCourse(Start, End);
                return _course;
            }
        }
        public override string ToString()
        {
            if (Distance > 0)
                return Units.ToStringDistCourseRose(Distance, Course);
            return "";
        }
    }
}
