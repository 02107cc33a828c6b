/*
 * Checks the rules behind location sharing: the format of share keys and key lists, how a shared
 * record read back under its key turns into a waypoint whose source keeps the record id and the
 * key, and when a waypoint may take a newer upload. The tests that use the sharing client first
 * create a record of their own through ShareAndGet and then work on the record it returns.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Live.Azure;
using Xunit;

namespace LanraVia.Tests
{
    /// <summary>The rules that sharing and getting shared locations rest on: key checks, shared record to waypoint and back, update of a waypoint.</summary>
    public class LiveRulesTests
    {
        /// <summary>
        /// Runs Network.Use() once, before the first test of this class.
        /// </summary>
        static LiveRulesTests()
        {
            Network.Use();
        }

        /// <summary>Shares a location under a new record for the key and reads it back with that key.</summary>
        static LocationRecordFull ShareAndGet(AzureRestClient client, Coordinate location, string name, string key, string message)
        {
            // Each call hands its result to a callback, and Wait() lets that callback run before
            // the asserts read it. A null id asks for a new record, whose id the result carries.
            // Assert.Single fails unless exactly one location shared under the key has that id.
            AzureResult shared = null, got = null;
            client.ShareMyLocation(null, location, name, key, r => shared = r, message).Wait();
            Assert.True(shared.Done && shared.Ok, shared.Status);
            Assert.False(string.IsNullOrEmpty(shared.NewRecordId));
            client.GetAllShared(key, false, r => got = r).Wait();
            Assert.True(got.Ok, got.Status);
            return Assert.Single(got.Locations, l => l.Id == shared.NewRecordId);
        }

        /// <summary>
        /// Both upper and lower case pass; each false row breaks the one rule named beside it.
        /// </summary>
        [Theory]
        [InlineData("k7m2x-9q4w8-r3", true)]
        [InlineData("K7M2X-9Q4W8-R3", true)]
        [InlineData("k7m2x-9q4", false)]          // under 10 characters
        [InlineData("kxmqw-9q4w8-r", false)]      // 3 digits only
        [InlineData("abcd7-9q4w8-r3", false)]     // a-b-c-d run
        [InlineData("k7m2x-9q4w8-4321", false)]   // descending run
        [InlineData("k7m2x-9q4w8-rsrs", false)]   // back and forth is a run too
        [InlineData("k7m2x_9q4w8_r3", false)]     // other characters
        public void IsProperKey(string key, bool proper)
        {
            Assert.Equal(proper, HelperAzure.IsProperKey(key));
        }

        [Fact]
        public void KeyLists_SplitOnCommaAndTrim()
        {
            // A single bad key fails the whole list. So does a space used as the separator, and so
            // does an empty list.
            Assert.True(HelperAzure.IsProperKeyList("k7m2x-9q4w8-r3, m4n8b-2v6c9-x3"));
            Assert.False(HelperAzure.IsProperKeyList("k7m2x-9q4w8-r3,abcd7-9q4w8-r3"));
            Assert.False(HelperAzure.IsProperKeyList("k7m2x-9q4w8-r3 m4n8b-2v6c9-x3"));
            Assert.False(HelperAzure.IsProperKeyList(""));
        }

        [Fact]
        public void SharedRecord_ToWaypointAndBackToIdAndKey()
        {
            // Fixes the thread's culture so the round trip does not depend on the machine's
            // culture settings.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            const string key = "t5y8u-3i6o2-p9";
            var at = new DateTime(2024, 5, 1, 10, 20, 30);
            var client = new AzureRestClient();
            LocationRecordFull record = ShareAndGet(client, new Coordinate(47.123456789, -11.5, 512.34, 271, 3.26, at), "Dora", key, "at the hut");

            // Values come back rounded: latitude to seven decimals (47.123456789 becomes
            // 47.1234568), altitude and speed to one decimal (512.34 becomes 512.3, 3.26 becomes
            // 3.3). The category is the one passed in, and the time is the record's update time
            // plus one second.
            Waypoint wp = HelperAzure.RecordToWp(record, key, 7);
            Assert.Equal("Dora", wp.Name);
            Assert.Equal("at the hut", wp.Info);
            Assert.Equal(7, wp.IdCat);
            Assert.True(HelperX.IsFlagSet(wp.Flags, 2));
            Assert.Equal(47.1234568, wp.Coordinate.Latitude, 9);
            Assert.Equal(-11.5, wp.Coordinate.Longitude, 9);
            Assert.Equal(512.3, wp.Coordinate.Altitude, 9);
            Assert.Equal(3.3, wp.Coordinate.Speed, 9);
            Assert.Equal(271, wp.Coordinate.Course, 9);
            Assert.Equal(record.__updatedAt.AddSeconds(1), wp.Datetime);
            Assert.Equal(record.Id, HelperAzure.GetId(wp.Source));
            Assert.Equal(key, HelperAzure.GetKey(wp.Source));
        }

        [Fact]
        public void UpdateLocation_TakesOnlyANewerRecordUnderItsKey()
        {
            const string key = "g4h7j-2k9l5-w3";
            var client = new AzureRestClient();
            LocationRecordFull record = ShareAndGet(client, new Coordinate(50.0, 8.0), "Emil", key, "start");
            Waypoint wp = HelperAzure.RecordToWp(record, key, 1);

            // Right after sharing, the waypoint's time is already one second past the record's
            // update time. The record is therefore not newer, and the update is refused.
            client.UpdateLocation(wp, null).Wait();
            Assert.False(client.LastResult.Ok);
            Assert.Equal("No new data for Emil", client.LastResult.Status);

            // A position-only upload to the kept id, after the second the waypoint is ahead.
            Thread.Sleep(1100);
            // This overload uploads a position to the existing id, so no record is created and
            // NewRecordId stays null.
            client.ShareMyLocation(record.Id, new Coordinate(50.5, 8.25), 0, null).Wait();
            Assert.True(client.LastResult.Ok, client.LastResult.Status);
            Assert.Null(client.LastResult.NewRecordId);

            // The same record under another key is refused, and the waypoint keeps its old
            // position.
            Waypoint other = HelperAzure.RecordToWp(record, "z8x4c-6v2b9-q1", 1);
            client.UpdateLocation(other, null).Wait();
            Assert.False(client.LastResult.Ok);
            Assert.Equal(50.0, other.Coordinate.Latitude);

            DateTime before = wp.Datetime;
            client.UpdateLocation(wp, null).Wait();
            Assert.True(client.LastResult.Ok, client.LastResult.Status);
            Assert.Equal(50.5, wp.Coordinate.Latitude);
            Assert.Equal(8.25, wp.Coordinate.Longitude);
            Assert.Equal("Emil", wp.Name);
            Assert.Equal("start", wp.Info);
            Assert.True(wp.Datetime > before);
        }

        [Fact]
        public void Upload_ToAnUnknownId_AsksForANewId()
        {
            var client = new AzureRestClient();
            // No record holds this id, so the status asks for a new id on the next call.
            client.ShareMyLocation("0F0E0D0C-0000-0000-0000-000000000000", new Coordinate(50.0, 8.0), 0, null).Wait();
            Assert.Equal("", client.LastResult.NewRecordId);
            Assert.Equal("New id on next call", client.LastResult.Status);
        }
    }
}
