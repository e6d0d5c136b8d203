/*
 * A Grasshopper parameter that holds PrisarixTransitGeo items, draws them in Rhino viewports and
 * bakes them into the document. The preview uses two cached lists, one for point items and one for
 * curve items. BuildDrawList fills them lazily from the data tree, and ClearData drops them so the
 * next draw rebuilds them from fresh data. Baking reads the volatile data directly and puts every
 * item on one named layer. Each baked item takes its colour and plot weight from its transit mode,
 * and its metadata dictionary is copied into user strings. Both prompt overrides return cancel, so
 * values cannot be set through the prompt menus.
 */
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using Grasshopper.GUI.Gradient;
using Prisarix.Grasshopper;

namespace Prisarix.Grasshopper
{
    public class PrisarixTransitGeoParam: GH_PersistentGeometryParam<GH_PrisarixTransitGeo>, IGH_BakeAwareObject, IGH_PreviewObject
    {
        private string m_expression;
        /// <summary>
        /// Backing flag for Hidden; the code here only stores and returns it.
        /// </summary>
        private bool m_hidden;

        /// <summary>
        /// Preview caches: null until BuildDrawList runs and reset to null by ClearData.
        /// </summary>
        private List<PrisarixTransitGeo> m_draw_list_polyline;
        private List<PrisarixTransitGeo> m_draw_list_pt;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override Bitmap Icon => Resources.prisarix2_icon_PrisarixTransitGeoParam;

        public PrisarixTransitGeoParam()
            : base(new GH_InstanceDescription("PrisarixTransitGeo", "PrisarixTransitGeo", "PrisarixTransitGeo", PrisarixDefault.Category, PrisarixDefault.SubCategoryParams))
        {
            m_expression = null;
            m_hidden = false;
        }

        /// <summary>
        /// Dropping the caches here stops geometry from old data being drawn after the data
        /// changes.
        /// </summary>
        public override void ClearData()
        {
            base.ClearData();
            m_draw_list_polyline = null;
            m_draw_list_pt = null;
        }


        /// <summary>
        /// With no data it returns early and leaves the caches as they were. Otherwise it sorts
        /// each item by IsPoint and skips null branches and null items.
        /// </summary>
        void BuildDrawList()
        {
            int count = m_data.DataCount;
            if (count == 0)
                return;

            m_draw_list_polyline = new List<PrisarixTransitGeo>();
            m_draw_list_pt = new List<PrisarixTransitGeo>();
            try
            {
                foreach (List<GH_PrisarixTransitGeo> branch in m_data.Branches)
                {
                    if (branch == null)
                        continue;

                    // j holds the last index fixed at loop start, so i runs from 0 to Count - 1.
                    for (int j = branch.Count - 1, i = 0; i <= j; i++)
                    {
                        if (branch[i] == null)
                            continue;
                        PrisarixTransitGeo l = branch[i].Value;
                        if (l.IsPoint)
                            m_draw_list_pt.Add(l);
                        else
                            m_draw_list_polyline.Add(l);

                    }

                }
            }
            finally
            {
            }

            // The lists live until the next ClearData, so spare capacity is released here.
            m_draw_list_pt.TrimExcess();
            m_draw_list_polyline.TrimExcess();
        }

        /// <summary>
        /// The cache is rebuilt whenever the point list is null or empty.
        /// </summary>
        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (m_draw_list_pt == null || m_draw_list_pt.Count == 0)
            {
                BuildDrawList();
            }

            if (m_draw_list_polyline == null || m_draw_list_polyline.Count == 0)
                return;


            // When the parameter is selected, everything uses the selection colour and points go
            // in one DrawPoints call. Otherwise each item uses its own transit mode colour. Points
            // are drawn as 10-pixel round dots in both cases.
            if (Attributes.GetTopLevel.Selected)
            {
                foreach (var d in m_draw_list_polyline)
                {

                    args.Display.DrawCurve(d.Curve, args.WireColour_Selected, d.GetTransitModeLineWeightPixel());
                    
                }


                args.Display.DrawPoints(m_draw_list_pt.Select(x => x.Pt.Location), Rhino.Display.PointStyle.RoundSimple, 10, args.WireColour_Selected);
            }
            else
            {

                foreach (var d in m_draw_list_polyline)
                {
                    
                    args.Display.DrawCurve(d.Curve, d.GetTransitModeColor(), d.GetTransitModeLineWeightPixel());
                     
                }

                foreach (var d in m_draw_list_pt)
                {
                    args.Display.DrawPoint( d.Pt.Location, Rhino.Display.PointStyle.RoundSimple, 10, d.GetTransitModeColor());

                }
            }
        }

        #region Implemented Interfaces as of RH 7
        /// <summary>
        /// Grasshopper uses this fixed id to recognise the parameter type in saved definitions.
        /// </summary>
        public override Guid ComponentGuid => new Guid("55eba264-71a1-4cfa-bc2f-77a0c198bfe6");

        //As of 7
        public bool IsPreviewCapable => true;

        public bool IsBakeCapable => true;

        //As of 7
        public bool Hidden
        {
            get { return m_hidden; }
            // The setter only stores the flag; the empty branch has no effect.
            set {
                m_hidden = value;
                if (value == false)
                {
                }
            }
        }

        //As of 7
        public BoundingBox ClippingBox => Preview_ComputeClippingBox();

        //As of 7
        public void BakeGeometry(Rhino.RhinoDoc doc, List<Guid> obj_ids)
        {
            // Delegates to the three-argument overload with a new default attribute set.
            var att = new ObjectAttributes();
            BakeGeometry(doc, att, obj_ids);
        }

        //As of 7
        public void BakeGeometry(Rhino.RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {

            // Reuses a layer named "PrisarixTransitGeo" if one exists, else adds it; the lookup
            // afterwards fetches the document's own layer so its index is valid.
            var intLineLayer = new Layer { Name = "PrisarixTransitGeo" };
            if (doc.Layers.All(x => x.Name != intLineLayer.Name))
                doc.Layers.Add(intLineLayer);

            intLineLayer = doc.Layers.First(x => x.Name == "PrisarixTransitGeo");

            // AllData(true) skips null entries, so the cast sees only real items. Added object ids
            // are appended to obj_ids in data order.
            foreach (var rec in VolatileData.AllData(true))
            {
                var parentCurve = ((GH_PrisarixTransitGeo)rec).Value;
                // Colour and plot weight are set on the object, not taken from the layer, using
                // the item's transit mode values.
                var ghAttr = new ObjectAttributes()
                {
                    PlotColorSource = ObjectPlotColorSource.PlotColorFromObject,
                    ObjectColor = parentCurve.GetTransitModeColor(),
                    PlotColor = parentCurve.GetTransitModeColor(),
                    PlotWeight = parentCurve.GetTransitModeLineWeightPixel(),
                    ColorSource = ObjectColorSource.ColorFromObject,
                    LayerIndex = intLineLayer.Index,
                    PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromObject,
                    DisplayOrder = Prisarix.Core.Data.Key.GH_DISPLAY_ORDER_TRANSIT
                };

                if(parentCurve.IsPoint == false)
                {
                    // The metadata dictionary is read under a shared key, and each entry becomes a
                    // user string through ToString.
                    var m = parentCurve.Curve.UserDictionary[Prisarix.Core.Data.Key.METADATA_GH] as Rhino.Collections.ArchivableDictionary;
                    foreach (KeyValuePair<string, object> kvp in m)
                    {
                        ghAttr.SetUserString(kvp.Key, kvp.Value.ToString());
                    }

                    obj_ids.Add(doc.Objects.AddCurve(parentCurve.Curve, ghAttr));
                }
                else
                {
                    // Point items follow the same metadata copy but are baked as a bare point at
                    // Pt.Location.
                    var m = parentCurve.Pt.UserDictionary[Prisarix.Core.Data.Key.METADATA_GH] as Rhino.Collections.ArchivableDictionary;
                    foreach(KeyValuePair<string, object> kvp in m)
                    {
                        ghAttr.SetUserString(kvp.Key, kvp.Value.ToString());
                    }
                    obj_ids.Add(doc.Objects.AddPoint(parentCurve.Pt.Location, ghAttr));
                }
            }
        }

        #endregion

        #region Implemented Abstract Methods
        /// <summary>
        /// Creates the empty item that the base class fills when data is read or cast.
        /// </summary>
        protected override GH_PrisarixTransitGeo InstantiateT() => new GH_PrisarixTransitGeo();

        /// <summary>
        /// Returning cancel makes the prompt menu actions end without setting any values.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<GH_PrisarixTransitGeo> values)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_PrisarixTransitGeo value)
        {
            return GH_GetterResult.cancel;
        }


        #endregion

        /// <summary>
        /// Adds no items of its own beyond the base menu.
        /// </summary>
        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
        }

        /// <summary>
        /// Nothing is drawn in the shaded pass; all preview happens in DrawViewportWires.
        /// </summary>
        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {

        }
    }
}
