/*
 * Sums synthetic trip volumes onto public transit routes and draws them in the Rhino viewport as a
 * map whose line colour and width follow the volume, with a legend. SolveInstance reads trips, a
 * transit network and filter inputs, and adds each matching transit trip's population to every
 * route edge it uses. It then drops walking links and outputs the curves with a parallel list of
 * volumes. It also stores one display record per loaded route in a list that persists between
 * calls and is reset only on the first iteration. DrawViewportWires replays those records and then
 * calls createColorLayer, which places the legend beside the accumulated route bounds or inside a
 * given legend bound.
 */
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prisarix.Core;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper {
    /// <summary>
    ///     TripVolumeOnTransitComponent component.
    /// </summary>
    public class TripVolumeOnTransitComponent : GH_BeautifulComponent {
        /// <summary>
        /// Replaced at the start of every SolveInstance, so drawing always uses the settings from
        /// the latest solve.
        /// </summary>
        private MapVisualizationSettings _map = new MapVisualizationSettings();
        /// <summary>
        /// Display records built by SolveInstance and read by DrawViewportWires; null after
        /// ClearData, which the draw method checks for.
        /// </summary>
        private List<PathExtensions.cm> synthesizedAssignment;
        /// <summary>
        /// Union of the drawn routes' bounds, grown only when no legend bound is given;
        /// createColorLayer uses it to place the default legend.
        /// </summary>
        private BoundingBox boundingBox;

        // Filters
        private List<int> filteredModes = new List<int>() { 3 }; // only Transit mode
        /// <summary>
        /// Time, origin-activity and destination-activity index filters; rebuilt from the inputs on
        /// every solve and reused by the legend text.
        /// </summary>
        private List<int> filteredTimes = new List<int>();
        private List<int> filteredFromActivities = new List<int>();
        private List<int> filteredToActivities = new List<int>();

        /// <summary>
        ///     Initializes a new instance of the TripVolumeOnTransitComponent class.
        /// </summary>
        public TripVolumeOnTransitComponent()
          : base(Prisarix.Core.Data.Key.TripVolumeTransitCategory, Prisarix.Core.Data.Key.TripVolumeTransitCategory, Prisarix.Core.Data.Key.TripVolumeTransitCategory, PrisarixDefalut.Category, PrisarixDefalut.SubCategoryMobility) { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public virtual BoundingBox ClippingBox{
            get {
                return this.boundingBox;
            }
        }

        #region Map interface accessors
        /// <summary>
        /// Thin readers over the current map settings; legendBound dereferences LegendBound, so
        /// call it only after legendBoundExists returns true.
        /// </summary>
        private GH_Gradient gradient(){ return this._map.Gradient; }
        private bool labelValues() { return this._map.LabelValues; }
        private double maxValue() { return this._map.MaxValue; }
        private bool legendBoundExists() { return this._map.LegendBound is not null; }
        private BoundingBox legendBound() { return this._map.LegendBound.GetBoundingBox(accurate: true); }
        private int nColors() { return this._map.LegendCount; }
        private string legendTitle() { return this._map.LegendTitle; }
        private double legendTitleSize() { return this._map.TitleFontScale; }
        private Interval lineWidthRange() { return this._map.LineWidthRange; }
        #endregion Map interface accessors

        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            // Input order fixes the indices SolveInstance reads: 0 trips, 1 network, 2 coordinate
            // reference, 3 time of day, 4 origin activity, 5 destination activity, 6 map settings.
            pManager.AddParameter(new TripParam(), Prisarix.Core.Data.Key.TripParamName, Prisarix.Core.Data.Key.TripParamName, Prisarix.Core.Data.Key.TripParamDescription, GH_ParamAccess.list);
            pManager.AddParameter(new PublicTransitNetworkParam());
            pManager.AddParameter(new CoordinateReferenceParam());
            // The filter parameters are built with the last entry of their option lists.
            pManager.AddParameter(new TimeOfDayParam(this, Enumerable.Last(Prisarix.Core.Data.Key.TimeOfDayOptions), optional: true));
            pManager.AddParameter(new FromActivityParam(this, Enumerable.Last(Prisarix.Core.Data.Key.FromActivities)));
            pManager.AddParameter(new ToActivityParam(this, Enumerable.Last(Prisarix.Core.Data.Key.ToActivities)));
            pManager.AddParameter(new MapSettingsParam());
            // Index 6 is the map settings parameter; when it is left empty the defaults created in
            // SolveInstance stay in place.
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            // Outputs 0 and 1 are parallel lists: the curve at position i carries the volume at
            // position i.
            pManager.AddCurveParameter(Prisarix.Core.Data.Key.BeautifulCurveParamName, Prisarix.Core.Data.Key.BeautifulCurveParamNameAlias, Prisarix.Core.Data.Key.BeautifulCurveParamName, GH_ParamAccess.list);
            pManager.AddNumberParameter(Prisarix.Core.Data.Key.RouteDataParamName, Prisarix.Core.Data.Key.RouteDataParamName, Prisarix.Core.Data.Key.RouteDataParamName, GH_ParamAccess.list);
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void SolveInstance(IGH_DataAccess DA) {
            // Records and bounds are reset only on the first iteration, so later iterations of the
            // same solution append to them.
            if (DA.Iteration == 0) {
                this.synthesizedAssignment = new List<PathExtensions.cm>();
                this.boundingBox = BoundingBox.Empty;
            }

            List<string> filteredTimesAlias = new List<string>(), filteredFromActivitiesAlias = new List<string>(), filteredToActivitiesAlias = new List<string>();
            List<Trip> trips = new List<Trip>();
            TransitNetwork network = new Prisarix.Core.Data.TransitNetwork();
            // Defaults with the transit legend title are set before input 6 is read, so they
            // survive when that optional input supplies nothing.
            this._map = new MapVisualizationSettings{LegendTitle = Prisarix.Core.Data.Key.TripVolumeTransitLegendTitle};
            this.filteredTimes = new List<int>() ;
            this.filteredFromActivities = new List<int>();
            this.filteredToActivities = new List<int>();

            DA.GetDataList(3, filteredTimesAlias);
            DA.GetDataList(4, filteredFromActivitiesAlias);
            DA.GetDataList(5, filteredToActivitiesAlias);
            DA.GetDataList(0, trips);
            DA.GetData(1, ref network);
            // True when the network is null or reports itself empty.
            if (network?.IsEmpty != false) {
                this.Warning(Prisarix.Core.Data.Key.NoRouteFoundAlert);
                return;
            }

            Prisarix.Core.Process.WorldOrigin origin = new Prisarix.Core.Process.WorldOrigin();
            DA.GetData(2, ref origin);
            var tup = PrisarixGhHelpers.GetUtmVector(origin);
            var zone = tup.Item1;
            var vector = tup.Item2;
            DA.GetData(6, ref this._map);
            // The coordinate reference is passed through before the trip check, so it is output
            // even when no trips arrive.
            DA.SetData(2, origin);

            if (trips.Count == 0) {
                this.Warning(Prisarix.Core.Data.Key.NoTripsAlert);
                return;
            }

            this.filteredTimes = Prisarix.Core.Data.Key.ParseTimeOfDayIndices(filteredTimesAlias);
            this.filteredFromActivities = Prisarix.Core.Data.Key.ParseFromActivityIndices(filteredFromActivitiesAlias);
            this.filteredToActivities = Prisarix.Core.Data.Key.ParseToActivityIndices(filteredToActivitiesAlias);

            // The routes and their metadata come back as parallel lists; later filtering removes
            // entries from both by the same index.
            var tupRoutes = PrisarixGhHelpers.ExtractRoutesToRhinoCurves(network.RouterDb, zone, vector, network.RouteMetaDict);
            List<PolylineCurve> rhinoRoutes = tupRoutes.Item1;
            List<Metadata> rhinoRouteMetas = tupRoutes.Item2;
            var tupStop = PrisarixGhHelpers.ExtractRhinoStopPoints(network, zone, vector);
            List<Point3d> rhinoPoints = tupStop.Item1;
            List<Point3d> rhinoPoints2 = new List<Point3d>();
            for (int k = 0; k < rhinoPoints.Count; k++) {
                rhinoPoints2.Add(rhinoPoints[k]);
            }

            // One volume slot per extracted route, indexed the same way as rhinoRoutes.
            double[] synthesizedLinksTransit = new double[rhinoRoutes.Count()];
            foreach (Trip item in trips) {
                // A trip counts only if it has a route, its mode is in filteredModes, and its time
                // and both activities pass the filters. The time is stored 1-based and shifted to
                // 0-based to match the parsed indices.
                if (item.RouteEdgeIds != null && this.filteredModes.Contains(item.ModeIndex) && this.filteredTimes.Contains(item.TimeOfDay1Based - 1) && this.filteredFromActivities.Contains(Prisarix.Core.Data.Key.ParseActiviyTypeIndex(item.OriginActivity)) && this.filteredToActivities.Contains(Prisarix.Core.Data.Key.ParseActiviyTypeIndex(item.DestinationActivity))) {
                    foreach (uint routeEdge in item.RouteEdgeIds) {
                        // Edge ids are used directly as indices into the route array, so each must
                        // be below the route count. Example: a trip with population 12 over edges
                        // 4 and 9 adds 12 to both slots.
                        synthesizedLinksTransit[routeEdge] += item.Population;
                    }
                }
            }

            List<double> list = synthesizedLinksTransit.ToList();
            // Walking over the routes from the end keeps the remaining indices valid while entries
            // are removed from both lists together.
            for (int index = rhinoRoutes.Count - 1; index >= 0; index--) {
                if (rhinoRouteMetas[index][Prisarix.Core.Data.Key.PRISARIX_TRANSIT_TYPE].ToString() == Prisarix.Core.Data.Key.WalkOption) {
                    rhinoRoutes.RemoveAt(index);
                    list.RemoveAt(index);
                }
            }

            DA.SetDataList(0, rhinoRoutes);
            DA.SetDataList(1, list);
            var synthesizedLinksTransit2 = list.ToArray();
            PolylineCurve[] routes = rhinoRoutes.ToArray();
            // Only nonzero volumes are kept here, so the legend maximum below reflects loaded
            // routes only.
            double[] doubles = synthesizedLinksTransit2.Where(x => x != default).ToArray();
            var percentile25 = PrisarixGhHelpers.Percentile(doubles, 0.25);
            var median = PrisarixGhHelpers.Percentile(doubles, 0.5);
            var percentile75 = PrisarixGhHelpers.Percentile(doubles, 0.75);

            // use the largest volume as the legend maximum when none was set
            if (this._map.MaxValue == int.MaxValue && doubles.Count() != default) {
                // Reached only when MaxValue still holds the int.MaxValue value and at least one
                // volume is nonzero. For volumes {0, 40, 120}, max is 120, so a route carrying 40
                // sits at gradient position 0.333.
                double max = doubles.Max();
                this._map.MaxValue = max;
            }

            double comparisonObjective, comparisonDestiny;
            // The widest line width goes to the maximum value and the narrowest to the low end in
            // ValueToLineWeight.
            comparisonObjective = this.lineWidthRange().Max; comparisonDestiny = this.lineWidthRange().Min;

            // main logics to visualize links volumes:
            for (int i = 0; i < routes.Count(); i++) {
                PolylineCurve routeR = routes[i];
                if (routeR is null || !routeR.IsValid) continue;
                double colValues = synthesizedLinksTransit2[i];
                // Routes with no volume are skipped here but still appear in the outputs.
                if (colValues == default) continue;
                Color color = this.gradient().ColourAt(colValues / this.maxValue());

                if (!this.legendBoundExists()) {
                    // The legend bound, when given, fixes the legend position, so route bounds are
                    // collected only without it.
                    this.boundingBox.Union(routeR.GetBoundingBox(accurate: true));
                }

                var routeCurve = routeR;
                // Each record keeps the curve, its colour as material and plain colour, a width
                // scaled by volume against maxValue, the rounded volume as label text, and a label
                // anchor at half the curve length.
                synthesizedAssignment.Add(new PathExtensions.cm
                {
                    lineString = new GH_Curve(routeCurve),
                    materialRhino = new DisplayMaterial(color),
                    materialColor = color,
                    lineWith = PrisarixGhHelpers.ValueToLineWeight(comparisonObjective, comparisonDestiny, this.maxValue(), colValues, 0d),
                    material = new GH_Material(color),
                    onMapText = Math.Round(colValues).ToString(),
                    anchorPoint = routeCurve.PointAtNormalizedLength(0.5)
                });
            }
        }

        /// <summary>
        ///     Clears internal data component.
        /// </summary>
        public override void ClearData() {
            // Dropping the records stops DrawViewportWires from showing results from a previous
            // solution.
            base.ClearData();
            this.synthesizedAssignment = null;
        }

        /// <summary>
        ///     Displays synthesized transit assignment in Rhino
        /// </summary>
        /// <param name="args">
        ///     This provides methods for drawing and Rhino display instance
        /// </param>
        public override void DrawViewportWires(IGH_PreviewArgs args) {
            // highlight items when the component is selected
            if ((this.synthesizedAssignment == null) || this.synthesizedAssignment.Count == 0) {
                // With nothing to draw, the legend is skipped as well.
                return;
            } else if (this.Attributes.Selected) {
                this.synthesizedAssignment.ForEach(e => {
                    // The width is truncated to whole pixels, so 2.7 draws as 2.
                    var a = new GH_PreviewWireArgs(args.Viewport, args.Display, args.WireColour_Selected, (int)e.lineWith);
                    e.lineString.DrawViewportWires(a);
                    if (this.labelValues()) args.Display.Draw2dText(e.onMapText, args.WireColour_Selected, e.anchorPoint, true);
                });
            } else {
                this.synthesizedAssignment.ForEach(e => {
                    var a = new GH_PreviewWireArgs(args.Viewport, args.Display, e.materialColor, (int)e.lineWith);
                    e.lineString.DrawViewportWires(a);
                    // Labels are darkened by 100 per channel and clamped at 0, e.g. a (200, 80,
                    // 30) line gets a (100, 0, 0) label.
                    if (this.labelValues()) args.Display.Draw2dText(e.onMapText, Color.FromArgb(Math.Max(e.materialColor.R - 100, 0), Math.Max(e.materialColor.G - 100, 0), Math.Max(e.materialColor.B - 100, 0)), e.anchorPoint, true);
                });
            }

            // Fairly simplified tabular legend for values per color
             this.createColorLayer(args, this.nColors());
        }

        /// <summary>
        /// Draws the legend in world XY at z = 0: one row per colour stop, four filter description
        /// rows, then the title. Fewer than two colours only raises a warning, because the stop
        /// step divides by nColors - 1.
        /// </summary>
        private void createColorLayer(IGH_PreviewArgs e, int nColors) {
            if(nColors < 2){
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Prisarix.Core.Data.Key.MapLegendColorCountWarning);
                return;
            }
            double blockHeight;
            BoundingBox bound = this.ClippingBox;
            Point3d boundPoint = bound.Max;
            double boundHeight = boundPoint.Y;
            bound = this.ClippingBox;
            boundPoint = bound.Min;
            // Default sizing follows the route bounds: a box 500 units tall gives blocks 10 high,
            // spacing 5, and a block width of 7 × 10 = 70.
            blockHeight = (boundHeight - boundPoint.Y) / 50; // blockHeight of the color blocks
            double blockWidth = 7.0, spacing = blockHeight / 2, colorOrder = 0.1;

            // initial position
            bound = this.ClippingBox;
            boundPoint = bound.Max;
            // The default legend starts one spacing to the right of the routes, level with their
            // lowest point.
            double boundMaxX = boundPoint.X + spacing;
            bound = this.ClippingBox;
            boundPoint = bound.Min;
            Point3d LabelMinPoint = new Point3d(boundMaxX, boundPoint.Y, 0);
            bound = this.ClippingBox;
            boundPoint = bound.Min;
            double boundMinY = boundPoint.Y;
            if (this.legendBoundExists()) {
                bound = this.legendBound();
                boundPoint = bound.Max;
                double legendBoundMaxY = boundPoint.Y;
                bound = this.legendBound();
                boundPoint = bound.Min;
                // Fits the rows into the legend bound height: with 5 colours and a bound 11 units
                // tall, the divisor is 5.5 and blockHeight is 2.
                blockHeight = (legendBoundMaxY - boundPoint.Y) / ((double)(nColors - 1) * 1.5 - 0.5); // blockHeight of the color blocks
                var legendBoundMaxX = this.legendBound().Max.X;
                var legendBoundMinX = this.legendBound().Min.X;
                // blockWidth is a multiple of blockHeight, so blockHeight * blockWidth equals the
                // legend bound's width.
                blockWidth = (legendBoundMaxX - legendBoundMinX) / blockHeight;
                spacing = blockHeight / 2;
                bound = this.legendBound();
                boundPoint = bound.Min;
                double minX = boundPoint.X;
                bound = this.legendBound();
                boundPoint = bound.Min;
                LabelMinPoint = new Point3d(minX, boundPoint.Y, 0);
                bound = this.legendBound();
                boundPoint = bound.Min;
                boundMinY = boundPoint.Y;
            }

            // With 5 colours the step is 0.25, so the stops run 0.1, 0.35, 0.6, 0.85 and then cap
            // at 1.0.
            double elementValue = (double)1 / (nColors - 1); // for legend: step between consecutive color values
            double colorCode = 0.1; // for legend: value start

            Color textColor = this.Attributes.Selected ? e.WireColour_Selected : Color.Black;

            // color blocks - body of the legend
            for (int i = 0; i < nColors; i++) {
                // Selected components draw every block in the selection colour instead of the
                // gradient.
                var thisColor = this.Attributes.Selected ? e.WireColour_Selected : this.gradient().ColourAt(colorCode);
                e.Display.DrawPolygon(new List<Point3d> { // draw polygon representing output meshes/vectors colors
                    new Point3d(LabelMinPoint.X, boundMinY, 0),
                    new Point3d(LabelMinPoint.X + blockHeight * blockWidth, boundMinY, 0),
                    new Point3d(LabelMinPoint.X + blockHeight * blockWidth, boundMinY + blockHeight * colorCode, 0),
                    new Point3d(LabelMinPoint.X, boundMinY + blockHeight * colorCode, 0)
                    }, thisColor, true);
                // Each block is labelled with its stop times maxValue, e.g. 0.35 × 120 rounds to
                // 42. Block heights scale with the stop, while rows still advance by a full
                // blockHeight plus spacing.
                e.Display.Draw3dText(((int)Math.Round(colorCode * this.maxValue())).ToString(), textColor, new Plane(new Point3d(LabelMinPoint.X + blockHeight * blockWidth + spacing, boundMinY, 0), new Vector3d(0, 0, 1)), blockHeight, GH_FontStyle.Regular);
                colorCode = Math.Min(1, colorCode + elementValue);
                boundMinY += blockHeight + spacing;
            }

            // legend's discriptions: Label
            var discriptive_label_member_activity = this.filteredToActivities.Count == Prisarix.Core.Data.Key.COUNT_OF_ACTIVITY_TYPES ? Prisarix.Core.Data.Key.AllString : string.Join(Prisarix.Core.Data.Key.COMMA_SEPARATOR, this.filteredToActivities.Select(i => Prisarix.Core.Data.Key.ActivityTypes[i]));
            // A list holding all activity types shows the single "all" text instead of every name
            // joined.
            var discriptive_label_orgin_activity = this.filteredFromActivities.Count == Prisarix.Core.Data.Key.COUNT_OF_ACTIVITY_TYPES ? Prisarix.Core.Data.Key.AllString : string.Join(Prisarix.Core.Data.Key.COMMA_SEPARATOR, this.filteredFromActivities.Select(i => Prisarix.Core.Data.Key.ActivityTypes[i]));
            var discriptive_label_time = this.filteredTimes.Count == Prisarix.Core.Data.Key.COUNT_OF_TIME_PERIOD ? Prisarix.Core.Data.Key.TimeOfDayText : string.Join(Prisarix.Core.Data.Key.COMMA_SEPARATOR, this.filteredTimes.Select(i => Prisarix.Core.Data.Key.TimeOfDayOptions[i]));
            List<string> axisVal = new List<string> { Prisarix.Core.Data.Key.ToActivityText, Prisarix.Core.Data.Key.FromActivityText, Prisarix.Core.Data.Key.TimeOfDayText, Prisarix.Core.Data.Key.ModeText }; // descriptive labels axis value
            // Entries line up with axisVal: destination activity, origin activity, time of day,
            // then the fixed mode filter.
            List<string> axisLabel = new List<string> { discriptive_label_member_activity, discriptive_label_orgin_activity, discriptive_label_time, string.Join(Prisarix.Core.Data.Key.COMMA_SEPARATOR, this.filteredModes.Select(i => Prisarix.Core.Data.Key.ModeTypes[i])) };

            boundMinY += 0.3 * blockHeight; // spacer above the other labels
            for (int i = 0; i < axisVal.Count; i++) {
                e.Display.Draw3dText(axisVal[i], textColor, new Plane(new Point3d(LabelMinPoint.X, boundMinY, 0), new Vector3d(0, 0, 1)), blockHeight, GH_FontStyle.Regular, bold: true, italic: false);
                // Values start two block heights past the right edge of the colour blocks.
                e.Display.Draw3dText(axisLabel[i], textColor, new Plane(new Point3d(LabelMinPoint.X + blockHeight * (blockWidth + 2), boundMinY, 0), new Vector3d(0, 0, 1)), blockHeight, GH_FontStyle.Regular, bold: false, italic: false);
                colorCode = Math.Min(1, colorCode + elementValue);
                boundMinY += blockHeight + spacing;
            }

            // legend title
            boundMinY += 0.3 * blockHeight; // spacer above the other labels
            // The title sits above the description rows, scaled by the title font factor relative
            // to blockHeight.
            var legendTitleY = boundMinY;
            string G = this.legendTitle();
            e.Display.Draw3dText(G, textColor, new Plane(new Point3d(LabelMinPoint.X, legendTitleY, 0), new Vector3d(0, 0, 1)), blockHeight * this.legendTitleSize(),GH_FontStyle.Regular, bold: true, italic: false);
        }

        /// <summary>
        ///     Represents the icon as System.Drawing.Bitmap
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Prisarix.Core.Data.Key.TripVolumeTransitIcon;

        /// <summary>
        ///     Represents the component global unique identifier
        /// </summary>
        public override Guid ComponentGuid => new Guid(Prisarix.Core.Data.Key.TripVolumeTransitComponentID);
    }
}
