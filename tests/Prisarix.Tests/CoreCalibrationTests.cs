using System.Collections.Generic;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using Xunit;

namespace Prisarix.Tests
{
    public class CoreCalibrationTests
    {
        // The Calibrate component fits one coefficient per OD pair routed over a counted edge so
        // the OD population plus the coefficient meets the observed count.
        [Fact]
        public void OdCalibration_FillsTheGapToTheObservedCount()
        {
            var a = new Location { ID = "a", Index = 0 };
            var b = new Location { ID = "b", Index = 1 };
            var pair = new PrisarixODPair();
            pair.PopulationBy_Mode_TimeOfDay_From_To[(0, 0, 0, 0)] = 10;
            var od = new PrisarixODMatrix();
            od.ODMatrix[a] = new Dictionary<Location, PrisarixODPair> { [b] = pair };
            var flow = new PrisarixTravelFlow();
            flow.ModeTime_EdgeId_OdIndex[(0, 0)] = new Dictionary<uint, List<(int, int)>> { [5u] = new List<(int, int)> { (0, 1) } };

            CalibrationExtensions.RunOdCalibration(new List<Location> { a, b }, od, flow, 0, 0,
                new List<int> { 0 }, new List<double> { 15 }, out var calibration);

            Assert.Equal(5, calibration.GetCoefficient(0, 0, 0, 1), 0);
        }
    }
}
