/*
 * Builds a viewport preview that compares two sets of curves or meshes, each item carrying a
 * number. Items of the second set are matched to the first by identical midpoint (curves) or area
 * centroid (meshes). Each match is drawn with the first set's geometry, coloured and thickened by
 * value 2 minus value 1. SolveInstance fills m_data, the clipping box, the gradient and the scale,
 * and resets them only on the first iteration, so later iterations add to them. DrawViewportWires
 * and DrawViewportMeshes read m_data and call DisplayLegend, which uses the gradient, the scale
 * and ClippingBox. ClearData drops m_data, so nothing is drawn until the next solve.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Has no outputs; its only result is the preview drawn in the Rhino viewport.
    /// </summary>
    public class CompareComponent : GH_BeautifulComponent
    {
        /// <summary>
        /// Preview items collected across all iterations of one solve. It is null after ClearData,
        /// which both draw methods treat as nothing to show.
        /// </summary>
        List<PathExtensions.PreviewGeometry> m_data;
        /// <summary>
        /// Region used to place the legend: the union of every Clip curve's box, or of the drawn
        /// geometry when no Clip curve is given. It starts Empty on the first iteration.
        /// </summary>
        BoundingBox clipping;

        /// <summary>
        /// Diverging colour scale from -m_maximumValue to +m_maximumValue. It is rebuilt by each
        /// iteration that finds matches and is also sampled by DisplayLegend.
        /// </summary>
        private GH_Gradient m_gradient;
        /// <summary>
        /// Holds all difference values from the last iteration that reached this step, in ascending
        /// order because Percentile sorts the same array in place. Used to derive the default
        /// scale.
        /// </summary>
        private double[] m_quartiles;
        /// <summary>
        /// Symmetric scale shared by colour, line width and legend: the Max Weight input, or the
        /// largest absolute difference when that input is absent.
        /// </summary>
        private double m_maximumValue;
        /// <summary>
        /// Read from the Labels input and shared by both draw methods.
        /// </summary>
        private bool m_drawLabels;

        public CompareComponent() : base(
            "Comparative value graph",
            "Compare graph",
            "Display and compare the values of two graphs. The width of the line/edge represents the value of the two geometries. The color also displays the direction of the comparison.",
            PrisarixDefalut.Category,
            PrisarixDefalut.SubCateogryUtilities) 
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Inputs 0 to 3 pair geometry with values by position: value i of Values 1 belongs to
            // geometry i of Geometry 1, so each values list must be at least as long as its
            // geometry list.
            pManager.AddGeometryParameter("Geometry 1", "Line 1", "", GH_ParamAccess.list);
            pManager.AddNumberParameter("Values 1", "Values 1", "", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Geometry 2", "Line 2", "", GH_ParamAccess.list);
            pManager.AddNumberParameter("Values 2", "Values 2", "", GH_ParamAccess.list);
            // Input 4 overrides the automatic scale. Input 5 contributes only its curve's bounding
            // box. Input 6 defaults to false.
            pManager.AddNumberParameter("Maximum Wight", "Max Weight", "", GH_ParamAccess.item);
            pManager.AddCurveParameter("Clipping Box", "Clip", "Optional box to specify the bounding of the graphs outside of which nothing is drawn.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Draw Labels", "Labels", "Draws the difference value at midpoints of each line/edge.", GH_ParamAccess.item, false);

            // Only Max Weight and Clip may be left empty; the other inputs are required.
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager){}

        /// <summary>
        /// Read by DisplayLegend to put the legend just right of the box; it is virtual so a
        /// subclass can supply another box.
        /// </summary>
        public virtual BoundingBox ClippingBox => clipping;

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // SolveInstance runs once per list or branch match. Only the first run resets the
            // collected preview and box, so later runs add to them.
            if (DA.Iteration == 0)
            {
                m_data = new List<PathExtensions.PreviewGeometry>();
                clipping = BoundingBox.Empty;
            }

            var gs1 = new List<IGH_GeometricGoo>();
            var values1 = new List<double>();
            var gs2 = new List<IGH_GeometricGoo>();
            var values2 = new List<double>();
            var newValues = new List<double>();
            double diffValue = 0;
            var clipBox = default(Curve);

            // Input 4 is read later, and only to decide the scale.
            DA.GetDataList(0, gs1);
            DA.GetDataList(1, values1);
            DA.GetDataList(2, gs2);
            DA.GetDataList(3, values2);
            DA.GetData(5, ref clipBox);
            DA.GetData(6, ref m_drawLabels);
            // A Clip curve widens the box on every iteration, so several clip curves combine into
            // one box.
            if (clipBox != null) { clipping.Union(clipBox.GetBoundingBox(true)); }

            newValues =  new List<double>();

            // The first item of Geometry 1 decides the branch. Curves and meshes each follow their
            // own path, and any other geometry type adds nothing.
            if (gs1[0] is GH_Curve)
            {
                var curves = gs1.Select(x => x as GH_Curve).Select(x => x.Value).ToList();
                // The value is stored under "capacity" so it travels with its curve through
                // cleaning, which returns curve and metadata as pairs.
                var metadats1 = gs1.Select((t, i) => new Metadata { ["capacity"] = values1[i] }).ToList();
                // Cleaning uses the active Rhino document's absolute tolerance.
                var cleaned1 = IntersectStreetCurvesComponent.CleanStreetCurves(curves, metadats1, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance).ToList();
                (curves, metadats1) = (cleaned1.Select(x => x.curve).ToList(), cleaned1.Select(x => x.meta).ToList());

                // Geometry 2 gets the same cleaning, so both sets are treated alike before
                // matching.
                var crvs = gs2.Select(x => x as GH_Curve).Select(x => x.Value).ToList();
                var metadats2 = gs2.Select((t, i) => new Metadata { ["capacity"] = values2[i] }).ToList();
                var cleaned2 = IntersectStreetCurvesComponent.CleanStreetCurves(crvs, metadats2, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance).ToList();
                (crvs, metadats2) = (cleaned2.Select(x => x.curve).ToList(), cleaned2.Select(x => x.meta).ToList());

                // Keyed by the shared midpoint, tmpList holds for each match the curve from
                // Geometry 1 and value 2 minus value 1; for example, values 40 then 65 give +25.
                var tmpList = new Dictionary<Point3d, (Curve, double)>();
                // Matching needs exact Point3d equality, so curves match only when their midpoints
                // are identical, not merely within tolerance. If two curves of set 1 share a
                // midpoint, the later index wins.
                var dictionary = new Dictionary<Point3d, int>();
                for (int i = 0; i < curves.Count; i++)
                {
                    // median point will be the key
                    dictionary[curves[i].PointAtNormalizedLength(0.5)] = i;
                }

                for (int i = 0; i < crvs.Count; i++)
                {
                    // median point will be the key
                    var curve =  crvs[i].PointAtNormalizedLength(0.5);

                    // Curves of set 2 with no identical midpoint in set 1 are dropped. A repeated
                    // midpoint in set 2 overwrites the earlier difference.
                    if(dictionary.ContainsKey(curve)){

                      tmpList[curve] = (curves[dictionary[curve]], Convert.ToDouble(metadats2[i]["capacity"]) - Convert.ToDouble(metadats1[dictionary[curve]]["capacity"])); 
                    
                    }

                }

                // newValues and newGs come from the same Values sequence, so index i of one lines
                // up with index i of the other.
                newValues = tmpList.Values.Select(x => x.Item2).ToList();
                var newGs = tmpList.Values.Select(x => x.Item1).ToList();

                var tmpArray = newValues.Where(x => x is double).ToArray();
                // When nothing matched, the iteration ends without adding preview items or
                // changing the gradient or scale.
                if (tmpArray.Length == 0) { return; }
                //set quartiles
                var quantile1 = Percentile(tmpArray, .25);
                var quantile2 = Percentile(tmpArray, .50);
                var quantile3 = Percentile(tmpArray, .75);

                m_quartiles = tmpArray;

                // GetData returns true only when Max Weight was supplied.
                if (DA.GetData(4, ref diffValue))
                {
                    m_maximumValue = diffValue;
                }
                else
                {
                    // Without a Max Weight input, the largest absolute difference becomes the scale.
                    double maxValue = m_quartiles.Select(x => Math.Abs(x)).Max();
                    m_maximumValue = maxValue;
                }


                // gradient
                m_gradient = new GH_Gradient(
                    new List<double> { m_maximumValue * -1, (m_maximumValue * -0.5), 0, m_maximumValue * 0.5, m_maximumValue},
                    new List<Color> { Color.FromArgb(7, 52, 102), Color.FromArgb(82, 157, 199), Color.FromArgb(255, 240, 245), Color.FromArgb(245, 172, 139), Color.FromArgb(230, 60, 52) }
                );
                // Colours interpolate straight between the five stops. With a scale of 100, a
                // difference of -75 falls midway between the two blue stops, and 0 takes the pale
                // centre colour.
                m_gradient.Linear = true;


                // Line weights span MINWIDTH to MAXWIDTH; ValueToLineWeight maps each difference
                // into this range.
                const double MAXWIDTH = 10;
                const double MINWIDTH = 0;


                // add each line to the preview
                for (int i = 0; i < newGs.Count; i++)
                {
                    var geometry = newGs[i] as Curve;
                    double value = newValues[i];
                    // Only an exact zero difference is skipped, so an unchanged item gets no
                    // preview item, no label and no share of the box.
                    if (Math.Abs(value) <= 0)
                    {
                        continue;
                    }

                    // colour of the line according to its value
                    var colour = m_gradient.ColourAt(value);

                    // add the finished line to the list
                    m_data.Add(new PathExtensions.PreviewGeometry
                    {
                        Geometry = new GH_Curve(geometry),
                        DisplayMaterial = new Rhino.Display.DisplayMaterial(colour),
                        DrawColour = colour,
                        LineWeight = ValueToLineWeight(MAXWIDTH, MINWIDTH, m_maximumValue, value),
                        GH_Material = new GH_Material(colour),
                        Label = Math.Round(value).ToString(),
                        Position = geometry.PointAtNormalizedLength(0.5)
                    });

                    // With no Clip curve, the legend area grows to cover every drawn curve.
                    if (clipBox is null)
                    {
                        clipping.Union(geometry.GetBoundingBox(true));
                    }
                }

            }
            // Meshes are matched without cleaning, keyed by area centroid instead of midpoint.
            if(gs1[0] is GH_Mesh)
            {
                var meshes1 = gs1.Select(x => x as GH_Mesh).Select(x => x.Value).ToList();
                var metadata1 = gs1.Select((t, i) => new Metadata { ["capacity"] = values1[i] }).ToList();

                var meshes2 = gs2.Select(x => x as GH_Mesh).Select(x => x.Value).ToList();
                var metadata2 = gs2.Select((t, i) => new Metadata { ["capacity"] = values2[i] }).ToList();

                var tmpList = new Dictionary<Point3d, (Mesh, double)>();
                // Centroid keys also need exact equality. A later mesh of set 1 with the same
                // centroid replaces the earlier index.
                var dictionary = new Dictionary<Point3d, int>();
                for (int i = 0; i < meshes1.Count; i++)
                {
                    // centroid will be the key
                    dictionary[AreaMassProperties.Compute(meshes1[i]).Centroid] = i;
                }

                for (int i = 0; i < meshes2.Count; i++)
                {
                    // centroid will be the key
                    var mesh =  AreaMassProperties.Compute(meshes2[i]).Centroid;

                    if(dictionary.ContainsKey(mesh)){

                      // As in the curve branch, the preview uses the mesh from Geometry 1 and
                      // stores value 2 minus value 1.
                      tmpList[mesh] = (meshes1[dictionary[mesh]], Convert.ToDouble(metadata2[i]["capacity"]) - Convert.ToDouble(metadata1[dictionary[mesh]]["capacity"])); 
                    
                    }

                }

                newValues = tmpList.Values.Select(x => x.Item2).ToList();
                var newGs = tmpList.Values.Select(x => x.Item1).ToList();

                var tmpArray = newValues.Where(x => x is double).ToArray();
                // When no mesh matched, the iteration adds nothing.
                if (tmpArray.Length == 0) { return; }
                //set quartiles
                var quantile1 = Percentile(tmpArray, .25);
                var quantile2 = Percentile(tmpArray, .50);
                var quantile3 = Percentile(tmpArray, .75);

                m_quartiles = tmpArray;

                if (DA.GetData(4, ref diffValue))
                {
                    m_maximumValue = diffValue;
                }
                else
                {
                    // Same default as the curve branch: the largest absolute difference.
                    double maxValue = m_quartiles.Select(x => Math.Abs(x)).Max();
                    m_maximumValue = maxValue;
                }


                // gradient
                m_gradient = new GH_Gradient(
                    new List<double> { m_maximumValue * -1, (m_maximumValue * -0.5), 0, m_maximumValue * 0.5, m_maximumValue},
                    new List<Color> { Color.FromArgb(7, 52, 102), Color.FromArgb(82, 157, 199), Color.FromArgb(255, 240, 245), Color.FromArgb(245, 172, 139), Color.FromArgb(230, 60, 52) }
                );
                m_gradient.Linear = true;

                const double MAXWIDTH = 10;
                const double MINWIDTH = 0;


                // add each mesh to the preview
                for (int i = 0; i < newGs.Count; i++)
                {
                    var geometry = newGs[i] as Mesh;
                    double value = newValues[i];
                    // An exact zero difference draws nothing.
                    if (Math.Abs(value) <= 0)
                    {
                        continue;
                    }

                    // colour of the mesh according to its value
                    var colour = m_gradient.ColourAt(value);



                    // add the finished mesh to the list
                    m_data.Add(new PathExtensions.PreviewGeometry
                    {
                        Geometry = new GH_Mesh(geometry),
                        DisplayMaterial = new Rhino.Display.DisplayMaterial(colour),
                        DrawColour = colour,
                        LineWeight = ValueToLineWeight(MAXWIDTH, MINWIDTH, m_maximumValue, value),
                        GH_Material = new GH_Material(colour),
                        Label = Math.Round(value).ToString(),
                        Position = AreaMassProperties.Compute(geometry).Centroid
                    });

                    // With no Clip curve, the legend area grows to cover every drawn mesh.
                    if (clipBox is null)
                    {
                        clipping.Union(geometry.GetBoundingBox(true));
                    }
                }
            }
        }

        /// <summary>
        /// Dropping m_data makes both draw methods return at once until SolveInstance refills it.
        /// </summary>
        public override void ClearData()
        {
            base.ClearData();
            m_data = null;
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.circular_flow_arrows;

        public override Guid ComponentGuid => new Guid("8A06B229-53BC-4DD3-AC11-1EB2789D4258");

        /// <summary>
        /// Width grows with the absolute difference, so the sign shows only in colour. With widths
        /// 10 and 0 and a maxValue of 100, ±50 gives (50+100)/200·10 = 7.5, 100 gives 10, and 150
        /// gives 12.5, capped at 10. Any nonzero value lands above the midpoint of 5.
        /// </summary>
        public double ValueToLineWeight(double maxLineweight, double minLineweight, double maxValue, double value)
        {
            value = Math.Abs(value);

            // normalise the width to the range of line weights
            var normalWidth = (value + maxValue) / (2 * maxValue) * (maxLineweight - minLineweight) + minLineweight;

            // don't go over maxLineweight
            if (normalWidth > maxLineweight)
            {
                normalWidth = maxLineweight;
            }

            // The draw code truncates this to an int, so 7.5 draws as 7.
            return normalWidth;
        }

        /// <summary>
        /// Method ported from Excel documentation
        /// Link: https://support.office.com/en-gb/article/percentile-function-91b43a53-543c-4708-93de-d626debdddca#ID0EAABAAA=2.-,Quartile.EXC,-This%20function%20returns
        /// </summary>
        public double Percentile(double[] sequence, double excelPercentile)
        {
            // Sorting happens in place, so the caller's array (m_quartiles here) is left in
            // ascending order.
            Array.Sort(sequence);
            int N = sequence.Length;
            // n is a 1-based fractional rank. For [1,2,3,4] at 0.25, n = 3·0.25+1 = 1.75, so k = 1
            // and d = 0.75, and the result is 1 + 0.75·(2−1) = 1.75.
            double n = (N - 1) * excelPercentile + 1;
            // Ranks 1 and N are the array's ends and need no interpolation; when n equals N,
            // sequence[k] would also step past the end.
            if (n == 1d)
            {
                return sequence[0];
            }

            if (n == N)
            {
                return sequence[N - 1];
            }

            // The integer part picks the lower neighbour, and the fraction d weights the step
            // toward the next one.
            int k = (int)n;
            double d = n - k;
            return sequence[k - 1] + d * (sequence[k] - sequence[k - 1]);
        }




        /// <summary>
        /// Wire pass. When the component is selected, everything is drawn in the selection colour;
        /// otherwise each item uses its own gradient colour.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (m_data is null || m_data.Count == 0) { return; }

            if (Attributes.Selected)
            {
                // draw the outlines in selected colour
                foreach (var dataItem in m_data)
                {
                    // Line thickness is the item's LineWeight truncated to an int.
                    var previewWireArgs = new GH_PreviewWireArgs(
                        args.Viewport,
                        args.Display,
                        args.WireColour_Selected,
                        (int)dataItem.LineWeight
                    );

                    dataItem.Geometry.DrawViewportWires(previewWireArgs);

                    // draw labels
                    if (m_drawLabels)
                    {
                        args.Display.Draw2dText( dataItem.Label, args.WireColour_Selected, dataItem.Position, true);
                    }
                }

                // draw legend
                DisplayLegend(args, 5);
                // Returning here skips the per-colour drawing below, so the selected state is
                // drawn once.
                return;
            }





            // otherwise draw each part in its own wire colour
            foreach (var dataItem in m_data)
            {
                var previewMeshArgs = new GH_PreviewWireArgs(
                    args.Viewport,
                    args.Display,
                    dataItem.DrawColour,
                    (int)dataItem.LineWeight
                );

                dataItem.Geometry.DrawViewportWires(previewMeshArgs);

                // draw labels
                if (m_drawLabels)
                {

                    // The label colour is the item colour darkened by 100 on each channel, clamped
                    // at 0; for example, (245,172,139) becomes (145,72,39).
                    args.Display.Draw2dText( dataItem.Label,System.Drawing.Color.FromArgb(System.Math.Max(dataItem.DrawColour.R - 100 ,0),System.Math.Max(dataItem.DrawColour.G - 100,0),System.Math.Max(dataItem.DrawColour.B - 100,0)), dataItem.Position, true);

                }
            }

            // draw legend
            DisplayLegend(args, 5);
        }

        /// <summary>
        /// Shaded pass that draws items as meshes; the legend is drawn here too.
        /// </summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (m_data is null || m_data.Count == 0) { return; }

            if (Attributes.Selected)
            {
                // draw the outlines in selected colour
                foreach (var dataItem in m_data)
                {
                    // The selected state uses the selection material instead of each item's own
                    // material.
                    var previewMeshArgs = new GH_PreviewMeshArgs(
                        args.Viewport,
                        args.Display,
                        args.ShadeMaterial_Selected,
                        args.MeshingParameters
                    );

                    dataItem.Geometry.DrawViewportMeshes(previewMeshArgs);

                    // draw labels
                    if (m_drawLabels)
                    {
                        args.Display.Draw2dText( dataItem.Label, args.WireColour_Selected, dataItem.Position, true);
                    }
                }

                // draw legend
                DisplayLegend(args, 5);
                return;
            }

            // otherwise draw each part in its own wire colour
            foreach (var dataItem in m_data)
            {

                // Each item uses the material built from its gradient colour.
                var previewMeshArgs = new GH_PreviewMeshArgs(
                    args.Viewport,
                    args.Display,
                    dataItem.DisplayMaterial,
                    args.MeshingParameters
                );

                dataItem.Geometry.DrawViewportMeshes(previewMeshArgs);

                // draw labels
                if (m_drawLabels)
                {
                    args.Display.Draw2dText( dataItem.Label,System.Drawing.Color.FromArgb(System.Math.Max(dataItem.DrawColour.R - 100 ,0),System.Math.Max(dataItem.DrawColour.G - 100,0),System.Math.Max(dataItem.DrawColour.B - 100,0)), dataItem.Position, true);
                }

            }

            // draw legend
            DisplayLegend(args, 5);
        }


        /// <summary>
        /// Draws a vertical scale of numRungs bars right of ClippingBox, running from
        /// -m_maximumValue at the bottom to +m_maximumValue at the top, with a title above. Both
        /// draw methods pass 5.
        /// </summary>
        private void DisplayLegend(IGH_PreviewArgs e, int numRungs)
        {
            // check number of rungs
            if (numRungs < 2)
            {
                // With fewer than two rungs, the value spacing 1/(numRungs−1) could not be formed.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "The number of rungs of the legend should higher than 2");
                return;
            }

            // All sizes follow the height of ClippingBox. rungWidth is one fiftieth of it, so a
            // box 500 units tall gives 10: text 10 high and bars 70 wide.
            double rungWidth, rungHeight, textHeight;
            // define dimensions

            // height of each rung
            rungWidth = (ClippingBox.Max.Y - ClippingBox.Min.Y) / 50;

            // width of legend rectangle
            const int rungLength = 7;

            // space for text at the end of the legend
            var textSpace = rungWidth / 2;

            // distance between left of legend rectangle and left of text
            var textLeft = ClippingBox.Max.X + textSpace;

            // start point of legend
            var legendOrigin = new Point3d(textLeft, ClippingBox.Min.Y, 0);

            // y value of the current rung
            var left = ClippingBox.Min.Y;

            // height of each small legend rung
            rungHeight = 1.0 / (numRungs - 1);

            // start point of each small legend rung
            var numRung = 0.0;

            // define legend rectangles and their labels
            var legendColour =
                Attributes.Selected ? e.WireColour_Selected : System.Drawing.Color.Black;
            // loop creating the legend
            for (int i = 0; i < numRungs; i++)
            {
                // colour of the small rung
                System.Drawing.Color rungColour =
                    Attributes.Selected ? e.WireColour_Selected : m_gradient.ColourAt(numRung * 2  * m_maximumValue - m_maximumValue);
                // create the rectangle of each rung
                var legendRung = new List<Point3d>
                {
                    new Point3d(legendOrigin.X, left, 0),
                    new Point3d(legendOrigin.X + (rungWidth * rungLength), left, 0),
                    new Point3d(legendOrigin.X + (rungWidth * rungLength), left + (rungWidth * Math.Max(Math.Abs(1 - 2 * numRung), rungWidth * 0.01 )), 0),
                    new Point3d(legendOrigin.X, left + (rungWidth * Math.Max(Math.Abs(1 - 2 * numRung), rungWidth * 0.01 )), 0)
                };
                // draw the rectangle in screen
                e.Display.DrawPolygon(legendRung, rungColour, true);

                // show the value of the rung
                e.Display.Draw3dText(((int)Math.Round(numRung * (2*  m_maximumValue) -  m_maximumValue)).ToString(),
                    legendColour,
                    new Rhino.Geometry.Plane(new Point3d(legendOrigin.X + (rungWidth * rungLength) + textSpace, left, 0),
                        new Vector3d(0, 0, 1)),
                    rungWidth,
                    "Lucida Console");
                // numRung steps by 1/(numRungs−1). With 5 rungs that gives 0, 0.25, 0.5, 0.75 and
                // 1, labelled −max, −max/2, 0, max/2 and max, and Math.Min stops rounding from
                // passing 1. Bar height is rungWidth·|1−2·numRung|, so the end bars are full and
                // the middle one is almost flat.
                numRung = Math.Min(1, numRung + rungHeight);//update value

                // Each rung starts 1.5 rungWidth above the previous one: the bar's space plus
                // textSpace.
                left += rungWidth + textSpace;//update position

            }

            //calculate text dim
            left += 0.3 * rungWidth; //position y of text
            // After the loop, left sits above the last rung, and the title goes 0.3 rungWidth
            // higher.
            textHeight = left; //text height
            var valueMsg = "Difference value:";
            // The title text is 1.5 times rungWidth high.
            e.Display.Draw3dText(valueMsg,//text to be shown
                legendColour, //text colour
                new Rhino.Geometry.Plane(new Point3d(legendOrigin.X, textHeight, 0), new Vector3d(0, 0, 1)), //plane
                rungWidth * 1.5, //height
                "Lucida Console", true, false); //font and other
        }


    }
}
