using System.Collections.Generic;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using Xunit;

namespace Prisarix.Tests
{
    public class CalibrationTests
    {
        // One counted edge carries the 100 trips of block a to block b, but 130 were counted
        // there: NSGA-II finds the origin adjustment of 30 that closes the gap.
        [Fact]
        public void RunPopulationCalibration_FindsTheAdjustmentThatMatchesTheCount()
        {
            var a = new Location { ID = "a" };
            var b = new Location { ID = "b" };
            var pair = new PrisarixODPair();
            pair.PopulationBy_Mode_TimeOfDay_From_To[(0, 0, 0, 0)] = 100;
            var odMatrix = new PrisarixODMatrix();
            odMatrix.ODMatrix[a] = new Dictionary<Location, PrisarixODPair> { [b] = pair };
            var travelFlow = new PrisarixTravelFlow();
            travelFlow.ModeTime_EdgeId_OdIndex[(0, 0)] = new Dictionary<uint, List<(int, int)>> { [7] = new List<(int, int)> { (0, 1) } };

            var result = CalibrationExtensions.RunPopulationCalibration(new List<Location> { a, b }, odMatrix, travelFlow,
                0, 0, new List<int> { 0 }, new List<double> { 130 }, out var calibration);

            Assert.True(result.GetObjectives()[0][0] < 0.5);
            Assert.Equal(30, calibration.GetCoefficient(0, 0, 0), 0);
        }
    }
}
