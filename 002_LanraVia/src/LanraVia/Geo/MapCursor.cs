/*
 * Holds the map cursor position and, on request, its reverse-geocoded address. Setting Location to
 * a point not close to the current one raises OnCursorChanged and starts an asynchronous address
 * search. The search result arrives through the Address setter, which raises the event again.
 * ToWaypoint and LocationText turn the current position and address into a waypoint or display
 * text.
 */
using ICSharpCode.SharpZipLib.Zip.Compression;
using LanraVia.Db;
using LanraVia.Localization;
using LanraVia.Portal;
using System;

namespace LanraVia.Geo
{
    public class MapCursor
    {
        public delegate void CursorChangedDelegate();
        public event CursorChangedDelegate OnCursorChanged;
        public bool RequestCursorAddress { private get; set; }
        public eSearchWhere RequestCursorAddressSearchEngine = eSearchWhere.NominatimReverse;
        private Coordinate _location = new Coordinate();  // Never null
        public Coordinate Location
        { get
            { return _location; }
            set
            { if (!Coordinate.IsCoordinatesClose(_location, value))
                { _location = value;
                    ReportCursorChanged();
                    SearchAddress();
				}
			}
		}

        private int _addressSearchId;
        private async void SearchAddress()
        { int searchId = ++_addressSearchId;
            if (RequestCursorAddress && _location.IsOk)
            { Address = null;
                SearchJob job = new SearchJob(RequestCursorAddressSearchEngine);
                job.Center = _location; job.Phrase = null;
                SearchResults results = await MultiSearch.AsyncSearchJob(job);
                if (searchId == _addressSearchId && results.HasResult)
                {
                    Address = results.Address;
                }
            }
        }
        private Address _address;
        public Address Address
        {
            get { return _address; }
            private set {
                _address = value;
                ReportCursorChanged();
            }
        }
        public Waypoint ToWaypoint
        {
            get
            {
                return new Waypoint
                {
                    Name = Address != null ? Address.Short : "Cursor",
                    Info = Address != null ? Address.Long : null,
                    Coordinate = Location,
                    Datetime = DateTime.UtcNow,
                    Visible = true
                };
            }
        }
        public string LocationText
        {
			get
			{ string result = "";
				if (Location.IsOk)
				{
					result = Coordinatesystems.ToStringCoo(Location);
				}
				else
				{
					result = AppResources.MessageSetCursor1;
				}
				// The long form of the address goes on its own line above the coordinates or the
				// prompt.
				if (Address != null && !string.IsNullOrEmpty(Address.Long))
				{ result = Address.Long + "\n" + result;
				}
				return result;
            }
		}
		private void ReportCursorChanged()
        { if (OnCursorChanged != null && Location.IsOk)
			{
				OnCursorChanged();
			}
		}
    }
}
