/*
 * Reads XML attributes as strings, doubles or ints, turning a null element, an empty name, a
 * missing attribute or a failed parse into "" or 0 instead of an exception.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace LanraVia
{
	public class HelperXml
	{
		#region Xml 

		/// <summary>
		/// Fixed en-US culture so numbers always parse with '.' as the decimal point, whatever the
		/// device culture.
		/// </summary>
		static CultureInfo ci = new CultureInfo("en-US");
		
		internal static string XeAttribute(XElement xe, String attribute_name)
		{
			String ret = "";
			try
			{
				if (xe != null && !String.IsNullOrEmpty(attribute_name))
				{
					var att = xe.Attribute(attribute_name);
					if (att != null)
						ret = att.Value;
				}
			}
			catch (Exception) { }
			return ret;
		}

		internal static double XeAttributeDouble(XElement xe, String attribute_name)
		{
			double ret = 0;
			try
			{
				var at = XeAttribute(xe, attribute_name);
				double.TryParse(at, System.Globalization.NumberStyles.Any, ci, out ret);
			}
			catch (Exception) { }
			return ret;
		}

		internal static int XeAttributeInt(XElement xe, String attribute_name)
		{
			int ret = 0;
			try
			{
				var at = XeAttribute(xe, attribute_name);
				int.TryParse(at, System.Globalization.NumberStyles.Any, ci, out ret);
			}
			catch (Exception) { }
			return ret;
		}
		#endregion

	}
}
