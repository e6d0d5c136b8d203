using System.IO;
using System.Reflection;
using Grasshopper.Kernel;
using Prisarix.Core.Data;
using Prisarix.Grasshopper;
using Xunit;

namespace Prisarix.Tests
{
    // Census downloads through the data services stand-in (started for the tests by DataServerSetup).
    public class CensusTests
    {
        public CensusTests() => Assert.NotNull(DataServerSetup.Server);

        // State and county FIPS give the county's block groups from TIGERweb, cached in the folder,
        // and their bound (no Portion); a county without data stops where the code takes the
        // blocks' extent.
        [Fact]
        public void DownloadBlocksGivesTheCountysBlockGroups()
        {
            var dir = World.Dir();
            const string def = "place B = Download Blocks\nset B.State FIPS = \"25\"\nset B.Block Granularity = a blockgroup\nset B.Cache Folder = file:.\n";
            var c = Definition.Run(def + "set B.County FIPS = \"025\"", dir);

            var blocks = c["B"].Out("Block To Save").Cast<Location>().ToList();
            Assert.Equal(14, blocks.Count);
            Assert.All(blocks, b => Assert.True(b.ID.StartsWith("25025") && b.ID.Length == 12 && b.Polygon.IsClosed && b.UrbanFeatures.AreaLandSqm > 0 && b.UrbanFeatures.TotalPopulation > 0));
            Assert.True(File.Exists(Path.Combine(dir, "25025.geojson")));
            var pts = blocks.Select(b => b.Pt).ToList();
            Assert.Equal(Core.Process.GeoProcessing.GetBoundString(pts.Max(p => p.Y), pts.Min(p => p.Y), pts.Max(p => p.X), pts.Min(p => p.X)), c["B"].Out("Bound String").Single());

            c = Definition.Run(def + "set B.County FIPS = \"021\"", dir);
            Assert.Empty(c["B"].Out("Coordinate Reference"));
            Assert.NotEmpty(c["B"].Messages());
        }

        // The PUMA key (state and PUMA) gives that PUMA's persons, grouped into the outputs; a PUMA
        // without persons (the API answers 204) gives no outputs.
        [Fact]
        public void PumsDownloaderGivesThePersonsOfAPuma()
        {
            const string def = "place P = PUMS Downloader\nset P.Census API Key = \"key\"\nset P.Run = true\n";
            var c = Definition.Run(def + "set P.PUMA Key = \"2503302\"");

            var ages = c["P"].Out("Age").Select(Convert.ToInt32).ToList();
            Assert.Equal(8, ages.Count);
            Assert.All(ages, a => Assert.InRange(a, 1, 4));
            Assert.Equal(8, c["P"].Out("Occupation").Count);
            Assert.Equal("Samples successfully downloaded.", c["P"].Out("Synthetic Population Classification Log").Single());

            c = Definition.Run(def + "set P.PUMA Key = \"2509999\"");
            Assert.Empty(c["P"].Out("Age"));
            Assert.NotEmpty(c["P"].Messages());
        }

        // The Project Setting setup run (begun behind its token check) on the box with the layers,
        // with no warning: the blocks it writes.
        static List<Location> Setup(string bound, string layers)
        {
            var dir = World.Dir();
            var setting = new ProjectSettingComponent();
            foreach (var (field, value) in new[] { ("inputFolder", dir), ("inputGran", Key.BLOCK_GRANULARITY_BLOCK), ("inputBoundString", bound), ("inputLayerString", layers) })
                typeof(ProjectSettingComponent).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(setting, value);
            typeof(ProjectSettingComponent).GetMethod("RunSetup", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(setting, null);

            Assert.Empty(setting.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            using var file = File.OpenRead(Path.Combine(dir, bound + "_" + Key.BLOCK_GRANULARITY_BLOCK + Key.BLOCK_EXTENSION));
            return ProtoBuf.Serializer.Deserialize<List<Location>>(file);
        }

        // With the OSM, Climate and Census layers: the blocks inside the box, with LODES job counts,
        // the OSM file's POIs and the weather file's radiation.
        [Fact]
        public void ProjectSettingCensusLayerWritesBlocksWithJobsAndPois()
        {
            var blocks = Setup("42.361,42.339,-71.059,-71.101", "OSM,Climate,Census");
            Assert.Equal(8, blocks.Count);
            Assert.Contains(blocks, b => b.UrbanFeatures.TotalJobCount > 0);
            Assert.Equal(3, blocks.Sum(b => b.UrbanFeatures.TotalPoiCount));
            // The served weather file has global > direct normal > diffuse radiation every hour.
            Assert.True(blocks[0].GHI.Max() > blocks[0].DNI.Max() && blocks[0].DNI.Max() > blocks[0].DHI.Max());
        }

        // On a box whose east corners lie off land, where the geocoder finds no county subdivision,
        // the blocks of the land part are written.
        [Fact]
        public void ProjectSettingCensusLayerSkipsPointsOffLand() => Assert.NotEmpty(Setup("42.361,42.339,-69.85,-71.101", "Census"));
    }
}
