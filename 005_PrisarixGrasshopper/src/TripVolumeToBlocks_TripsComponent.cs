/*
 * Grasshopper component that sums the population of filtered trips onto block polygons and shows
 * the result as a coloured map with a legend. SolveInstance reads trips, blocks, a coordinate
 * reference and mode, time-of-day and activity filters, adds each passing trip's population to its
 * destination block (or origin block when the toggle is off), and outputs one mesh and one total
 * per block. It also stores coloured previews, the clipping box and the filter selections in
 * fields, which DrawViewportMeshes and DrawLegend read later when Rhino redraws. Those fields are
 * reset on the first iteration of a solve and the previews are dropped by ClearData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Prisarix.Core.Process;
using Prisarix.Core.Data;
using Rhino.Geometry;
namespace Prisarix.Grasshopper
{
    public class TripVolumeToBlocks_TripsComponent : GH_BeautifulComponent
    {
        /// <summary>
        /// Coloured preview items collected across all iterations of one solve; null after
        /// ClearData, so the draw method checks for null as well as empty.
        /// </summary>
        private List<ChartMesh> BlockMeshes;
        /// <summary>
        /// Union of the bounds of every drawn block mesh, grown only when no custom legend bound is
        /// given; DrawLegend positions and sizes the default legend from it.
        /// </summary>
        private BoundingBox _ClippingBox;

        /// <summary>
        /// Filter selections from the latest SolveInstance, kept so DrawLegend can print which
        /// modes, times and activities the map shows.
        /// </summary>
        private List<int> ModeIndices = new List<int>();
        private List<int> TimeOfDayIndices = new List<int>();
        private List<int> FromActivityIndices = new List<int>();
        private List<int> ToActivityIndices = new List<int>();

        public TripVolumeToBlocks_TripsComponent()
            : base("0B_Trips To Blocks", "0B_Trips To Blocks",
                "Color any objects by location-based attribute value", PrisarixDefalut.Category, PrisarixDefalut.SubCategoryMobility)
        {
        }
        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }
        public virtual BoundingBox ClippingBox { get { return _ClippingBox; } }
        /// <summary>
        /// Replaced at every SolveInstance; the legend accessors below read whatever settings the
        /// last solve left here.
        /// </summary>
        private MapVisualizationSettings Settings = new MapVisualizationSettings();

        #region legend settings

        /// <summary>
        /// Thin accessors over Settings; legendCount returns MaxValue, which is the divisor mapping
        /// a block total to a gradient position.
        /// </summary>
        private global::Grasshopper.GUI.Gradient.GH_Gradient legendGradient() { return this.Settings.Gradient; }
        private bool labelValues() { return this.Settings.LabelValues; }
        private double legendCount() { return this.Settings.MaxValue; }
        private bool hasCustomLegendBbox() { return this.Settings.LegendBound != null; }
        private BoundingBox customLegendBbox() { return this.Settings.LegendBound.GetBoundingBox(true); }
        private int legendSteps() { return this.Settings.LegendCount; }
        private string legendTitle() { return this.Settings.LegendTitle; }
        private double titleFontScale() { return this.Settings.TitleFontScale; }
        private Interval lineWidthRange() { return this.Settings.LineWidthRange; }
        #endregion

        /// <summary>
        /// Input order matters because SolveInstance reads by index: 0 trips, 1 blocks, 2 toggle, 3
        /// coordinate reference, 4 to 7 the filters, 8 map settings.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new TripParam(), "Trips", "Trips", "PrisarixTrips", GH_ParamAccess.list);
            pManager.AddParameter(new BlockParam(), "Blocks", "Blocks", "PrisarixBlocks", GH_ParamAccess.list);
            pManager.AddParameter(new GH_ToggleParam("Color By Destination Activity", "Color Destinations", "", this));
            pManager.AddParameter(new CoordinateReferenceParam());
            // Each filter defaults to the last option of its list; the two activity filters also
            // receive the transit activity index as an extra argument.
            pManager.AddParameter(new ModeParam(this, Key.ModeOptions.Last(), optional: true, modes: Key.ModeOptions));
            pManager.AddParameter(new TimeOfDayParam(this, Key.TimeOfDayOptions.Last()));
            pManager.AddParameter(new FromActivityParam(this, Key.FromActivities.Last(), new List<int> { Key.ParseActiviyTypeIndex(Key.ACTIVITY_TRANSIT) }));
            pManager.AddParameter(new ToActivityParam(this, Key.ToActivities.Last(), new List<int> { Key.ParseActiviyTypeIndex(Key.ACTIVITY_TRANSIT) }));
            pManager.AddParameter(new MapSettingsParam());
            // Index 8 is the map settings input; leaving it empty keeps the fresh default settings
            // created in SolveInstance.
            pManager[8].Optional = true;
        }
        

        /// <summary>
        /// Meshes and totals come out in the same order as the input blocks; the coordinate
        /// reference is passed through unchanged.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "Mesh", "Mesh", GH_ParamAccess.list);
            pManager.AddNumberParameter("Values", "Values", "Values", GH_ParamAccess.list);
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Grasshopper can call SolveInstance several times per solution; resetting only on
            // iteration 0 lets previews from later iterations accumulate.
            if (DA.Iteration == 0)
            {
                BlockMeshes = new List<ChartMesh>();
                _ClippingBox = BoundingBox.Empty;
            }


            Settings = new MapVisualizationSettings();

            bool colorDestinations = true;
            DA.GetData(2, ref colorDestinations);
            var choices = new string[] { "Origin", "Destination" };
            // Convert.ToInt32 maps false to 0 and true to 1, so the default true gives the title
            // "Destination (count)".
            Settings.LegendTitle = $"{choices[Convert.ToInt32(colorDestinations)]} (count)";

            ModeIndices = new List<int>();
            TimeOfDayIndices = new List<int>();
            FromActivityIndices = new List<int>();
            ToActivityIndices = new List<int>();

            List<Trip> trips = new List<Trip>();
            List<Location> locs = new List<Location>();
            List<string> modes = new List<string>();
            List<string> timeOfDays = new List<string>();
            List<string> fromActs = new List<string>();
            List<string> toActs = new List<string>();
            


            DA.GetDataList(0, trips);
            DA.GetDataList(1, locs);
            DA.GetDataList(4, modes);
            DA.GetDataList(5, timeOfDays);
            DA.GetDataList(6, fromActs);
            DA.GetDataList(7, toActs);

            // Overwrites the default settings only when input 8 has data.
            DA.GetData(8, ref Settings);

            WorldOrigin coordinateRef = new WorldOrigin();
            DA.GetData(3, ref coordinateRef);
            var utmTuple = PrisarixGhHelpers.GetUtmVector(coordinateRef);
            string utm = utmTuple.Item1;
            Transform utmVector = utmTuple.Item2;
            // The coordinate reference is output before the empty-trips check, so it still flows
            // downstream when no trips arrive.
            DA.SetData(2, coordinateRef);

            /* check null */
            if (trips.Count == 0)
            {
                // Empty trips stop the solve here, leaving the mesh and value outputs unset and no
                // previews added.
                this.Warning("Input tirps can't be empty");
                return;
            }

            /* gather all values from indices */
            var mIndices = Key.ParseModeIndices(modes);
            var toIndices = Key.ParseTimeOfDayIndices(timeOfDays);
            var fIndices = Key.ParseFromActivityIndices(fromActs);
            var tIndices = Key.ParseToActivityIndices(toActs);

            /* remove the actitivity transit from both lists */
            fIndices.Remove(Key.ParseActiviyTypeIndex(Key.ACTIVITY_TRANSIT));
            // With transit taken out of both activity filters, a trip whose origin or destination
            // is transit never passes the check below.
            tIndices.Remove(Key.ParseActiviyTypeIndex(Key.ACTIVITY_TRANSIT));

            ModeIndices = mIndices;
            TimeOfDayIndices = toIndices;
            FromActivityIndices = fIndices;
            ToActivityIndices = tIndices;
            // One total per block, indexed like locs; trip location indices must fall in
            // 0..locs.Count-1 or the increment throws.
            var spnt2tripPop = new double[locs.Count()];

            var blockCurves = new List<PolylineCurve>();
            //populate trips counts
            foreach (var t in trips)
            {
                bool modePassed = mIndices.Contains(t.ModeIndex);
                // Trip time is 1-based while the parsed indices are 0-based, hence the -1: a trip
                // in period 1 matches index 0.
                bool timePassed = toIndices.Contains(t.TimeOfDay1Based - 1);
                bool originPassed = fIndices.Contains(Key.ParseActiviyTypeIndex(t.OriginActivity));
                bool destinationPassed = tIndices.Contains(Key.ParseActiviyTypeIndex(t.DestinationActivity));

                // A trip counts only when it passes all four filters; its whole Population goes to
                // one block, so two passing trips of 3 and 5 ending at the same block give it 8.
                if (modePassed && timePassed && originPassed && destinationPassed)
                {
                    if (colorDestinations) spnt2tripPop[t.DestinationLocationIndex] += t.Population;
                    else spnt2tripPop[t.OriginLocationIndex] += t.Population;
                }
            }

            // Block outlines are projected with the UTM zone and transform taken from the
            // coordinate reference, one curve per block in input order.
            foreach (var l in locs)
                blockCurves.Add(PrisarixGhHelpers.ToRhinoCurve(l.Polygon, utm, utmVector));


            // Select keeps block order, so meshes[i] and the value at i describe the same block in
            // the loop below.
            List<Mesh> blockMeshes = blockCurves.Select(PrisarixGhHelpers.ToRhinoBlockMesh).ToList();
            DA.SetDataList(0, blockMeshes);

            DA.SetDataList(1, spnt2tripPop);

            var values = spnt2tripPop;
            double[] sortedVals = values.ToArray();

            var q1 = sortedVals.Percentile(0.25);
            var q2 = sortedVals.Percentile(0.50);
            var q3 = sortedVals.Percentile(0.75);

            List<Mesh> meshes = blockMeshes;
            // Int32.MaxValue is treated as an unset maximum and replaced by the largest block
            // total, so with a maximum of 200 a block of 50 maps to gradient position 0.25; with
            // no blocks the value stays as given.
            if (Settings.MaxValue == Int32.MaxValue && sortedVals.Count() != 0)
            {
                var max = sortedVals.Max();
                Settings.MaxValue = max;
            }


            Interval lineWidthBound = lineWidthRange();
            double lowbound = lineWidthBound.Max;
            lowbound = lineWidthBound.Min;


            // Builds previews only for valid meshes with non-zero totals; zero blocks are neither
            // drawn nor counted in the clipping box.
            for (int i = 0; i < meshes.Count; i++)
            {
                var m = meshes[i];
                if (m == null || !m.IsValid) continue;
                var val = sortedVals[i];
                if (val == 0) continue;
                var color = legendGradient().ColourAt(val / legendCount());

                if (Settings.LegendBound == null) _ClippingBox.Union(m.GetBoundingBox(true));

                // Transparency is 1 minus alpha/255, so a fully opaque gradient colour draws with
                // transparency 0; Text is the total rounded to a whole number and Center is the
                // area centroid where the label is drawn.
                BlockMeshes.Add(new ChartMesh
                {
                    Mesh = new GH_Mesh(m),
                    Material = new Rhino.Display.DisplayMaterial(color, 1 - color.A / 255.0),
                    Color = color,
                    GH_Mat = new GH_Material(color),
                    Text = Math.Round(val).ToString(),
                    Center = AreaMassProperties.Compute(m).Centroid
                });
            }
        }

        /// <summary>
        /// Dropping the previews here keeps stale blocks from drawing after the component's data is
        /// cleared.
        /// </summary>
        public override void ClearData()
        {
            base.ClearData();
            BlockMeshes = null;
        }

        /// <summary>
        /// A selected component draws every block in the selection material; otherwise each block
        /// uses its own gradient material, and the legend is drawn in both cases.
        /// </summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (BlockMeshes == null || BlockMeshes.Count == 0)
            {
                return;
            }
            if (Attributes.Selected)
            {
                foreach (var m in BlockMeshes)
                {
                    var previewArgs = new GH_PreviewMeshArgs(
                        args.Viewport,
                        args.Display,
                        args.ShadeMaterial_Selected,
                        args.MeshingParameters);
                    m.Mesh.DrawViewportMeshes(previewArgs);
                    if (labelValues())
                        args.Display.Draw2dText(m.Text, args.WireColour_Selected, m.Center, true);
                }
            }
            else
            {
                foreach (var m in BlockMeshes)
                {
                    var previewArgs = new GH_PreviewMeshArgs(
                        args.Viewport,
                        args.Display,
                        m.Material,
                        args.MeshingParameters);
                    m.Mesh.DrawViewportMeshes(previewArgs);
                    // Labels use the block colour darkened by 100 per channel and floored at 0, so
                    // (200, 80, 30) becomes (100, 0, 0).
                    if (labelValues())
                        args.Display.Draw2dText(m.Text, Color.FromArgb(
                         Math.Max(m.Color.R - 100, 0),
                         Math.Max(m.Color.G - 100, 0),
                         Math.Max(m.Color.B - 100, 0)), m.Center, true);
                }
            }
            DrawLegend(args, legendSteps());
        }

        /// <summary>
        /// Draws Steps stacked colour swatches with value labels, then four filter lines, then the
        /// title, building upward from the bottom of the legend area.
        /// </summary>
        private void DrawLegend(IGH_PreviewArgs e, int Steps)
        {
            // Steps must be at least 2 because the step size below divides by Steps - 1.
            if (Steps < 2)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Legend Steps should be 2 or more.");
                return;
            }

            // Default layout: swatch height is 1/50 of the clipping box height, and the legend
            // starts just right of the box at its bottom edge.
            double rectHeight = (_ClippingBox.Max.Y - _ClippingBox.Min.Y) / 50;
            double rectWidth = 3;
            double innerMargin = rectHeight / 2;
            double titleMargin = innerMargin * 2;
            double legendLeft = _ClippingBox.Max.X + innerMargin;
            Point3d pt = new Point3d(legendLeft, _ClippingBox.Min.Y, 0);
            double plainHeight = _ClippingBox.Min.Y;
            if (hasCustomLegendBbox())
            {
                var bbox = customLegendBbox();
                // With a custom bound the swatches fill its height: Steps swatches of height h
                // plus Steps - 1 gaps of h/2 give h(1.5·Steps - 0.5), so a 70-unit bound with 5
                // steps gives h = 10; rectWidth becomes a ratio so that rectHeight * rectWidth
                // equals the bound's width.
                rectHeight = (bbox.Max.Y - bbox.Min.Y) / (Steps * 1.5 - 0.5);
                rectWidth = (bbox.Max.X - bbox.Min.X) / rectHeight;
                innerMargin = rectHeight / 2;
                titleMargin = innerMargin * 2;
                legendLeft = bbox.Min.X;
                pt = new Point3d(legendLeft, bbox.Min.Y, 0);
                plainHeight = bbox.Min.Y;
            }


            // Gradient position starts at 0.1 and rises by 1/(Steps-1), clamped at 1: with 3 steps
            // the swatches sample 0.1, 0.6 and 1.0, each labelled with that fraction times
            // MaxValue, rounded.
            var step = 1.0 / (Steps - 1);
            var percentage = 0.1;
            Color textColor = Attributes.Selected ? e.WireColour_Selected : Color.Black;
            for (int i = 0; i < Steps; i++)
            {
                e.Display.DrawPolygon(new List<Point3d>
                    {
                        new Point3d(pt.X, plainHeight, 0),
                        new Point3d(pt.X + rectHeight * rectWidth, plainHeight, 0),
                        new Point3d(pt.X + rectHeight * rectWidth, plainHeight + rectHeight, 0),
                        new Point3d(pt.X, plainHeight + rectHeight, 0)
                    }, Attributes.Selected ? e.WireColour_Selected : legendGradient().ColourAt(percentage), true);
                e.Display.Draw3dText(((int)Math.Round(percentage * legendCount())).ToString(), textColor, new Plane(new Point3d(pt.X + rectHeight * rectWidth + innerMargin, plainHeight, 0), new Vector3d(0, 0, 1)), rectHeight, "Consolas");
                percentage = Math.Min(1, percentage + step);
                plainHeight = plainHeight + rectHeight + innerMargin;
            }

            // A filter that selects every option prints as "any", otherwise its option names are
            // joined with commas; modes are always listed by name.
            var endingMsg = ToActivityIndices.Count == Key.COUNT_OF_ACTIVITY_TYPES ? "any" : string.Join(", ", ToActivityIndices.Select(i => Key.ToActivities[i]));
            var originMsg = FromActivityIndices.Count == Key.COUNT_OF_ACTIVITY_TYPES ? "any" : string.Join(", ", FromActivityIndices.Select(i => Key.ToActivities[i]));
            var timeOfDayMsg = TimeOfDayIndices.Count == Key.COUNT_OF_TIME_PERIOD ? "any" : string.Join(", ", TimeOfDayIndices.Select(i => Key.TimeOfDayOptions[i]));

            List<string> labels = new List<string> { "Destination Activity", "Origin Activity", "Time Of Day", "Modes" };
            List<string> propertyList = new List<string> { endingMsg, originMsg, timeOfDayMsg, string.Join(", ", ModeIndices.Select(i => Key.ModeOptions[i])) };
            // Extra gaps of 0.3 swatch heights separate the filter lines from the swatches below
            // and the title above.
            plainHeight += 0.3 * rectHeight;

            for (int i = 0; i < labels.Count; i++)
            {
                e.Display.Draw3dText(labels[i], textColor, new Plane(new Point3d(pt.X, plainHeight, 0), new Vector3d(0, 0, 1)), rectHeight, "Consolas", true, false);
                e.Display.Draw3dText(propertyList[i], textColor, new Plane(new Point3d(pt.X + rectHeight * (rectWidth + 2), plainHeight, 0), new Vector3d(0, 0, 1)), rectHeight, "Consolas", false, false);
                percentage = Math.Min(1, percentage + step);
                plainHeight = plainHeight + rectHeight + innerMargin;
            }
            plainHeight += 0.3 * rectHeight;
            var legendMsg = legendTitle();
            // The title is drawn last, at the top, sized by TitleFontScale relative to the swatch
            // height.
            e.Display.Draw3dText(legendMsg, textColor, new Plane(new Point3d(pt.X, plainHeight, 0), new Vector3d(0, 0, 1)), rectHeight * titleFontScale(), "Consolas", true, false);
        }


        protected override Bitmap Icon => Properties.Resources.Trips_ICON_KDE;

        /// <summary>
        /// Grasshopper identifies this component in saved definitions by this GUID, so it must stay
        /// unchanged.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{E12A2559-36B1-4AE6-B28E-087368A9174F}");
    }
}
