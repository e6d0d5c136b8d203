using System.Drawing;
using Prisarix.Grasshopper;
using Xunit;

namespace Prisarix.Tests
{
    public class PlotTests
    {
        // The trip world's OD matrix: 6 walking, 4 cycling, 14 driving and 14 transit trips, given
        // in sixties; the pie chart gives the car slice 14/6 the area of the walk slice.
        [Fact]
        public void GraphPlotter_DrawsThePieOfTripsByMode()
        {
            var c = Definition.Run(TripWorld.Load + "place O = LoadOdMatrix\nset O.Path = file:world.od\nwire B.Blocks -> O.Blocks\nplace P = GraphPlotter\nwire O.OD Matrix -> P.OD Matrix", TripWorld.Copy());

            Assert.Equal(new[] { 6.0, 4, 14, 14 }, c["P"].Out("Results").Select(r => Math.Round(Convert.ToDouble(r) * 60, 6)));
            var image = new Bitmap(((GraphPlotterComponent)c["P"]).Bitmap);
            int walk = 0, car = 0;
            for (int x = 0; x < image.Width; x++)
                for (int y = 0; y < image.Height; y++)
                {
                    var p = image.GetPixel(x, y);
                    if (p.R == 234 && p.G == 38 && p.B == 0) walk++;
                    if (p.R == 69 && p.G == 90 && p.B == 100) car++;
                }
            Assert.InRange(car / (double)walk, 2.1, 2.6);
        }
    }
}
