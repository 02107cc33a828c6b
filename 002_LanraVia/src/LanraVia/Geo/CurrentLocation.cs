/*
 * Keeps the latest position fix and, when it moves, raises events, adds to the travelled distance,
 * writes tracklog points and shares the position. Setting Location drives the rest: it updates the
 * last location in AppSettings, and it may add a tracklog point through Viewmodel and start a
 * periodic share timer. The timer callback sends only the most recent pending fix, then clears it.
 * Viewmodel must be assigned before any tracklog point is written.
 */
using System;
using LanraVia.Db;
using LanraVia.Helper;
using LanraVia.Live.Azure;
using LanraVia.Geo;

namespace LanraVia.Geo
{
	/// <summary>Holds the current location, records it in the tracklog and shares it periodically.</summary>
	public class CurrentLocation
	{
		public delegate void NewLocationDelegate(Coordinate newlocation);
		public delegate void NewStatusDelegate(eStatus newstatus);
		public delegate void NewTrackpointSavedDelegate();
		public delegate void LocationSharedDelegate();
		private AppSettings _settings = null;
		public event NewLocationDelegate OnNewLocation;
		public event NewStatusDelegate OnNewStatus;
		public event NewTrackpointSavedDelegate OnNewTrackpointSaved;
		public event LocationSharedDelegate OnLocationShared;
		/// <summary>
		/// Off, Valid and Lost are aliases with the same values as Disabled, Ok and NoData.
		/// </summary>
		public enum eStatus
		{
			Disabled = -3,
			Mock = -2,
			Error = -1,
			Unknown = 0,
			NoData = 1,
			Connecting = 2,
			Ok = 3,
			Off = Disabled,
			Valid = Ok,
			Lost = NoData
		}

		public LanraVia.Db.ViewModel Viewmodel;

		public double DistanceTravelledMeter { get; set; }

		private LanraVia.Helper.Timer _shareTimer;
		private int _timerIntervall;
		private eStatus _status;
		private Coordinate _location;
		private Coordinate _newlocation;
		private AzureRestClient _shareClient;
		public AzureRestClient ShareClient
		{
			get
			{
				if (_shareClient == null)
				{
					_shareClient = new AzureRestClient();
				}

				return _shareClient;
			}
		}

		public CurrentLocation(AppSettings Settings)
		{
			_settings = Settings;
			_location = Settings.MyLastLocation;

			_status = eStatus.Unknown;
		}

		public eStatus Status
		{
			get
			{
				return _status;
			}
			set
			{
				// Listeners are told only about real changes, so setting the same status again
				// raises nothing.
				if (_status != value)
				{
					_status = value;
					if (OnNewStatus != null)
					{
						OnNewStatus(_status);
					}
				}
			}
		}

		public Coordinate Location
		{
			get
			{
				return _location;
			}
			set
			{
				// Moves under 0.00001 degrees, about a metre, count as the same place: only the
				// timestamp is refreshed, and no events, distance or tracklog work happens.
				if (!Coordinate.IsCoordinatesClose(_location, value, 0.00001))
				{
					_location = value;
					if (OnNewLocation != null)
					{
						OnNewLocation(_location);
					}
					if (IsOk)
					{
						// The distance is measured from the stored last location before it is
						// overwritten, so it covers only the step since the previous accepted fix.
						double dist = Calculations.CalcDistanceMeter(_settings.MyLastLocation, _location);
						DistanceTravelledMeter += dist;
						_settings.MyLastLocation = _location;

						if (_settings.TracklogActive && Calculations.TracklogResolutionNewPosition(_location, _settings.TracklogResolution))
						{
							AddPosToTracklog();
						}
						if (_settings.ShareMyLocation)
						{
							_newlocation = _location;
							// The timer is rebuilt when the share interval setting changes. A due
							// time of 0 makes the first share happen at once.
							if (_shareTimer == null || _timerIntervall != _settings.ShareIntervallSeconds * 1000)
							{
								_timerIntervall = _settings.ShareIntervallSeconds * 1000;
								_shareTimer = new LanraVia.Helper.Timer((status) =>
								{
									UpdateAllShared(); // timer callback can't be async function
								}, null, 0, _timerIntervall);
							}
						}

					}
				}
				else
				{
					_location.Datetime = value.Datetime;
				}
			}
		}

		/// <summary>
		/// Each new location is sent once, because it is cleared after sending. OnLocationShared
		/// fires both before and after the send.
		/// </summary>
		private async void UpdateAllShared()
		{
			if (this._newlocation != null)
			{
				if (OnLocationShared != null)
				{
					OnLocationShared();
				}

				bool rc = await this.ShareClient.ShareMyLocation(this._settings.ShareMyUID, this._newlocation, 0, this._settings.ShareMessage);
				this._newlocation = null;

				if (OnLocationShared != null)
				{
					OnLocationShared();
				}
			}
		}

		public Waypoint ToWaypointStart
		{
			get
			{ // converts Start position to a waypoint
				return new Waypoint() {Name = "Start", Coordinate = Location, Datetime = DateTime.UtcNow, Visible = true};
			}
		}

		/// <summary>
		/// Both enabling and disabling write the current position when valid. Enabling marks it as
		/// the first point, and disabling does not.
		/// </summary>
		public bool TracklogActive
		{
			set
			{
				_settings.TracklogActive = value;
				if (value)
				{
					_isFirstpoint = true;
					if (IsOk)
					{
						AddPosToTracklog();
					}
				}
				else
				{
					_isFirstpoint = false;
					if (IsOk)
					{
						AddPosToTracklog();
					}
				}
			}
		}

		private bool _isFirstpoint = true;
		public bool IsFirstpoint
		{
			get
			{
				return _isFirstpoint;
			}
			set
			{
				_isFirstpoint = value;
			}
		}

		/// <summary>
		/// Passes the first-point flag on to Viewmodel and then clears it, so only the point right
		/// after enabling is flagged as first.
		/// </summary>
		private void AddPosToTracklog()
		{
			LanraVia.Db.Track trackToSave = Viewmodel.GetOnlineTrack(_settings.ShareMyID, true);
			Viewmodel.AddTrackPoint(trackToSave, this.Location, IsFirstpoint);
			IsFirstpoint = false;

			if (OnNewTrackpointSaved != null)
			{
				OnNewTrackpointSaved();
			}
		}

		/// <summary>
		/// Requires GPS to be active, a status of Ok or Mock, and a coordinate that is not (0,0).
		/// </summary>
		public bool IsOk
		{
			get
			{
				if (_settings.GpsActive)
				{
					if (Status == eStatus.Ok || Status == eStatus.Mock)
					{
						return Geo.Coordinate.IsCoordinateOk(Location);
					}
				}
				return false;
			}
		}

	}
}
