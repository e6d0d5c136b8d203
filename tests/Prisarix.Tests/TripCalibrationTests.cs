using System.IO;
using Grasshopper.Kernel;
using Prisarix.Core.Data;
using Prisarix.Grasshopper;
using Xunit;

namespace Prisarix.Tests
{
    public class TripCalibrationTests
    {
        // Walking in time period 1: edges at positions 0 and 2 of the travel flow's edge map
        // (edges 0 and 12, modelled 1 and 2) are counted 5 and 8; OD calibration on the loaded OD
        // matrix and travel flow, then applied to that flow.
        static readonly Lazy<Dictionary<string, GH_Component>> run = new Lazy<Dictionary<string, GH_Component>>(() =>
        {
            if (Directory.Exists(PrisarixPath.Cache)) Directory.Delete(PrisarixPath.Cache, true);
            return Definition.Run(@"
place B = Load Blocks
set B.Path = file:world.blocks
place O = LoadOdMatrix
set O.Path = file:world.od
wire B.Blocks -> O.Blocks
place F = Load Trav. Flow
set F.Path = file:world.flow
place C = Prisarix: Calibrate
set C.Select the calibration type = OD
wire B.Blocks -> C.Blocks
wire O.OD Matrix -> C.OD Matrix
wire F.Travel Flow -> C.Travel Flow
set C.Mode = walk
set C.OD Level = 1
set C.Debug mode = 0
set C.Debug mode = 2
set C.Block = 5
set C.Block = 8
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
