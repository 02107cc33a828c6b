/*
 * Stores tracks and routes as lists of point lists. Segments joins several Segment objects and
 * addresses their points with one running index across all of them. Each Segment holds the points
 * of one stretch and caches its bounding box, statistics and track-to-route index map. SetDirty
 * clears these caches when the segment's own methods add or replace points. Distances, line hits,
 * interpolated extra points and a compact float blob are computed per segment, and Segments sums
 * or forwards them over its members.
 */
using LanraVia.Db;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LanraVia.Geo
{
	public class Segments : List<Segment>
	{
		LocationArea _boundingBox;

		public IMarkPoint GetPoint(int index)
		{
			// Walks the segments, subtracting each one's count until the index falls inside one.
			// For example, with segments of 3 and 5 points, index 4 becomes 1 and returns the
			// second segment's point 1. An index past the end returns null.
			int total = index;
			foreach (Segment saeg in this)
			{
				if (total < saeg.Count)
				{
					return saeg[total];
				}
				else
				{
					total -= saeg.Count;
				}
			}
			return null;
		}
        public PointsStatistic Statistic
        { get
            { PointsStatistic statistic = new PointsStatistic(null);
                foreach (Segment seg in this)
				{
                    statistic.Join(seg.Statistic);
				}
                return statistic; } }
		public bool IsRoute
		{
			// A list counts as a route when its first segment carries a RouteWP.
			get { return this.Count > 0 && this[0].RouteWP != null; }
		}
		public Coordinate FirstPoint
		{
			get { if (this.Count > 0 && this[0].Count > 0) return this[0][0].Coordinate;	else return null; }
		}
		public LocationArea BoundingBox
		{
			get
			{
				// Computed on first read as the union of the segment boxes, and kept in
				// _boundingBox afterwards.
				if (_boundingBox == null)
				{
					_boundingBox = new LocationArea();
					foreach (Segment segment in this)
					{
						_boundingBox.Join(segment.BoundingBox);
					}
				}
				return _boundingBox;
			}
		}
		public int HitLine(Coordinate coo, double dist_delta_degree)
		{
			int totalpts = 0;
			foreach (Segment segment in this)
			{
				int pti = segment.HitLine(coo, dist_delta_degree);
				if (pti >= 0)
				{
					// Converts the hit to the running index: with segments of 4 and 6 points, a
					// hit at point 2 of the second gives 6. The first segment with any hit wins,
					// even if a later one lies closer.
					return totalpts + pti;
				}
				totalpts += segment.Count;
			}
			return -1;
		}
        public double LengthMeter
        {
            get
            {
                double lenght = 0;
                foreach (Segment segment in this)
                { lenght += segment.LengthMeter; }
                return lenght;
            }
        }
        public TimeSpan Duration
        {
            get
            {
                TimeSpan duration = new TimeSpan();
                foreach (Segment segment in this)
                { duration += segment.Duration; }
                return duration;
            }
        }

        public List<Trackpoint> GetList()
        { List<Trackpoint> list = new List<Trackpoint>();
            foreach (Segment segment in this)
            { foreach (IMarkPoint point in segment)
                { list.Add((Trackpoint)point); }
            }
            return list;
        }
        public List<Trackpoint> GetRenumberedList(int trackid)
        { List<Trackpoint> list = new List<Trackpoint>();
            int newpos = 0; // global unique Index is called Pos
            foreach (Segment segment in this)
            {
                foreach (IMarkPoint point in segment)
                {
                    // Pos runs from 1 upward across all segments, and the points themselves are
                    // changed, not copies.
                    point.Pos = ++newpos; point.IdParent = trackid;
                    list.Add((Trackpoint)point);
                }
            }
            return list;
        }
        public void AddPoint(Trackpoint trp)
        {
            Segment seg;
            // A point whose Fp is set starts a new segment; otherwise it joins the last one.
            if (this.Count == 0 || trp.Fp)
            { seg = new Segment(); this.Add(seg); } else { seg = this[this.Count - 1]; }
            seg.Add(trp);
        }
        public Segments Clone
        { get
            { Segments clone = new Segments();
                foreach (Segment seg in this)
                { clone.Add(seg.Clone); }
                return clone;
            }
        }
	}
    /// <summary>
    /// Add below hides List.Add, so only calls made on a Segment reference clear the caches.
    /// AddRange, Clear and calls through a List&lt;IMarkPoint&gt; reference leave the caches
    /// unchanged, which is why the methods below call SetDirty themselves.
    /// </summary>
    public class Segment : List<IMarkPoint>
    {
        public RouteWaypoint RouteWP = null;  // Route: Aufnahmetaste startet ein Segment Ende beim Stop. Route: ist es heir wo Route verbindet
        public Segment() { }
        public Segment(List<RouteWaypoint> rwps)
        {
            foreach (RouteWaypoint rwp in rwps)
            { Add(rwp); }
        }
        private void SetDirty()
        {
            _boundingBox = null;
            _trprwpidx = null;
            _stastitic = null;
        }
        public void Add(IMarkPoint trp) { base.Add(trp); SetDirty(); }

        PointsStatistic _stastitic;
        internal PointsStatistic Statistic
        { get
            {
                if (_stastitic == null)
                { _stastitic = new PointsStatistic(this); }
                return _stastitic;
            }
        }
        public string Summary
        { get
            {
                return Statistic.Summary;
            }
        }
        public double LengthMeter
        { get
            {
                return Statistic.LengthMeter;
            }
        }
        public TimeSpan Duration
        { get {
                return Statistic.Duration;
            }
        }

        LocationArea _boundingBox;
		public LocationArea BoundingBox
		{
			get
			{ if (_boundingBox == null)
				{ _boundingBox = new LocationArea(this);
				}
				return _boundingBox;
			}
		}
		public int HitLine(Coordinate coo, double dist_delta_degree)
		{
            int hitidx = -1;
            double min_dist = double.MaxValue;
			// The box test, widened by the tolerance, skips the per-line distance work for
			// far-away coordinates.
			if (BoundingBox.IsPointIn(coo, dist_delta_degree))
			{
				// Each line runs from point i-1 to point i. The closest line under the tolerance
				// wins, and its start index is returned. Fewer than two points, or no line close
				// enough, returns -1.
				for (int i = 1; i < this.Count; i++)
				{ double dist = Calculations.DistToLineInside(this[i - 1].Lat, this[i - 1].Lon, this[i].Lat, this[i].Lon, coo.Latitude, coo.Longitude);
                    if (dist < min_dist && dist < dist_delta_degree)
					{ min_dist = dist;
						hitidx = i - 1;
					}
				}
			}
			return hitidx;
		}
        /// <summary>
        /// Searches next closest point to Coo,
        /// </summary>
        /// <param name="start_i">Start index can be calculated with GetNextRwpIdx()</param>
        /// <param name="dist_meter">distance of from cloest point to given Coo</param>
        /// <returns>index of closest point in Tracklist</returns>
        public int ClosestPoint(Coordinate coo, out double dist_meter, int start_i = 0)
        {
            int closest_idx = -1;
            dist_meter = double.MaxValue;
            // A linear scan from start_i. Ties keep the earlier index because the comparison is
            // strict. A start_i at or beyond Count returns -1 with dist_meter left at
            // double.MaxValue.
            for (int i = start_i; i < Count; i++)
            {
                double dist = Calculations.CalcDistanceMeter(this[i].Coordinate, coo);
                if (dist < dist_meter)
                {
                    dist_meter = dist;
                    closest_idx = i;
                }
            }
            return closest_idx;
        }
        public void AddOrthodrome(IMarkPoint point)
        { int last = Count;
            double dist = 0;
            Coordinate coo1 = point.Coordinate;
            if (last > 0 && Calculations.CalcGreatCircleNessesary(this[last - 1].Coordinate, coo1, ref dist))
            { 
                Coordinate coo = this[last - 1].Coordinate;
                double lonS = coo.Longitude, lonD = coo1.Longitude;
                double dlon = lonD - lonS;
                // Shifts the destination longitude so the path takes the short way across ±180.
                // For example, from 170 to -170 gives dlon -340, so lonD becomes 190 and dlon
                // becomes 20.
                if (dlon > 180)
                { lonD -= 360; }
                else if (dlon < -180)
                { lonD += 360; }
                dlon = lonD - lonS;
                // One intermediate point per 100 units of dist. Below 100, the count is 0 and the
                // loop adds nothing.
                double linesegments = Math.Floor(dist / 100);
                double delta = dlon / linesegments;
                double nextlon = lonS;
                for (int i = 0; i < linesegments; i++)
                {
                    // Latitude comes from the great circle through both ends, and longitude is
                    // wrapped back into the ±180 range.
                    double nextlat = Calculations.CalcGreatCircleLatFromLon(nextlon, coo.Latitude, lonS, coo1.Latitude, lonD);
                    Trackpoint trp = new Trackpoint()
                        {
                            Lat = nextlat,
                            Lon = Calculations.LonClip180(nextlon)
                        };
                    Add(trp);
                    nextlon += delta;
                }
            }
            this.Add(point); SetDirty();
        }
		public void SubDivideMaxDist(double maxdist_meter)
		{
			List<IMarkPoint> result = new List<IMarkPoint>();
			for (int i = 0; i < this.Count; i++)
			{ if (i == 0) { result.Add(this[0]); }
				else
				{ double dist = Calculations.CalcDistanceMeter(this[i - 1].Coordinate, this[i].Coordinate);
					if (dist > maxdist_meter)
					{ int sc = (int)Math.Floor(dist / maxdist_meter);
						double dLat = (this[i].Lat - this[i-1].Lat)/(sc + 1);
						double dLon = (this[i].Lon - this[i - 1].Lon) / (sc + 1);
						for (int j = 1; j <= sc; j++)
						{ result.Add(new Trackpoint() { Lat = this[i - 1].Lat + j * dLat, Lon = this[i - 1].Lon + j * dLon });
						}
					}
					result.Add(this[i]);
				}
			}
			// Clear and AddRange bypass the caching Add, so SetDirty must follow.
			this.Clear();
			this.AddRange(result);
			SetDirty();
		}
        /// <summary>
        /// Maps each track point index to the index of the route waypoint at or after it.
        /// </summary>
        List<int> _trprwpidx;
        public int GetNextRwpIdx(int trp_idx)
        {
            // Without a map, or for a negative index, the first waypoint is assumed. An index past
            // the map's end throws.
            if (_trprwpidx == null || trp_idx < 0)
            { return 0; }
            return _trprwpidx[trp_idx];
        }
        public void RecalcTrpIdx2RwpIdx(List<RouteWaypoint> rwps)
        {
            if (rwps == null)
            {
                _trprwpidx = null;
            }
            else if (_trprwpidx == null)
            { _trprwpidx = new List<int>();
                if (rwps.Count == Count)
                {
                    // Each trackpoint is its own maneuver, as the closest-point pairing below gives.
                    for (int i = 0; i < Count; i++)
                    { _trprwpidx.Add(i); }
                }
                else
                { double dist_m;
                    List<int> rwp_i = new List<int>();
                    int start_i = 0;
                    foreach (RouteWaypoint rwp in rwps)
                    {
                        // Each search starts at the previous match, so matched indices never go
                        // backwards along the track.
                        start_i = ClosestPoint(rwp.Coordinate, out dist_m, start_i);
                        rwp_i.Add(start_i);
                    }
                    int ri = 0;
                    for (int i = 0; i < Count; i++)
                    {
                        // For example, with matches [0,3,7], points 1–3 map to waypoint 1 and
                        // points 4–7 map to waypoint 2. At a matched point, the track distance is
                        // copied onto that waypoint.
                        if (i > 0 && i == rwp_i[ri])
                        { 
                            if (this[i].TotalMeters > 0) 
                            {
                                rwps[ri].TotalMeters = this[i].TotalMeters;
                            }
                        }
                        else if (i > rwp_i[ri]) { ri++; }
                        _trprwpidx.Add(ri);
                    }
                }
            }
        }

        public void RecalcDistanceCourse()
        { double totalmeters = 0;
            // The first point keeps its TotalMeters and Course. Later points get the running
            // distance and the course from their predecessor.
            for (int i = 1; i < this.Count; i++)
            {
                totalmeters += Calculations.CalcDistanceMeter(this[i - 1].Coordinate, this[i].Coordinate);
                this[i].TotalMeters = totalmeters;
                this[i].Course = Calculations.CalcCourse(this[i - 1].Coordinate, this[i].Coordinate);
            }
        }

        public Segment(byte[] value)
        {
            if (value != null)
            {
                // Each point takes 8 bytes: single-precision latitude then longitude, in the
                // machine's byte order. A length that isn't a multiple of 8 makes ToSingle throw.
                for (int i = 0; i < value.Length; )
                { Trackpoint trp = new Trackpoint();
                    trp.Lat = BitConverter.ToSingle(value, i); i += 4;
                    trp.Lon = BitConverter.ToSingle(value, i); i += 4;
                    Add(trp);
                }
            }
        }
        public byte[] ToBlob()
        {
            byte[] buffer = new byte[this.Count * 8];
            int offset = 0;
			foreach (IMarkPoint trp in this)
			{ if (trp != null)
				{ byte[] bufferlat = BitConverter.GetBytes((float)trp.Lat); bufferlat.CopyTo(buffer, offset); offset += 4;
					byte[] bufferlon = BitConverter.GetBytes((float)trp.Lon); bufferlon.CopyTo(buffer, offset); offset += 4;
				}
			}
			return buffer;
        }
        public Segment Clone
        {
            get
            { Segment clone = new Segment();
                // The typed foreach casts every point to Trackpoint and throws on any other kind.
                foreach (Trackpoint trp in this)
                { clone.Add(trp.Clone); }
                return clone;
            }
        }
    }
}
