/*
 * Summarises a sequence of mark points as a point count, start time, duration (last time minus
 * first) and summed leg length in metres. Join adds another summary into this one, and Summary
 * formats the totals for display through localized resources and Units.
 */
using System;
using System.Collections.Generic;
namespace LanraVia.Geo
{
    public class PointsStatistic
    {
        public PointsStatistic(IEnumerable<LanraVia.Db.IMarkPoint> _points)
        {
            if (_points != null)
            {
                // The sequence is copied into a list once, so it is enumerated only a single time.
                List<LanraVia.Db.IMarkPoint> points = new List<LanraVia.Db.IMarkPoint>(_points);
                points_count = points.Count;
                length_meter = 0;
                duration = new TimeSpan();
                if (points_count > 0)
                {
                    start = points[0].Datetime;
                    duration = points[points_count - 1].Datetime - start;
                    // The exact runtime type of the first point decides route versus tracklog for
                    // the whole list; subclasses of RouteWaypoint do not count as routes.
                    isroute = (points[0].GetType() == typeof(Db.RouteWaypoint));


                    if (length_meter == 0)
                        for (int i = 0; i <= points_count - 2; ++i)
                        {

                            // For tracklogs each point is cast to Db.Trackpoint, which throws
                            // InvalidCastException for any other type. A leg is left out of the
                            // length when its end point has Fp set.
                            if (isroute || !((Db.Trackpoint)points[i + 1]).Fp)
                                length_meter += Geo.Calculations.CalcDistanceMeter(points[i].Coordinate,
                                                                   points[i + 1].Coordinate);
                        }
                }

            }
        }
        /// <summary>
        /// Length, duration and count are added together; the start time is taken from the other
        /// summary only when this one has no points yet.
        /// </summary>
        public void Join(PointsStatistic otherstatistic)
        {
            if (points_count == 0)
                start = otherstatistic.StartTime;
            length_meter += otherstatistic.LengthMeter;
            duration += otherstatistic.duration;
            points_count += otherstatistic.points_count;
        }
        double length_meter;
        TimeSpan duration;
        int points_count;
        DateTime start;
        bool isroute; // else it is tracklog

        public double LengthMeter { get { return length_meter; } }
        public TimeSpan Duration { get { return duration; } }
        public DateTime StartTime { get { return start; } }
        public int PointsCount { get { return points_count; } }

        public string Summary
        {
            get
            {
                if (points_count == 0)
                    return Localization.AppResources.TextEmpty;
                if (points_count == 1)
                    return "One point at " + start.ToLocalTime().ToString();
                return string.Format(Localization.AppResources.TextTrackSummary, points_count, Units.ToStringDist(length_meter, false, false, false, false), Units.ToStringDuration(duration), start.ToLocalTime().ToString());
            }
        }

    }
}
