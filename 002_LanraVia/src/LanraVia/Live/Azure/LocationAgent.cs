/*
 * Declares an event that hands out a Waypoint, next to view-model, waypoint and shared REST client
 * fields.
 */
using LanraVia.Db;

namespace LanraVia.Live.Azure
{
	public class LocationAgent
	{
		public delegate void NewLocationDelegate(Waypoint wp);

		public event NewLocationDelegate OnNewLocation;
		ViewModel _vm;
		Waypoint _wp;
		AzureRestClient _sharedClient;
	}
}
