/*
 * Round-trips waypoints, routes and tracks through the Gpx class and a temporary database, and
 * reads GPX 1.0 and 1.1 text directly. Export writes marks to a stream and reports a count; the
 * Gpx constructors parse a stream or a string into Marks, wrapping each item in a WaypointEx,
 * RouteEx or TrackEx, and leave Error null on success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Xml;
using Xunit;

namespace LanraVia.Tests
{
    public class GpxTests
    {
        [Fact]
        public void Export_ThenImport_GivesBackTheSameMarks()
        {
            using var db = new TempDb();
            var vm = db.Vm;
            // Six decimals and a UTC time test the precision and the instant kept by the round
            // trip.
            var wp = new Waypoint { Name = "Summit", Info = "cross", IdCat = vm.NewItemCategorieId(EnumsConsts.eDatatypes.Waypoint), Lat = 47.421123, Lon = 10.985321, Alt = 2962, Datetime = new DateTime(2024, 6, 21, 8, 30, 0, DateTimeKind.Utc) };
            vm.SaveWaypoint(wp);
            var route = new Route { Name = "Ridge", IdCat = vm.NewItemCategorieId(EnumsConsts.eDatatypes.Route), Flags = 16 };
            vm.SaveRoute(route);
            for (int i = 1; i <= 3; i++)
                vm.SavePoint(new RouteWaypoint { IdParent = route.Id, Pos = i, Name = "R" + i, Lat = 47 + i * 0.01, Lon = 11 - i * 0.01 });
            var track = new Track { Name = "Ascent", IdCat = vm.NewItemCategorieId(EnumsConsts.eDatatypes.Track) };
            vm.SaveTrack(track);
            for (int i = 0; i < 5; i++)
                vm.AddTrackPoint(track, new Coordinate(47.3 + i * 0.001, 10.9 + i * 0.002, 1000 + i), i == 0 || i == 2);

            var output = new MemoryStream();
            int reported = -1;
            // Returns the number of marks written and also passes it to the callback.
            int written = new Gpx().Export(output, new List<IMark> { wp, route, track }, vm, n => reported = n);
            Assert.Equal(3, written);
            Assert.Equal(3, reported);

            // A new stream over the written bytes starts reading at position 0, while the output
            // stream's position is at its end.
            var gpx = new Gpx(new MemoryStream(output.ToArray()));
            Assert.Null(gpx.Error);

            var wpx = Assert.Single(gpx.Marks.OfType<WaypointEx>());
            var wpIn = (Waypoint)wpx.Mark;
            Assert.Equal("Summit", wpIn.Name);
            Assert.Equal(47.421123, wpIn.Lat, 6);
            Assert.Equal(10.985321, wpIn.Lon, 6);
            Assert.Equal(2962, wpIn.Alt, 6);
            // The imported time is compared in UTC, so only the instant has to match.
            Assert.Equal(wp.Datetime, wpIn.Datetime.ToUniversalTime());

            var rtx = Assert.Single(gpx.Marks.OfType<RouteEx>());
            Assert.Equal("Ridge", rtx.Mark.Name);
            Assert.Equal(new[] { "R1", "R2", "R3" }, rtx.RWPs.Select(p => p.Name));
            // R3 was saved at 47 + 3 × 0.01 and 11 − 3 × 0.01.
            Assert.Equal(47.03, rtx.RWPs[2].Lat, 6);
            Assert.Equal(10.97, rtx.RWPs[2].Lon, 6);

            // Segment breaks survive (GPX 1.1 trkseg).
            var trx = Assert.Single(gpx.Marks.OfType<TrackEx>());
            Assert.Equal("Ascent", trx.Mark.Name);
            Assert.Equal(new[] { 2, 3 }, trx.Track.Select(s => s.Count));
            // The third point of the second segment is point 4: 47.3 + 0.004, 10.9 + 0.008,
            // altitude 1004.
            var last = trx.Track[1][2];
            Assert.Equal(47.304, last.Lat, 6);
            Assert.Equal(10.908, last.Lon, 6);
            Assert.Equal(1004, last.Alt, 6);
        }

        [Fact]
        public void Import_ReadsGpx10()
        {
            // A waypoint with both cmt and desc, a two-point route, and a track in two segments
            // whose second point has no ele.
            const string gpx10 = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<gpx version=""1.0"" creator=""test"" xmlns=""http://www.topografix.com/GPX/1/0"">
  <wpt lat=""52.520000"" lon=""13.405000"">
    <ele>34</ele>
    <name>Berlin</name>
    <cmt>capital</cmt>
    <desc>Mitte</desc>
  </wpt>
  <rte>
    <name>Spree</name>
    <rtept lat=""52.51"" lon=""13.40""><name>A</name></rtept>
    <rtept lat=""52.52"" lon=""13.41""><name>B</name></rtept>
  </rte>
  <trk>
    <name>Walk</name>
    <trkseg>
      <trkpt lat=""52.500"" lon=""13.300""><ele>40</ele></trkpt>
      <trkpt lat=""52.501"" lon=""13.301""/>
    </trkseg>
    <trkseg>
      <trkpt lat=""52.502"" lon=""13.302""/>
    </trkseg>
  </trk>
</gpx>";
            var gpx = new Gpx(gpx10);
            Assert.Null(gpx.Error);
            Assert.Equal(3, gpx.Marks.Count);

            var wp = (Waypoint)gpx.Marks.OfType<WaypointEx>().Single().Mark;
            Assert.Equal("Berlin", wp.Name);
            // cmt and desc are joined with a newline into Info.
            Assert.Equal("capital\nMitte", wp.Info);
            Assert.Equal(52.52, wp.Lat, 6);
            Assert.Equal(13.405, wp.Lon, 6);
            Assert.Equal(34, wp.Alt, 6);

            var rte = gpx.Marks.OfType<RouteEx>().Single();
            Assert.Equal("Spree", rte.Mark.Name);
            Assert.Equal(new[] { "A", "B" }, rte.RWPs.Select(p => p.Name));

            // GPX 1.0 tracks are read as one segment.
            var trk = gpx.Marks.OfType<TrackEx>().Single();
            Assert.Equal("Walk", trk.Mark.Name);
            // The points of both trkseg elements end up in one segment of three.
            Assert.Equal(3, Assert.Single(trk.Track).Count);
            Assert.Equal(40, trk.Track[0][0].Alt, 6);
            Assert.Equal(52.502, trk.Track[0][2].Lat, 6);
        }

        // A track without segments or with an empty one is imported empty, and the marks after it
        // still come in.
        [Fact]
        public void Import_Gpx11TracksWithoutPointsDoNotStopTheImport()
        {
            // Three tracks: one with no trkseg, one with an empty trkseg, and one with a single
            // point.
            var gpx = new Gpx(@"<?xml version=""1.0"" encoding=""UTF-8""?>
<gpx version=""1.1"" creator=""test"" xmlns=""http://www.topografix.com/GPX/1/1"">
  <trk><name>None</name></trk>
  <trk><name>Empty</name><trkseg></trkseg></trk>
  <trk><name>Walk</name><trkseg><trkpt lat=""52.5"" lon=""13.3""/></trkseg></trk>
</gpx>");
            Assert.Null(gpx.Error);
            var tracks = gpx.Marks.OfType<TrackEx>().ToList();
            Assert.Equal(new[] { "None", "Empty", "Walk" }, tracks.Select(t => t.Mark.Name));
            // Only the last track has a point.
            Assert.Equal(52.5, tracks[2].Track.SelectMany(s => s).Single().Lat, 6);
        }
    }
}
