/*
 * Converts an Android Location into the app's Coordinate, and a Coordinate into an OsmSharp
 * GeoCoordinate.
 */
using System;
using Android.Locations;
using LanraVia.Geo;
using OsmSharp.Math.Geo;

namespace LanmeTra
{
    class AppConverters
    {
        public static Coordinate AndroidLocation2XCoordinate(Location location)
        {
            // Location.Time counts milliseconds from the Unix epoch, which new DateTime(1970, 1,
            // 1) stands for; e.g. 86400000 ms adds one day. The result has Kind Unspecified, not
            // Utc.
            DateTime locationTime = new DateTime(1970, 1, 1) + TimeSpan.FromMilliseconds(location.Time);
            // Any value the fix lacks becomes 0; the speed Android gives in m/s is scaled by
            // Units.MS2KMH.
            return new Coordinate(location.Latitude, 
                location.Longitude, 
                location.HasAltitude ? location.Altitude : 0d, 
                location.HasBearing ? location.Bearing : 0f, 
                location.HasSpeed ? location.Speed * Units.MS2KMH : 0d,         //= m/s
                locationTime, location.HasAccuracy ? location.Accuracy : 0f);
        }

        public static GeoCoordinate FromCoordinate(Coordinate coo)
        {
            // Only latitude and longitude are carried over; altitude, speed, time and accuracy are
            // dropped.
            return new GeoCoordinate(coo.Latitude, coo.Longitude);
        }
    }
}
