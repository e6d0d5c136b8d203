/*
 * Colours a list of curves, meshes or surfaces by matching values and draws them in the Rhino
 * viewport, with optional labels and a legend, rather than returning outputs. SolveInstance turns
 * the text values into numbers, or into category indices when any value is not numeric. It maps
 * each value to a gradient colour between the minimum and maximum and stores one preview item per
 * geometry in m_items while growing m_clipbox. The draw overrides then read m_items, the settings
 * and the CategoryToInt left by the latest solve, and ClearData empties m_items so nothing is
 * drawn until the next solve. DrawLegend lays out swatches and labels beside the clipping box, or
 * inside a legend bound when one is given.
 */
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;
using Prisarix.UserAuth;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Prisarix.Core;
using Prisarix.Core.Process;
using Color = System.Drawing.Color;

namespace Prisarix.Grasshopper
{
    public class MapVisualizationComponent : GH_BeautifulComponent,IGH_PreviewObject
    {
        /// <summary>
        /// Preview items built during solving; they are reset only on the first iteration of a
        /// solution, so later iterations append to the same list.
        /// </summary>
        private List<PathExtensions.PrisarixCustomPreviewItem> m_items;
        private BoundingBox m_clipbox;
        public override GH_Exposure Exposure => GH_Exposure.primary;
        public override BoundingBox ClippingBox => m_clipbox;
        /// <summary>
        /// Replaced on every SolveInstance call by a fresh default, then by the settings input when
        /// one is connected; the properties below all read through it.
        /// </summary>
        private MapVisualizationSettings MapSettings = new MapVisualizationSettings();
        private GH_Gradient gradient => MapSettings.Gradient;
        private double MaxValue = double.NaN;
        private double MinValue = double.NaN;
        private bool Label => MapSettings.LabelValues;
        private bool Legend => MapSettings.LegendValues;
        private bool InputLegendBound => MapSettings.LegendBound != null;
        /// <summary>
        /// Recomputed from the legend bound geometry on each access; only meaningful when
        /// InputLegendBound is true.
        /// </summary>
        private BoundingBox legendBound => MapSettings.LegendBound.GetBoundingBox(true);
        /// <summary>
        /// With category values the legend gets one entry per category; otherwise the count comes
        /// from the settings.
        /// </summary>
        private int LegendCount => CategoryToInt.Count() == 0 ? MapSettings.LegendCount : CategoryToInt.Count();
        private string LegendTitle => MapSettings.LegendTitle;
        private double LegendTitleFontSizeCoef => MapSettings.TitleFontScale;
        private Interval LineWidethRange => MapSettings.LineWidthRange;
        /// <summary>
        /// Filled by MapStringListToNumbers in SolveInstance and read again when the legend draws,
        /// to turn swatch numbers back into category names; it stays empty when all values were
        /// numeric.
        /// </summary>
        private Dictionary<string, int> CategoryToInt = new Dictionary<string, int>();
        public MapVisualizationComponent() : base("Draw Map", "Draw Map", "Draw Map", PrisarixDefault.Category, PrisarixDefault.SubCateogryUtilities) { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometries", "Geometries", "Geometries", GH_ParamAccess.list);
            pManager.AddTextParameter("Values", "Values", "Values", GH_ParamAccess.list);
            pManager.AddParameter(new MapSettingsParam());
            // Only the settings input is optional; without it SolveInstance keeps a default
            // MapVisualizationSettings.
            pManager[2].Optional = true;
        }
        /// <summary>
        /// No outputs are registered: the result exists only as viewport preview.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

        }
        /// <summary>
        /// Set in SolveInstance from the type of the first non-null geometry, and read again by
        /// DrawLegend to choose the swatch shape.
        /// </summary>
        bool isCurve = false;
        bool isMesh = false;
        bool isSurface = false;
        /// <summary>
        /// Either every string parses as a double and the numbers are returned in order, or, if any
        /// fails, every string becomes a category index numbered from 1 in order of first
        /// appearance. For example, ["a","b","a"] gives [1,2,1] with a=1 and b=2, while ["1","a"]
        /// gives [1,2] because one failure switches the whole list to categories. Parsing uses the
        /// current culture.
        /// </summary>
        public static List<double> MapStringListToNumbers(List<string> inputList, out Dictionary<string, int> categoryToInt)
        {
            categoryToInt = new Dictionary<string, int>();
            List<double> result = new List<double>();
            bool allCanConvert = true;
            foreach (string str in inputList)
            {
                if (!double.TryParse(str, out double value))
                {
                    allCanConvert = false;
                    break;  // Exit early if any string cannot be converted into int or double
                }
            }
            if (allCanConvert)
            {
                foreach (string str in inputList)
                {
                    result.Add(double.Parse(str));
                }
            }
            else
            {
                int counter = 1;
                foreach (string str in inputList)
                {
                    if (!categoryToInt.ContainsKey(str))
                    {
                        categoryToInt[str] = counter++;
                    }
                    result.Add(categoryToInt[str]);
                }
            }
            return result;
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Only the first iteration clears the items and the box, so when Grasshopper runs
            // several iterations in one solution their previews accumulate.
            if (DA.Iteration == 0)
            {
                m_items = new List<PathExtensions.PrisarixCustomPreviewItem>();
                m_clipbox = BoundingBox.Empty;
            }
            isCurve = false;
            isMesh = false;
            isSurface = false;
            List<GH_GeometricGooWrapper> ghcrvList = new List<GH_GeometricGooWrapper>();
            List<string> strList = new List<string>();
            // Reset before reading so that a disconnected settings input falls back to defaults
            // instead of keeping the last iteration's settings.
            MapSettings = new MapVisualizationSettings();
            DA.GetDataList(0, ghcrvList);
            DA.GetDataList(1, strList);
            DA.GetData(2, ref MapSettings);
            // Walks backwards so that removing an entry does not shift the indices still to visit;
            // each null value also drops the geometry at the same index, keeping the two lists
            // paired.
            for (int i = strList.Count - 1; i >= 0; i--)
            {
                if (strList[i] == null)
                {
                    ghcrvList.RemoveAt(i);
                    strList.RemoveAt(i);
                }
            }
            // Also true for an empty list, which keeps the First call below from throwing.
            if (ghcrvList.Where(x => x == null).Count() == ghcrvList.Count)
            {
                Warning("All input geometries are Null!");
                return;
            }
            List<GeometryBase> geomList = new List<GeometryBase>();
            // Only the first non-null item decides the kind, and the others are cast to the same
            // Goo type. A kind other than curve, mesh or surface leaves geomList empty, and
            // nothing is drawn.
            var firstGoo = ghcrvList.First(x => x != null).InternalGoo;
            GH_Curve ghCurve = firstGoo as GH_Curve;
            if (ghCurve != null)
            {
                isCurve = true;
                geomList = ghcrvList.Select(x => x == null ? (GeometryBase)null : ((GH_Curve)x.InternalGoo).Value).ToList();
            }
            else
            {
                GH_Mesh ghMesh = firstGoo as GH_Mesh;
                if (ghMesh != null)
                {
                    isMesh = true;
                    geomList = ghcrvList.Select(x => x == null ? (GeometryBase)null : ((GH_Mesh)x.InternalGoo).Value).ToList();
                }
                else
                {
                    GH_Surface ghSrf = firstGoo as GH_Surface;

                    if (ghSrf != null)
                    {
                        isSurface = true;
                        geomList = ghcrvList.Select(x => x == null ? (GeometryBase)null : ((GH_Surface)x.InternalGoo).Value).ToList();
                    }
                }
            }

            List<double> valueList = MapStringListToNumbers(strList, out CategoryToInt); //convert strList to valueList(number) and return the dictionary between original string and its converted number. 
            var valueArray = valueList.Select(x => (double)x).ToArray();
            double? p25 = PrisarixGhHelpers.Percentile(valueArray, 0.25);
            double? p50 = PrisarixGhHelpers.Percentile(valueArray, 0.5);
            double? p75 = PrisarixGhHelpers.Percentile(valueArray, 0.75);
            // The settings use int.MaxValue and int.MinValue to mean that no bound was given; in
            // that case the data's own extremes are used.
            MaxValue = MapSettings.MaxValue == int.MaxValue ? valueArray.Max() : MapSettings.MaxValue;
            MinValue = MapSettings.MinValue == int.MinValue ? valueArray.Min(): MapSettings.MinValue;
            double W1 = LineWidethRange.Max;
            double W0 = LineWidethRange.Min;
            // The clipping box holds the geometry and, when given, the legend bound.
            if (InputLegendBound)
                m_clipbox.Union(legendBound);
            // A geometry past the last value has no value to draw.
            for (int i = 0; i < Math.Min(geomList.Count, valueList.Count); i++)
            {
                GeometryBase geom = geomList[i];
                if (geom == null || !geom.IsValid) continue;
                double? value = valueList[i];
                // Normalises the value into 0..1 for the gradient: with MinValue 0 and MaxValue
                // 10, a value of 5 takes the colour at 0.5. Equal bounds would divide by zero, so
                // every item then takes the colour at 1.
                Color color = MinValue!=MaxValue ? gradient.ColourAt((double)(value - MinValue) / (MaxValue - MinValue)) : gradient.ColourAt(1);
                m_clipbox.Union(geom.GetBoundingBox(true));
                if (isCurve)
                {
                    Curve crv = (Curve)geom;
                    // Only curves skip values below MinValue; meshes and surfaces below it are
                    // still added. A curve's line weight comes from ValueToLineWeight, given the
                    // value, both bounds and the ends of the line width range. Its label is the
                    // value rounded to a whole number, placed at the curve's midpoint by length.
                    if (value >= MinValue)
                        m_items.Add(new PathExtensions.PrisarixCustomPreviewItem
                        {
                            geometry = new GH_Curve(crv),
                            shader = new DisplayMaterial(color),


                            color = color,
                            lineweight = PrisarixGhHelpers.ValueToLineWeight(W1,W0,MaxValue, (double)value, MinValue),
                            material = new GH_Material(color),
                            text = Math.Round((double)value).ToString(),
                            textLocation = crv.PointAtNormalizedLength(0.5),
                        });
                }
                else if(isMesh)
                {
                    var ghMesh = (Mesh)geom;
                    // The shader transparency is 1 minus alpha/255, so an opaque gradient colour
                    // (alpha 255) gives 0 transparency. The label sits at the mesh's area
                    // centroid.
                    m_items.Add(new PathExtensions.PrisarixCustomPreviewItem
                    {
                        geometry = new GH_Mesh(ghMesh),
                        shader = new DisplayMaterial(color, 1 - (double)color.A / 255),


                        color = color,
                        material = new GH_Material(color),
                        text = Math.Round((double)value).ToString(),
                        textLocation = AreaMassProperties.Compute(ghMesh).Centroid,
                    });
                }
                else if(isSurface)
                {
                    var ghSrf = (Brep)geom;
                    // Works as in the mesh case, with the centroid computed from the Brep's area.
                    m_items.Add(new PathExtensions.PrisarixCustomPreviewItem
                    {
                        geometry = new GH_Surface(ghSrf),
                        shader = new DisplayMaterial(color, 1 - (double)color.A / 255),


                        color = color,
                        material = new GH_Material(color),
                        text = Math.Round((double)value).ToString(),
                        textLocation = AreaMassProperties.Compute(ghSrf).Centroid,
                    });
                }
            }
        }
    /// <summary>
    /// Dropping the items makes both draw methods return early until the next solve.
    /// </summary>
    public override void ClearData()
    {
        base.ClearData();
        m_items = null;
    }

    public override void DrawViewportMeshes(IGH_PreviewArgs args)
    {
        if (m_items == null || m_items.Count == 0) return;
        // Selected previews use Rhino's selection material and colour instead of the gradient
        // colours.
        if (Attributes.Selected)
        {
            foreach (var item in m_items)
            {

                var gh_args = new GH_PreviewMeshArgs(
                    args.Viewport,
                    args.Display,
                    args.ShadeMaterial_Selected,
                    args.MeshingParameters);
                item.geometry.DrawViewportMeshes(gh_args);
                if (Label)
                    args.Display.Draw2dText(item.text, args.WireColour_Selected, item.textLocation, true);
            }
        }
        else
        {
            foreach (var item in m_items)
            {
                var gh_args = new GH_PreviewMeshArgs(
                    args.Viewport,
                    args.Display,
                    item.shader, //set for gradient visualize
                    args.MeshingParameters);
                item.geometry.DrawViewportMeshes(gh_args);
                // Labels for unselected items use the item colour darkened by 100 per channel and
                // clamped at 0, so (200, 50, 120) gives (100, 0, 20).
                if (Label)
                    args.Display.Draw2dText(item.text, Color.FromArgb(Math.Max(item.color.R - 100, 0), Math.Max(item.color.G - 100, 0), Math.Max(item.color.B - 100, 0)), item.textLocation, true);
            }
        }
        // The legend is drawn from both the mesh pass and the wire pass.
        if (Legend)
        {
            DrawLegend(args, LegendCount);
        }
    }

    /// <summary>
    /// Draws curves and edges in each item's colour; the stored line weight is truncated to an int
    /// for the wire arguments.
    /// </summary>
    public override void DrawViewportWires(IGH_PreviewArgs args)
    {
        if (m_items == null || m_items.Count == 0) return;
        if (Attributes.Selected)
        {
            foreach (var item in m_items)
            {
                var gh_args = new GH_PreviewWireArgs(
                        args.Viewport,
                        args.Display,
                        args.WireColour_Selected,
                        (int)item.lineweight);
                item.geometry.DrawViewportWires(gh_args);
                if (Label) args.Display.Draw2dText(item.text, args.WireColour_Selected, item.textLocation, true);
            }
        }
        else
        {
            foreach (var item in m_items)
            {
                var gh_args = new GH_PreviewWireArgs(
                        args.Viewport,
                        args.Display,
                        item.color, //set for gradient visualize
                        (int)item.lineweight);
                item.geometry.DrawViewportWires(gh_args);
                if (Label)
                    args.Display.Draw2dText(item.text, Color.FromArgb(Math.Max(item.color.R - 100, 0), Math.Max(item.color.G - 100, 0), Math.Max(item.color.B - 100, 0)), item.textLocation, true);
            }
        }
        if (Legend)
        {
            DrawLegend(args, LegendCount);
        }
    }

    private void DrawLegend(IGH_PreviewArgs args, int count)
    {
        // Without a legend bound, the swatch size is a fiftieth of the clipping box height.
        // Swatches are 7 sizes wide for curves and 3 otherwise, and the column starts just right
        // of the box at its lowest Y, on the Z=0 plane.
        double size = (ClippingBox.Max.Y - ClippingBox.Min.Y) / 50;
        double width = isCurve ? 7 : 3;
        double textoffset = size/2;
            Point3d start = new Point3d(ClippingBox.Max.X+textoffset,ClippingBox.Min.Y,0);
            double yoffset = ClippingBox.Min.Y;
        if (InputLegendBound)
        {
            // Sizes the swatches so that count swatches plus the half-size gaps between them fill
            // the bound's height. For count 5 and a height of 70 this gives 70 / 7 = 10, and 5
            // swatches of 10 plus 4 gaps of 5 make 70. The width is chosen so each swatch spans
            // the bound's full width.
            size = (legendBound.Max.Y - legendBound.Min.Y) / (count * 1.5 - 0.5);
            width = (legendBound.Max.X - legendBound.Min.X) / size;
            textoffset = size/2;
            start = new Point3d(legendBound.Min.X,legendBound.Min.Y,0);
            yoffset = legendBound.Min.Y;
        }

        // Swatch gradient positions step evenly from 0 to 1, so count 5 gives steps of 0.25. For
        // count 1 the step is infinite, so the single swatch starts at 1, and the Math.Min below
        // keeps the value at 1.
        double position = 1 / ((double)count - 1);
        double value = count == 1 ? 1 : 0;
        Color black = Attributes.Selected ? args.WireColour_Selected : Color.Black;


        for (int i = 0; i < count; i++)
        {
            double textLabelValue;
            Color color = Attributes.Selected ? args.WireColour_Selected : gradient.ColourAt(value);
            
            // For curves, the swatch height grows with its gradient position, so the first swatch
            // at 0 is flat; other kinds draw full squares of side size.
            if (isCurve)
                args.Display.DrawPolygon(new List<Point3d>() { new Point3d(start.X, yoffset , 0) ,new Point3d(start.X + size*width, yoffset , 0), new Point3d(start.X + size*width, yoffset  +size*value, 0), new Point3d(start.X , yoffset  +size*value, 0) }, color, true);
            else
                args.Display.DrawPolygon(new List<Point3d>() { new Point3d(start.X, yoffset , 0) ,new Point3d(start.X + size*width, yoffset , 0), new Point3d(start.X + size*width, yoffset  +size, 0), new Point3d(start.X, yoffset +size, 0) }, color, true);

            // With categories, the first swatch is labelled with category 1. Three categories with
            // bounds taken from the data give MinValue 1, MaxValue 3, count 3 and positions 0, 0.5
            // and 1, so the labels are 1, 2 and 3, each mapped back to its name.
            if (value == 0 && CategoryToInt.Count()>0)
                textLabelValue = 1;
            else
            {
                // Labels run from MinValue to MaxValue as the colours do: rounded to two decimals
                // when MaxValue is below 1, otherwise rounded up to a whole number.
                textLabelValue = Math.Round(MinValue + value * (MaxValue - MinValue), 2);
                textLabelValue = MaxValue < 1 ? textLabelValue : Math.Ceiling(textLabelValue);
                
            }
            // Labels sit half a size to the right of the swatch; category labels are found by
            // matching the label number to a category index.
            args.Display.Draw3dText(CategoryToInt.Count()==0?textLabelValue.ToString():CategoryToInt.Where(kv=>kv.Value==(int)textLabelValue).Single().Key, black, new Plane(new Point3d(start.X + size * width+ textoffset,yoffset,0),new Vector3d(0,0,1)), size, "Arial");
            value = Math.Min(1,value + position);

            // Moves up by one swatch and one half-size gap, the same spacing used to size a
            // bounded legend.
            yoffset += size + textoffset;
        }
        // The title goes 0.3 of a size above where the next swatch would start, and its height is
        // the swatch size times the title font factor.
        yoffset += 0.3 * size;
        var titleY = yoffset;
        var title = LegendTitle;
        args.Display.Draw3dText(title, black, new Plane(new Point3d(start.X,titleY,0), new Vector3d(0, 0, 1)), size * LegendTitleFontSizeCoef  , "Arial", true, false);
    }

    #region icon
    protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_MapVisualizationComponent;
    public override Guid ComponentGuid => new Guid("070E4ECF-F60C-4309-AE4B-58F99ED94749");
        #endregion
    }
}
