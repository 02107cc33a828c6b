/*
 * Gives turn-by-turn guidance along a road route by matching each GPS fix to a trackpoint segment
 * of a Segment and mapping that trackpoint to the upcoming maneuver. NewLocation drives each
 * update: NextCalc locates the fix on the track and recomputes distances and times,
 * SetAnweisungSpeech picks at most one spoken instruction, and the display fields are filled from
 * the current maneuver. All results and the once-only announcement flags live in the shared
 * NaviStatus, whose Clear re-arms announcements whenever the maneuver changes. Spoken text gets
 * slashes removed and road abbreviations replaced through Translate.
 */
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LanraVia.Navi{
	public class DirectionsOnroad : IDirections {

		#region properties
		Segment _track;
		List<RouteWaypoint> _maneuvers;
		NaviStatus _status;

		float Q__Settings__assi_gpsonline__offroutemeter = 150;
		#endregion
		
		#region construct
		public DirectionsOnroad(Segment track, List<RouteWaypoint> maneuvers, NaviStatus status) {
			// The list is copied into a new list, so later changes to the caller's list do not
			// affect this one; the waypoint objects themselves are shared.
			_maneuvers = new List<RouteWaypoint>();
			foreach (var mv in maneuvers) _maneuvers.Add(mv);
			_track = track;
			// Distances and courses are recalculated before the trackpoint-to-waypoint mapping is
			// built, and totals are then read from the last maneuver.
			_track.RecalcDistanceCourse();
			_track.RecalcTrpIdx2RwpIdx(_maneuvers);
			_status = status;
			if (_maneuvers != null && _maneuvers.Count > 0) {
				_status.TotalDistMeter = _maneuvers[_maneuvers.Count - 1].TotalMeters;
				_status.TotalSeconds = _maneuvers[_maneuvers.Count - 1].TotalSeconds;
			}
		}
		#endregion

		#region public methods
		RouteWaypoint _currentManeuver;
		public void NewLocation(Coordinate newlocation) {
			NextCalc(newlocation);
			if (!_status.DontTalk) SetAnweisungSpeech((float)newlocation.Speed);
			_status.Symbol = (eManeuver)_currentManeuver.Maneuver;
			_status.NextDirectionText = _currentManeuver.Info;
			_status.NextDistanceText =
				string.Format("{0}  {1}",
					Units.ToStringDist(_status.NextDistMeter, false, false, false, false), // eg 122m
					Units.ToStringDuration(_status.NextSeconds)); // eg 1 hr 23 min
		    if (_status.DestDistMeter > _status.NextDistMeter) _status.DestDistanceText = "Dest: " + Units.ToStringDist(_status.DestDistMeter, false, true, false, false);
		    else _status.DestDistanceText = null;
		}
		#endregion


		#region helpers
		void NextCalc(Coordinate mposcoo) {
			bool isveryfirst = false;
			// After arrival the track is no longer searched and NextTrpIndex stays where it was.
			if (!_status.Arrived) dist2track_nav(mposcoo, ref isveryfirst);

			var idx_rwp = _track.GetNextRwpIdx(_status.NextTrpIndex);
			// The first fix near the start of the track resets everything and targets maneuver 0.
			if (isveryfirst) {
				_status.Clear();
				_status.NextManeuverIndex = 0;
				_status.LastRwpPosPassed = 0;
				_currentManeuver = _maneuvers[0];
			}
			else if (_status.NextManeuverIndex != idx_rwp || _currentManeuver == null) {
				if (_currentManeuver != null && _currentManeuver.Pos > 0) _status.LastRwpPosPassed = _currentManeuver.Pos;
				_status.Clear();
				_status.NextManeuverIndex = idx_rwp;
				_currentManeuver = _maneuvers[idx_rwp];
			}
			var track_traveled_dist = Calculations.CalcDistanceMeter(new Coordinate(_track[_status.NextTrpIndex].Lat, _track[_status.NextTrpIndex].Lon), mposcoo);
			// Example: maneuver at 1200 m along the route, trackpoint at 1000 m and the fix 40 m
			// from that trackpoint gives 240 m.
			_status.NextDistMeter = _currentManeuver.TotalMeters - _track[_status.NextTrpIndex].TotalMeters + track_traveled_dist;
			_status.DestDistMeter = _status.TotalDistMeter - _track[_status.NextTrpIndex].TotalMeters + track_traveled_dist;
		    // Speed is in km/h, and /Units.MS2KMH gives m/s. For example, 340 m at 36 km/h is 34 s. Near
		    // standstill or before the first trackpoint, a fixed 60 s is used.
		    if (mposcoo.Speed > 1 && _track[_status.NextTrpIndex].TotalMeters > 0) _status.NextSeconds = (int)(_status.NextDistMeter / (mposcoo.Speed / Units.MS2KMH));
		    else _status.NextSeconds = 60;
			// Arrival needs both the destination maneuver and under 100 m to go; Clear resets it
			// when the first-start case occurs.
			if (_currentManeuver.Maneuver == (byte)eManeuver.Destination && _status.DestDistMeter < 100) _status.Arrived = true;			
		}
		void dist2track_nav(Coordinate curpos, ref bool isveryfirst) {

			int lastidx = _track.Count - 1;
			// Window from one trackpoint before the current one to ten after it.
			int loop_from = _status.NextTrpIndex - 1;
			HelperX.Clip(ref loop_from, 0, lastidx);
			int loop_to = loop_from + 10;
			HelperX.Clip(ref loop_to, 0, lastidx);

			int i_dist_min_idx; bool b_anypointinrange; double d_dist_min_point, d_dist;

			while (true) { //loop will end, first or second time, because the routo to is relaxed from a few points to all remaining trackpoints and we break at 2000m dist
				i_dist_min_idx = -1; b_anypointinrange = false; d_dist_min_point = double.MaxValue; d_dist = 0;
				for (var i = loop_from; i <= loop_to; i++) {
					d_dist = Calculations.CalcDistanceMeter(new Coordinate(_track[i].Lat, _track[i].Lon), curpos); //kommt vom gps, also wgs84
					if (d_dist < d_dist_min_point) {
						d_dist_min_point = d_dist;
						i_dist_min_idx = i;
					}
					if (d_dist < Q__Settings__assi_gpsonline__offroutemeter) b_anypointinrange = true;
					if (b_anypointinrange && d_dist > 2000) break;
				}
				// A hit within offroutemeter ends the search; otherwise the whole track is
				// searched once, and a window already reaching the last point ends the loop.
				if (b_anypointinrange) break;
				if (loop_to < lastidx) {
					loop_from = 0;
					loop_to = lastidx;
					continue;
				}
				break;
			}
			// Nearest point being the very first trackpoint signals the start of the route to
			// NextCalc.
			if (b_anypointinrange && i_dist_min_idx == 0) {
				_status.NextTrpIndex = 0;
				isveryfirst = true;
				return;
			}

			// Checks segments (i-1, i) between the old and new positions, one extra on each side,
			// starting at 1 because each segment needs a previous point.
			int loop2_start = Math.Min(i_dist_min_idx, _status.NextTrpIndex) - 1; if (loop2_start < 1) loop2_start = 1;
			int loop2_end = Math.Max(i_dist_min_idx, _status.NextTrpIndex) + 1; if (loop2_end > lastidx) loop2_end = lastidx;
			int _nextsegment_idx = -1;
			d_dist_min_point = double.MaxValue;
			int point_on_line = 0;
			for (var i = loop2_start; i <= loop2_end; i++) {
				point_on_line = 0;
				d_dist = Calculations.CalcDistancePointLine(_track[i - 1].Coordinate, _track[i].Coordinate, curpos, ref point_on_line);
				if (point_on_line == 0 && d_dist < d_dist_min_point) {
					d_dist_min_point = d_dist;
					_nextsegment_idx = i; //the nextpoint we want to reach
				}
			}
			// With no segment where CalcDistancePointLine reports 0, or the best one farther than
			// offroutemeter, the route counts as lost and NextTrpIndex keeps its old value.
			if (_nextsegment_idx == -1 || d_dist_min_point > Q__Settings__assi_gpsonline__offroutemeter) {
				_status.LostRoute = true;
				return;
			}
			_status.LostRoute = false;
			_status.NextTrpIndex = _nextsegment_idx;
			(_track[_status.NextTrpIndex] as Trackpoint).Passed = true;

			var bearingerror = Calculations.CalcAngleBetween(_track[_status.NextTrpIndex].Course, curpos.Course);
			// Wrong direction means course nearly opposite the segment course (over 170 degrees)
			// while moving faster than 3 km/h.
			_status.navi_wrongdirection = bearingerror > 170 && curpos.Speed > 3;
		}
		void SetAnweisungSpeech(float speed_kmh) {
			string speech = "";
			bool speakNow = false;

			double d_speed_meter_per_sec = 1;
			// With a factor of 1 this equals NextSeconds, so the thresholds below are seconds.
			double d_next_seconds = _status.NextSeconds * d_speed_meter_per_sec;

			// First matching case wins: U-turn, arrival, lost route, wrong direction, then under 4
			// s or 50 m, under 15 s, under 60 s above 100 km/h, and finally SayitNow. Each bs_
			// flag lets its stage speak once per maneuver unless SayitNow forces it.
			if (_currentManeuver != null) {
				if (_currentManeuver.Maneuver == (byte)eManeuver.UTurn) { speech = _currentManeuver.Info; speakNow = true; } // "wende dich bitte"
				else if (_status.Arrived) { speech = _currentManeuver.Info; speakNow = true; } //anweisung
				else if (_status.LostRoute) { // route lost, just do bla
					// The text stays empty here, so SpeechText is not changed. Setting
					// bs_wrongdirection also keeps the wrong-direction message quiet afterwards.
					speakNow = (!_status.bs_offroute || _status.SayitNow);
					_status.bs_offroute = true;
					_status.bs_wrongdirection = true;
				}
				else if (_status.navi_wrongdirection) {
					speech = AppResources.NaviMessWrongDirection;
					speakNow = (!_status.bs_wrongdirection || _status.SayitNow);
					_status.bs_wrongdirection = true;
				}
				else if (d_next_seconds < 4 || _status.NextDistMeter < 50) { speech = AppResources.VoiceNow + " " + _currentManeuver.Info; speakNow = (!_status.bs_jetzt || _status.SayitNow); _status.bs_jetzt = true; if (!_status.bs_closetodest && _status.NextManeuverIndex == _maneuvers.Count - 1) _status.bs_closetodest = true; }
				else if (d_next_seconds < 15) { speech = "In " + Units.ToStringDistSpeech(_status.NextDistMeter, false) + " " + _currentManeuver.Info; speakNow = (!_status.bs_100 || _status.SayitNow); _status.bs_100 = true; if (!_status.bs_closetodest && _status.NextManeuverIndex == _maneuvers.Count - 1) _status.bs_closetodest = true; }
				else if (d_next_seconds < 60 && speed_kmh > 100) { speech = "In " + Units.ToStringDistSpeech(_status.NextDistMeter, false) + " " + _currentManeuver.Info; speakNow = (!_status.bs_2000 || _status.SayitNow); _status.bs_2000 = true; }
				else if (_status.SayitNow) { speech = "sayitnow  In " + Units.ToStringDistSpeech(_status.NextDistMeter, false) + " " + _currentManeuver.Info; speakNow = true; }
			}
			// SpeechText changes only when something is to be said, so earlier text stays
			// otherwise.
			if (speakNow && !string.IsNullOrEmpty(speech)) {
				string z = null;
				z = @"\"; if (speech.Contains(z)) speech = speech.Replace(z, " ");
				z = @"/"; if (speech.Contains(z)) speech = speech.Replace(z, " ");
				_status.SpeechText = Translate(speech);
			}
		}

		string[] _translate;
		string Translate(string text) {
			// The road resource is split once and needs at least four '|' separated entries for
			// indexes 0 to 3.
			if (_translate == null) _translate = AppResources.TextRoads.Split(new Char[] { '|' });
			// The trailing space lets an abbreviation at the very end match the space-delimited
			// patterns.
			text += " ";
			text = Regex.Replace(text, " rd ", " " + _translate[0] + " ", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, " st ", " " + _translate[1] + " ", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, " ave ", " " + _translate[2] + " ", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, " drv ", " " + _translate[3] + " ", RegexOptions.IgnoreCase);
			// Moves the word Ausfahrt behind the exit number in roundabout text, for example
			// "Kreisverkehr Ausfahrt 2. nehmen " becomes "Kreisverkehr  2. nehmen  Ausfahrt".
			if (Regex.IsMatch(text, @".*?Kreisverkehr.*?Ausfahrt \d\.")) {
				text = text.Replace("Ausfahrt ", " ") + " Ausfahrt";
			}
			return text;
		}
		#endregion

	}//clas DirectionsOnroad

	
	/// <summary>
	/// Mutable state shared between the caller and a directions object: each NewLocation overwrites
	/// the distance, index and text fields, while the bs_ flags remember which announcements were
	/// already spoken for the current maneuver.
	/// </summary>
	public class NaviStatus {
		public bool ResultOk = false;
		public bool IsBusy = false;
		public string ResultSummary = null;
		public eManeuver Symbol;
		public double SymbolRotation = 0;
		public string NextDistanceText;
		public string NextDirectionText;
		public string DestDistanceText;
		public Exception Error;

		public bool Arrived; //true when the routing is completed and we arrive at destination
		public bool LostRoute; //true when the gpspos is not found on navi anweisung way

		public int NextManeuverIndex;
		public int LastRwpPosPassed;
		public string SpeechText;
		public bool DontTalk = false;

		//there are 2 kind of indexes: 
		//	1: RouteWaypoints linked to maneuvers, WeatheronRoute or PointsOfInterest	and 
		//	2: trackpoints linked to geo coordiantes 
		//we do the navigation on RouteWaypoint (1) 
		public double NextDistMeter;
		public double DestDistMeter;
		public double TotalDistMeter;
		public double NextSeconds;
		public double TotalSeconds;
		public double NextBearingDegree;
		public int NextTrpIndex;

		/// <summary>
		/// Once-only announcement flags, all reset by Clear.
		/// </summary>
		public bool bs_jetzt = false;
		public bool bs_100 = false;
		public bool bs_500 = false;
		public bool bs_1000 = false;
		public bool bs_2000 = false;
		public bool bs_offroute = false;
		public bool bs_wrongdirection = false;
		public bool bs_closetodest = false;
		
		public bool navi_wrongdirection = false;

		public void InitFromRoute(RouteEx route) {
			
		}
		/// <summary>
		/// Re-arms announcements and clears lost-route, wrong-direction and arrival flags;
		/// distances, indexes, texts and SayitNow keep their values.
		/// </summary>
		public void Clear() {
			bs_jetzt = false;
			bs_100 = false;
			bs_500 = false;
			bs_1000 = false;
			bs_2000 = false;
			bs_offroute = false;
			bs_wrongdirection = false;
			LostRoute = false;
			navi_wrongdirection = false;
			Arrived = false;
		}
		public bool SayitNow = true;
	}

}
