using System.IO;
using Grasshopper.Kernel;
using Prisarix.Core.Data;
using Prisarix.Grasshopper;
using Xunit;

namespace Prisarix.Tests
{
    public class TripCalibrationTests
    {
        // The trip world's OD calibration, applied to its travel flow.
        static readonly Lazy<Dictionary<string, GH_Component>> run = new Lazy<Dictionary<string, GH_Component>>(() =>
        {
            if (Directory.Exists(PrisarixPath.Cache)) Directory.Delete(PrisarixPath.Cache, true);
            return Definition.Run(TripWorld.Calibrate + @"
place A = Prisarix: Apply Calibration
wire C.Calibration -> A.Calibration
wire O.OD Matrix -> A.OD Matrix
wire F.Travel Flow -> A.Travel Flow
wire B.Blocks -> A.Blocks", TripWorld.Copy());
        });

        [Fact]
        public void Calibrate_WritesItsReportsAndGivesAScore()
        {
            Assert.Empty(run.Value["C"].Messages());
            Assert.True(File.Exists(Path.Combine(PrisarixPath.Cache, "FUN_report.tsv")));
            Assert.InRange((double)run.Value["C"].Out("Score").Single(), 0, 0.1);
        }

        [Fact]
        public void ApplyCalibration_MeetsTheCountsOnTheCountedEdges()
        {
            var flow = (PrisarixTravelFlow)run.Value["A"].Out("Travel Flow").Single();
            Assert.Equal(5, flow.PopulationByModeTime[(0, 1)][0], 1);
            Assert.Equal(8, flow.PopulationByModeTime[(0, 1)][2], 1);
        }
    }
}
