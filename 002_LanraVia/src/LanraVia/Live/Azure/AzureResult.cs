/*
 * Plain data classes: a result object for Azure calls that carries status flags, a new record id
 * and fetched locations, plus location record shapes with fewer or more fields.
 */
using System;
using System.Collections.Generic;

namespace LanraVia.Live.Azure
{
	public class AzureResult
	{
		public String NewRecordId { get; internal set; }
		public String Status { get; internal set; }
		public bool Ok { get; internal set; }
		public bool Done { get; internal set; }

		public List<LocationRecordFull> Locations { get; internal set; }

		public AzureResult()
		{
			Status = "";
		}
	}

	internal class LocationRecordLong   // Short skups some rarely used fields
	{
		public String Location { get; set; }
		public String Name { get; set; }
		public String SharedWith { get; set; }
		public String Message { get; set; }
	}

	internal class LocationRecordShort
	{
		public String Location { get; set; }
	}

	public class LocationRecordFull
	{
		public String Id { get; set; }
		public String Location { get; set; }
		public String Name { get; set; }
		public String Message { get; set; }
		/// <summary>
		/// HelperAzure copies this time plus one second into a waypoint's Datetime.
		/// </summary>
		public DateTime __updatedAt { get; set; }
	}
}
