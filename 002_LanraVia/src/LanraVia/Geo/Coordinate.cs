/*
 * Holds a geographic fix and helpers to compare and validate fixes, plus a routine that densifies
 * a track. A fix at exactly (0,0) counts as "no fix" throughout: IsOk, IsCoordinateOk and
 * ToStringCoordinateEx all rely on that test. CreateListMaxdist uses
 * Calculations.CalcDistanceMeter to decide where to insert points.
 */
using System;
using System.Collections.Generic;
using LanraVia.Db;
using LanraVia.Localization;

namespace LanraVia.Geo
{
	public class Coordinate
	{
		public Coordinate()
		{
			Latitude = 0.0;
			Longitude = 0.0;
			Altitude = 0.0;
		}

		public Coordinate(double lat, double lon)
		{
			Latitude = lat;
			Longitude = lon;
			Altitude = 0.0;
		}

		/// <summary>
		/// Depth, Datetime and the accuracies are set only by this constructor; the shorter
		/// constructors leave them at their defaults.
		/// </summary>
		public Coordinate(double lat, double lon, double alt, double course = 0, double speed = 0, DateTime datetime = default(DateTime), double horizontalaccuracy = 0, double verticalaccuracy = 0, double depth = 0)
		{
			Latitude = lat;
			Longitude = lon;
			Altitude = alt;
			Depth = depth;
			Course = course; // degree
			Speed = speed; // speed in km / h
			Datetime = datetime;
			HorizontalAccuracy = horizontalaccuracy;
			VerticalAccuracy = verticalaccuracy;
		}

		public double Latitude { get; set; }

		public double Longitude { get; set; }

		public double Altitude { get; set; }

		public double Depth { get; set; }

		public double Speed { get; set; }

		public double Course { get; set; }

		public double HorizontalAccuracy { get; set; }

		public double VerticalAccuracy { get; set; }

		public DateTime Datetime { get; set; }

		// returns true if coordinates are ok, or false otherwise i.e. (0,0)
		public bool IsOk
		{
			get
			{
				// A point exactly on the equator and the prime meridian counts as not ok, just
				// like an unset coordinate.
				return (Latitude != 0.0) || ((Longitude != 0.0));
			}
		}

		// data is not copied!!
		public Coordinate Clone()
		{
			// Depth and Datetime are not carried over, so the clone has depth 0 and a default
			// Datetime.
			return new Coordinate(Latitude, Longitude, Altitude){Speed = Speed, Course = Course, HorizontalAccuracy = HorizontalAccuracy, VerticalAccuracy = VerticalAccuracy};
		}

		public static Coordinate Empty()
		{
			return new Coordinate();
		}

		public static bool IsCoordinatesClose(Coordinate coo1, Coordinate coo2, double dist_degree = 0.0001)
		{
			// at and 46 Lat. dist_degree = 0.0001 ==> 1 Lon --> 10.5m  ...1 Lat --> 7.9m
			return coo1.IsOk == coo2.IsOk && Math.Abs(coo1.Latitude - coo2.Latitude) < dist_degree && Math.Abs(coo1.Longitude - coo2.Longitude) < dist_degree;


		}

		public static bool IsCoordinatesClose(Coordinate coo1, double lat, double lon, double dist_degree = 0.0001)
		{
			// at and 46 Lat. dist_degree = 0.0001 ==> 1 Lon --> 10.5m  ...1 Lat --> 7.9m
			return IsCoordinateOk(coo1) && Math.Abs(coo1.Latitude - lat) < dist_degree && Math.Abs(coo1.Longitude - lon) < dist_degree;
		}

		public static bool IsCoordinateOk(Coordinate coo)
		{
			return coo != null && coo.IsOk;
		}

		public static string ToStringCoordinateEx(Coordinate coo)
		{
			if (!IsCoordinateOk(coo))
			{
				return "-";
			}

			return coo.Latitude.ToString("F5") + " " + coo.Longitude.ToString("F5");
		}

	}

	public class CoordinateList : List<Coordinate>
	{
		/// <summary>
		/// Inserts evenly spaced points, interpolated linearly in degrees, between neighbours
		/// farther apart than maxdist_meter. Example: 250 m apart with maxdist 100 gives floor(2.5)
		/// = 2 new points at 1/3 and 2/3 of the way. A gap of exactly maxdist gets none. Original
		/// points are added by reference, and inserted points have altitude 0. An empty input gives
		/// an empty list.
		/// </summary>
		public static List<Coordinate> CreateListMaxdist(List<Coordinate> points, double maxdist_meter)
		{
			int cntr = 0;

			double dist = 0;
			int numnewpoints = 0;
			int i = 0;
			double incrLat = 0;
			double incrLon = 0;

			List<Coordinate> returnpoints = new List<Coordinate>();

			for (cntr = 0; cntr <= points.Count - 1; cntr++)
			{
				if (cntr == 0)
				{
					returnpoints.Add(points[0]);
				}
				else
				{
					dist = Calculations.CalcDistanceMeter(points[cntr - 1], points[cntr]);
					if (dist > maxdist_meter)
					{
						// insert between trackpoints
						numnewpoints = (int)Math.Floor(dist / maxdist_meter);

						incrLat = (double)(points[cntr].Latitude - points[cntr - 1].Latitude) / (numnewpoints + 1);
						incrLon = (double)(points[cntr].Longitude - points[cntr - 1].Longitude) / (numnewpoints + 1);

						for (i = 1; i <= numnewpoints; i++)
						{
							returnpoints.Add(new Coordinate(points[cntr - 1].Latitude + i * incrLat, points[cntr - 1].Longitude + i * incrLon));
						}

					}
					returnpoints.Add(points[cntr]);

				}
			}
			return returnpoints;
		}
	}
}
