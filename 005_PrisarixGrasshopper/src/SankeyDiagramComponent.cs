/*
 * Builds a two-column Sankey diagram from parallel lists of source category, target category and
 * value. SolveInstance sums the values per source, per target and per source-target pair. It
 * scales those sums into stacked node bars on the left and right edges of a w by h frame, and
 * draws each pair as a closed ribbon made of two Bezier edges joined to the bar sides. The ribbons
 * grouped by source and by target are kept in LeftC and RightC, together with ColorCollections and
 * leftFirst. DrawViewportMeshes reads them later to shade surfaces, so the preview shows the most
 * recent solve, and ClearData empties the ribbon lists.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using OsmSharp;
using OsmSharp.Complete;
using OsmSharp.Streams;
using OsmSharp.Streams.Filters;
using OsmSharp.Tags;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prisarix.Core.Data;
using Prisarix.Grasshopper;

namespace Prisarix.Grasshopper
{
    public class SankeyDiagramComponent : GH_Component
    {
        public SankeyDiagramComponent() : base(nameof(SankeyDiagramComponent), nameof(SankeyDiagramComponent), nameof(SankeyDiagramComponent), PrisarixDefalut.Category, PrisarixDefalut.SubCateogryUtilities) { }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The three list inputs are read as parallel rows: row k says that value k flows from
            // source k to target k, and rows with the same pair add up.
            pManager.AddTextParameter("SourceCategories", "SourceCategories", "SourceCategories", GH_ParamAccess.list);
            pManager.AddTextParameter("TargetCategories", "TargetCategories", "TargetCategories", GH_ParamAccess.list);
            pManager.AddNumberParameter("Value", "Value", "Value", GH_ParamAccess.list);
            // Width and Height give the frame in world units before the base point shift;
            // NodeThinckness is the horizontal width of each node bar, and NodeGap is both the
            // vertical space between bars and the distance from a bar to its label.
            pManager.AddNumberParameter("Width", "Width", "Width", GH_ParamAccess.item, 100);
            pManager.AddNumberParameter("Height", "Height", "Height", GH_ParamAccess.item, 100);
            pManager.AddNumberParameter("NodeThinckness", "NodeThinckness", "NodeThinckness", GH_ParamAccess.item, 4);
            pManager.AddNumberParameter("NodeGap", "NodeGap", "NodeGap", GH_ParamAccess.item, 2);
            pManager.AddNumberParameter("LetterSize", "LetterSize", "LetterSize", GH_ParamAccess.item, 3);
            // This boolean is read into leftFirst: true picks colors per source category and
            // groups the color output by source, false does the same by target.
            pManager.AddBooleanParameter("ItemSameColor", "ItemSameColor", "ItemSameColor", GH_ParamAccess.item, true);
            pManager.AddIntegerParameter("ColorSeed", "ColorSeed", "ColorSeed", GH_ParamAccess.item, 0);
            pManager.AddColourParameter("Colors", "Colors", "Colors", GH_ParamAccess.list);
            pManager.AddPointParameter("BasePoint", "BasePoint", "BasePoint", GH_ParamAccess.item);

            // Only Colors and BasePoint may be left empty; with no colors, random ones are made
            // from ColorSeed, and with no base point the diagram stays at the origin.
            pManager[10].Optional = true;
            pManager[11].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("SourceNodesRegions", "SourceNodesRegions", "SourceNodesRegions", GH_ParamAccess.list);
            pManager.AddCurveParameter("TargetNodesRegions", "TargetNodesRegions", "TargetNodesRegions", GH_ParamAccess.list);
            // Each ribbon curve appears in both connection trees: branch i of LeftConnections
            // holds the ribbons leaving source i, branch j of RightConnections holds the ribbons
            // entering target j, and both hold the same curve objects.
            pManager.AddCurveParameter("LeftConnections", "LeftConnections", "LeftConnections", GH_ParamAccess.tree);
            pManager.AddCurveParameter("RightConnections", "RightConnections", "RightConnections", GH_ParamAccess.tree);
            pManager.AddTextParameter("SourceCategories", "SourceCategories", "SourceCategories", GH_ParamAccess.list);
            pManager.AddTextParameter("TargetCategories", "TargetCategories", "TargetCategories", GH_ParamAccess.list);
            pManager.AddCurveParameter("NodesText", "NodesText", "NodesText", GH_ParamAccess.list);
            // Colors is a tree shaped like the connection tree of the side picked by
            // ItemSameColor, with one color per ribbon.
            pManager.AddColourParameter("Colors", "Colors", "Colors", GH_ParamAccess.tree);
        }

        /// <summary>
        /// These fields carry the last solve's results to DrawViewportMeshes, so they must be
        /// assigned before the solve ends.
        /// </summary>
        private List<Color> ColorCollections = new();
        private List<List<Curve>> LeftC = new();
        private List<List<Curve>> RightC = new();
        private bool leftFirst = true;

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Input
            var sourceCategories = new List<string>();
            var targetCategories = new List<string>();
            var values = new List<double>();
            var w = 100.0;
            var h = 100.0;
            var nodet = 4.0;
            var nodeGap = 2.0;
            var textsize = 3.0;
            var seed = 0;
            var inputColors = new List<Color>();
            var basePoint = new Point3d(0, 0, 0);


            DA.GetDataList(0, sourceCategories);
            DA.GetDataList(1, targetCategories);
            DA.GetDataList(2, values);
            DA.GetData(3, ref w);
            DA.GetData(4, ref h);
            DA.GetData(5, ref nodet);
            DA.GetData(6, ref nodeGap);
            DA.GetData(7, ref textsize);
            // leftFirst is a field rather than a local so the preview uses the same side choice as
            // the last solve.
            DA.GetData(8, ref leftFirst);
            DA.GetData(9, ref seed);
            DA.GetDataList(10, inputColors);
            DA.GetData(11, ref basePoint);


            //Colors
            LeftC = new();
            RightC = new();
            if (inputColors.Count == 0)
            {
                ColorCollections = new List<Color>();
                // Reseeding here means the same seed and the same count of distinct categories
                // give the same colors on every solve.
                ran = new Random(seed);
                if (leftFirst)
                {
                    // One color per distinct category, in Distinct order; index i later pairs each
                    // color with the i-th node of the chosen side.
                    ColorCollections = sourceCategories.Distinct().Select(ManageColor).ToList();
                }
                else
                {
                    ColorCollections = targetCategories.Distinct().Select(ManageClolor2).ToList();
                }
            }
            else
            {
                // Supplied colors are used as given, so their count must match the count of
                // distinct categories checked below.
                ColorCollections = inputColors;
            }
            //Sanity check
            if (sourceCategories.Count != targetCategories.Count || sourceCategories.Count != values.Count)
            {
                throw new ArgumentException("The Source Categories,Target Categories, and Values list must have the same length.");
            }

            // Colors are indexed per node of the chosen side, so too few colors would leave nodes
            // with no color to look up.
            if ((leftFirst && ColorCollections.Count != sourceCategories.Distinct().Count()) ||
                (!leftFirst && ColorCollections.Count != targetCategories.Distinct().Count()))
            {
                throw new ArgumentException("The Source Categories,Target Categories, and Values are not sufficent with the assigned colors");
            }

            //Initial Calculation
            var UniqueSourceCats = new Dictionary<string, double>();
            var UniqueTargetCats = new Dictionary<string, double>();
            var SourceTargetRel = new Dictionary<(string, string), double>();


            // One pass over the rows builds three totals: per source, per target and per (source,
            // target) pair; the first sighting of a key adds it and later sightings add to it. For
            // rows (A,X,5), (A,Y,3) and (A,X,2), the totals are A=10, X=7, Y=3 and (A,X)=7.
            for (var i = 0; i < sourceCategories.Count; i++)
            {
                var SourceCat = sourceCategories[i];
                var val = values[i];
                var s = sourceCategories[i];
                var t = targetCategories[i];
                if (!UniqueSourceCats.ContainsKey(s)) { UniqueSourceCats.Add(s, val); }
                else { UniqueSourceCats[s] += val; }
                if (!UniqueTargetCats.ContainsKey(t)) { UniqueTargetCats.Add(t, val); }
                else { UniqueTargetCats[t] += val; }
                if (!SourceTargetRel.ContainsKey((s, t))) { SourceTargetRel.Add((s, t), val); }
                else { SourceTargetRel[(s, t)] += val; }
            }
            // Node order on each side is the key order of these dictionaries, and every later
            // index i or j refers to this order.
            var SourceCats = UniqueSourceCats.Keys.ToList();
            var TargetCats = UniqueTargetCats.Keys.ToList();
            // Each value is added to exactly one source and one target, so this grand total equals
            // the sum of either column and both sides fill the same height.
            var valuept = values.Sum();
            // This is the scale from value to height after reserving the gaps. For example, h=100,
            // three sources, gap 2 and total 48 give (100-4)/48 = 2 units per value.
            var hfactorS = (h - (SourceCats.Count - 1) * nodeGap) / valuept;
            var hfactorT = (h - (TargetCats.Count - 1) * nodeGap) / valuept;

            // Right-aligned style for the labels left of the source bars; s2 below is its
            // left-aligned mirror for the target side.
            var s1 = new DimensionStyle();
            s1.TextHeight = textsize;
            s1.TextVerticalAlignment = TextVerticalAlignment.Middle;
            s1.TextHorizontalAlignment = TextHorizontalAlignment.Right;

            var s2 = new DimensionStyle();
            s2.TextHeight = textsize;
            s2.TextVerticalAlignment = TextVerticalAlignment.Middle;
            s2.TextHorizontalAlignment = TextHorizontalAlignment.Left;

            //Generating Rectangles
            var AllTexts = new List<Curve>();
            var SourceNodes = new List<Curve>();
            var SumSource = 0.0;
            for (var i = 0; i < SourceCats.Count; i++)
            {
                var cat = SourceCats[i];
                var val = UniqueSourceCats[cat];
                // Bars stack downward from the top edge h: each one starts below the scaled sum of
                // the earlier bars plus one gap per earlier bar. With scale 2, gap 2 and totals
                // 10, 20 and 18, the bars span 100–80, 78–38 and 36–0, so the last one ends
                // exactly at y=0.
                var ystart = h - (hfactorS * SumSource + nodeGap * i);
                var yend = ystart - val * hfactorS;
                var xStart = 0;
                var xEnd = nodet;
                var rec = new Rectangle3d(Plane.WorldXY, new Point3d(xStart, ystart, 0), new Point3d(xEnd, yend, 0));
                var recCurve = rec.ToNurbsCurve();
                SourceNodes.Add(recCurve);
                SumSource += val;

                // The label anchor sits nodeGap to the left of the bar at its vertical middle, and
                // right justification makes the text end there.
                Plane textPlane = new Plane(new Point3d(-nodeGap, (ystart + yend) / 2.0, 0), new Vector3d(0, 0, 1));
                TextEntity txt1 = new TextEntity()
                {
                    Plane = textPlane,
                    Text = cat,
                    Justification = TextJustification.Right | TextJustification.Middle,
                    FontIndex = RhinoDoc.ActiveDoc.Fonts.FindOrCreate("Arial", false, false)
                };
                // The label is turned into outline curves so it can be output and moved like the
                // rest of the geometry.
                AllTexts.AddRange(txt1.CreateCurves(s1, false, 1, 0));
            }
            var targetNodes = new List<Curve>();
            var SumTarget = 0.0;
            for (var i = 0; i < TargetCats.Count; i++)
            {
                var cat = TargetCats[i];
                var val = UniqueTargetCats[cat];
                // Same stacking as the source bars but with the target scale, placed against the
                // right edge from w - nodet to w.
                var ystart = h - (hfactorT * SumTarget + nodeGap * i);
                var yend = ystart - val * hfactorT;
                var xStart = w - nodet;
                var xEnd = w;
                var rec = new Rectangle3d(Plane.WorldXY, new Point3d(xStart, ystart, 0), new Point3d(xEnd, yend, 0));
                var recCurve = rec.ToNurbsCurve();
                targetNodes.Add(recCurve);
                SumTarget += val;

                Plane textPlane = new Plane(new Point3d(w + nodeGap, (ystart + yend) / 2.0, 0), new Vector3d(0, 0, 1));
                TextEntity txt1 = new TextEntity()
                {
                    Plane = textPlane,
                    Text = cat,
                    Justification = TextJustification.Left | TextJustification.Middle,
                    FontIndex = RhinoDoc.ActiveDoc.Fonts.FindOrCreate("Arial", false, false)
                };
                AllTexts.AddRange(txt1.CreateCurves(s2, false, 1, 0));

            }

            //Sums
            var SumSource2 = new Dictionary<string, double>();
            var SumTarget2 = new Dictionary<string, double>();

            foreach (var c in SourceCats)
            {
                SumSource2.Add(c, 0.0);
            }
            foreach (var c in TargetCats)
            {
                SumTarget2.Add(c, 0.0);
            }

            var allConnections = new List<Curve>();
            var perLeftC = new List<List<Curve>>();
            var perRightC = new List<List<Curve>>();
            foreach (var sc in SourceCats)
            {
                perLeftC.Add(new List<Curve>());
            }
            foreach (var tc in TargetCats)
            {
                perRightC.Add(new List<Curve>());
            }


            //Generating Curves
            for (var i = 0; i < SourceCats.Count; i++)
            {
                for (var j = 0; j < TargetCats.Count; j++)
                {
                    var source = SourceCats[i];
                    var target = TargetCats[j];
                    var rel = (source, target);
                    if (SourceTargetRel.ContainsKey(rel))
                    {
                        var current = SourceTargetRel[rel];

                        if (current != 0)
                        {
                            //Start of source
                            var startysource = 0.0;
                            // The top of this source bar, in value units, is the sum of all
                            // earlier source totals; adding the part already used gives where this
                            // ribbon starts.
                            for (var k = 0; k < i; k++)
                            {
                                startysource += UniqueSourceCats[SourceCats[k]];
                            }

                            //Start of target
                            var startytarget = 0.0;
                            for (var k = 0; k < j; k++)
                            {
                                startytarget += UniqueTargetCats[TargetCats[k]];
                            }

                            startysource += SumSource2[source];
                            startytarget += SumTarget2[target];

                            // This uses the same mapping as the bars, so ribbon ends lie inside
                            // the bar edges. Continuing the example, a ribbon of value 5 from the
                            // second source, placed after one of value 8, starts at 100 -
                            // ((10+8)*2 + 2) = 62 and ends at 52.
                            var pt0 = h - (startysource * hfactorS + nodeGap * i);
                            var pt1 = pt0 - current * hfactorS;

                            var pt2 = h - (startytarget * hfactorT + nodeGap * j);
                            var pt3 = pt2 - current * hfactorT;
                            var x0 = nodet;
                            var x1 = w - nodet;
                            var sp0 = new Point3d(x0, pt0, 0);
                            var sp1 = new Point3d(x0, pt1, 0);
                            var tp0 = new Point3d(x1, pt2, 0);
                            var tp1 = new Point3d(x1, pt3, 0);
                            // Control points sit 0.4 of the span between the bars inward from each
                            // end, so the ribbon leaves and enters the bars horizontally. With
                            // w=100 and nodet=4 the offset is 0.4*92 = 36.8.
                            var factor = 0.4;

                            var p1 = sp0 + new Vector3d(((factor) * (w - (2 * nodet))), 0, 0);
                            var p2 = sp1 + new Vector3d(((factor) * (w - (2 * nodet))), 0, 0);
                            var p3 = tp0 - new Vector3d(((factor) * (w - (2 * nodet))), 0, 0);
                            var p4 = tp1 - new Vector3d(((factor) * (w - (2 * nodet))), 0, 0);

                            var c1 = new BezierCurve(new List<Point3d>() { sp0, p1, p3, tp0 }).ToNurbsCurve();
                            var c2 = new BezierCurve(new List<Point3d>() { sp1, p2, p4, tp1 }).ToNurbsCurve();
                            var c3 = new Line(sp0, sp1).ToNurbsCurve();
                            var c5 = new Line(tp0, tp1).ToNurbsCurve();

                            // Top edge, bottom edge and the two vertical end lines are joined into
                            // one closed outline, which is then added by reference to both its
                            // source group and its target group.
                            var d = Curve.JoinCurves(new List<Curve> { c3, c1, c5, c2 });
                            allConnections.AddRange(d);
                            perLeftC[i].AddRange(d);
                            perRightC[j].AddRange(d);


                            // Both running totals advance only after the ribbon is placed, so the
                            // next ribbon at either node stacks under this one.
                            SumSource2[source] += current;
                            SumTarget2[target] += current;
                        }
                    }
                }
            }

            // Everything is built relative to the origin and then moved by basePoint. Only
            // perLeftC is walked for ribbons because perRightC holds the same curve objects, and
            // moving it too would shift each ribbon twice.
            var translation = Transform.Translation(basePoint - new Point3d(0, 0, 0));
            foreach (var c in SourceNodes) c.Transform(translation);
            foreach (var c in targetNodes) c.Transform(translation);
            foreach (var cs in perLeftC) foreach (var c in cs) c.Transform(translation);
            foreach (var c in AllTexts) c.Transform(translation);

            //Trees
            var TreeAll1 = new DataTree<Curve>();
            for (var i = 0; i < perLeftC.Count; i++)
            {
                TreeAll1.AddRange(perLeftC[i], new GH_Path(i));
            }

            var TreeAll2 = new DataTree<Curve>();
            for (var i = 0; i < perRightC.Count; i++)
            {
                TreeAll2.AddRange(perRightC[i], new GH_Path(i));
            }


            DA.SetDataList(0, SourceNodes);
            DA.SetDataList(1, targetNodes);
            DA.SetDataTree(2, TreeAll1);
            DA.SetDataTree(3, TreeAll2);

            // The grouped ribbons are stored for the preview after translation, so the shaded
            // surfaces line up with the output curves.
            LeftC = perLeftC;
            RightC = perRightC;

            DA.SetDataList(4, SourceCats);
            DA.SetDataList(5, TargetCats);
            DA.SetDataList(6, AllTexts);


            //Colors
            var outColors = new List<List<Color>>();
            List<List<Curve>> Loop;
            // The colored side follows leftFirst, pairing branch i with ColorCollections[i] the
            // same way the preview does.
            if (leftFirst)
            {
                Loop = LeftC;
            }
            else
            {
                Loop = RightC;
            }
            // Every ribbon in group i gets color i, so all ribbons of one node share a color and
            // this tree lines up item by item with the chosen connection tree.
            for (var i = 0; i < Loop.Count; i++)
            {
                outColors.Add(new List<Color>());
                foreach (var curve in Loop[i])
                {
                    Brep.CreateEdgeSurface(((PolyCurve)curve).Explode());
                    outColors[i].Add(ColorCollections[i]);
                }

            }

            var tC = new DataTree<Color>();
            for (var i = 0; i < outColors.Count; i++)
            {
                tC.AddRange(outColors[i], new GH_Path(i));
            }

            DA.SetDataTree(7, tC);


        }

        /// <summary>
        /// The shaded preview is rebuilt from the stored ribbons on every redraw, using the same
        /// side choice and color index as the Colors output; 0.3 is the material transparency.
        /// </summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            base.DrawViewportMeshes(args);
            var breps = new List<List<Brep>>();
            if (leftFirst)
            {
                breps = LeftBreps();
            }
            else
            {
                breps = RightBreps();
            }

            for (var i = 0; i < breps.Count; i++)
            {
                foreach (Brep b in breps[i])
                {
                    args.Display.DrawBrepShaded(b, new DisplayMaterial(ColorCollections[i], 0.3));
                }
            }
        }

        /// <summary>
        /// Emptying the stored ribbons leaves the preview with nothing to draw until the next solve
        /// fills them again.
        /// </summary>
        public override void ClearData()
        {
            base.ClearData();
            LeftC.Clear();
            RightC.Clear();
        }

        protected override System.Drawing.Bitmap Icon { get { return Bitmaps.Network; } }

        public override Guid ComponentGuid
        {
            get { return new Guid("142E7382-E07A-4863-8252-2D302F7C806C"); }
        }

        /// <summary>
        /// Each stored ribbon is exploded back into its joined segments and a surface is made from
        /// those edges; the nested list keeps the per-node grouping, so index i still selects color
        /// i.
        /// </summary>
        private List<List<Brep>> LeftBreps() { return LeftC.Select(e => e.Select(e => Rhino.Geometry.Brep.CreateEdgeSurface(((PolyCurve)e).Explode())).ToList()).ToList(); }
        private List<List<Brep>> RightBreps() { return RightC.Select(e => e.Select(e => Rhino.Geometry.Brep.CreateEdgeSurface(((PolyCurve)e).Explode())).ToList()).ToList(); }

        /// <summary>
        /// Generate a random color.
        /// </summary>
        private Color ManageColor(string e) { return generateRandomColor(); }

        /// <summary>
        /// Generate a random color.
        /// </summary>
        private Color ManageClolor2(string e) { return generateRandomColor(); }

        /// <summary>
        /// Alpha is fixed at 200; the upper bound of Random.Next is exclusive, so each channel
        /// falls between 0 and 254.
        /// </summary>
        private Color generateRandomColor() { return Color.FromArgb(200, ran.Next(0, 255), ran.Next(0, 255), ran.Next(0, 255)); }

        /// <summary>
        /// Shared generator that SolveInstance replaces with a seeded one before any colors are
        /// drawn.
        /// </summary>
        Random ran = new Random();
    }
}
