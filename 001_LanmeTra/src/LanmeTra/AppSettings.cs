/*
 * Stores the shared settings in a private Android SharedPreferences file, implementing the value
 * overloads of LanraVia.AppSettings. Each write commits at once; doubles go through float,
 * DateTimes through their binary long, and a Coordinate is split into three float keys. The float
 * and Coordinate reads replace NaN with the caller's default.
 */
using Android.Content;
using LanraVia;
using LanraVia.Geo;

namespace LanmeTra
{
    public class AppSettings : LanraVia.AppSettings
    {
        ISharedPreferences prefs;

        public AppSettings(Context _context)
        {
            try
            {
                // If this fails, the error is swallowed and prefs stays null.
                prefs = _context.GetSharedPreferences("lanmetra.ini", FileCreationMode.Private);
            }
            catch (System.Exception)
            {
                // ignored
            }
        }

        public override void AddOrUpdateValue(string key, string value)
        {
            // Commit writes synchronously, so the value is stored when the call returns.
            prefs.Edit().PutString(key, value).Commit();
        }

        public override void AddOrUpdateValue(string key, int value)
        {
            prefs.Edit().PutInt(key, value).Commit();
        }

        public override void AddOrUpdateValue(string key, bool value)
        {
            prefs.Edit().PutBoolean(key, value).Commit();
        }

        public override void AddOrUpdateValue(string key, double value)
        {
            // Narrowed to float: e.g. 48.123456789 comes back as about 48.12346, since a float
            // keeps about seven digits.
            prefs.Edit().PutFloat(key, (float)value).Commit();
        }

        public override void AddOrUpdateValue(string key, float value)
        {
            prefs.Edit().PutFloat(key, value).Commit();
        }

        public override void AddOrUpdateValue(string key, System.DateTime value)
        {
            // ToBinary keeps the Kind, so FromBinary in the getter restores a local or UTC time as
            // it was stored.
            prefs.Edit().PutLong(key, value.ToBinary()).Commit();
        }

        public override void AddOrUpdateValue(string key, Coordinate value)
        {
            // Stored under key_lat, key_lon and key_alt, each committed on its own; no other
            // Coordinate field is kept.
            prefs.Edit().PutFloat(key + "_lat", (float)value.Latitude).Commit();
            prefs.Edit().PutFloat(key + "_lon", (float)value.Longitude).Commit();
            prefs.Edit().PutFloat(key + "_alt", (float)value.Altitude).Commit();
        }


        public override string GetValueOrDefault(string key, string defaultValue)
        {
            return prefs.GetString(key, defaultValue);
        }

        public override int GetValueOrDefault(string key, int defaultValue)
        {
            return prefs.GetInt(key, defaultValue);
        }

        public override bool GetValueOrDefault(string key, bool defaultValue)
        {
            return prefs.GetBoolean(key, defaultValue);
        }

        public override double GetValueOrDefault(string key, double defaultValue)
        {
            // Unlike the float overload this reads directly, so a stored NaN comes back as NaN.
            return prefs.GetFloat(key, (float)defaultValue);
        }

        public override float GetValueOrDefault(string key, float defaultValue)
        {
            return prefsGetFloat(key, defaultValue);
        }

        public override System.DateTime GetValueOrDefault(string key, System.DateTime defaultValue)
        {
            var def = defaultValue.ToBinary();
            // The default goes in in its binary form, so a missing key returns defaultValue
            // unchanged.
            return System.DateTime.FromBinary(prefs.GetLong(key, def));
        }

        public override Coordinate GetValueOrDefault(string key, Coordinate defaultValue)
        {
            // Each part falls back on its own, so a missing _alt key gives the default's altitude
            // with the stored latitude and longitude.
            return new Coordinate(prefsGetFloat(key + "_lat", (float)defaultValue.Latitude), prefsGetFloat(key + "_lon", (float)defaultValue.Longitude), prefsGetFloat(key + "_alt", (float)defaultValue.Altitude));
        }

        private float prefsGetFloat(string key, float defaultValue)
        {
            var test = prefs.GetFloat(key, defaultValue);      //test for invalidity bug in Android implementation
            // NaN is never handed back; the default takes its place.
            if (float.IsNaN(test)) return defaultValue;
            return test;
        }
    }
}
