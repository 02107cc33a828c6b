/*
 * Builds and checks share keys, packs a Coordinate into comma-separated text and back, and maps
 * Azure location records onto Waypoint objects. A waypoint's Source holds "id,key", which GetId
 * and GetKey split apart again, since keys that pass IsProperKey hold no commas.
 */
using Newtonsoft.Json;
using LanraVia.Db;
using LanraVia.Geo;
using System;
using System.Net.Http;

namespace LanraVia.Live.Azure
{
	public class HelperAzure
	{
		#region Helper functions

		/// <summary>
		/// Draws up to 1000 GUID-based candidates and returns the first that passes IsProperKey, or
		/// the last one drawn if none does.
		/// </summary>
		public static string CreateRandomKey()
		{
			string newk = "";
			int limit = 0;
			while (!IsProperKey(newk) && limit < 1000)
			{
				limit++;
				var bytes = Guid.NewGuid().ToByteArray();
				newk = KeyPart(bytes, 0).ToString("x2") + "-" +
					KeyPart(bytes, 2).ToString("x2") + "-" +
					KeyPart(bytes, 4).ToString("x2");
			}
			return newk;
		}

		private static int KeyPart(byte[] bytes, int offset)
		{
			// Reads a little-endian ushort (0..65535) and maps it to 1..64999, which prints as two
			// to four hex digits, so a key looks like "1f3a-c2-9b07".
			return BitConverter.ToUInt16(bytes, offset) % 64999 + 1;
		}

		public static bool IsProperKey(String key)
		{
			if (String.IsNullOrWhiteSpace(key) || key.Length < 10)
				return false;

			string cislice = "01234567890";			// Important requirement as password
			string znaky = "abcdefghijklmnopqrstuvwxyz-";
			int num_cislic = 0;
			int num_znaku = 0;

			// But simple repeating/sequence is not
			int consequtive_ascii = 0;
			char prev_char = '<';
			int prev_diff_ascii = 0;

			foreach (char c in key.ToLower())
			{
				if (cislice.IndexOf(c) >= 0)
					num_cislic++;
				else if (znaky.IndexOf(c) >= 0)
					num_znaku++;
				else
					return false;

				// Tracks runs of neighbouring characters in either direction: "abc" or "321"
				// reaches a count of 1 and passes, while "abcd" or "abab" reaches 2 and is
				// rejected.
				var diff_ascii = Math.Abs(c - prev_char);
				if (diff_ascii == 1 && prev_diff_ascii == 1)
				{
					consequtive_ascii++;

					if (consequtive_ascii == 2)
						return false;  // 3 consequtive characters is too much
				}
				else
					consequtive_ascii = 0;

				prev_char = c;
				prev_diff_ascii = diff_ascii;
			}

			if (num_cislic >= 5 && num_znaku >= 5)
				return true;

			return false;
		}

		public static bool IsProperKeyList(String keylist)
		{
			if (String.IsNullOrWhiteSpace(keylist) || keylist.Length < 8)
				return false;

			// Only split on comma to allow space as part of name
			string[] items = keylist.Split(',');
			// Each trimmed item must pass IsProperKey, so one bad or empty item, such as after a
			// trailing comma, rejects the whole list.
			foreach (var k in items)
				if (!IsProperKey(k.Trim()))
					return false;
			return true;
		}

		public static String GetKey(String source)
		{
			var split = source.Split(',');
			// Any input not made of exactly two comma-separated parts yields an empty string.
			if (split.Length == 2)
				return split[1];

			return String.Empty;
		}

		public static String GetId(String source)
		{
			var split = source.Split(',');
			if (split.Length == 2)
			{
				return split[0];
			}
			return String.Empty;
		}

		internal static String LocationToString(Coordinate loc)
		{
			// Six fields joined by ", "; the timestamp uses the current culture's format, as does
			// the DateTime.TryParse that StringToLocation reads it back with.
			return Units.FormatDouble7US(loc.Latitude) + ", " +
				 Units.FormatDouble7US(loc.Longitude) + ", " +
				 Units.FormatDouble1US(loc.Altitude) + ", " +
				 Units.FormatDouble1US(loc.Speed) + ", " +
				 Units.FormatDouble1US(loc.Course) + ", " +
				 loc.Datetime.ToString();
		}

		/// <summary>
		/// Converts the string to location.
		/// </summary>
		/// <returns>The string to location.</returns>
		/// <param name="loc">Loc.</param>
		public static Coordinate StringToLocation(String loc)
		{
			Coordinate cr = new Coordinate();

			var arr = loc.Split(',');
			// With fewer than six fields a fresh Coordinate is returned, and an unparseable date
			// leaves Datetime as the constructor set it.
			if (arr != null && arr.Length >= 6)
			{
				cr.Latitude = Units.StringToDouble(arr[0]);
				cr.Longitude = Units.StringToDouble(arr[1]);
				cr.Altitude = Units.StringToDouble(arr[2]);
				cr.Speed = Units.StringToDouble(arr[3]);
				cr.Course = Units.StringToDouble(arr[4]);

				DateTime dt;
				if (DateTime.TryParse(arr[5], out dt))
				{
					cr.Datetime = dt;
				}
			}
			return cr;
		}

		public static Waypoint RecordToWp(LocationRecordFull loc, String key, int idcat)
		{
			var wp = new Waypoint()
			{
				IdCat = idcat,
				Flags = 6,
				Symbol = "g16a_arrow2",
				Source = loc.Id + "," + key,
				Color1 = HelperX.Argb2Color(255, 255, 0, 0),
				Name = loc.Name,
				Info = loc.Message,
				Coordinate = StringToLocation(loc.Location)
			};
			wp.Datetime = loc.__updatedAt.AddSeconds(1);
			return wp;
		}

		public static void UpdateWpFromRecord(Waypoint existing_wp, LocationRecordFull new_location)
		{
			existing_wp.Coordinate = StringToLocation(new_location.Location);
			existing_wp.Name = new_location.Name;
			existing_wp.Info = new_location.Message;
			existing_wp.Datetime = new_location.__updatedAt.AddSeconds(1);
		}
		#endregion
	}
}
