using System.IO;
using Prisarix.Core.Data;
using Xunit;

namespace Prisarix.Tests
{
    // Census downloads through the data services stand-in (started for the tests by DataServerSetup).
    public class CensusTests
    {
        static string NewDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "prisarix-census-" + Guid.NewGuid())).FullName;

        // State and county FIPS give the county's block groups from TIGERweb, cached in the folder;
        // a county without data stops where the code takes the blocks' extent.
        [Fact]
        public void DownloadBlocksGivesTheCountysBlockGroups()
        {
            var dir = NewDir();
            const string def = "place B = Download Blocks\nset B.State FIPS = \"25\"\nset B.Block Granularity = a blockgroup\nset B.Cache Folder = file:.\n";
            var c = Definition.Run(def + "set B.County FIPS = \"025\"", dir);

            var blocks = c["B"].Out("Block To Save").Cast<Location>().ToList();
            Assert.Equal(14, blocks.Count);
            Assert.All(blocks, b => Assert.True(b.ID.StartsWith("25025") && b.ID.Length == 12 && b.Polygon.IsClosed && b.UrbanFeatures.AreaLandSqm > 0 && b.UrbanFeatures.TotalPopulation > 0));
            Assert.True(File.Exists(Path.Combine(dir, "25025.geojson")));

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
    }
}
