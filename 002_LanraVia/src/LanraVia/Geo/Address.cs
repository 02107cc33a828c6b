/*
 * Holds the parts of a found place and builds a short and a long display text from them with
 * HelperX.AddToString. When no part adds anything, both texts fall back to Default.
 */
namespace LanraVia.Geo
{
    /// <summary>
    /// A place found by the address search or the reverse lookup.
    /// </summary>
    public class Address
    {
        public string Default;
        public string Building;
        public string Road;
        public string Residential;
        public string Suburb;
        public string City;
        public string Region;
        public string Postcode;
        public string Country;
        public string CountryCode;
        public double Lat;
        public double Lon;

        /// <summary>
        /// Road with number and city, or the place's name.
        /// </summary>
        public string Short
        {
            get
            {
                string result = "";
                HelperX.AddToString(ref result, " ", Road);
                HelperX.AddToString(ref result, " ", Building);
                // ?? only catches null, so an empty City is passed on as it is and Suburb is not
                // used in its place.
                HelperX.AddToString(ref result, ", ", City ?? Suburb);
                return result.Length > 0 ? result : Default;
            }
        }

        public string Long
        {
            get
            {
                string result = "";
                HelperX.AddToString(ref result, " ", Road);
                HelperX.AddToString(ref result, " ", Building);
                HelperX.AddToString(ref result, ", ", Residential);
                HelperX.AddToString(ref result, ", ", Suburb);
                // Trimming stops a single blank from being left when one part is missing. Example:
                // Postcode "80331" with City null gives "80331", and both null give "".
                HelperX.AddToString(ref result, ", ", (Postcode + " " + City).Trim());
                HelperX.AddToString(ref result, ", ", Region);
                HelperX.AddToString(ref result, ", ", Country);
                return result.Length > 0 ? result : Default;
            }
        }
    }
}
