/*
 * Runs the search portals and the database search through MultiSearch and checks the hits each
 * returns. Each test adds one or more jobs, blocks on the task's Result, then inspects NoError,
 * ErrorMessage and the Marks list, whose entries carry the Mark plus its datatype, track and
 * distance vector. The Radius helper centres every radius search on one fixed point, and the
 * static constructor calls Network.Use() once before any test in the class searches. The database
 * test builds its own TempDb and passes the find page's where-fragments as filters.
 */
using System;
using System.IO;
using System.Linq;
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Portal;
using Xunit;

namespace LanraVia.Tests
{
    /// <summary>The search portals against the online services stand-in, and the database search's filters.</summary>
    public class FindRulesTests
    {
        /// <summary>
        /// Centre of every radius search and of the reverse lookup, so distances and expected hits
        /// are all measured from here.
        /// </summary>
        static readonly Coordinate Marienplatz = new Coordinate(48.137, 11.575);
        /// <summary>
        /// A static constructor runs once, before the first use of the class, so Network.Use()
        /// comes before every search below.
        /// </summary>
        static FindRulesTests()
        {
            Network.Use();
        }

        /// <summary>
        /// Adds one radius search around Marienplatz with max as the MultiSearch limit and blocks
        /// on Result. It fails the test with the portal's ErrorMessage when NoError is false, so
        /// callers only check hits.
        /// </summary>
        static SearchResults Radius(eSearchWhere where, string text, int meter, string category, int max = 50)
        {
            var search = new MultiSearch(max);
            search.AddRadiusSearch(where, text, Marienplatz, meter, category, null);
            SearchResults results = search.AsyncSearchAllJobs().Result;
            Assert.True(results.NoError, results.ErrorMessage);
            return results;
        }

        // ---- Nominatim

        [Fact]
        public void Nominatim_WorldwideHitsTakeTheFirstPartOfTheNameAndLinkTheOsmObject()
        {
            var search = new MultiSearch(50);
            search.AddSearch(eSearchWhere.OpenStreetMap, "Stephansdom Wien");
            SearchResults results = search.AsyncSearchAllJobs().Result;

            // Assert.Single fails unless exactly one hit arrived, and the cast fails if that mark
            // is not a Waypoint.
            var hit = (Waypoint)Assert.Single(results.Marks).Mark;
            Assert.Equal("Stephansdom", hit.Name);
            Assert.Equal(48.20857, hit.Lat, 5);
            Assert.Equal(16.37318, hit.Lon, 5);
            Assert.Contains("http://www.openstreetmap.org/way/21013", hit.Info);
        }

        [Fact]
        public void Nominatim_ReverseReadsThePlacesCoordinatesWhateverTheCulture()
        {
            // The current culture is saved and set to de-DE, where the decimal separator is a
            // comma; the finally block restores it even when an assertion throws.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                SearchResults results = MultiSearch.AsyncSearchJob(new SearchJob(eSearchWhere.NominatimReverse) { Center = Marienplatz }).Result;
                Assert.True(results.NoError, results.ErrorMessage);
                // InRange is inclusive; 47..49 and 11..12 bracket Marienplatz at 48.137, 11.575.
                Assert.InRange(results.Address.Lat, 47, 49);
                Assert.InRange(results.Address.Lon, 11, 12);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Nominatim_RadiusSearchStaysInsideTheBoxAndPagesWithoutRepeatingAHit()
        {
            // 8 places of München lie in the 50 km box; pages of 3 are fetched until more than 3 arrived.
            SearchResults results = Radius(eSearchWhere.OpenStreetMap, "München", 50000, null, 3);

            var names = results.Marks.Select(m => m.Mark.Name).ToList();
            Assert.Equal(6, names.Count);
            // Equal counts of all and distinct names prove that no hit repeats across pages.
            Assert.Equal(names.Count, names.Distinct().Count());
            // The search area is a box, not a circle: a corner lies 50000·√2 ≈ 70711 m from the
            // centre, so that is the largest distance a hit inside the box can have.
            Assert.All(results.Marks, m => Assert.True(m.Vector.Distance <= 50000 * Math.Sqrt(2)));
            Assert.Empty(Radius(eSearchWhere.OpenStreetMap, "Wien", 50000, null).Marks);
        }

        // ---- Overpass

        [Fact]
        public void Overpass_CategoryAndRadiusFilter_NamedNodesWaysAndRelationsOnly()
        {
            // Restaurant: the unnamed one is dropped, the one in Augsburg is out of reach.
            var restaurants = Radius(eSearchWhere.OsmOverpass, "", 1000, "201").Marks;
            // Sorting the names makes the check independent of the order in which the service
            // returns hits.
            Assert.Equal(new[] { "Hofbräuhaus", "Ratskeller" }, restaurants.Select(m => m.Mark.Name).OrderBy(n => n));
            Assert.Contains("cuisine=german", restaurants.Single(m => m.Mark.Name == "Hofbräuhaus").Mark.Info);
            Assert.Contains("http://www.openstreetmap.org/node/31005", restaurants.Single(m => m.Mark.Name == "Hofbräuhaus").Mark.Info);

            // A way's position is its center.
            var hospital = (Waypoint)Assert.Single(Radius(eSearchWhere.OsmOverpass, "", 5000, "503").Marks).Mark;
            Assert.Equal("Klinikum Innenstadt", hospital.Name);
            Assert.Equal(48.1360, hospital.Lat, 4);
            Assert.Equal(11.5520, hospital.Lon, 4);

            // Within 60 km the hotel in Augsburg is found too; the name text narrows by name, ignoring case.
            Assert.Equal(3, Radius(eSearchWhere.OsmOverpass, "", 60000, "105").Marks.Count);
            Assert.Equal("Hotel Mandarin", Assert.Single(Radius(eSearchWhere.OsmOverpass, "mandarin", 60000, "105").Marks).Mark.Name);
        }

        /// <summary>
        /// The theory runs once per InlineData row, each with a 5000 m radius.
        /// </summary>
        [Theory]
        [InlineData("101", "Campingplatz an der Isar")] // Campsite: the tag value is camp_site
        [InlineData("301", "Baumarkt Schwabing")] // Do it yourself
        [InlineData("402", "Parkhaus Oberanger")] // Parking, a way
        [InlineData("107", "Tourist Info Marienplatz")]
        public void Overpass_EachCategoryAsksForItsOwnTag(string category, string name)
        {
            Assert.Equal(name, Assert.Single(Radius(eSearchWhere.OsmOverpass, "", 5000, category).Marks).Mark.Name);
        }

        // ---- GPSies

        [Fact]
        public void Gpsies_TracksStartingInThePerimeterByType_AndTheFullTrackOnDemand()
        {
            // A null category keeps every track type.
            var all = Radius(eSearchWhere.GPSies, "", 5000, null).Marks;
            Assert.Equal(new[] { "Alpenrunde Motorrad", "Englischer Garten Runde", "Isarweg Muenchen" }, all.Select(m => m.Mark.Name).OrderBy(n => n));

            var hit = Assert.Single(Radius(eSearchWhere.GPSies, "", 5000, "Walking").Marks);
            Assert.Equal(EnumsConsts.eDatatypes.Track, hit.Datatype);
            Assert.Equal(EnumsConsts.FullHasPointsNeedsDownload, hit.Mark.Flags);
            Assert.Contains("fileId=isarwegmuc", hit.Mark.Source);
            Assert.Contains("#6", hit.Mark.Info);

            // Fetches the hit's Source URL; FullDataDownloaded then parses the text into
            // hit.Track, clearing Source and Flags, as the last two asserts check.
            var download = HelperWeb.DownloadAsyncResult(hit.Mark.Source).Result;
            Assert.True(download.IsOk, download.ErrorMessage);
            OnlinePortal.FullDataDownloaded(hit, download.ResultAsString);
            Assert.Equal(6, hit.Track[0].Count);
            // Track[0] is the first segment; index 5 is its sixth and last point.
            Assert.Equal(48.0980, ((Trackpoint)hit.Track[0][5]).Lat, 4);
            Assert.Equal(540, ((Trackpoint)hit.Track[0][5]).Alt, 1);
            Assert.Null(hit.Mark.Source);
            Assert.Equal(0, hit.Mark.Flags);
        }

        // ---- own databases: an empty text with a filter

        [Fact]
        public void DatabaseSearch_EmptyTextWithAFilter_ListsWhatTheFilterAllows()
        {
            using var db = new TempDb();
            var vm = db.Vm;
            int cat = vm.NewItemCategorieId(EnumsConsts.eDatatypes.Waypoint);
            // Flags 2048 passes the ([flags]&2048)=2048 filter, Rating 3 passes [rating]>0, and
            // Bench passes neither, so each filter matches exactly one waypoint.
            vm.SaveWaypoint(new Waypoint { Name = "Home", IdCat = cat, Lat = 48.1, Lon = 11.5, Flags = 2048 });
            vm.SaveWaypoint(new Waypoint { Name = "Cafe", IdCat = cat, Lat = 48.2, Lon = 11.6, Rating = 3 });
            vm.SaveWaypoint(new Waypoint { Name = "Bench", IdCat = cat, Lat = 48.3, Lon = 11.7 });
            int flags = (int)(eSearchWhat.Waypoint | eSearchWhat.Route | eSearchWhat.Name | eSearchWhat.Text);

            // The find page's filters: navigation destinations and favourites.
            foreach (var (where, name) in new[] { (" ([flags]&2048)=2048 ", "Home"), (" [rating]>0 ", "Cafe") })
            {
                // int.MaxValue as the limit keeps the count from cutting off any match.
                var search = new MultiSearch(int.MaxValue);
                search.AddDatabaseSearch(new System.Collections.Generic.List<ViewModel> { vm }, "", where, null, flags);
                SearchResults results = search.AsyncSearchAllJobs().Result;
                Assert.True(results.NoError, results.ErrorMessage);
                Assert.Equal(name, Assert.Single(results.Marks).Mark.Name);
            }
        }
    }
}
