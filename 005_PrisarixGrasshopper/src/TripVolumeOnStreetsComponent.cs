/*
 * Sums trip populations onto street ways. It outputs the street curves, the volume for each way
 * and the coordinate reference, and previews the busy ways as coloured lines with a legend.
 * SolveInstance reads the trips, the street network, the origin, four filter option lists and
 * optional map settings. It keeps trips that pass the mode, time-of-day, origin-activity and
 * destination-activity filters and adds each kept trip's Population to every edge on its route. It
 * then builds one preview record for each way with a nonzero volume. DrawViewportWires draws those
 * records and the legend, which uses the settings and filter indices left in fields by the latest
 * SolveInstance. ClearData sets the preview list to null, so nothing is drawn until the next
 * solve.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using Color = System.Drawing.Color;
using Material = Rhino.Display.DisplayMaterial;
using System.Linq;

namespace Prisarix.Grasshopper
{
    public class TripVolumeOnStreetsComponent : GH_BeautifulComponent
    {
        /// <summary>
        /// Preview records, one per way with a nonzero volume. The list is recreated only on
        /// iteration 0, so records from later iterations are appended. It is null after ClearData.
        /// </summary>
        List<PathExtensions.cm> previewMeshes;

        /// <summary>
        /// Grows to enclose every previewed curve, but only when no legend bound is set. The
        /// legend's default size and position are taken from it.
        /// </summary>
        BoundingBox clippingBox;

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public virtual BoundingBox ClippingBox => clippingBox;

        protected override System.Drawing.Bitmap Icon => Resources.PrisarixLine_TripVolumeOnStreets;

        public override Guid ComponentGuid =>
            new Guid(Prisarix.Grasshopper.Shared.GuidRespository.TripVolumeOnStreet);

        /// <summary>
        /// Replaced with fresh defaults on every solve, then overwritten by input 7 when that input
        /// is supplied. The properties below always read whichever instance is current.
        /// </summary>
        MapVisualizationSettings settings = new MapVisualizationSettings();

        GH_Gradient Gradient => settings.Gradient;

        bool LabelValues => settings.LabelValues;

        double MaxValue => settings.MaxValue;

        bool HasLegendBound => settings.LegendBound != null;

        /// <summary>
        /// Dereferences LegendBound, so read it only after HasLegendBound is true.
        /// </summary>
        BoundingBox LegendBound => settings.LegendBound.GetBoundingBox(true);

        int LegendCount => settings.LegendCount;

        string LegendTitle  => settings.LegendTitle;

        double TitleFontScale => settings.TitleFontScale;
        
        Interval LineWidthRange => settings.LineWidthRange;

        /// <summary>
        /// These four filter index lists are kept as fields so the legend can print the active
        /// filters. They hold the values from the most recent iteration.
        /// </summary>
        List<int> modeIndices = new List<int>();
        List<int> timeIndices = new List<int>();
        List<int> fromActivityIndices = new List<int>();
        List<int> toActivityIndices = new List<int>();

        public TripVolumeOnStreetsComponent() : base(
            Localization.TripVolumeOnStreetsComponentName,
            Localization.TripVolumeOnStreetsComponentName,
            Localization.TripVolumeOnStreetsComponentName,
            PrisarixDefalut.Category,
            PrisarixDefalut.SubCategoryMobility)
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new TripParam(), "Trip", "Trip", "Trip", GH_ParamAccess.list);
            pManager.AddParameter(new StreetNetworkParam());
            pManager.AddParameter(new CoordinateReferenceParam());
            // Only the first COUNT_OF_MODE - 1 mode options are offered. This matches the check in
            // SolveInstance that rejects any parsed mode index at or above COUNT_OF_MODE - 1.
            pManager.AddParameter(new ModeParam(this, null, Key.ModeOptions.First(), true, Key.ModeOptions.Take(Key.COUNT_OF_MODE - 1).ToList(), false));
            pManager.AddParameter(new TimeOfDayParam(this, Key.TimeOfDayOptions.Last(), true));
            pManager.AddParameter(new FromActivityParam(this, Prisarix.Core.Data.Key.FromActivities.Last()));
            pManager.AddParameter(new ToActivityParam(this, Key.ToActivities.Last()));
            pManager.AddParameter(new MapSettingsParam());
            // Index 7 is the MapSettingsParam. When it is missing, settings keeps the defaults
            // created at the start of SolveInstance.
            pManager[7].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter(Localization.LineParam, Localization.gh_volume_on_street, Localization.LineParam, GH_ParamAccess.list);
            pManager.AddNumberParameter(Localization.TripVolumeOnStreetsComponentName, Localization.TripVolumeOnStreetsComponentName, Localization.TripVolumeOnStreetsComponentName, GH_ParamAccess.list);
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Preview state is reset only on the first iteration, so records accumulate across
            // iterations. The settings and filter lists below are reset on every iteration
            // instead.
            if (DA.Iteration == 0)
            {
                previewMeshes = new List<PathExtensions.cm>();
                clippingBox = BoundingBox.Empty;
            }

            settings = new MapVisualizationSettings();
            settings.LegendTitle = Localization.TripVolumeOnStreetsComponentName;
            modeIndices = new List<int>();
            timeIndices = new List<int>();
            fromActivityIndices = new List<int>();
            toActivityIndices = new List<int>();
            double MaxInMeters;
            int index;
            Curve currentLine;
            PolylineCurve currentCurve;
            double currentValue;
            List<Trip> trips = new List<Trip>();
            List<string> selectedModeOptions = new List<string>();
            List<string> selectedTimeOfDayOptions = new List<string>();
            List<string> selectedActivityOptions = new List<string>();
            List<string> selectedAfterActivityOptions = new List<string>();

            DA.GetDataList(3, selectedModeOptions);
            DA.GetDataList(4, selectedTimeOfDayOptions);
            DA.GetDataList(5, selectedActivityOptions);
            DA.GetDataList(6, selectedAfterActivityOptions);

            DA.GetDataList(0, trips);
            var n = new StreetNetwork();
            DA.GetData(1, ref n);

            WorldOrigin origin = new WorldOrigin();
            DA.GetData(2, ref origin);
            // The EPSG name and UTM transform from the origin are used to project the network ways
            // into Rhino coordinates.
            var (epsgAuthorityCodeName, utmTransfrom, invUtm) = origin.GetUtmVector();

            DA.GetData(7, ref settings);

            // The origin is passed through before the early returns, so downstream components get
            // it even when there is nothing to compute.
            DA.SetData(2, origin);

            // With no trips, outputs 0 and 1 stay unset and any previews from earlier iterations
            // are kept.
            if (trips.Count == 0)
            {
                Warning(Localization.errMsg_TripVolumeOnStreetsComponent_NoErntityToPreview);
                return;
            }

            var nonZeroModeIndices = Key.ParseModeIndices(selectedModeOptions);
            // Any parsed mode index at or above COUNT_OF_MODE - 1 aborts the solve after a
            // warning, and nothing is accumulated.
            if (nonZeroModeIndices.Where(x => x >= Key.COUNT_OF_MODE - 1).Count() > 0)
            {
                Warning(Localization.wrnMsg_InvalidMode);
                return;
            }
            var nonZeroTimeOfDayIndices = Key.ParseTimeOfDayIndices(selectedTimeOfDayOptions);
            var nonZeroFromActivityIndices = Key.ParseFromActivityIndices(selectedActivityOptions);
            var nonZeroToActivityIndices = Key.ParseToActivityIndices(selectedAfterActivityOptions);

            modeIndices = nonZeroModeIndices;
            timeIndices = nonZeroTimeOfDayIndices;
            fromActivityIndices = nonZeroFromActivityIndices;
            toActivityIndices = nonZeroToActivityIndices;

            // The volume array below is indexed directly by route edge id. Each edge id therefore
            // has to be a valid position in rhinoStreets, and an id at or beyond the count throws.
            var (rhinoStreets, metas) = n.RouterDb.ExtractWaysToRhinoCurves(epsgAuthorityCodeName, utmTransfrom, extraMetadatas: n.ExtractedMeta);

            double[] wayVolumes = new double[rhinoStreets.Count()];
            for (int c = 0; c < trips.Count; c++)
            {
                var trip = trips[c];
                if (trip.RouteEdgeIds != null)
                {
                    // Time of day is stored 1-based on the trip, while the parsed indices are
                    // 0-based. For example, a trip with TimeOfDay1Based 3 matches time index 2.
                    // Activities are converted from their stored form into indices before the
                    // check.
                    if (nonZeroModeIndices.Contains(trip.ModeIndex)
                        && nonZeroTimeOfDayIndices.Contains(trip.TimeOfDay1Based - 1)
                        && nonZeroFromActivityIndices.Contains(Key.ParseActiviyTypeIndex(trip.OriginActivity))
                        && nonZeroToActivityIndices.Contains(Key.ParseActiviyTypeIndex(trip.DestinationActivity)))
                    {
                        foreach (uint edgeId in trip.RouteEdgeIds)
                        {
                            // An edge listed twice in one route receives that trip's population
                            // twice.
                            wayVolumes[edgeId] += trip.Population;
                        }
                    }
                }
            }

            DA.SetDataList(0, rhinoStreets);
            DA.SetDataList(1, wayVolumes);

            #region Update Visulization Settings
            // Zero-volume ways are excluded, so the automatic maximum is taken only from ways that
            // were actually used.
            var np = wayVolumes.Where(x => x != 0).ToArray();
            var q1 = np.Percentile(0.25);
            var q2 = np.Percentile(0.5);
            var q3 = np.Percentile(0.75);

            // int.MaxValue marks a maximum that was not set. For volumes {0, 4, 10}, MaxValue
            // becomes 10 and the way with 4 is coloured at gradient position 0.4. When every
            // volume is zero, MaxValue stays at int.MaxValue.
            if (settings.MaxValue == int.MaxValue
                && np.Count() != 0) 
            {
                MaxInMeters = np.Max();
                settings.MaxValue = MaxInMeters;
            }

            var lineIntervalRange = LineWidthRange;
            double sliderMin = lineIntervalRange.Max;
            double sliderMax = lineIntervalRange.Min;

            #endregion
            #region generate Render Meshs
            for (index = 0; index < rhinoStreets.Count; index++)
            {
                currentCurve = rhinoStreets[index];
                // Null or invalid curves are skipped and produce no preview record.
                if (currentCurve != null && currentCurve.IsValid)
                {
                    currentValue = wayVolumes[index];
                    if (currentValue != 0)
                    {
                        // The gradient position is the volume divided by MaxValue, whether
                        // MaxValue came from the data or from the user's settings.
                        var color = Gradient.ColourAt(currentValue / MaxValue);

                        // With a legend bound, the legend has its own frame, so the clipping box
                        // is left unchanged.
                        if (HasLegendBound is false)
                            clippingBox.Union(currentCurve.GetBoundingBox(true));

                        currentLine = currentCurve;
                        previewMeshes.Add(new PathExtensions.cm()
                        {   
                            polylineCurve = new GH_Curve(currentLine),
                            previewMaterial = new Material(color),
                            dColor = color,
                            lineStrength = PrisarixGhHelpers.ValueToLineWeight(sliderMin, sliderMax, MaxValue, currentValue, 0),
                            wireMaterial = new GH_Material(color),
                            normalUnitizedVolumeText = Math.Round(currentValue).ToString(),
                            midpoint = currentLine.PointAtNormalizedLength(0.5)
                        });
                    }
                    else
                    {
                        continue;
                    }
                }
            }
            #endregion
        }

        public override void ClearData()
        {
            base.ClearData();
            // A null list makes DrawViewportWires return at once, so stale geometry is not drawn
            // after the data is cleared.
            previewMeshes = null;
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (previewMeshes is null)
                return;

            if (previewMeshes.Count == 0)
            {
                return;
            }
            // When the component is selected, every wire and label uses the selection colour.
            // Otherwise each wire uses its gradient colour, and its label uses that colour
            // darkened by 100 per channel and clamped at 0, so (200, 80, 30) becomes (100, 0, 0).
            if (Attributes.Selected)
            {
                
                foreach (PathExtensions.cm tempMesh in previewMeshes)
                {
                    GH_PreviewWireArgs previewArgs = new GH_PreviewWireArgs(args.Viewport, args.Display, args.WireColour_Selected, (int)tempMesh.lineStrength);
                    tempMesh.polylineCurve.DrawViewportWires(previewArgs);
                    //text
                    if (LabelValues)
                        args.Display.Draw2dText(
                            tempMesh.normalUnitizedVolumeText,
                            args.WireColour_Selected,
                            tempMesh.midpoint,
                            true);
                }
            }
            else
            {
                foreach (PathExtensions.cm tempMesh in previewMeshes)
                {
                    GH_PreviewWireArgs previewArgs = new GH_PreviewWireArgs(args.Viewport, args.Display, tempMesh.dColor, (int)tempMesh.lineStrength);
                    tempMesh.polylineCurve.DrawViewportWires(previewArgs);
                    //text
                    if (LabelValues)
                        args.Display.Draw2dText(
                            tempMesh.normalUnitizedVolumeText,
                            Color.FromArgb(
                                Math.Max(tempMesh.dColor.R - 100, 0),
                                Math.Max(tempMesh.dColor.G - 100, 0),
                                Math.Max(tempMesh.dColor.B - 100, 0)),
                            tempMesh.midpoint,
                            true);
                }
            }

            // The legend is drawn only when at least one preview record exists, because of the
            // early returns above.
            DrawPrisarixColoredLegend(args, LegendCount);
        }

        void DrawPrisarixColoredLegend(IGH_PreviewArgs e, int steps = 4)
        {
            // The step size below divides by steps - 1, so fewer than two steps would give an
            // infinite or negative spacing.
            if (steps < 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Localization.wrnMsg_LegendCountsAtLeast2);
                return;
            }

            //Default
            double rectangleH = (ClippingBox.Max.Y - ClippingBox.Min.Y) / 50.0;
            // rectangleW multiplies rectangleH, so a swatch's world width is rectangleH *
            // rectangleW rather than rectangleW itself.
            double rectangleW = 7;
            double rectanglespacing = rectangleH / 2.0;
            // By default the legend starts at the bottom of the clipping box and sits just to its
            // right. Each rectangle is one fiftieth of the box height.
            double posX = ClippingBox.Max.X + rectanglespacing;
            double startingY = ClippingBox.Min.Y;

            //legend bound checking
            if (HasLegendBound)
            {
                // Fits steps rectangles plus steps - 1 half-height gaps into the bound: H * steps
                // + H/2 * (steps - 1) = H * (1.5 * steps - 0.5). A bound 110 high with 4 steps
                // gives H = 110 / 5.5 = 20.
                rectangleH = (LegendBound.Max.Y - LegendBound.Min.Y) / (steps * 1.5 - 0.5);
                // Chosen so that the swatch width rectangleH * rectangleW equals the bound's
                // width.
                rectangleW = (LegendBound.Max.X - LegendBound.Min.X) / rectangleH;
                rectanglespacing = rectangleH / 2.0;
                posX = LegendBound.Min.X;
                startingY = LegendBound.Min.Y;
            }
            //minus 1 because we start at first step
            double equal = 1.0 / (steps - 1);
            // The first swatch starts at 0.1 rather than 0. With 4 steps the positions are 0.1,
            // 0.433, 0.767 and 1.0, and each label shows round(t * MaxValue).
            double t = 0.1;
            var iterateY = startingY;

            var textColor = this.Attributes.Selected ? e.WireColour_Selected : Color.Black;
            for (int i = 0; i < steps; i++)
            {
                var currentColor = this.Attributes.Selected ? e.WireColour_Selected : Gradient.ColourAt(t);

                // The swatch height is rectangleH * t, so the swatches grow with their value and
                // form a small bar chart. Each row still advances by a full rectangleH plus the
                // spacing.
                e.Display.DrawPolygon(new List<Point3d>()
                {
                    new Point3d(posX, iterateY, 0),
                    new Point3d(posX + (rectangleH * rectangleW), iterateY, 0),
                    new Point3d(posX + (rectangleH * rectangleW), iterateY + (rectangleH * t), 0),
                    new Point3d(posX, iterateY + (rectangleH * t), 0)
                }, currentColor, true);

                // label
                e.Display.Draw3dText(
                    Math.Round(t * MaxValue).ToString(),
                    textColor, new Plane(new Point3d(posX + (rectangleH * rectangleW) + rectanglespacing, iterateY, 0), new Vector3d(0, 0, 1)), rectangleH, Localization.DefaultFont);

                t = Math.Min(1, t + equal);
                iterateY += rectangleH + rectanglespacing;
            }
            // Leaves a small gap between the swatches and the filter description rows.
            iterateY += 0.3 * rectangleH;

            // Mode always lists each selected mode. It has no "all" shortcut, unlike the other
            // filters.
            var modeText = string.Join(Localization.OrSpace, modeIndices.Select(x => Key.ModeOptions[x]));
            // The activity indices run from 0 ("other") and index ActivityTypes. When every type
            // is selected, the legend shows "all" instead of the list.
            var spaceText = fromActivityIndices.Count == Key.COUNT_OF_ACTIVITY_TYPES + 1 ?
                Localization.all : string.Join(Localization.OrSpace, fromActivityIndices.Select(x => Key.ActivityTypes[x]));
            // Uses the same rule as the origin activities, applied to the destination activity
            // filter.
            var afterSpaceText = toActivityIndices.Count == Key.COUNT_OF_ACTIVITY_TYPES + 1 ? 
                Localization.all : string.Join(Localization.OrSpace, toActivityIndices.Select(x => Key.ActivityTypes[x]));
            // Time of day shows "all" when the number of selected periods equals
            // COUNT_OF_TIME_PERIOD.
            var timeOfDayText = timeIndices.Count == Key.COUNT_OF_TIME_PERIOD ? Localization.all : string.Join(Localization.OrSpace, timeIndices.Select(x => Key.TimeOfDayOptions[x]));
            // Labels and values are paired by position with textValue. Y increases with each row,
            // so the first pair, the destination, is drawn lowest.
            var descriptions = new List<string>()
            {
                Localization.To,
                Localization.From,
                Localization.gh_time_of_day,
                Localization.gh_mode
            };
            var textValue = new List<string>()
            {
                afterSpaceText,
                spaceText,
                timeOfDayText,
                modeText
            };
            for (int i = 0; i < descriptions.Count; i++)
            {
                e.Display.Draw3dText(descriptions[i],
                textColor,
                new Plane(new Point3d(posX, iterateY, 0), new Vector3d(0, 0, 1)), rectangleH, Localization.DefaultFont, true, false);

                // The value column starts two rectangle heights past the swatch width. This leaves
                // room for the label drawn at posX.
                e.Display.Draw3dText(
                    textValue[i],
                    textColor,
                    new Plane(new Point3d(posX + (rectangleH * (rectangleW + 2)), iterateY, 0),
                    new Vector3d(0, 0, 1)), rectangleH, Localization.DefaultFont, false, false);

                t = Math.Min(1, t + equal);
                iterateY += rectangleH + rectanglespacing;
            }
            // legend title
            iterateY += 0.3 * rectangleH;
            // The title goes above every row and is scaled by TitleFontScale relative to the row
            // text height.
            var titleLenY = iterateY;
            var currentTitle = LegendTitle;
            e.Display.Draw3dText(currentTitle,
                textColor,
                new Plane(new Point3d(posX, titleLenY, 0), new Vector3d(0, 0, 1)), rectangleH * TitleFontScale, Localization.DefaultFont, true, false);
      
        }
    }
}
