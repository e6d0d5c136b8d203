using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Prisarix.Core;
using Prisarix.Core.Data;
using Prisarix.Core.Engine;
using Prisarix.Core.Process;
using Xunit;
using Key = Prisarix.Core.Data.Key;

namespace Prisarix.Tests
{
    public class CoreDataTests
    {
        // Process Blocks reads the LODES job file through the 003 LodesCsvMap (CsvHelper 33):
        // CNS columns are summed into the job slots of the matching block.
        [Fact]
        public void JobCounts_FromLodesFile_GoToTheMatchingBlock()
        {
            var path = Path.GetTempFileName();
            var header = "w_geocode,C000," + string.Join(",", Enumerable.Range(1, 20).Select(i => $"CNS{i:00}"));
            var row = "250250001001000,210," + string.Join(",", Enumerable.Range(1, 20));
            using (var gz = new GZipStream(File.Create(path), CompressionMode.Compress))
            using (var w = new StreamWriter(gz)) { w.WriteLine(header); w.WriteLine(row); }
            var block = new Location { ID = "250250001001000" };
            var other = new Location { ID = "250250001001001" };

            ProcessBlocks.ProcessJobCounts(new List<Location> { block, other }, path, Key.BLOCK_GRANULARITY_BLOCK);

            // CNS06+07+08+11+19, CNS17, CNS18, CNS14+20, CNS01..05
            Assert.Equal(new[] { 51, 17, 18, 34, 15 }, block.UrbanFeatures.JobCounts.Take(5));
            Assert.Equal(0, other.UrbanFeatures.TotalJobCount);
        }

        // Download Climate picks the station nearest the box centre from the embedded station list
        // and extracts the EPW from its (here already cached) zip.
        [Fact]
        public void Climate_NearestStationFromEmbeddedList_IsExtracted()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var zipDir = Directory.CreateDirectory(Path.Combine(folder, "EPW", "zip")).FullName;
            using (var zip = ZipFile.Open(Path.Combine(zipDir, "MA_Boston-Logan.Intl.AP_weather.zip"), ZipArchiveMode.Create))
            using (var w = new StreamWriter(zip.CreateEntry("boston.epw").Open())) w.Write("LOCATION,Boston");

            DownloadClimate.Run(default, new ProgressBar(), 0.1, folder,
                Utility.GetEmbeddedResourceStream("Prisarix.Core.Resources.USA_TMYx_EPW.csv"),
                42.40, 42.30, -71.00, -71.10, out var epwPath);

            Assert.Equal(Path.Combine(folder, "EPW", "boston.epw"), epwPath);
            Assert.Equal("LOCATION,Boston", File.ReadAllText(epwPath));
        }

        // The OD simulation gives every traveler household and person attributes from the
        // embedded label table of its cluster.
        [Fact]
        public void EnrichTravelers_TakesAttributesFromTheClusterTables()
        {
            var travelers = Enumerable.Range(1, Key.COUNT_OF_CLUSTER)
                .Select(c => new Traveler { ClusterLabel = c }).ToList();

            travelers.EnrichTravelers();

            Assert.All(travelers, t => Assert.InRange(t.Age, 18, 80));
            Assert.All(travelers, t => Assert.InRange(t.HouseholdSize, 1, 6));
        }
    }
}
