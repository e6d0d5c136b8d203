/*
 * Turns an OD matrix into a pie chart of per-mode totals that is drawn on the component.
 * SolveInstance reads the matrix and three name lists, turns each list into a set of indices, and
 * sums the matrix cell for every origin and every chosen time period, from-activity and
 * to-activity, once per mode. It then divides each total by 60. The scaled totals become pie
 * slices in an OxyPlot model, which is exported to a PNG stored in Bitmap. The same totals go to
 * the Results output.
 */
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Rhino.Display;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Prisarix.Core.Data;
using Prisarix.UI;
using Prisarix.Core;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Core.Drawing;
using System.IO;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Defines the <see cref="GraphPlotterComponent" />.
    /// </summary>
    public class GraphPlotterComponent : GH_BeautifulComponent
    {
        public GraphPlotterComponent()
          : base("GraphPlotter", "GraphPlotter", "GraphPlotter for simple results", PrisarixDefalut.Category, PrisarixDefalut.SubCateogryUtilities)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new OdMatrixParam());
            // Each selector param gets the last entry of its option list, and SolveInstance treats
            // that same entry as selecting every index.
            pManager.AddParameter(new TimeOfDayParam(this, Key.TimeOfDayOptions.Last(), true));
            pManager.AddParameter(new FromActivityParam(this, Key.FromActivities.Last()));
            pManager.AddParameter(new ToActivityParam(this, Key.ToActivities.Last()));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Results", "Results", "Results", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var od = new PrisarixODMatrix();
            var timeOfDays = new List<string>();
            var fromActivities = new List<string>();
            var toActivities = new List<string>();

            DA.GetData(0, ref od);
            DA.GetDataList(1, timeOfDays);
            DA.GetDataList(2, fromActivities);
            DA.GetDataList(3, toActivities);

            // An empty list on any of the three selectors clears the previous image and returns
            // before Results is set, so no old chart stays on the canvas.
            if(timeOfDays.Count < 1)
            {
                this.Bitmap = null;
                return;
            }

            if (fromActivities.Count < 1)
            {
                this.Bitmap = null;
                return;
            }

            if (toActivities.Count < 1)
            {
                this.Bitmap = null;
                return;
            }

            var graphData = new PieGraphData();

            var timeOfDayIndices = new List<int>();
            // A list that holds the last option selects every time period from 0 to
            // COUNT_OF_TIME_PERIOD-1, whatever else it holds; otherwise each name becomes its
            // position in TimeOfDayOptions. For example, names at positions 1 and 3 give [1, 3],
            // and a repeated name repeats its index, so that period is summed twice.
            if (!timeOfDays.Contains(Key.TimeOfDayOptions.Last()))
            {
                timeOfDayIndices = timeOfDays.Select(x => Key.TimeOfDayOptions.IndexOf(x)).ToList();
            }
            else
            {
                timeOfDayIndices = Enumerable.Range(0, Key.COUNT_OF_TIME_PERIOD).ToList();
            }

            var fromIndices = new List<int>();
            // Same rule for origin activities: the last FromActivities entry selects all
            // COUNT_OF_ACTIVITY_TYPES indices.
            if (!fromActivities.Contains(Key.FromActivities.Last()))
            {
                fromIndices = fromActivities.Select(x => Key.FromActivities.IndexOf(x)).ToList();
            }
            else
            {
                fromIndices = Enumerable.Range(0, Key.COUNT_OF_ACTIVITY_TYPES).ToList();
            }

            var toIndices = new List<int>();
            // Same rule for destination activities, using the last ToActivities entry.
            if (!toActivities.Contains(Key.ToActivities.Last()))
            {
                toIndices = toActivities.Select(x => Key.ToActivities.IndexOf(x)).ToList();
            }
            else
            {
                toIndices = Enumerable.Range(0, Key.COUNT_OF_ACTIVITY_TYPES).ToList();
            }

            // There is one dictionary per origin, keyed by (mode, time period, from, to); the
            // loops below add across every origin.
            var dics = od.Origin_ModeTime_FromTo.Values.ToList();

            // values[mode] adds one cell per origin × period × from × to. For example, 2 origins,
            // periods [0], from [1] and to [2] add 2 cells to each mode's total.
            var values = new double[Key.COUNT_OF_MODE];
            for (int mode = 0; mode < Key.COUNT_OF_MODE; mode++)
            {
                for (var i = 0; i < dics.Count; i++)
                {
                    var dic = dics[i];
                    foreach(var timeOfDay in timeOfDayIndices)
                    {
                        foreach(var fromIndex in fromIndices)
                        {
                            foreach(var toIndex in toIndices)
                            {
                                values[mode] += dic[(mode, timeOfDay, fromIndex, toIndex)];
                            }
                        }
                    }
                }
            }


            // Each total is divided by 60, so a mode total of 150 becomes 2.5; these scaled values
            // feed both the slices and the Results output.
            graphData.data = values.Select(x => Convert.ToDouble(x / 60)).ToArray();
            string filename = string.Empty;
            // Cleared before the export, so if the export throws, no earlier image is left in
            // place.
            this.Bitmap = null;
            var background = OxyColors.White;

            // The chart title comes from PieGraphData.
            var pm = new OxyPlot.PlotModel { Title = graphData.title };

            pm.DefaultFontSize = 60;
            pm.Background = background;

            // Add a pie series
            dynamic pie = new PieSeries
            {
                StrokeThickness = 2.0,
                InsideLabelPosition = 0.8,
                AngleSpan = 360,
                StartAngle = 0
            };
            // Slice i takes labels[i] and colors[i] from PieGraphData, so those arrays need at
            // least COUNT_OF_MODE entries, one per mode in values.
            for (int i = 0; i < graphData.data.Length; i++)
            {
                pie.Slices.Add(new PieSlice(graphData.labels[i], graphData.data[i]) { IsExploded = false, Fill = graphData.colors[i] });
            }
            pm.Series.Add(pie);

            // Rendered at plotWidth × plotHeight (400 × 400 by default) at 150 dpi; the resulting
            // bitmap becomes the component's drawing and sets LabelXSpace and LabelYSpace.
            var pngExporter = new PngExporter { Width = plotWidth, Height = plotHeight, Resolution = 150 };
            var bitmap = pngExporter.ExportToBitmap(pm);
            this.Bitmap = bitmap;

            if (!string.IsNullOrWhiteSpace(filename))
            {
                using (var stream = File.Create(filename))
                {
                    var pdfExporter = new PdfExporter { Width = plotWidth, Height = plotHeight };
                    pdfExporter.Export(pm, stream);
                }
            }

            // Outputs the scaled totals in mode order.
            DA.SetDataList(0, graphData.data);
        }

        protected override Bitmap Icon => Util.Img24.GraphPlotter;

        public override Guid ComponentGuid => new Guid("7AB0716F-7FAA-4CF3-9AE8-17DD067529E5");


        public override void CreateAttributes()
        {
            m_attributes = new ResultsPlotterAttributes(this);
        }


        internal OxyPlot.IPlotModel plotModel;
        /// <summary>
        /// Holds the last exported chart image; it is null before any plot and after an input list
        /// was empty.
        /// </summary>
        public System.Drawing.Bitmap Bitmap; //drawing

        /// <summary>
        /// Size of the plot area that ResultsPlotterAttributes makes room for: the plot image's
        /// size, or none before a plot is drawn.
        /// </summary>
        public float LabelXSpace => Bitmap?.Width ?? 0;
        public float LabelYSpace => Bitmap?.Height ?? 0;
        /// <summary>
        /// Pixel size passed to PngExporter.
        /// </summary>
        internal int plotWidth = 400;
        internal int plotHeight = 400;

        private static LineSeries AddLineSeries(float[] values, string title, OxyColor color, double thickness)
        {
            LineSeries lineSeries = new LineSeries() { Title = title, Color = color, StrokeThickness = thickness };
            for (int i = 0; i < values.Length; i++)
            {
                lineSeries.Points.Add(new DataPoint(i, values[i]));
            }
            return lineSeries;
        }
    }
}
