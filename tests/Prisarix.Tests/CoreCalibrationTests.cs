using System.Collections.Generic;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using Xunit;

namespace Prisarix.Tests
{
    public class CoreCalibrationTests
    {
        // Activity calibration: one coefficient per origin and activity pair (from * 7 + to); a
        // home-to-work pair (1, 2) short of its count by 2 gets that coefficient at pair index 9.
        [Fact]
        public void ActivityCalibration_FitsTheCountedActivityPair()
        {
            var (blocks, od, flow) = OnePairRoutedOverOneEdge((0, 0, 1, 2), 10);

            CalibrationExtensions.RunActivityCalibration(blocks, od, flow, 0, 0,
                new List<int> { 0 }, new List<double> { 12 }, out var calibration);

            Assert.Equal(2, calibration.GetCoefficient(0, 0, 0, 1 * Key.COUNT_OF_ACTIVITY_TYPES + 2), 2);
        }

        // Population calibration: one coefficient per origin, shared by its pairs in proportion to
        // their share of the origin's population (here 30 of 40, so 30 + 0.75 c = 40).
        [Fact]
        public void PopulationCalibration_SharesTheOriginCoefficientByPairShare()
        {
            var (blocks, od, flow) = OnePairRoutedOverOneEdge((0, 0, 0, 0), 30);
            var c = new Location { ID = "c", Index = 2 };
            var other = new PrisarixODPair();
            other.PopulationBy_Mode_TimeOfDay_From_To[(0, 0, 0, 0)] = 10;
            od.ODMatrix[blocks[0]][c] = other;
            blocks.Add(c);

            CalibrationExtensions.RunPopulationCalibration(blocks, od, flow, 0, 0,
                new List<int> { 0 }, new List<double> { 40 }, out var calibration);

            Assert.Equal(40.0 / 3, calibration.GetCoefficient(0, 0, 0), 1);
        }

        private static (List<Location>, PrisarixODMatrix, PrisarixTravelFlow) OnePairRoutedOverOneEdge((int, int, int, int) key, double population)
        {
            var a = new Location { ID = "a", Index = 0 };
            var b = new Location { ID = "b", Index = 1 };
            var pair = new PrisarixODPair();
            pair.PopulationBy_Mode_TimeOfDay_From_To[key] = population;
            var od = new PrisarixODMatrix();
            od.ODMatrix[a] = new Dictionary<Location, PrisarixODPair> { [b] = pair };
            var flow = new PrisarixTravelFlow();
            flow.ModeTime_EdgeId_OdIndex[(0, 0)] = new Dictionary<uint, List<(int, int)>> { [5u] = new List<(int, int)> { (0, 1) } };
            return (new List<Location> { a, b }, od, flow);
        }
    }
}
