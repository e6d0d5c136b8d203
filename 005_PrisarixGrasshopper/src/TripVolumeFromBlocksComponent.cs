/*
 * Colours block polygons by trip totals from an OD matrix and previews them with a legend.
 * SolveInstance reads the matrix, the blocks, an EPSG code and filter lists for mode, time of day
 * and from/to activity. It expands each filter to index ranges, where the last option of a list
 * means all of them, sums every matching matrix cell per block, and builds a curve and mesh for
 * each block outline. A maximum comes from the user, a per-period estimate or the 95th percentile
 * of non-zero totals, and a gradient comes from the chosen colour. Render entries, bounds and
 * selected filters are kept in fields that DrawViewportMeshes and DrawLegend read later.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Runtime;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Prisarix.Core;
using Prisarix.Core.Data;
using Prisarix.Grasshopper;
using static Prisarix.Grasshopper.PathExtensions;
using Key = Prisarix.Core.Data.Key;

namespace Prisarix.Grasshopper
{
    public class TripVolumeFromBlocksComponent : GH_BeautifulComponent
    {
        #region Private fields
        /// <summary>
        /// Preview entries, only for blocks whose total is positive. The list is reset on the first
        /// iteration of a solve and nulled in ClearData, and DrawViewportMeshes draws nothing while
        /// it is null or empty.
        /// </summary>
        private List<RenderData> RenderMesh;
        /// <summary>
        /// Preview bounds: the clip curve's box when one is given, otherwise the union of the boxes
        /// of drawn blocks. DrawLegend places the legend to its right.
        /// </summary>
        private BoundingBox clippingBox;
        private GH_Gradient gradient;
        /// <summary>
        /// Trip count mapped to gradient position 0, the opaque end. A block whose total equals it
        /// gets the full colour.
        /// </summary>
        private double MaxValue;
        /// <summary>
        /// The non-zero totals of the last solve, already sorted in place by Percentile.
        /// getMaxValue indexes into it.
        /// </summary>
        private double[] sortedValue;
        /// <summary>
        /// When true and only some time periods are selected, MaxValue comes from the per-period
        /// estimate instead of the 95th percentile.
        /// </summary>
        private bool IsMaxValueEstimated;
        private bool IsShowNumber = false;
        private Vector3d displace;
        /// <summary>
        /// Index lists of the active filters, rebuilt on each solve and read only by DrawLegend for
        /// its text rows.
        /// </summary>
        private List<int> SelectedMode = new List<int>();
        private List<int> SelectedTime = new List<int>();
        private List<int> SelectedFromAct = new List<int>();
        private List<int> SelectedToAct = new List<int>();
        #endregion Private fields

        public TripVolumeFromBlocksComponent() : base(TripVolumeFromBlocksComponentinfo.ComponentInfo.Base.Name,
                TripVolumeFromBlocksComponentinfo.ComponentInfo.Base.NickName,
                TripVolumeFromBlocksComponentinfo.ComponentInfo.Base.Description,
                PrisarixDefalut.Category,
                PrisarixDefalut.SubCategoryMobility)
        { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The order of registration here fixes the indexes SolveInstance reads: 0 matrix, 1
            // blocks, 2 EPSG, 3 to 6 filters, 7 max, 8 colour, 9 clip curve, 10 show numbers, 11
            // displacement.
            pManager.AddParameter(new OdMatrixParam());
            pManager.AddParameter(new BlockParam(), TripVolumeFromBlocksComponentinfo.blocks.Name, TripVolumeFromBlocksComponentinfo.blocks.NickName, TripVolumeFromBlocksComponentinfo.blocks.Description, GH_ParamAccess.list);
            pManager.AddTextParameter(TripVolumeFromBlocksComponentinfo.proj.Name, TripVolumeFromBlocksComponentinfo.proj.NickName, TripVolumeFromBlocksComponentinfo.proj.Description, GH_ParamAccess.item);

            // Each filter defaults to the last entry of its option list, and SolveInstance treats
            // that same entry as selecting every index.
            pManager.AddParameter(new ModeParam(this, Key.ModeOptions.Last(), optional: true));
            pManager.AddParameter(new TimeOfDayParam(this, Key.TimeOfDayOptions.Last(), optional: true));
            pManager.AddParameter(new FromActivityParam(this, Key.FromActivities.Last()));
            pManager.AddParameter(new ToActivityParam(this, Key.ToActivities.Last()));

            pManager.AddIntegerParameter(TripVolumeFromBlocksComponentinfo.Max.Name, TripVolumeFromBlocksComponentinfo.Max.NickName, TripVolumeFromBlocksComponentinfo.Max.Description, GH_ParamAccess.item);
            pManager.AddColourParameter(TripVolumeFromBlocksComponentinfo.colorNow.Name, TripVolumeFromBlocksComponentinfo.colorNow.NickName, TripVolumeFromBlocksComponentinfo.colorNow.Description, GH_ParamAccess.item);
            pManager.AddCurveParameter(TripVolumeFromBlocksComponentinfo.clip.Name, TripVolumeFromBlocksComponentinfo.clip.NickName, TripVolumeFromBlocksComponentinfo.clip.Description, GH_ParamAccess.item);
            pManager.AddBooleanParameter(TripVolumeFromBlocksComponentinfo.ShowNumber.Name, TripVolumeFromBlocksComponentinfo.ShowNumber.NickName, TripVolumeFromBlocksComponentinfo.ShowNumber.Description, GH_ParamAccess.item, false);
            pManager.AddVectorParameter(TripVolumeFromBlocksComponentinfo.displace.Name, TripVolumeFromBlocksComponentinfo.displace.NickName, TripVolumeFromBlocksComponentinfo.displace.Description, GH_ParamAccess.item);

            // Max, colour, clip and displacement may stay empty. SolveInstance then falls back to
            // the percentile maximum, the default colour, block bounds and a zero vector.
            pManager[7].Optional = true;
            pManager[8].Optional = true;
            pManager[9].Optional = true;
            pManager[11].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter(TripVolumeFromBlocksComponentinfo.trip.Name, TripVolumeFromBlocksComponentinfo.trip.NickName, TripVolumeFromBlocksComponentinfo.trip.Description, GH_ParamAccess.list);
            // Output 1 holds one total per input block, in the same order as the meshes in output
            // 0, including zero totals.
            pManager.AddNumberParameter(TripVolumeFromBlocksComponentinfo.Done.Name, TripVolumeFromBlocksComponentinfo.Done.NickName, TripVolumeFromBlocksComponentinfo.Done.Description, GH_ParamAccess.list);
        }

        /// <summary>
        /// DrawLegend reads this box to position the legend beside the previewed blocks.
        /// </summary>
        public new virtual BoundingBox ClippingBox { get { return clippingBox; } }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Only the first iteration resets the render list and bounds, so entries and bounds
            // gather across iterations. The filter lists and display options keep the last
            // iteration's values.
            if (DA.Iteration == 0)
            {
                RenderMesh = new List<PathExtensions.RenderData>();
                clippingBox = BoundingBox.Empty;
            }
            this.SelectedMode = new List<int>();
            this.SelectedTime = new List<int>();
            this.SelectedFromAct = new List<int>();
            this.SelectedToAct = new List<int>();

            List<string> mo = new List<string>();
            List<string> ti = new List<string>();
            List<string> fa = new List<string>();
            List<string> ta = new List<string>();

            #region GetInput
            PrisarixODMatrix m = new PrisarixODMatrix();
            List<Location> loc = new List<Location>();
            // Reset before reading, so an empty optional input leaves a zero vector and the
            // translation step is skipped.
            this.displace = default(Vector3d);

            DA.GetDataList(3, mo);
            DA.GetDataList(4, ti);
            DA.GetDataList(5, fa);
            DA.GetDataList(6, ta);
            DA.GetData(0, ref m);
            DA.GetDataList(1, loc);
            DA.GetData(10, ref this.IsShowNumber);
            DA.GetData(11, ref this.displace);


            Curve c = null;
            DA.GetData(9, ref c);
            if (c != null)
            {
                // A union with the empty box yields exactly the curve's box, and the later
                // block-bounds union is then skipped.
                clippingBox.Union(c.GetBoundingBox(true));
            }

            string epsg = string.Empty;
            // GetUtmVector derives a coordinate code and transforms from this text. The code and
            // the forward transform are passed to ToRhinoCurve for each block outline.
            DA.GetData(2, ref epsg);
            (string newEpsg, Transform UtmTransform, Transform ReverseUtmTransform) = epsg.GetUtmVector();
            #endregion

            // With no matrix, the warning is raised and neither output is set.
            if (m.IsNull)
            {
                Warning(TripVolumeFromBlocksComponentinfo.BlockWarning.BlockIsNull);
                return;
            }

            var modeRange = new List<int>();
            // If the all entry appears anywhere in the list, it overrides the other choices and
            // the range becomes every index from 0 to COUNT_OF_MODE minus 1. Otherwise each name
            // maps to its index through ModeEnumerator. An empty list gives an empty range, so
            // every total stays zero.
            if (!mo.Contains(Key.ModeOptions.Last()))
            {
                modeRange = mo.Select(ModeExtension.ModeEnumerator).ToList();
            }
            else
            { // Equal All
                modeRange = Enumerable.Range(0, Key.COUNT_OF_MODE).ToList();
            }

            var timeRange = new List<int>();
            // Same rule as for modes, using the time-of-day names and COUNT_OF_TIME_PERIOD.
            if (!ti.Contains(Key.TimeOfDayOptions.Last()))
            {
                timeRange = ti.Select(TimePeriodExtension.TimeOfDayEnumerator).ToList();
            }
            else
            { // Equal All
                timeRange = Enumerable.Range(0, Key.COUNT_OF_TIME_PERIOD).ToList();
            }
            var fromRange = new List<int>();
            // The from and to filters share ActivityEnumerator and COUNT_OF_ACTIVITY_TYPES, so
            // both index the same activity set.
            if (!fa.Contains(Key.FromActivities.Last()))
            {
                fromRange = fa.Select(ActivityType.ActivityEnumerator).ToList();
            }
            else
            { // Equal All
                fromRange = Enumerable.Range(0, Key.COUNT_OF_ACTIVITY_TYPES).ToList();
            }
            var toRange = new List<int>();
            if (!ta.Contains(Key.ToActivities.Last()))
            {
                toRange = ta.Select(ActivityType.ActivityEnumerator).ToList();
            }
            else
            { // Equal All
                toRange = Enumerable.Range(0, Key.COUNT_OF_ACTIVITY_TYPES).ToList();
            }

            // Stored only so DrawLegend can print the active filters.
            this.SelectedMode = modeRange;
            this.SelectedTime = timeRange;
            this.SelectedFromAct = fromRange;
            this.SelectedToAct = toRange;

            #region Processing
            // Each block sums one cell per combination of the four ranges. For example, 2 modes, 1
            // period, 3 from and 3 to activities add 18 cells per block.
            double[] tripCount = new double[loc.Count()];
            List<PolylineCurve> zone = new List<PolylineCurve>();
            for (int i = 0; i < tripCount.Length; i++)
            {
                foreach (var mode in modeRange)
                {
                    foreach (var time in timeRange)
                    {
                        foreach (var fromAct in fromRange)
                        {
                            foreach (var toAct in toRange)
                            {
                                // Blocks missing from the matrix keep a total of 0 but still get
                                // an outline below.
                                if (m.Origin_ModeTime_FromTo.ContainsKey(loc[i]))
                                {
                                    tripCount[i] += m.Origin_ModeTime_FromTo[loc[i]][(mode, time, fromAct, toAct)];
                                }
                            }

                        }
                    }
                }
                // An outline is added for every block, so the indexes of zone, loc and tripCount
                // stay aligned.
                zone.Add(loc[i].Polygon.ToRhinoCurve(newEpsg, UtmTransform));
            }
            // Estimate max value when selected time of day.
            double estMax = -1;
            // For each period separately, this sums the same mode and activity filters per block
            // and keeps the largest block total. estMax is the 70th percentile of those peaks. For
            // example, peaks 10, 40, 20 and 30 give rank 3.1, so the result is 30 + 0.1 × 10 = 31.
            if (IsMaxValueEstimated && timeRange.Count != Key.COUNT_OF_TIME_PERIOD)
            {
                var estimatedTripMatrix = new double[Key.COUNT_OF_TIME_PERIOD];
                foreach (var timeToAnalyze in Enumerable.Range(0, Key.COUNT_OF_TIME_PERIOD))
                {
                    var tripForMaxEstimate = new double[tripCount.Length];
                    foreach (var mode in modeRange)
                    {
                        foreach (var fromAct in fromRange)
                        {
                            foreach (var toAct in toRange)
                            {
                                for (int i = 0; i < tripCount.Length; i++)
                                {
                                    if (m.Origin_ModeTime_FromTo.ContainsKey(loc[i]))
                                    {
                                        tripForMaxEstimate[i] += m.Origin_ModeTime_FromTo[loc[i]][(mode, timeToAnalyze, fromAct, toAct)];
                                    }
                                }
                            }
                        }
                    }
                    var max = tripForMaxEstimate.Max();
                    estimatedTripMatrix[timeToAnalyze] = max;
                }
                estMax = Percentile(estimatedTripMatrix, 0.7);
            }

            // Only positive totals feed the median and the default maximum. When none are
            // positive, Percentile returns 1.
            var noneZero = tripCount.Where(t => t > 0).ToArray();
            var Q1 = Percentile(noneZero, 0.25);
            var Q2 = Percentile(noneZero, 0.5);
            var Q3 = Percentile(noneZero, 0.75);
            // This is the same array that Percentile has just sorted in place, so sortedValue is
            // ascending.
            this.sortedValue = noneZero;

            #region Number
            var Number = -1;

            // GetData returns true only when the input holds a value, so a supplied number always
            // replaces the computed maximum.
            if (DA.GetData(7, ref Number))
            {
                this.MaxValue = Number;
            }
            else
            {
                // For example, non-zero totals 5, 10, 20, 40 and 100 give rank 4.8 at the 95th
                // percentile, so MaxValue = 40 + 0.8 × 60 = 88.
                this.MaxValue = IsMaxValueEstimated && timeRange.Count != Key.COUNT_OF_TIME_PERIOD ? estMax : Percentile(sortedValue, 0.95);
            }
            #endregion Number

            #region Colour
            var colorNow = Color.FromArgb(234, 38, 0);
            var ghColor = default(Color);

            if (DA.GetData(8, ref ghColor))
            {
                colorNow = ghColor;
            }

            // Position 0 has alpha 255 and position 1.0 has alpha 0. The middle stop, with alpha
            // 150, sits at Q2, the median of the non-zero totals, used as computed.
            gradient = new GH_Gradient(
                new List<double> { 1.0, Q2, 0.0 },
                new List<Color>
                {
            Color.FromArgb(0,colorNow) , Color.FromArgb(150,colorNow),  Color.FromArgb(255,colorNow),
                });
            gradient.Linear = true;
            #endregion Colour

            // Meshes are built for every outline before any displacement, and each mesh is then
            // moved together with its curve.
            var meshList = zone.Select(t => new GH_Mesh(PrisarixGhHelpers.ToRhinoBlockMesh(t))).ToList();

            for (int i = 0; i < zone.Count; i++)
            {
                var curve = zone[i];
                var val = tripCount[i];
                // Curve and mesh shift by the same vector, so the label centroid taken from the
                // curve stays on its mesh.
                if (!displace.Length.Equals(0))
                {
                    curve.Transform(Transform.Translation(displace));
                    meshList[i].Transform(Transform.Translation(displace));
                }
                if (val > 0)
                {
                    // The position is 1 - val / MaxValue. With MaxValue 88, a total of 22 gives
                    // 0.75, toward the transparent end, and 88 gives 0, the opaque colour.
                    var col = gradient.ColourAt(1 - val / this.MaxValue);
                    RenderMesh.Add(new RenderData
                    {
                        Mesh = meshList[i],
                        displayMaterial = new DisplayMaterial(col, 1 - col.A / 255.0),
                        colorVersion = col,
                        materialVersion = new GH_Material(col),
                        TripText = Math.Round(val).ToString(),
                        TripTextPoint = AreaMassProperties.Compute(curve as Curve).Centroid
                    });
                    // Without a clip curve, only blocks with a positive total widen the bounds.
                    if (c == null)
                    {
                        clippingBox.Union(curve.GetBoundingBox(true));
                    }
                }
            }
            #endregion Processing
            // Output meshes include zero-total blocks, while the preview list holds only the
            // positive ones.
            DA.SetDataList(0, meshList);
            DA.SetDataList(1, tripCount);
        }
        public override void ClearData()
        {
            base.ClearData();
            // Nulling the list makes DrawViewportMeshes draw nothing until the next solve refills
            // it.
            RenderMesh = null;
        }

        #region Properties
        protected override System.Drawing.Bitmap Icon => Properties.Resources.TripVol;
        public override Guid ComponentGuid => TripVolumeFromBlocksComponentinfo.ComponentInfo.Base.Guid;
        #endregion

        #region Helper
        /// <summary>
        /// Calculated the value of line weight relative to the max and min constraint.
        /// </summary>
        public double ValueToLineWeight(
            double maxLineweight,
            double minLineweight,
            double maxValue,
            double value)
        {
            // Scales linearly from minLineweight at 0 and clamps at the top only. With max 5, min
            // 1 and maxValue 100, a value of 50 gives 3, and 200 gives 9, clamped to 5.
            double lineweight = value / maxValue * (maxLineweight - minLineweight) + minLineweight;
            if (lineweight > maxLineweight) lineweight = maxLineweight;
            return lineweight;
        }
        public double Percentile(double[] sequence, double excelPercentile)
        {
            // Sorts the caller's array in place. It then takes rank n = (N-1)p + 1 and
            // interpolates linearly between neighbours, the inclusive method of Excel's
            // PERCENTILE. For example, 2, 4, 6, 8 at p = 0.5 gives n = 2.5, so the result is 4 +
            // 0.5 × 2 = 5.
            Array.Sort(sequence);
            int N = sequence.Length;
            // An empty sequence gives 1, as PrisarixGhHelpers.Percentile does.
            if (N == 0) return 1;
            double n = (N - 1) * excelPercentile + 1;
            // The exact end ranks return directly, so the interpolation never reads sequence[k]
            // past the end when n equals N.
            if (n == 1d) return sequence[0];
            else if (n == N) return sequence[N - 1];
            else
            {
                int k = (int)n;
                double d = n - k;
                return sequence[k - 1] + d * (sequence[k] - sequence[k - 1]);
            }
        }
        #endregion Helper

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
        }

        #region Draw
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            #region Color Gradient
            if (RenderMesh != null && RenderMesh.Count > 0)
            {
                // While the component is selected, every block uses the selected shade material
                // and the selected wire colour for labels, hiding the gradient.
                if (this.Attributes.Selected)
                {
                    foreach (var i in RenderMesh)
                    {
                        var previewArg = new GH_PreviewMeshArgs(args.Viewport, args.Display, args.ShadeMaterial_Selected, args.MeshingParameters);
                        i.Mesh.DrawViewportMeshes(previewArg);
                        if (IsShowNumber)
                        {
                            args.Display.Draw2dText(i.TripText, args.WireColour_Selected, i.TripTextPoint, true);
                        }
                    }
                }
                else
                {
                    foreach (var i in RenderMesh)
                    {
                        var previewArg = new GH_PreviewMeshArgs(args.Viewport, args.Display, i.displayMaterial, args.MeshingParameters);
                        i.Mesh.DrawViewportMeshes(previewArg);
                        if (IsShowNumber)
                        {
                            // Each channel of the block colour is darkened by 100 and floored at
                            // 0. For example, 234, 38, 0 becomes 134, 0, 0.
                            args.Display.Draw2dText(i.TripText, Color.FromArgb(Math.Max(i.colorVersion.R - 100, 0), Math.Max(i.colorVersion.G - 100, 0), Math.Max(i.colorVersion.B - 100, 0)), i.TripTextPoint, true);
                        }
                    }
                }
                this.DrawLegend(args, 5);
            }
            #endregion Color Gradient
        }
        private void DrawLegend(IGH_PreviewArgs gh, int segment)
        {
            // DeltaY = 1 / (segment - 1) needs at least two swatches.
            if (segment < 2)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Segment should be more than 2 (rays)");
                return;
            }
            // Len is one fiftieth of the box height and sets swatch size, text height and spacing.
            // A box 1000 units tall gives 20-unit swatches and 10-unit padding.
            double minY = ClippingBox.Max.Y;
            double maxY = ClippingBox.Min.Y;
            double Len = (minY - maxY) / 50;

            int dir = 1;

            double TextPad = Len / 2;
            double startX = ClippingBox.Max.X + TextPad;
            double startY = ClippingBox.Min.Y;
            Point3d start = new Point3d(startX, startY, 0);
            double CurrentY = ClippingBox.Min.Y;
            // Swatch values start at 0.1 and step by DeltaY, capped at 1. Five segments give 0.1,
            // 0.35, 0.6, 0.85 and 1.0, and with MaxValue 88 the labels read 9, 31, 53, 75 and 88.
            double DeltaY = 1.0 / (segment - 1);
            double DeltaColor = 0.1;
            Color c = this.Attributes.Selected ? gh.WireColour_Selected : System.Drawing.Color.Black;

            for (int i = 0; i < segment; i++)
            {
                // The swatch colour uses 1 - DeltaColor, the same mapping as the blocks, so each
                // swatch matches a block whose total equals its label.
                var col = this.Attributes.Selected ? gh.WireColour_Selected : gradient.ColourAt(1 - DeltaColor);
                var rectList = new List<Point3d>
                {
                    new Point3d(start.X, CurrentY, 0),
                    new Point3d(start.X + Len* dir, CurrentY, 0),
                    new Point3d(start.X + Len* dir, CurrentY + Len, 0),
                    new Point3d(start.X, CurrentY + Len, 0),
                };

                gh.Display.DrawPolygon(rectList, col, filled: true);
                gh.Display.Draw3dText(((int)Math.Round(DeltaColor * MaxValue)).ToString(), c, new Plane(new Point3d(start.X + Len * dir + TextPad, CurrentY, 0), new Vector3d(0, 0, 1)), Len, "Arial");
                DeltaColor = Math.Min(1.0, DeltaColor + DeltaY);
                CurrentY = CurrentY + Len + TextPad;
            }
            // A filter covering every index prints as All, and any other selection lists its names
            // through Key's name functions. The mode row always lists the mode names.
            var TripTypeModeText = this.SelectedToAct.Count == Key.COUNT_OF_ACTIVITY_TYPES ? "All Activity" : string.Join(", ", this.SelectedToAct.Select(Key.to_dut));
            var TripTypeText = this.SelectedFromAct.Count == Key.COUNT_OF_ACTIVITY_TYPES ? "All Activity" : string.Join(", ", this.SelectedFromAct.Select(Key.from_dut));
            var TimeText = this.SelectedTime.Count == Key.COUNT_OF_TIME_PERIOD ? "All Time" : string.Join(", ", this.SelectedTime.Select(Key.time_dut));
            var proptitle = new List<string>
            {
                "To: ","From: ", "Time: ","Mode: "
            };
            var propText = new List<string>
            {
                TripTypeModeText,TripTypeText, TimeText, string.Join(", ", this.SelectedMode.Select(Key.mode_dut))
            };

            // The filter rows stack upward above the swatches, each one Len plus padding higher,
            // with titles at the left edge and values offset eight Len to the right.
            CurrentY = CurrentY + TextPad * 0.3;
            for (int i = 0; i < proptitle.Count; i++)
            {
                gh.Display.Draw3dText(proptitle[i], c, new Plane(new Point3d(start.X, CurrentY, 0), new Vector3d(0, 0, 1)), Len, "Arial", true, false);
                gh.Display.Draw3dText(propText[i], c, new Plane(new Point3d(start.X + Len * (dir + 8), CurrentY, 0), new Vector3d(0, 0, 1)), Len, "Arial", false, false);
                DeltaColor = Math.Min(1.0, DeltaColor + DeltaY);
                CurrentY = CurrentY + Len + TextPad;
            }

            CurrentY = CurrentY + TextPad * 0.3;

            var vectorScaleName = "Trip Legend";

            var vectorScaleTextPosition = new Point3d(start.X, CurrentY, 0);
            // The title is drawn above the filter rows at one and a half times the text height.
            gh.Display.Draw3dText(vectorScaleName, c, new Plane(vectorScaleTextPosition, new Vector3d(0, 0, 1)), Len * 1.5, "Arial", true, false);
        }

        private double getMaxValue(double p)
        {
            // Takes the element nearest rank p × (N-1) in the sorted values, clamped to the last
            // index. For example, N = 5 and p = 0.95 round 3.8 to index 4.
            int index = Math.Min((int)Math.Round(p * (sortedValue.Length - 1)), sortedValue.Length - 1);
            return sortedValue[index];
        }
        #endregion

    }

    public class TripVolumeFromBlocksComponentinfo
    {
        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this GUID, which
        /// ComponentGuid returns.
        /// </summary>
        public static ComponentInfo ComponentInfo = new ComponentInfo(Guid.Parse("7ced051b-6db2-4cbf-9fba-028b0a51f67f"), "Trip Map", "Build OD trip volume from new mode blocks.", "Build OD trip volume from new mode blocks. \n");

        public static ParameterInfo blocks = new ParameterInfo("Block", "blocks", "Block file");
        public static ParameterInfo clip = new ParameterInfo("Clip Curve", "Clip Curve", "Curve to clip trips");
        public static ParameterInfo proj = new ParameterInfo("Coordinate System", "Coordinate System", "Specifies the projected coordinate system of a study area, listed using an EPSG number. For example, the code for UTM 51N is 32651. Use service such as https://epsg.io/ to get the projected coordinate system for your study site lat-lon.");

        public static ParameterInfo Max = new ParameterInfo("Set Max", "Set Max", "Default is 95th Percentile non-zero trips.");
        public static ParameterInfo colorNow = new ParameterInfo("Set Color", "Set Color", "Default is RedOrange color.");
        public static ParameterInfo ShowNumber = new ParameterInfo("Show Numbers", "Show Numbers", "Show numbers of trips.", defaultValue: false);
        public static ParameterInfo displace = new ParameterInfo("Displace Trips", "Displace Trips", "Displace all trips by a vector. Useful when working with other elements on the same trip screen.");

        public static ParameterInfo trip = new ParameterInfo("Trip", "Trip", "Trip from OD matrix merges with Block file.");
        public static ParameterInfo Done = new ParameterInfo("Done", "Done", "Aggregrated trip per location");

        public static class BlockWarning
        {
            /// <summary>
            /// Raised by SolveInstance when the OD matrix input is null.
            /// </summary>
            public static string BlockIsNull = "Blocks is null.";
        }
    }
}
