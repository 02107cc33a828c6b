/*
 * Maps named application settings onto a key-value store that a subclass provides through seven
 * typed pairs of abstract write and read methods: String, Int32, Boolean, Single, double, DateTime
 * and Coordinate. Each public property pairs a private key string with a default. Its getter
 * passes both to the GetValueOrDefault overload chosen by the default's type, and its setter
 * passes the key and value to the matching AddOrUpdateValue overload. No values are cached in the
 * class, so every read goes to the subclass's storage. Enum settings travel through the Int32
 * overloads by explicit casts. Only NaviOptions adds work on read: it picks its default per
 * platform on first use and clears two flags from the value it returns.
 */
using System;
using LanraVia.Declares.CompassControl;
using LanraVia.Declares.Clouds;
using LanraVia.Declares.Map;
using LanraVia.Geo;
using static LanraVia.Geo.Units;

namespace LanraVia
{
	/// <summary>
	/// Holds no storage of its own: a concrete subclass supplies the fourteen abstract members, and
	/// every property below is only a key, a default and a call into them. Creating an instance
	/// runs the field initializers for the non-constant defaults, such as the Coordinate.Empty()
	/// calls, before any property can be read.
	/// </summary>
	public abstract class AppSettings
	{
		/// <summary>
		/// This is the write side of the store. Overload resolution uses the static type of the
		/// value argument, so each property lands in the overload for its declared type. Enum
		/// properties cast to Int32 first so they reach the Int32 overload.
		/// </summary>
		public abstract void AddOrUpdateValue(string key, String value);
		public abstract void AddOrUpdateValue(string key, Int32 value);
		public abstract void AddOrUpdateValue(string key, Boolean value);
		public abstract void AddOrUpdateValue(string key, Single value);
		public abstract void AddOrUpdateValue(string key, double value);
		/// <summary>
		/// DateTime settings such as ShareLastReport and UpdateLastCheck are written through this
		/// overload; how they are encoded is left to the subclass.
		/// </summary>
		public abstract void AddOrUpdateValue(string key, DateTime value);
		/// <summary>
		/// Coordinate is the one non-primitive type the store must persist; MapCenter,
		/// CursorLocation and MyLastLocation write through this overload.
		/// </summary>
		public abstract void AddOrUpdateValue(string key, Coordinate value);
		/// <summary>
		/// This is the read side of the store. The overload, and so the return type, is fixed by
		/// the static type of defaultValue. That is why each property passes a default typed
		/// exactly like itself: a Single default goes to the Single overload, not the double one.
		/// </summary>
		public abstract String GetValueOrDefault(string key, String defaultValue);
		public abstract int GetValueOrDefault(string key, Int32 defaultValue);
		public abstract Boolean GetValueOrDefault(string key, Boolean defaultValue);
		public abstract Single GetValueOrDefault(string key, Single defaultValue);
		public abstract double GetValueOrDefault(string key, double defaultValue);
		public abstract DateTime GetValueOrDefault(string key, DateTime defaultValue);
		public abstract Coordinate GetValueOrDefault(string key, Coordinate defaultValue);



		#region Constant Fields
		#region InfoInRecordlist

		/// <summary>
		/// Every KeyName constant is the identifier under which its value is persisted. Changing
		/// the string means the property looks up a key nothing was written under, so values stored
		/// under the old string can no longer be reached. Key strings must also stay distinct from
		/// one another, or two properties would read and overwrite the same entry.
		/// </summary>
		private const string InfoInRecordlistKeyName = "InfoInRecordlistSetting";
		private const bool InfoInRecordlistDefault = true;

		/// <summary>
		/// Neither accessor caches. Each get calls the subclass and each set writes at once, so a
		/// read right after a set returns whatever the subclass hands back for that key. Most
		/// properties below repeat this shape with their own key, default and type.
		/// </summary>
		public bool InfoInRecordlist
		{
			get
			{
				return GetValueOrDefault(InfoInRecordlistKeyName, InfoInRecordlistDefault);
			}
			set
			{
				AddOrUpdateValue(InfoInRecordlistKeyName, value);
			}
		}
		#endregion
		#region Theme
		private const string LightThemeKeyName = "LightThemeSetting";
		private const bool LightThemeDefault = true;

		public bool LightTheme
		{
			get
			{
				return GetValueOrDefault(LightThemeKeyName, LightThemeDefault);
			}
			set
			{
				AddOrUpdateValue(LightThemeKeyName, value);
			}
		}
		#endregion

		#region NoPowerSave
		/// <summary>
		/// NoPowerSave defaults to true, so the getter reports true until false is written.
		/// </summary>
		private const string NoPowerSaveKeyName = "NoPowerSaveSetting";
		private const bool NoPowerSaveDefault = true;

		public bool NoPowerSave
		{
			get
			{
				return GetValueOrDefault(NoPowerSaveKeyName, NoPowerSaveDefault);
			}
			set
			{
				AddOrUpdateValue(NoPowerSaveKeyName, value);
			}
		}

		#endregion
		#region MapZoomlevel
		private const string MapZoomlevelKeyName = "MapZoomlevel";
		/// <summary>
		/// The integer literal becomes a float constant. Because the constant is float, the getter
		/// and setter bind to the Single overloads, so MapZoomlevel is stored as a Single and not a
		/// double.
		/// </summary>
		private const float MapZoomlevelDefault = 2;

		public float MapZoomlevel
		{
			get
			{
				return GetValueOrDefault(MapZoomlevelKeyName, MapZoomlevelDefault);
			}
			set
			{
				AddOrUpdateValue(MapZoomlevelKeyName, value);
			}
		}

		#endregion
		#region GlobalMapDbKey
		private const string GlobalMapKeyName = "GlobalMap";
		private const string GlobalMapDefault = "";

		public string GlobalMapDbKey
		{
			get
			{
				return GetValueOrDefault(GlobalMapKeyName, GlobalMapDefault);
			}
			set
			{
				AddOrUpdateValue(GlobalMapKeyName, value);
			}
		}
		#endregion
		#region MapCenter
		private const string MapCenterKeyName = "MapCenter";
		/// <summary>
		/// Coordinate values cannot be const, so this default is an instance field initialized when
		/// the object is constructed. Every MapCenter read on that instance passes this same field
		/// to the Coordinate overload of GetValueOrDefault.
		/// </summary>
		private Coordinate MapCenterDefault = Coordinate.Empty();

		public Coordinate MapCenter
		{
			get
			{
				return GetValueOrDefault(MapCenterKeyName, MapCenterDefault);
			}
			set
			{
				AddOrUpdateValue(MapCenterKeyName, value);
			}
		}

		#endregion
		#region Cursorlocation
		private const string CursorLocationKeyName = "CursorLocation";
		/// <summary>
		/// This is the same field-based default as MapCenterDefault, built by its own
		/// Coordinate.Empty() call, so CursorLocation and MapCenter do not share one default field.
		/// </summary>
		private Coordinate CursorLocationDefault = Coordinate.Empty();

		public Coordinate CursorLocation
		{
			get
			{
				return GetValueOrDefault(CursorLocationKeyName, CursorLocationDefault);
			}
			set
			{
				AddOrUpdateValue(CursorLocationKeyName, value);
			}
		}

		#endregion
		#region MyLastLocation
		private const string MyLastLocationKeyName = "MyLastLocation";
		private Coordinate MyLastLocationDefault = Coordinate.Empty();

		public Coordinate MyLastLocation
		{
			get
			{
				return GetValueOrDefault(MyLastLocationKeyName, MyLastLocationDefault);
			}
			set
			{
				AddOrUpdateValue(MyLastLocationKeyName, value);
			}
		}

		#endregion
		#region GpsActive
		private const string GpsActiveKeyName = "GpsActive";
		/// <summary>
		/// GpsActive defaults to false, unlike AllowGpsBackground and TracklogActive, which default
		/// to true.
		/// </summary>
		private const bool GpsActiveDefault = false;

		public bool GpsActive
		{
			get
			{
				return GetValueOrDefault(GpsActiveKeyName, GpsActiveDefault);
			}
			set { AddOrUpdateValue(GpsActiveKeyName, value); }

		}
		#endregion
		#region TileDownloadNeedWifi
		private const string TileDownloadNeedWifiKeyName = "TileDownloadNeedWifi";
		private const bool TileDownloadNeedWifiDefault = true;

		public bool TileDownloadNeedWifi
		{
			get
			{
				return GetValueOrDefault(TileDownloadNeedWifiKeyName, TileDownloadNeedWifiDefault);
			}
			set { AddOrUpdateValue(TileDownloadNeedWifiKeyName, value); }

		}
		#endregion
		#region MapSettingCenterLocation
		private const string MapSettingCenterLocationKeyName = "MapSettingCenterLocation";
		/// <summary>
		/// MapSettingCenterLocation starts true; the setter stores the Boolean as given.
		/// </summary>
		private const bool MapSettingCenterLocationDefault = true;

		public bool MapSettingCenterLocation
		{
			get
			{
			return GetValueOrDefault(MapSettingCenterLocationKeyName, MapSettingCenterLocationDefault);
			}
			set { AddOrUpdateValue(MapSettingCenterLocationKeyName, value); }

		}
		#endregion
		#region AllowGpsBackground
		private const string AllowGpsBackgroundKeyName = "AllowGpsBackground";
		private const bool AllowGpsBackgroundDefault = true;

		public bool AllowGpsBackground
		{
			get
			{
				return GetValueOrDefault(AllowGpsBackgroundKeyName, AllowGpsBackgroundDefault);
			}
			set { AddOrUpdateValue(AllowGpsBackgroundKeyName, value); }

		}
		#endregion
		#region Tracklog
		#region Active
		/// <summary>
		/// This region and the later Tracklog region share a name only. Their keys, TracklogActive,
		/// TracklogBackground and TracklogResolution, are all distinct, so each entry is stored
		/// separately.
		/// </summary>
		private const string TracklogActiveKeyName = "TracklogActive";
		private const bool TracklogActiveDefault = true;

		public bool TracklogActive
		{
			get
			{
				return GetValueOrDefault(TracklogActiveKeyName, TracklogActiveDefault);
			}
			set { AddOrUpdateValue(TracklogActiveKeyName, value); }

		}
		#endregion
		#region Background
		private const string TracklogBackgroundKeyName = "TracklogBackground";
		private const bool TracklogBackgroundDefault = false;

		public bool TracklogBackground
		{
			get
			{
				return GetValueOrDefault(TracklogBackgroundKeyName, TracklogBackgroundDefault);
			}
			set { AddOrUpdateValue(TracklogBackgroundKeyName, value); }

		}
		#endregion

		#endregion
		#region MapCartographicMode
		private const string MapCartographicModeKeyName = "MapCartographicMode";
		/// <summary>
		/// Enum defaults can be const. The getter casts this to Int32 before the lookup because the
		/// store has no enum overload.
		/// </summary>
		private const eMapMode MapCartographicModeDefault = eMapMode.Road;

		public eMapMode MapCartographicMode
		{
			get
			{
				// The stored Int32 is cast back to eMapMode. The cast does not check that the
				// number names a defined member, so an integer outside eMapMode comes back as an
				// undefined eMapMode value rather than the default. Reordering or renumbering
				// eMapMode members changes which member an already stored number maps to.
				return (eMapMode)GetValueOrDefault(MapCartographicModeKeyName, (Int32)MapCartographicModeDefault);
			}
			set
			{
				// The explicit cast is required because C# has no implicit conversion from an enum
				// to int. It also selects the Int32 overload, keeping the written type and the
				// read type in step.
				AddOrUpdateValue(MapCartographicModeKeyName, (Int32)value);
			}
		}
		#endregion

		#region MapSettingColormodeDark
		/// <summary>
		/// The persisted key is spelled MapSettingsColormodeDark while the property is
		/// MapSettingColormodeDark; only this string decides which stored entry is used.
		/// </summary>
		private const string MapSettingColormodeDarkKeyName = "MapSettingsColormodeDark";
		private const bool MapSettingColormodeDarkDefault = false;

		public bool MapSettingColormodeDark
		{
			get
			{
				return GetValueOrDefault(MapSettingColormodeDarkKeyName, MapSettingColormodeDarkDefault);
			}
			set
			{
				AddOrUpdateValue(MapSettingColormodeDarkKeyName, value);
			}
		}

		#endregion
		#region MapSettingsCursorAddress
		private const string MapSettingsCursorAddressKeyName = "MapSettingsCursorAddress";
		private const bool MapSettingsCursorAddressDefault = true;

		public bool MapSettingsCursorAddress
		{
			get
			{
				return GetValueOrDefault(MapSettingsCursorAddressKeyName, MapSettingsCursorAddressDefault);
			}
			set
			{
				AddOrUpdateValue(MapSettingsCursorAddressKeyName, value);
			}
		}
		#endregion
		#region MapDisplayLandmarks
		private const string MapDisplayLandmarksKeyName = "MapDisplayLandmarks";
		private const bool MapDisplayLandmarksDefault = false;

		public bool MapDisplayLandmarks
		{
			get
			{
				return GetValueOrDefault(MapDisplayLandmarksKeyName, MapDisplayLandmarksDefault);
			}
			set
			{
				AddOrUpdateValue(MapDisplayLandmarksKeyName, value);
			}
		}
		#endregion

		#region MapDisplayTraffic
		private const string MapDisplayTrafficKeyName = "MapDisplayTraffic";
		private const bool MapDisplayTrafficDefault = false;

		public bool MapDisplayTraffic
		{
			get
			{
				return GetValueOrDefault(MapDisplayTrafficKeyName, MapDisplayTrafficDefault);
			}
			set
			{
				AddOrUpdateValue(MapDisplayTrafficKeyName, value);
			}
		}
		#endregion
		#region MapDisplayPedestrian
		private const string MapDisplayPedestrianKeyName = "MapDisplayPedestrian";
		private const bool MapDisplayPedestrianDefault = false;

		public bool MapDisplayPedestrian
		{
			get
			{
				return GetValueOrDefault(MapDisplayPedestrianKeyName, MapDisplayPedestrianDefault);
			}
			set
			{
				AddOrUpdateValue(MapDisplayPedestrianKeyName, value);
			}
		}
		#endregion
		#region MapSettingPitch60
		private const string MapSettingPitch60KeyName = "MapSettingPitch60";
		private const bool MapSettingPitch60Default = false;

		public bool MapSettingPitch60
		{
			get
			{
				return GetValueOrDefault(MapSettingPitch60KeyName, MapSettingPitch60Default);
			}
			set
			{
				AddOrUpdateValue(MapSettingPitch60KeyName, value);
			}
		}
		#endregion
		#region MapSettingHeadingUp
		private const string MapSettingHeadingUpKeyName = "MapSettingHeadingUp";
		private const bool MapSettingHeadingUpDefault = false;

		public bool MapSettingHeadingUp
		{
			get
			{
				return GetValueOrDefault(MapSettingHeadingUpKeyName, MapSettingHeadingUpDefault);
			}
			set
			{
				AddOrUpdateValue(MapSettingHeadingUpKeyName, value);
			}
		}
		#endregion
		#region MapSettingAnimation
		private const string MapSettingAnimationKeyName = "MapSettingAnimation";
		private const bool MapSettingAnimationDefault = true;

		public bool MapSettingAnimation
		{
			get
			{
				return GetValueOrDefault(MapSettingAnimationKeyName, MapSettingAnimationDefault);
			}
			set
			{
				AddOrUpdateValue(MapSettingAnimationKeyName, value);
			}
		}
		#endregion

		#region MapSettingZoomCentersCursor
		private const string MapSettingZoomCentersCursorKeyName = "MapSettingZoomCentersCursor";
		private const bool MapSettingZoomCentersCursorDefault = true;

		public bool MapSettingZoomCentersCursor
		{
			get
			{
				return GetValueOrDefault(MapSettingZoomCentersCursorKeyName, MapSettingZoomCentersCursorDefault);
			}
			set
			{
				AddOrUpdateValue(MapSettingZoomCentersCursorKeyName, value);
			}
		}

		#endregion
		#region AllowLocation
		private const string AllowLocationKeyName = "AllowLocation";
		/// <summary>
		/// AllowLocation starts false, unlike most switches here; the getter returns false until a
		/// true is written.
		/// </summary>
		private const bool AllowLocationDefault = false;

		public bool AllowLocation
		{
			get
			{
				return GetValueOrDefault(AllowLocationKeyName, AllowLocationDefault);
			}
			set
			{
				AddOrUpdateValue(AllowLocationKeyName, value);
			}
		}
		#endregion

		#region DebugMockLocations
		private const string DebugMockLocationsKeyName = "DebugMockLocations";
		private const bool DebugMockLocationsDefault = false;

		public bool DebugMockLocations
		{
			get
			{
				return GetValueOrDefault(DebugMockLocationsKeyName, DebugMockLocationsDefault);
			}
			set
			{
				AddOrUpdateValue(DebugMockLocationsKeyName, value);
			}
		}
		#endregion
		#region MapChooserBing
		private const string MapChooserBingKeyName = "MapChooserBing";
		private const bool MapChooserBingDefault = true;

		public bool MapChooserBing
		{
			get
			{
				return GetValueOrDefault(MapChooserBingKeyName, MapChooserBingDefault);
			}
			set
			{
				AddOrUpdateValue(MapChooserBingKeyName, value);
			}
		}
		#endregion

		#region MapChooserOverlay
		private const string MapChooserOverlayKeyName = "MapChooserOverlay";
		private const bool MapChooserOverlayDefault = true;

		public bool MapChooserOverlay
		{
			get
			{
				return GetValueOrDefault(MapChooserOverlayKeyName, MapChooserOverlayDefault);
			}
			set
			{
				AddOrUpdateValue(MapChooserOverlayKeyName, value);
			}
		}
		#endregion

		#region MapOverlayUrl
		private const string MapOverlayUrlKeyName = "MapOverlayUrl";
		/// <summary>
		/// The overlay URL is kept as plain text; nothing in the setter checks its form before it
		/// is stored.
		/// </summary>
		private const string MapOverlayUrlDefault = "";

		public string MapOverlayUrl
		{
			get
			{
				return GetValueOrDefault(MapOverlayUrlKeyName, MapOverlayUrlDefault);
			}
			set
			{
				AddOrUpdateValue(MapOverlayUrlKeyName, value);
			}
		}
		#endregion
		#region Wp-Save
		#region GetAddress
		/// <summary>
		/// SaveWpGetAddress and SaveWpCursor both default to true, so a fresh store reports both as
		/// on.
		/// </summary>
		private const string SaveWpGetAddressKeyName = "SaveWpGetAddress";
		private const bool SaveWpGetAddressDefault = true;

		public bool SaveWpGetAddress
		{
			get
			{
				return GetValueOrDefault(SaveWpGetAddressKeyName, SaveWpGetAddressDefault);
			}
			set
			{
				AddOrUpdateValue(SaveWpGetAddressKeyName, value);
			}
		}
		#endregion
		#region Cursor
		private const string SaveWpCursorKeyName = "SaveWpCursor";
		private const bool SaveWpCursorDefault = true;

		public bool SaveWpCursor
		{
			get
			{
				return GetValueOrDefault(SaveWpCursorKeyName, SaveWpCursorDefault);
			}
			set
			{
				AddOrUpdateValue(SaveWpCursorKeyName, value);
			}
		}
		#endregion
		#endregion
		#region StatusBarVisible

		/// <summary>
		/// Of the four visibility flags, StatusBarVisible and CursorInfoVisible default to true,
		/// while NaviInfoVisible and SearchInfoVisible default to false.
		/// </summary>
		private const string StatusBarVisibleKeyName = "StatusBarVisible";
		private const bool StatusBarVisibleDefault = true;

		public bool StatusBarVisible
		{
			get
			{
				return GetValueOrDefault(StatusBarVisibleKeyName, StatusBarVisibleDefault);
			}
			set { AddOrUpdateValue(StatusBarVisibleKeyName, value); }

		}


		#endregion
		#region cursorInfoVisble
		private const string CursorInfoVisibleKeyName = "CursorInfoVisible";
		private const bool CursorInfoVisibleDefault = true;

		public bool CursorInfoVisible
		{
			get
			{
				return GetValueOrDefault(CursorInfoVisibleKeyName, CursorInfoVisibleDefault);
			}
			set { AddOrUpdateValue(CursorInfoVisibleKeyName, value); }

		}


		#endregion
		#region naviInfoVisble
		private const string NaviInfoVisibleKeyName = "NaviInfoVisible";
		private const bool NaviInfoVisibleDefault = false;

		public bool NaviInfoVisible
		{
			get
			{
				return GetValueOrDefault(NaviInfoVisibleKeyName, NaviInfoVisibleDefault);
			}
			set { AddOrUpdateValue(NaviInfoVisibleKeyName, value); }

		}


		#endregion
		#region searchInfoVisble
		private const string SearchInfoVisibleKeyName = "SearchInfoVisible";
		private const bool SearchInfoVisibleDefault = false;

		public bool SearchInfoVisible
		{
			get
			{
				return GetValueOrDefault(SearchInfoVisibleKeyName, SearchInfoVisibleDefault);
			}
			set { AddOrUpdateValue(SearchInfoVisibleKeyName, value); }


		}


		#endregion
		#region SearchLast
		private const string SearchLastKeyName = "SearchLast";
		private const string SearchLastDefault = "";

		public string SearchLast
		{
			get
			{
				return GetValueOrDefault(SearchLastKeyName, SearchLastDefault);
			}
			set { AddOrUpdateValue(SearchLastKeyName, value); }

		}
		#endregion
		#region LastImportPath
		private const string LastImportPathKeyName = "LastImportPath";
		private const string LastImportPathDefault = "";

		public string LastImportPath
		{
			get
			{
				return GetValueOrDefault(LastImportPathKeyName, LastImportPathDefault);
			}
			set { AddOrUpdateValue(LastImportPathKeyName, value); }

		}
		#endregion

		#region ActiveDatabaseName
		private const string ActiveDatabaseNameKeyName = "ActiveDatabaseName";
		private const string ActiveDatabaseNameDefault = "";

		public string ActiveDatabaseName
		{
			get
			{
				return GetValueOrDefault(ActiveDatabaseNameKeyName, ActiveDatabaseNameDefault);
			}
			set { AddOrUpdateValue(ActiveDatabaseNameKeyName, value); }

		}
		#endregion

		#region UserId
		private const string UserIdKeyName = "UserId";
		private const string UserIdDefault = "";

		public string UserId
		{
			get
			{
				return GetValueOrDefault(UserIdKeyName, UserIdDefault);
			}
			set { AddOrUpdateValue(UserIdKeyName, value); }
		}
		#endregion
		#region QmzKey
		private const string QmzKeyKeyName = "QmzKey";
		private const string QmzKeyDefault = "";

		public string QmzKey
		{
			get
			{
				return GetValueOrDefault(QmzKeyKeyName, QmzKeyDefault);
			}
			set { AddOrUpdateValue(QmzKeyKeyName, value); }

		}
		#endregion

		#region Share
		#region MyLocation
		/// <summary>
		/// ShareMyLocation defaults to false. The getter returns false until true is stored,
		/// independent of the values held by the other Share settings.
		/// </summary>
		private const string ShareMyLocationKeyName = "ShareMyLocation";
		private const bool ShareMyLocationDefault = false;

		public bool ShareMyLocation
		{
			get
			{
				return GetValueOrDefault(ShareMyLocationKeyName, ShareMyLocationDefault);
			}
			set { AddOrUpdateValue(ShareMyLocationKeyName, value); }

		}
		#endregion
		#region IntervallSeconds
		private const string ShareIntervallSecondsKeyName = "ShareIntervallSeconds";
		/// <summary>
		/// Sixty is what the ShareIntervallSeconds getter returns until a value is written.
		/// </summary>
		private const Int32 ShareIntervallSecondsDefault = 60;

		public int ShareIntervallSeconds
		{
			get
			{
				return GetValueOrDefault(ShareIntervallSecondsKeyName, ShareIntervallSecondsDefault);
			}
			set
			{
				if (value <= WebMapRefreshMinutesDefault) return;

				AddOrUpdateValue(ShareIntervallSecondsKeyName, value);
			}
		}
		#endregion
		#region WebMapRefreshMinutes
		private const string WebMapRefreshMinutesKeyName = "WebMapRefreshMinutes";
		/// <summary>
		/// WebMapRefreshMinutes is a plain int setting whose default is 30.
		/// </summary>
		private const Int32 WebMapRefreshMinutesDefault = 30;

		public int WebMapRefreshMinutes
		{
			get
			{
				return GetValueOrDefault(WebMapRefreshMinutesKeyName, WebMapRefreshMinutesDefault);
			}
			set { AddOrUpdateValue(WebMapRefreshMinutesKeyName, value); }

		}
		#endregion

		#region AutoCenterLocationSeconds
		private const string AutoCenterLocationSecondsKeyName = "AutoCenterLocationSeconds";
		/// <summary>
		/// AutoCenterLocationSeconds has its own key and default, separate from the
		/// AutoCenterLocation switch below, so changing one leaves the other untouched.
		/// </summary>
		private const Int32 AutoCenterLocationSecondsDefault = 60;

		public int AutoCenterLocationSeconds
		{
			get
			{
				return GetValueOrDefault(AutoCenterLocationSecondsKeyName, AutoCenterLocationSecondsDefault);
			}
			set { AddOrUpdateValue(AutoCenterLocationSecondsKeyName, value); }

		}
		#endregion

		#region AutoCenterLocation
		private const string AutoCenterLocationKeyName = " AutoCenterLocation";
		private const bool AutoCenterLocationDefault = true;

		public bool AutoCenterLocation
		{
			get
			{
				return GetValueOrDefault(AutoCenterLocationKeyName, AutoCenterLocationDefault);
			}
			set { AddOrUpdateValue(AutoCenterLocationKeyName, value); }

		}
		#endregion

		#region ShareMyID
		private const string ShareMyIDKeyName = "ShareMyID";
		/// <summary>
		/// ShareMyID starts as the literal text Me, unlike the other Share strings here, which
		/// default to empty.
		/// </summary>
		private const string ShareMyIDDefault = "Me";

		public string ShareMyID
		{
			get
			{
				return GetValueOrDefault(ShareMyIDKeyName, ShareMyIDDefault);
			}
			set { AddOrUpdateValue(ShareMyIDKeyName, value); }

		}
		#endregion


		#region SharedKeys
		private const string SharedKeysKeyName = "SharedKeys";
		private const string SharedKeysDefault = "";

		public string SharedKeys
		{
			get
			{
				return GetValueOrDefault(SharedKeysKeyName, SharedKeysDefault);
			}
			set { AddOrUpdateValue(SharedKeysKeyName, value); }

		}
		#endregion

		#region ShareMyKey
		private const string ShareMyKeyKeyName = "ShareMyKey";
		private const string ShareMyKeyDefault = "";

		public string ShareMyKey
		{
			get
			{
				return GetValueOrDefault(ShareMyKeyKeyName, ShareMyKeyDefault);
			}
			set { AddOrUpdateValue(ShareMyKeyKeyName, value); }

		}
		#endregion
		#region ShareMyUID
		private const string ShareMyUIDKeyName = "ShareMyUID";
		private const string ShareMyUIDDefault = "";

		public string ShareMyUID
		{
			get
			{
				return GetValueOrDefault(ShareMyUIDKeyName, ShareMyUIDDefault);
			}
			set { AddOrUpdateValue(ShareMyUIDKeyName, value); }

		}
		#endregion
		#region ShareMyMessage
		private const string ShareMessageKeyName = "ShareMessage";
		private const string ShareMessageDefault = "";

		public string ShareMessage
		{
			get
			{
				return GetValueOrDefault(ShareMessageKeyName, ShareMessageDefault);
			}
			set { AddOrUpdateValue(ShareMessageKeyName, value); }

		}
		#endregion

		#endregion

		#region SendEmailAddress
		private const string SendEmailAddressKeyName = "SendEmailAddress";
		private const string SendEmailAddressDefault = "";

		public string SendEmailAddress
		{
			get
			{
				return GetValueOrDefault(SendEmailAddressKeyName, SendEmailAddressDefault);
			}
			set { AddOrUpdateValue(SendEmailAddressKeyName, value); }

		}
		#endregion
		#region SendSMSNumber
		private const string SendSMSNumberKeyName = "SendSMSNumber";
		private const string SendSMSNumberDefault = "";

		public string SendSMSNumber
		{
			get
			{
				return GetValueOrDefault(SendSMSNumberKeyName, SendSMSNumberDefault);
			}
			set { AddOrUpdateValue(SendSMSNumberKeyName, value); }

		}
		#endregion

		#region Tracklog
		#region Resolution
		private const string TracklogResolutionKeyName = "TracklogResolution";
		/// <summary>
		/// TracklogResolution is an int with a default of 50; the setter stores any int without a
		/// range check.
		/// </summary>
		private const Int32 TracklogResolutionDefault = 50;

		public int TracklogResolution
		{
			get
			{
				return GetValueOrDefault(TracklogResolutionKeyName, TracklogResolutionDefault);
			}
			set { AddOrUpdateValue(TracklogResolutionKeyName, value); }

		}
		#endregion

		#endregion

		#region LiveCurrentCloud
		private const string LiveCurrentCloudKeyName = "LiveCurrentCloud";
		/// <summary>
		/// LiveCurrentCloud is stored as Int32 like the other enum settings. eClouds.Skydrive is
		/// returned until a value is written, and the cast back is unchecked in the same way as for
		/// MapCartographicMode.
		/// </summary>
		private const eClouds LiveCurrentCloudDefault = eClouds.Skydrive;

		public eClouds LiveCurrentCloud
		{
			get
			{
				return (eClouds)GetValueOrDefault(LiveCurrentCloudKeyName, (Int32)LiveCurrentCloudDefault);
			}
			set
			{
				AddOrUpdateValue(LiveCurrentCloudKeyName, (Int32)value);
			}
		}
		#endregion
		#region NaviOptions
		private const string NaviOptionsKeyName = "NaviOptions";
		/// <summary>
		/// This field is not const. It starts at 0 and is filled on the first NaviOptions read, so
		/// 0 serves as the not-yet-computed marker. It belongs to the instance, so each AppSettings
		/// object computes its own.
		/// </summary>
		private Int32 NaviOptionsDefault;
		public Int32 NaviOptions
		{
			get
			{
				// Both platform values are nonzero, so once this field is assigned the branch
				// never runs again for the instance. The platform check therefore happens at the
				// first read, not at construction.
				if (NaviOptionsDefault == 0)
				{
					// This picks one of two platform-specific bit masks: the first when
					// PlatformDependand.OS_Platform reports Android, the second on every other
					// platform.
					NaviOptionsDefault = PlatformDependand.OS_Platform == PlatformDependand.OS.Android ? 67109248 : 4194688;
				}
				// The getter works on a local copy, e. A value already stored under the key is
				// returned in place of the platform default.
				Int32 e = GetValueOrDefault(NaviOptionsKeyName, NaviOptionsDefault);
				// Nicht übernommene Flags
				HelperX.FlagClear(ref e, Db.EnumsConsts.eFlags.NaviFollowTrack);	// Kein Recalc
				HelperX.FlagClear(ref e, Db.EnumsConsts.eFlags.TrackbackRoute);	// Kein Rechtsabbiegen Änderungen

				return e;
			}
			set
			{
				// The setter writes value unchanged, so setter and getter are not symmetric: what
				// a get returns is the stored value after the two FlagClear calls.
				AddOrUpdateValue(NaviOptionsKeyName, value);
			}
		}
		#endregion
		#region ExportFlags
		private const string ExportFlagsKeyName = "ExportFlags";
		/// <summary>
		/// ExportFlagsDefault is a mutable instance field rather than a const, though nothing here
		/// writes to it after initialization; 33 is passed as the default on each read.
		/// </summary>
		private int ExportFlagsDefault=33;

		public int ExportFlags
		{
			get
			{
				return GetValueOrDefault(ExportFlagsKeyName, ExportFlagsDefault);
			}
			set
			{
				AddOrUpdateValue(ExportFlagsKeyName, value);
			}
		}
		#endregion
		#region AstroCenter
		private const string AstroCenterKeyName = "AstroCenter";
		private const Int32 AstroCenterDefault = 0;

		public Int32 AstroCenter
		{
			get
			{
				return GetValueOrDefault(AstroCenterKeyName, AstroCenterDefault);
			}
			set
			{
				AddOrUpdateValue(AstroCenterKeyName, value);
			}
		}
		#endregion
		#region FindDbFilter
		/// <summary>
		/// FindDbFilter, FindSearchTab and FindRegionFilter all default to 0 and store whatever int
		/// the caller sets, with no range check.
		/// </summary>
		private const string FindDbFilterKeyName = "FindDbFilter";
		private const Int32 FindDbFilterDefault = 0;

		public Int32 FindDbFilter
		{
			get
			{
				return GetValueOrDefault(FindDbFilterKeyName, FindDbFilterDefault);
			}
			set
			{
				AddOrUpdateValue(FindDbFilterKeyName, value);
			}
		}
		#endregion
		#region FindSearchTab
		private const string FindSearchTabKeyName = "FindSearchTab";
		private const Int32 FindSearchTabDefault = 0;

		public Int32 FindSearchTab
		{
			get
			{
				return GetValueOrDefault(FindSearchTabKeyName, FindSearchTabDefault);
			}
			set
			{
				AddOrUpdateValue(FindSearchTabKeyName, value);
			}
		}
		#endregion
		#region FindRegionFilter :=Gui Filter in Find
		private const string FindRegionFilterKeyName = "FindRegionFilter";
		private const Int32 FindRegionFilterDefault = 0;

		public Int32 FindRegionFilter
		{
			get
			{
				return GetValueOrDefault(FindRegionFilterKeyName, FindRegionFilterDefault);
			}
			set
			{
				AddOrUpdateValue(FindRegionFilterKeyName, value);
			}
		}
		#endregion

		#region FindEasyroutesAbos
		private const string FindEasyroutesAbosKeyName = "FindEasyroutesAbos";
		private const string FindEasyroutesAbosDefault = "";

		public string FindEasyroutesAbos
		{
			get
			{
				return GetValueOrDefault(FindEasyroutesAbosKeyName, FindEasyroutesAbosDefault);
			}
			set
			{
				AddOrUpdateValue(FindEasyroutesAbosKeyName, value);
			}
		}

		#endregion


		#region SDCardID

		private const string SDCardIDKeyName = "SDCardID";
		private const string SDCardIDDefault = "";

		public string SDCardID
		{
			get
			{
				return GetValueOrDefault(SDCardIDKeyName, SDCardIDDefault);
			}
			set
			{
				AddOrUpdateValue(SDCardIDKeyName, value);
			}
		}
		#endregion
		#region RouteOptions
		private const string RouteOptionsKeyName = "RouteOptions";
		/// <summary>
		/// RouteOptions uses a fixed const default of 0, unlike NaviOptions, whose default is
		/// chosen per platform at the first read.
		/// </summary>
		private const Int32 RouteOptionsDefault = 0;

		public int RouteOptions
		{
			get
			{
				return GetValueOrDefault(RouteOptionsKeyName, RouteOptionsDefault);
			}
			set
			{
				AddOrUpdateValue(RouteOptionsKeyName, value);
			}
		}
		#endregion

		#region ShareLastReport
		private const string ShareLastReportKeyName = "ShareLastReport";
		/// <summary>
		/// DateTime cannot be const, so this default is an instance field. Its fixed past value
		/// means a comparison against the current time treats an unset ShareLastReport as long
		/// past.
		/// </summary>
		private DateTime ShareLastReportDefault = new DateTime(2000, 1, 1);

		public DateTime ShareLastReport
		{
			get
			{
				return GetValueOrDefault(ShareLastReportKeyName, ShareLastReportDefault);
			}
			set
			{
				AddOrUpdateValue(ShareLastReportKeyName, value);
			}
		}
		#endregion




		#region Update2
		private const string UpdateLastCheckKeyName = "UpdateLastCheck";
		/// <summary>
		/// UpdateLastCheckDefault is the same kind of fixed past default as ShareLastReportDefault,
		/// held in its own field. UpdateLastCheck and UpdateAutoCheck share this region but use
		/// separate keys.
		/// </summary>
		private DateTime UpdateLastCheckDefault = new DateTime(2000, 1, 1);

		public DateTime UpdateLastCheck
		{
			get
			{
				return GetValueOrDefault(UpdateLastCheckKeyName, UpdateLastCheckDefault);
			}
			set
			{
				AddOrUpdateValue(UpdateLastCheckKeyName, value);
			}
		}

		private const string UpdateAutoCheckKeyName = "UpdateAutoCheck";
		private const bool UpdateAutoCheckDefault = true;

		public bool UpdateAutoCheck
		{
			get
			{
				return GetValueOrDefault(UpdateAutoCheckKeyName, UpdateAutoCheckDefault);
			}
			set
			{
				AddOrUpdateValue(UpdateAutoCheckKeyName, value);
			}
		}

		#endregion

		#region RouteListCollapsed

		private const string RouteListCollapsedKeyName = "RouteListCollapsed";
		private const bool RouteListCollapsedDefault = true;

		public bool RouteListCollapsed
		{
			get
			{
				return GetValueOrDefault(RouteListCollapsedKeyName, RouteListCollapsedDefault);
			}
			set { AddOrUpdateValue(RouteListCollapsedKeyName, value); }

		}
		#endregion
		#region MapSettingCompass
		private const string MapSettingCompassKeyName = "MapSettingCompass";
		private const bool MapSettingCompassDefault = false;

		public bool MapSettingCompass
		{
			get
			{
				return GetValueOrDefault(MapSettingCompassKeyName, MapSettingCompassDefault);
			}
			set
			{
				AddOrUpdateValue(MapSettingCompassKeyName, value);
			}
		}
		#endregion
		#region CompassMode
		private const string CompassModeKeyName = "CompassMode";
		/// <summary>
		/// eCompassMode.Gps is returned until a value is written. As with the other enum settings,
		/// the cast back from Int32 does not validate the number.
		/// </summary>
		private const eCompassMode CompassModeDefault = eCompassMode.Gps;

		public eCompassMode CompassMode
		{
			get
			{
				return (eCompassMode)GetValueOrDefault(CompassModeKeyName, (Int32)CompassModeDefault);
			}
			set
			{
				AddOrUpdateValue(CompassModeKeyName, (Int32)value);
			}
		}
		#endregion

		#region NaviAutoRecalc
		private const string NaviAutoRecalcKeyName = "NaviAutoRecalc";
		private const bool NaviAutoRecalcDefault = false;

		public bool NaviAutoRecalc
		{
			get
			{
				return GetValueOrDefault(NaviAutoRecalcKeyName, NaviAutoRecalcDefault);
			}
			set { AddOrUpdateValue(NaviAutoRecalcKeyName, value); }

		}
		#endregion
		#region NaviVoice
		private const string NaviVoiceKeyName = "NaviVoice";
		private const bool NaviVoiceDefault = true;

		public bool NaviVoice
		{
			get
			{
				return GetValueOrDefault(NaviVoiceKeyName, NaviVoiceDefault);
			}
			set { AddOrUpdateValue(NaviVoiceKeyName, value); }

		}
		#endregion

		#region NaviVoiceGender
		private const string NaviVoiceGenderKeyName = "NaviVoiceGender";
		/// <summary>
		/// NaviVoiceGender is a plain Int32, not an enum, so any integer the caller passes is
		/// stored and returned as is.
		/// </summary>
		private const Int32 NaviVoiceGenderDefault = 1;

		public Int32 NaviVoiceGender
		{
			get
			{
				return GetValueOrDefault(NaviVoiceGenderKeyName, NaviVoiceGenderDefault);
			}
			set { AddOrUpdateValue(NaviVoiceGenderKeyName, value); }

		}
		#endregion

		#region MobNameMode
		private const string MobNameModeKeyName = "MobNameMode";
		private const Int32 MobNameModeDefault = 0;

		public Int32 MobNameMode
		{
			get
			{
				return GetValueOrDefault(MobNameModeKeyName, MobNameModeDefault);
			}
			set { AddOrUpdateValue(MobNameModeKeyName, value); }

		}
		#endregion

		#region MobNameFormat
		private const string MobNameFormatKeyName = "MobNameFormat";
		/// <summary>
		/// MobNameFormat is stored and returned as text; this class never applies it as a format
		/// itself.
		/// </summary>
		private const string MobNameFormatDefault = "000";

		public string MobNameFormat
		{
			get
			{
				return GetValueOrDefault(MobNameFormatKeyName, MobNameFormatDefault);
			}
			set { AddOrUpdateValue(MobNameFormatKeyName, value); }

		}
		#endregion

		#region MobNameNextNumber
		private const string MobNameNextNumberKeyName = "MobNameNextNumber";
		/// <summary>
		/// Reading and updating this counter are separate calls. Incrementing it means a get
		/// followed by a set, with nothing in this class making that pair atomic.
		/// </summary>
		private const Int32 MobNameNextNumberDefault = 1;

		public Int32 MobNameNextNumber
		{
			get
			{
				return GetValueOrDefault(MobNameNextNumberKeyName, MobNameNextNumberDefault);
			}
			set { AddOrUpdateValue(MobNameNextNumberKeyName, value); }

		}
		#endregion

		#region LocalFolderToken
		private const string LocalFolderTokenKeyName = "LocalFolderToken";
		private const String LocalFolderTokenDefault = "";

		public String LocalFolderToken
		{
			get
			{
				return GetValueOrDefault(LocalFolderTokenKeyName, LocalFolderTokenDefault);
			}
			set { AddOrUpdateValue(LocalFolderTokenKeyName, value); }
		}
		#endregion

		#region Coordinatesystem
		private const string CoordinatesystemKeyName = "Coordinatesystem";
		/// <summary>
		/// Coordinatesystem is stored as Int32; eCoordinatesystem.DDMMM is the value returned until
		/// one is written.
		/// </summary>
		private const eCoordinatesystem CoordinatesystemDefault = eCoordinatesystem.DDMMM;

		public eCoordinatesystem Coordinatesystem
		{
			get
			{
				return (eCoordinatesystem)GetValueOrDefault(CoordinatesystemKeyName, (Int32)CoordinatesystemDefault);
			}
			set
			{
				AddOrUpdateValue(CoordinatesystemKeyName, (Int32)value);
			}
		}
		#endregion
		#region Units
		private const string UnitsKeyName = "Units";
		/// <summary>
		/// Metric is the default. The setter's cast to Int32 selects the Int32 overload, the same
		/// way as for the other enum settings.
		/// </summary>
		private const eUnits UnitsDefault = eUnits.Metric;

		public eUnits Units
		{
			get
			{
				return (eUnits)GetValueOrDefault(UnitsKeyName, (Int32)UnitsDefault);
			}
			set
			{
				AddOrUpdateValue(UnitsKeyName, (Int32)value);
			}
		}
		#endregion

		#region Check1AdOv
		private const string Check1AdOvKeyName = "Check1AdOv";
		private const bool Check1AdOvDefault = false;

		public bool Check1AdOv
		{
			get
			{
				return GetValueOrDefault(Check1AdOvKeyName, Check1AdOvDefault);
			}
			set { AddOrUpdateValue(Check1AdOvKeyName, value); }

		}
		#endregion

		#region GpsPageLastPivot
		private const string GpsPageLastPivotKeyName = "GpsPageLastPivot";
		/// <summary>
		/// The three LastPivot settings keep a separate int per page, each under its own key and
		/// all starting at 0.
		/// </summary>
		private const Int32 GpsPageLastPivotDefault = 0;

		public Int32 GpsPageLastPivot
		{
			get
			{
				return GetValueOrDefault(GpsPageLastPivotKeyName, GpsPageLastPivotDefault);
			}
			set { AddOrUpdateValue(GpsPageLastPivotKeyName, value); }

		}
		#endregion
		#region FindPageLastPivot
		private const string FindPageLastPivotKeyName = "FindPageLastPivot";
		private const Int32 FindPageLastPivotDefault = 0;

		public Int32 FindPageLastPivot
		{
			get
			{
				return GetValueOrDefault(FindPageLastPivotKeyName, FindPageLastPivotDefault);
			}
			set { AddOrUpdateValue(FindPageLastPivotKeyName, value); }

		}
		#endregion		
		#region LivePageLastPivot
		private const string LivePageLastPivotKeyName = "LivePageLastPivot";
		private const Int32 LivePageLastPivotDefault = 0;

		public Int32 LivePageLastPivot
		{
			get
			{
				return GetValueOrDefault(LivePageLastPivotKeyName, LivePageLastPivotDefault);
			}
			set { AddOrUpdateValue(LivePageLastPivotKeyName, value); }

		}
		#endregion

		#region OnlineSearchPortalServer
		private const string OnlineSearchPortalServerKeyName = "OnlineSearchPortalServer";
		private const Int32 OnlineSearchPortalServerDefault = 0;

		public Int32 OnlineSearchPortalServer
		{
			get
			{
				return GetValueOrDefault(OnlineSearchPortalServerKeyName, OnlineSearchPortalServerDefault);
			}
			set { AddOrUpdateValue(OnlineSearchPortalServerKeyName, value); }

		}
		#endregion
		#region OnlineSearchPortalCategories
		private const string OnlineSearchPortalCategoriesKeyName = "OnlineSearchPortalCategories";
		/// <summary>
		/// This default is made only of semicolons, so splitting it on ';' yields nothing but empty
		/// entries; a stored value replaces it whole.
		/// </summary>
		private const string OnlineSearchPortalCategoriesDefault = ";;;;;;;;;;;;;;";

		public string OnlineSearchPortalCategories
		{
			get
			{
				return GetValueOrDefault(OnlineSearchPortalCategoriesKeyName, OnlineSearchPortalCategoriesDefault);
			}
			set { AddOrUpdateValue(OnlineSearchPortalCategoriesKeyName, value); }

		}
		#endregion

		#region CurrentRoadbook
		private const string CurrentRoadbookKeyName = "CurrentRoadbook";
		private const string CurrentRoadbookDefault = "";

		public string CurrentRoadbook
		{
			get
			{
				return GetValueOrDefault(CurrentRoadbookKeyName, CurrentRoadbookDefault);
			}
			set { AddOrUpdateValue(CurrentRoadbookKeyName, value); }

		}
		#endregion

		#region SearchDbFlags
		private const string SearchDbFlagsKeyName = "SearchDbFlags";
		/// <summary>
		/// Int32.MaxValue has every bit except the sign bit set, so when read as a flag mask the
		/// default turns on all 31 low bits.
		/// </summary>
		private const Int32 SearchDbFlagsDefault = Int32.MaxValue;

		public int SearchDbFlags
		{
			get
			{
				return GetValueOrDefault(SearchDbFlagsKeyName, SearchDbFlagsDefault);
			}
			set { AddOrUpdateValue(SearchDbFlagsKeyName, value); }
		}
		#endregion
		#region FindRadius
		private const string FindRadiusKeyName = "FindRadius";
		/// <summary>
		/// The key is FindRadius while the property is FindRadiusMeter. Read as meters, the default
		/// of 50000 is 50 km.
		/// </summary>
		private const int FindRadiusDefault = 50000;

		public int FindRadiusMeter
		{
			get { return GetValueOrDefault(FindRadiusKeyName, FindRadiusDefault); }
			set { AddOrUpdateValue(FindRadiusKeyName, value); }
		}
		#endregion

		#region OnlineSearchPortalPhrase
		private const string OnlineSearchPortalPhraseKeyName = "OnlineSearchPortalPhrase";
		private const string OnlineSearchPortalPhraseDefault = "";

		public string OnlineSearchPortalPhrase
		{
			get { return GetValueOrDefault(OnlineSearchPortalPhraseKeyName, OnlineSearchPortalPhraseDefault); }
			set { AddOrUpdateValue(OnlineSearchPortalPhraseKeyName, value); }
		}
		#endregion

		#region ActiveRouteID
		private const string ActiveRouteIDKeyName = "ActiveRouteID";
		private const Int32 ActiveRouteIDDefault = 0;
		/// <summary>
		/// This is the same get and set pattern written on one line; 0 is returned until an ID is
		/// written.
		/// </summary>
		public Int32 ActiveRouteID { get { return GetValueOrDefault(ActiveRouteIDKeyName, ActiveRouteIDDefault); } set { AddOrUpdateValue(ActiveRouteIDKeyName, value); } }

		#endregion







		#region SketchColor
		private const string SketchColorKeyName = "SketchColor";
		/// <summary>
		/// 0xFF000000 is a uint literal, 4278190080, which is above Int32.MaxValue. The unchecked
		/// cast keeps its bits, giving -16777216. Without unchecked, converting an out-of-range
		/// constant to int fails to compile.
		/// </summary>
		private const Int32 SketchColorDefault = unchecked((int)0xFF000000);

		public Int32 SketchColor { get { return GetValueOrDefault(SketchColorKeyName, SketchColorDefault); } set { AddOrUpdateValue(SketchColorKeyName, value); } }

		#endregion

		#region CacheFillZmin
		private const string CacheFillZminKeyName = "CacheFillZmin";
		/// <summary>
		/// Nothing here keeps CacheFillZmin at or below CacheFillZmax. Both setters store any int,
		/// so the defaults 5 and 10 are the only pairing this class sets up.
		/// </summary>
		private const Int32 CacheFillZminDefault = 5;

		public Int32 CacheFillZmin
		{
			get
			{
				return GetValueOrDefault(CacheFillZminKeyName, CacheFillZminDefault);
			}
			set
			{
				AddOrUpdateValue(CacheFillZminKeyName, value);
			}
		}
		#endregion
		#region CacheFillZmax
		private const string CacheFillZmaxKeyName = "CacheFillZmax";
		private const Int32 CacheFillZmaxDefault = 10;

		public Int32 CacheFillZmax
		{
			get
			{
				return GetValueOrDefault(CacheFillZmaxKeyName, CacheFillZmaxDefault);
			}
			set
			{
				AddOrUpdateValue(CacheFillZmaxKeyName, value);
			}
		}
		#endregion

		#region CacheFillRadius
		private const string CacheFillRadiusKeyName = "CacheFillRadius";
		/// <summary>
		/// CacheFillRadius defaults to 1000; the setter accepts any int, including zero or negative
		/// values.
		/// </summary>
		private const Int32 CacheFillRadiusDefault = 1000;

		public Int32 CacheFillRadius
		{
			get
			{
				return GetValueOrDefault(CacheFillRadiusKeyName, CacheFillRadiusDefault);
			}
			set
			{
				AddOrUpdateValue(CacheFillRadiusKeyName, value);
			}
		}
		#endregion

		#region CacheFillMode
		private const string CacheFillModeKeyName = "CacheFillMode";
		/// <summary>
		/// CacheFillMode is a plain Int32 defaulting to 1, so any integer written is returned
		/// unchanged.
		/// </summary>
		private const Int32 CacheFillModeDefault = 1;

		public Int32 CacheFillMode
		{
			get
			{
				return GetValueOrDefault(CacheFillModeKeyName, CacheFillModeDefault);
			}
			set
			{
				AddOrUpdateValue(CacheFillModeKeyName, value);
			}
		}
		#endregion


		#region MapScaleFactorF
		private const string MapScaleFactorFKeyName = "MapScaleFactorF";
		/// <summary>
		/// MapScaleFactorF is declared Single, so both accessors use the Single overloads; the
		/// literal 2 is converted to 2.0f.
		/// </summary>
		private const Single MapScaleFactorFDefault = 2;

		public Single MapScaleFactorF
		{
			get
			{
				return GetValueOrDefault(MapScaleFactorFKeyName, MapScaleFactorFDefault);
			}
			set
			{
				AddOrUpdateValue(MapScaleFactorFKeyName, value);
			}
		}
		#endregion
		#region MarkScaleFactorF
		private const string MarkScaleFactorFKeyName = "MarkScaleFactorF";
		/// <summary>
		/// MarkScaleFactorF defaults to 1 while MapScaleFactorF defaults to 2; the two use
		/// independent keys.
		/// </summary>
		private const Single MarkScaleFactorFDefault = 1;

		public Single MarkScaleFactorF
		{
			get
			{
				return GetValueOrDefault(MarkScaleFactorFKeyName, MarkScaleFactorFDefault);
			}
			set
			{
				AddOrUpdateValue(MarkScaleFactorFKeyName, value);
			}
		}
		#endregion

		#region TorchBrightnessPercent
		private const string TorchBrightnessPercentKeyName = "TorchBrightnessPercent";
		/// <summary>
		/// The setter does not clamp, so values outside 0 to 100 are stored as given; the literal
		/// 100 becomes 100.0f.
		/// </summary>
		private const float TorchBrightnessPercentDefault = 100;

		public float TorchBrightnessPercent
		{
			get
			{
				return GetValueOrDefault(TorchBrightnessPercentKeyName, TorchBrightnessPercentDefault);
			}
			set
			{
				AddOrUpdateValue(TorchBrightnessPercentKeyName, value);
			}
		}
		#endregion
		#endregion


	}
}
