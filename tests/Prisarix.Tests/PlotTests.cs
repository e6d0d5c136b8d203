using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Grasshopper.Kernel.Data;
using Prisarix.Core.Data;
using Prisarix.Grasshopper;
using Xunit;

namespace Prisarix.Tests
{
    public class PlotTests
    {
        // 60 walking and 120 driving trip minutes: the pie chart, exported as a PNG, gives the car
        // slice twice the area of the walk slice.
        [Fact]
        public void GraphPlotter_DrawsThePieOfTripsByMode()
        {
            var pair = new PrisarixODPair();
            pair.PopulationBy_Mode_TimeOfDay_From_To[(0, 0, 0, 0)] = 60;
            pair.PopulationBy_Mode_TimeOfDay_From_To[(2, 0, 0, 0)] = 120;
            var od = new PrisarixODMatrix();
            od.ODMatrix[new Location { ID = "a" }] = new Dictionary<Location, PrisarixODPair> { [new Location { ID = "b" }] = pair };

            var component = new GraphPlotterComponent();
            component.Params.Input[0].AddVolatileData(new GH_Path(0), 0, od);
            component.CollectData();
            component.ComputeData();

            using (var png = new MemoryStream())
            {
                component.Bitmap.Save(png, ImageFormat.Png);
                png.Position = 0;
                using (var image = new Bitmap(png))
                {
                    int walk = 0, car = 0;
                    for (int x = 0; x < image.Width; x++)
                        for (int y = 0; y < image.Height; y++)
                        {
                            var c = image.GetPixel(x, y);
                            if (c.R == 234 && c.G == 38 && c.B == 0) walk++;
                            if (c.R == 69 && c.G == 90 && c.B == 100) car++;
                        }
                    Assert.InRange(car / (double)walk, 1.8, 2.2);
                }
            }
            Assert.Equal(new[] { "1", "0", "2", "0" }, component.Params.Output[0].VolatileData.AllData(true).Select(g => g.ToString()));
        }
    }
}
