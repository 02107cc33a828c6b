/*
 * Turns GPS fixes into guidance toward a list of waypoints when there are no road maneuvers,
 * filling a shared NaviStatus with the next target, its distance, bearing, estimated time, arrival
 * flag, compass symbol and texts. The constructor picks one of two strategies for advancing the
 * target index. The track strategy snaps to the nearest waypoint and aims two ahead; the route
 * strategy walks waypoints one by one from how the distance changes. NewLocation must be called
 * per fix: it first runs NextCalc, which runs the chosen strategy and then recomputes distances,
 * and only then builds symbol and texts.
 */
using LanraVia.Db;
using LanraVia.Geo;
using System.Collections.Generic;
using System.Linq;

namespace LanraVia.Navi {
	public class DirectionsOffroad : IDirections {

		#region properties
		/// <summary>
		/// Ordered waypoints; NextManeuverIndex indexes this list and the last entry is treated as
		/// the destination.
		/// </summary>
		List<RouteWaypoint> _maneuvers;
		NaviStatus _status;

		/// <summary>
		/// Arrival radius in meters, used for final arrival by both strategies and for reaching an
		/// intermediate waypoint in Dist2Route.
		/// </summary>
		float Q__Settings__assi_gpsonline__arrivalrwp = 50;
		/// <summary>
		/// Defaults to false, so Dist2Route may skip a waypoint the user passes beside rather than
		/// through.
		/// </summary>
		bool Q__Settings__assi_gpsonline__mustreachrwp;

		DistCalcDelegate _distCalcProc;
		delegate void DistCalcDelegate(Coordinate curpos, ref int next_point);

		/// <summary>
		/// Closest distance to the current target seen so far, used only by Dist2Route; it is reset
		/// to MaxValue on every advance so the next target starts fresh.
		/// </summary>
		double d_meter_last = double.MaxValue;
		#endregion

		#region construct
		public DirectionsOffroad(List<RouteWaypoint> maneuvers, bool followtrack, double totaldistmeter, NaviStatus status) {
			_maneuvers = maneuvers;
			_status = status;
			_status.TotalDistMeter = totaldistmeter;
			// The strategy is fixed for the lifetime of this object; both update the index by ref.
			if (followtrack) _distCalcProc = Dist2Track;
			else _distCalcProc = Dist2Route;
		}
		#endregion

		#region public methods
		public void NewLocation(Coordinate newlocation) {
			NextCalc(newlocation);
			if (_status.Arrived) {
				_status.Symbol = eManeuver.Destination;
				_status.SymbolRotation = 0;
			}
			else {
				_status.SymbolRotation = (_status.NextBearingDegree - newlocation.Course); //zeiger zeigt immer zum ziel, auch wenn wir aus der falschen richtung kommen

                // Angle between needed bearing and current course: under 20 degrees green, 20 to
                // under 80 yellow, 80 or more red.
                var degreediver = Calculations.CalcAngleBetween(_status.NextBearingDegree, newlocation.Course);
				if (degreediver < 20) _status.Symbol = eManeuver.CompassGreen;
				else if (degreediver < 80) _status.Symbol = eManeuver.CompassYellow;
				else _status.Symbol = eManeuver.CompassRed;
			}
			_status.NextDistanceText = string.Format("{0}  {1}",
				Units.ToStringDist(_status.NextDistMeter,false,true,false,false), // eg 122m
				Units.ToStringCourse(_status.NextBearingDegree));
			_status.NextDirectionText = _maneuvers[_status.NextManeuverIndex].Name;
			if(string.IsNullOrEmpty(_status.NextDirectionText)) {
				if(_status.Arrived) _status.NextDirectionText = "Arrival at destination";
				else _status.NextDirectionText ="next " + _status.NextManeuverIndex;
				}
		    if (_status.DestDistMeter > _status.NextDistMeter) _status.DestDistanceText = "Dest: " + Units.ToStringDist(_status.DestDistMeter, false, true, false, false);
		    else _status.DestDistanceText = null;
		}//NewLocation
		#endregion

		#region helpers
		void NextCalc(Coordinate mposcoo) {
			int idx_old = _status.NextManeuverIndex;
			_distCalcProc(mposcoo, ref _status.NextManeuverIndex);
			_status.NextDistMeter = Calculations.CalcDistanceMeter(mposcoo, _maneuvers[_status.NextManeuverIndex].Coordinate);
			_status.NextBearingDegree = Calculations.CalcCourse(mposcoo, _maneuvers[_status.NextManeuverIndex].Coordinate);
			// Remaining route length from the target plus the straight distance to it. Example:
			// total 5000 m, target at 3000 m along the route, 200 m away gives 2200 m.
			_status.DestDistMeter = _status.TotalDistMeter - _maneuvers[_status.NextManeuverIndex].TotalMeters + _status.NextDistMeter;
		    if (mposcoo.Speed > 1) _status.NextSeconds = (int)(_status.NextDistMeter / (mposcoo.Speed / Units.MS2KMH));
		    else _status.NextSeconds = 60;
			// When the index moved forward, the waypoint just left behind is recorded as passed.
			if (idx_old < _status.NextManeuverIndex) _status.LastRwpPosPassed = _maneuvers[_status.NextManeuverIndex - 1].Pos;
		}

		void Dist2Track(Coordinate curpos, ref int next_point) {
			int end = _maneuvers.Count - 1;
			if (next_point == end) { // ziel
				// NextDistMeter still holds the value from the previous fix here, because NextCalc
				// recomputes it only after this method returns.
				_status.Arrived = (_status.NextDistMeter < Q__Settings__assi_gpsonline__arrivalrwp);
				return;
			}
			// Search window from three points before to ten after the current target; for target 5
			// that is points 2 to 12.
			int i_start = next_point - 3; HelperX.Clip(ref i_start, 0, end);
			int i_end = i_start + 10; HelperX.Clip(ref i_end, 0, end);
			int i_dist_min_idx;
			while (true) { //loop will end, first or second time, because the route to is relaxed from a few points to all remaining trackpoints and we break at 2000m dist
				i_dist_min_idx = -1;
				bool any_pip_in_range = false;
				var d_dist_min_point = double.MaxValue;
				double d_dist = 0;
				for (var i = i_start; i <= i_end; i++) {
					d_dist = Calculations.CalcDistanceMeter(_maneuvers[i].Coordinate, curpos); //kommt vom gps, also wgs84
					if (d_dist < d_dist_min_point) {
						d_dist_min_point = d_dist;
						i_dist_min_idx = i;
					}
					if (d_dist < 150) any_pip_in_range = true;
					if (any_pip_in_range && d_dist > 2000) break;
				}
				// If no point of the window is within 150 m, the search widens once to the whole
				// list; a full-range pass always ends the loop.
				if (any_pip_in_range || i_end >= end) break;
				i_start = 0; i_end = end;
			}
			// Aims two points past the nearest one, so with nearest point 7 the target becomes 9.
			next_point = i_dist_min_idx + 2; HelperX.Clip(ref next_point, 0, end); // das nächstes ziel ist 2 punkte weiter, damit der nächste punkt einen wert zu who we go here hat
		}

		void Dist2Route(Coordinate curpos, ref int next_point) {
			double d_dist_meter0 = Calculations.CalcDistanceMeter(_maneuvers[next_point].Coordinate, curpos);
			bool at_nextrwp = d_dist_meter0 < Q__Settings__assi_gpsonline__arrivalrwp;
			bool at_destination = (next_point == _maneuvers.Count - 1);

			// Approaching the target: arrival at the last point inside the radius, otherwise
			// advance only once within 5 m.
			if (d_dist_meter0 <= d_meter_last) {
				d_meter_last = d_dist_meter0;
				if (at_nextrwp && at_destination) _status.Arrived = true;
				else {//distance getting smaller				
					if (d_dist_meter0 < 5) {
						next_point += 1; //near next
						d_meter_last = double.MaxValue;
					}
				}
			}
			else {//distance getting bigger
				if (at_nextrwp) {
					if (!at_destination) {
						next_point += 1;
						d_meter_last = double.MaxValue;
					}
				}
				else { //not nextrwp
					if (!at_destination && !Q__Settings__assi_gpsonline__mustreachrwp) { //in non offroad mode we jump over the points
						int pointonline = 0;
						var d_dist_min_point = Calculations.CalcDistancePointLine(
							_maneuvers[next_point].Coordinate.Latitude, _maneuvers[next_point].Coordinate.Longitude,
							_maneuvers[next_point + 1].Coordinate.Latitude, _maneuvers[next_point + 1].Coordinate.Longitude,
							curpos.Latitude, curpos.Longitude,
							ref pointonline);
						// Skips ahead when CalcDistancePointLine reports 0 and the distance to the
						// next leg is under a third of the distance to the target, for example 80
						// m against 300 m.
						if (pointonline == 0 & d_dist_min_point < d_dist_meter0 / 3) {
							next_point += 1;
							d_meter_last = double.MaxValue;
						}
					}
				}
			}
		}//Dist2Route

		#endregion

	}//class DirectionOffroad
}
