/*
 * Converts track segments to and from the encoded polyline text format. Each point is stored as
 * its difference in latitude and longitude from the previous point, scaled to integers in units of
 * 1e-5 degree and written as printable characters. EncodeSegment walks the segment, keeps the
 * previous rounded point and passes each delta to EncodeCoordinate. DecodePolyline reverses this:
 * it reads variable-length character groups, alternating latitude and longitude, and sums them
 * back into absolute positions.
 */
using System;
using System.Linq;
using System.Text;
using LanraVia.Db;

namespace LanraVia.Geo
{
    //
    // http://code.google.com/intl/de-DE/apis/maps/documentation/utilities/polylinealgorithm.html
    //
    public class GooglePoly
    {
        /// <summary>
        /// Scale between degrees and the integer units the format stores, which gives five decimal
        /// places of precision.
        /// </summary>
        const double MULTIPLIER = 100000;
        const int FIVE_BIT_MASK = 0x1f;

        public static void Test()
        {
            Segment s = new Segment();
            s.Add(new Trackpoint { Lat = -22.0, Lon = 17.0 });
            s.Add(new Trackpoint { Lat = -23.0, Lon = 18.0 });
            s.Add(new Trackpoint { Lat = -24.0, Lon = 19.0 });

            var str = EncodeSegment(s);
            var ss = DecodePolyline(str);
        }

        public static void Test(string poly)
        {
            Segment s = DecodePolyline(poly);
            var xpoly = EncodeSegment(s);
            if (xpoly != poly)
            {
                var ss = DecodePolyline(xpoly);
                int n1 = s.Count();
                int n2 = ss.Count();

                for (int ii = 0; ii < n1; ii++)
                {
                }
            }
        }
        public static string EncodeSegment(Segment seg)
        {
            StringBuilder sb = new StringBuilder();
            double lastLat = 0;
            double lastLon = 0;
            double lat, lon;
            foreach (var tp in seg)
            {
                // Each point is rounded to the 1e-5 grid before differences are taken, so the
                // deltas are exact multiples of the unit and rounding errors do not build up along
                // the segment. The first point is encoded against 0,0.
                lat = Math.Round(tp.Lat * MULTIPLIER) / MULTIPLIER;
                lon = Math.Round(tp.Lon * MULTIPLIER) / MULTIPLIER;
                sb.Append(EncodeCoordinate(lat - lastLat) + EncodeCoordinate(lon - lastLon));
                lastLat = lat;
                lastLon = lon;
            }
            return sb.ToString();
        }

        private static string EncodeCoordinate(double coordinate)
        {
            StringBuilder sb = new StringBuilder();
            coordinate *= MULTIPLIER;

            bool hasNextChunk;
            int chunk = (int)Math.Round(coordinate);

            chunk = chunk << 1; // shift left

            // After the shift, negative values are bit-inverted, so the lowest bit becomes a sign
            // flag. For example, -0.00001 becomes -1, then -2, then 1, while +0.00001 becomes 2.
            if (chunk < 0)
            {
                chunk = ~chunk;
            }

            do
            {
                int nextChunk = chunk >> 5;
                hasNextChunk = nextChunk > 0;

                int nowChunk = chunk & FIVE_BIT_MASK;  // is testing only last 5 bits in chunk...
                if (hasNextChunk) nowChunk = nowChunk | 0x20;   // turn on bit 6  ...ok 
                // Each 5-bit group is written lowest first, gets the 0x20 continuation flag if
                // more groups follow, and is offset by 63 into printable ASCII. The value 1 from
                // above encodes as the single character '@'.
                nowChunk = nowChunk + 63;

                chunk = nextChunk;
                sb.Append((char)nowChunk);

            } while (hasNextChunk);

            return sb.ToString();
        }

        public static Segment DecodePolyline(string poly)
        {
            Segment trkSeg = new Segment();
            // Collapses each run of four backslash characters into two before decoding.
            string encoded = poly.Replace(@"\\\\", @"\\");
            int len = encoded.Length;

            int index = 0;
            double lat = 0;
            double lng = 0;

            while (index < len)
            {
                int b;
                int shift = 0;
                int result = 0;
                do
                {
                    char c = encoded[index];
                    b = c - 63;
                    index++;
                    // Groups are accumulated lowest first until one lacks the 0x20 flag or the
                    // input ends. Decoding '@' gives 1, and its set low bit selects ~(1 >> 1) =
                    // -1.
                    result |= (b & FIVE_BIT_MASK) << shift;
                    shift += 5;
                } while (b >= 0x20 && index < len);

                lat += (result & 1) == 1 ? ~(result >> 1) : (result >> 1);
                shift = 0;
                result = 0;

                if (index >= len) // corrupt tcx file
                    break;

                do
                {
                    char c = encoded[index];
                    b = c - 63;
                    index++;
                    result |= (b & FIVE_BIT_MASK) << shift;
                    shift += 5;
                } while (b >= 0x20 && index < len);

                lng += (result & 1) == 1 ? ~(result >> 1) : (result >> 1);
                // The running sums are in 1e-5 units, so a sum of -1 becomes -0.00001 degrees.
                var tp = new Trackpoint { Lon = lng / MULTIPLIER, Lat = lat / MULTIPLIER };
                trkSeg.Add(tp);

            }
            return trkSeg;
        }
    }
}
