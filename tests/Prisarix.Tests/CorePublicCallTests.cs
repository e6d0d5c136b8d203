using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Prisarix.Core;
using Prisarix.Core.Data;
using Prisarix.Core.Engine;
using Prisarix.Core.Process;
using Xunit;
using Key = Prisarix.Core.Data.Key;

namespace Prisarix.Tests
{
    // Core's public calls that no component calls, on their own, as a new user of the library would.
    public class CorePublicCallTests
    {
        public CorePublicCallTests() => Assert.NotNull(DataServerSetup.Server);

        static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        [Fact]
        public void DestinationModelFromCsvPath_ReadsPointDecimalsUnderDecimalCommaCulture()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "Variable,Coefficient\nJobCount1,0.25\n");
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(0.25, new DestinationModel(path).JobCount1);
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void DownloadToStringAsync_CompletesWithErrorOnAMissingFile()
        {
            var download = new PrisarixDownload("https://download.geofabrik.de/north-america/us/nowhere-latest.osm.pbf");
            download.StartDownloadToStringAsync();
            for (int i = 0; i < 100 && !download.DownloadCompleted; i++) Thread.Sleep(100);
            Assert.True(download.DownloadCompleted);
            Assert.True(download.DownloadError);
        }

        // A Boston box: the served Massachusetts file is cut to the box, which holds the street grid.
        [Fact]
        public void DownloadOsmRunAsync_CutsTheBoxesStateFile()
        {
            var path = DownloadOsm.RunAsync(default, Path.Combine(NewFolder(), "box"), 42.355, 42.345, -71.07, -71.09).Result;
            using (var stream = File.OpenRead(path))
                Assert.NotEmpty(new OsmSharp.Streams.PBFOsmStreamSource(stream).OfType<OsmSharp.Node>());
        }

        [Fact]
        public void GenElevationGrid_PadsByPadMeters()
        {
            var setting = new PrisarixProjectSetting { Folder = NewFolder(), CoordinateReference = new WorldOrigin(-71.09, 42.345, -71.07) };
            var grid = setting.GenElevationGrid((-71.09, -71.07, 42.345, 42.355), 4, 4, 500.0);
            var (xMin, yMin) = GeoProjector.LatLongToUTM(42.345, -71.09, setting.CoordinateReference.Utm);
            Assert.Equal(xMin - 500, grid.X0, 0);
            Assert.Equal(yMin - 500, grid.Y0, 0);
        }

        // The served Boston EPW read by Weather; UTCI gives a value for every hour of it.
        [Fact]
        public void HourOfYearIsZeroBasedAndUtciReturnsEveryHour()
        {
            Assert.Equal(0, Weather.GetHOY(new DateTime(2017, 1, 1, 0, 0, 0)));
            Assert.Equal(new DateTime(2017, 3, 5, 10, 0, 0), Weather.GetDateTimeForHourIndex(Weather.GetHOY(new DateTime(2017, 3, 5, 10, 0, 0))));

            DownloadClimate.Run(default, new ProgressBar(), 0.1, NewFolder(),
                Utility.GetEmbeddedResourceStream("Prisarix.Core.Resources.USA_TMYx_EPW.csv"),
                42.40, 42.30, -71.00, -71.10, out var epwPath);
            Assert.Equal(8760, UTCI.Run(new Weather(epwPath)).Length);
        }

        // Accessible [A,B] -> [A,C] with jobs 100/20/30 and people 1000/200/300 within 500 m: new
        // minus old is +10 jobs, in every mode and duration level's slot, and +100 people. A second block loses 20 jobs of one type and gains
        // 20 of another, changes that cancel in a sum.
        [Fact]
        public void ModifyBlock_WritesNewMinusOld()
        {
            Location L(int job0, int job1, int people)
            {
                var l = new Location { ID = Guid.NewGuid().ToString() };
                l.UrbanFeatures.JobCounts[0] = job0;
                l.UrbanFeatures.JobCounts[1] = job1;
                l.UrbanFeatures.TotalPopulation = people;
                return l;
            }
            Location Target(List<Location> old, List<Location> now)
            {
                var t = new Location { ID = "target", InitialLocationsWithin500m = old, LocationsWithin500m = now };
                for (int m = 0; m < Key.COUNT_OF_MODE; m++)
                    for (int d = 0; d < Key.COUNT_OF_DURATION_LEVELS; d++)
                    {
                        t.InitialAccLocationsByMD[(m, d)] = old;
                        t.AccessibleLocationsByMD[(m, d)] = now;
                    }
                BlockModifier.ModifyBlock(t);
                return t;
            }
            Location a = L(100, 0, 1000), b = L(20, 0, 200), c = L(30, 0, 300);
            var moved = Target(new List<Location> { a, b }, new List<Location> { a, c });
            Assert.Equal(10, moved.UrbanFeatures.ACC[Key.ParseACCIndex(0, 0, 0)]);
            Assert.Equal(10, moved.UrbanFeatures.ACC[Key.ParseACCIndex(1, 0, 1)]);
            Assert.Equal(100 / (Math.PI * 500 * 500), moved.UrbanFeatures.PopulationDensity, 12);

            var swapped = Target(new List<Location> { L(20, 0, 0) }, new List<Location> { L(0, 20, 0) });
            Assert.Equal(-20, swapped.UrbanFeatures.ACC[Key.ParseACCIndex(0, 0, 0)]);
            Assert.Equal(20, swapped.UrbanFeatures.ACC[Key.ParseACCIndex(0, 1, 0)]);
        }

        // At 0.5 a step of 0.15 ends at 0.65, with or without the gpq binary.
        [Fact]
        public void ParquetToGeojson_AdvancesTheBarOnce()
        {
            var pb = new ProgressBar();
            pb.Update(0.5);
            ProjectSetup.Overture.ParquetToGeojson(pb, 0.15, "in.parquet", "out.geojson", Path.Combine(NewFolder(), "gpq"));
            Assert.Equal(0.65, pb.Progress, 6);
        }
        // An origin activity and a destination one give one index of their own: other -> transit
        // and home -> other differ.
        [Fact]
        public void ParseODActivityIndex_KeepsEveryPairApart()
        {
            Assert.NotEqual(Key.ParseODActivityIndex("other", "public_transit"), Key.ParseODActivityIndex("home", "other"));
        }

        // A year of hours at 12.5 degrees read under a decimal-comma culture; a missing file fails
        // as missing.
        [Fact]
        public void LoadSelectedVariablesFromEpw_ReadsPointDecimalsAndFailsOnAMissingFile()
        {
            var path = Path.Combine(NewFolder(), "year.epw");
            File.WriteAllLines(path, new[] { "LOCATION,Here,MA,USA,TMY,0,42.35,-71.08,-5.0,10.0", "x", "x", "GROUND TEMPERATURES,0", "x", "x", "x", "x" }
                .Concat(Enumerable.Range(0, 8760).Select(h => { var d = new DateTime(2017, 1, 1).AddHours(h); return $"2017,{d.Month},{d.Day},{d.Hour + 1},0,x,12.5,5.5,60,101325,0,0,300,200,100,50,0,0,0,0,180,3.5,5,3,16,77777,9,999999999,0,0,0,0,0,0,0"; })));
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                WeatherExtension.LoadSelectedVariablesFromEpw(path, 0, 0, out var temperature, out _, out var wind, out _, out _, out _);
                Assert.Equal(12.5, temperature);
                Assert.Equal(3.5, wind);
            }
            finally { CultureInfo.CurrentCulture = culture; }
            Assert.Throws<FileNotFoundException>(() => WeatherExtension.LoadSelectedVariablesFromEpw(path + ".missing", 0, 0, out _, out _, out _, out _, out _, out _));
        }

        // A file with a bus stop and streets but no transit route: the stop has no route to snap to.
        [Fact]
        public void ExtractTransitNetworkParallel_FileWithoutRoutes()
        {
            var osm = Path.Combine(World.Grid(), "grid.osm");
            File.WriteAllText(osm, File.ReadAllText(osm).Replace("<tag k=\"route\" v=\"bus\"/>", ""));
            Assert.NotNull(PublicTransitExtension.ExtractTransitNetworkParallel(osm, "19T"));
        }
        // World's grid under an upper-case name: its streets, bus stop and (no) parks and
        // attractions are read.
        [Fact]
        public void OsmReaders_ReadAnUpperCasePath()
        {
            var osm = Path.Combine(World.Grid(), "GRID.OSM");
            File.Move(Path.Combine(Path.GetDirectoryName(osm), "grid.osm"), osm);
            Assert.NotEqual(0u, ImportStNetworkFromOsm.Run(osm, "19T", null, null).RouterDb.Network.VertexCount);
            Assert.NotEmpty(ImportPtNetworkFromOsm.Run(osm, "19T", null, null).Stops);
            OsmExtension.ExtractLeisurePark(osm, out var parks, out _);
            OsmExtension.ExtractTourismAttractions(osm, out var attractions, out _);
            Assert.Empty(parks.Concat(attractions));
        }
    }
}
