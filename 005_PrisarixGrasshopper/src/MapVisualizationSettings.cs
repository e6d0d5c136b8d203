/*
 * Holds the display options for a value map: a colour gradient, the value range it spans, legend
 * placement and labels, title scale, value labels and a line width range. The constructor replaces
 * the null gradient default with a two-stop linear gradient of one colour whose alpha rises from
 * 70 to 255.
 */
using Grasshopper.GUI.Gradient;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Drawing;

namespace Prisarix.Grasshopper
{
    public class MapVisualizationSettings
    {
        public GH_Gradient Gradient { get; set; } = null;
        /// <summary>
        /// Both bounds start at int limits widened to double, not at double.MinValue and
        /// double.MaxValue.
        /// </summary>
        public double MinValue { get; set; } = int.MinValue;
        public double MaxValue { get; set; } = int.MaxValue;
        public Curve LegendBound { get; set; } = null;
        public int LegendCount { get; set; } = 5;
        public string LegendTitle { get; set; } = "Legend";
        public bool LegendValues { get; set; } = true;

        public double TitleFontScale { get; set; } = 1.0;

        public bool LabelValues { get; set; } = false;

        public Interval LineWidthRange { get; set; } = new Interval(1, 10);

        public MapVisualizationSettings()
        {
            Gradient = PrisarixDefaultGradient();
        }

        public static GH_Gradient PrisarixDefaultGradient()
        {
            var u_c = Color.FromArgb(234, 38, 0);
            var g = new GH_Gradient(
                new List<double>(){0, 1},
                new List<Color>(){Color.FromArgb(70, u_c), Color.FromArgb(255, u_c)}
                );

            // Setting Linear makes colours blend evenly between stop 0 and stop 1.
            g.Linear = true;
            return g;
        }
    }
}
