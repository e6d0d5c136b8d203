using Grasshopper.Kernel;
using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    /// <summary>
    ///  Grasshopper component that handles PrisarixBlockGeo data
    /// </summary>
    public class PrisarixBlockGeoParam : GH_PersistentGeometryParam<GH_PrisarixBlockGeo>, IGH_BakeAwareObject, IGH_PreviewObject
    {
        private string m_expression;

        /// <summary>
        /// Dont display
        /// </summary>
        private bool m_hidden;
        /// <summary>
        /// Hidden exposure keeps the parameter off the component toolbar.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        List<PrisarixBlockGeo> m_draw_list;//One step Draw data, faster rendering, no need to wait to get data from Volatile data

        //Put Prisarix Icon (.bmp extension, not PNG)
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.prisarix2_icon_TAZParam;
            }
        }

        public PrisarixBlockGeoParam()
          : base(new GH_InstanceDescription("PrisarixBlockGeo", "PrisarixBlockGeo", "PrisarixBlockGeo", PrisarixDefault.Category, PrisarixDefault.SubCategoryParams))
        {
            m_expression = null;
            m_hidden = false;
        }

        /// <summary>
        /// Clear Draw data if exist
        /// </summary>
        public override void ClearData()
        {
            base.ClearData();
            // Dropping the cache makes the next draw rebuild it from the new data.
            m_draw_list = null;
        }

        /// <summary>
        /// Rhino 3D Viewport Display
        /// </summary>
        private void BuildDrawList()
        {
            int count = m_data.DataCount;
            // With no data the cache stays null, so each draw call tries again.
            if (count == 0)
                return;
            // Capacity counts null items too; TrimExcess below releases the spare slots.
            m_draw_list = new List<PrisarixBlockGeo>(count);

            foreach (var list in m_data.Branches)
            {
                if (list != null)
                {
                    // Walks each branch in order from first to last, skipping empty items.
                    for (int i = list.Count - 1, j = 0; j <= i; j++)
                    {
                        var element = list[j];
                        if (element == null) continue;
                        PrisarixBlockGeo curve = list[j].Value;
                        m_draw_list.Add(curve);
                    }

                }
            }

            m_draw_list.TrimExcess(); //Save memory

        }

        /// <summary>
        /// Rhino 3D Wire and Mesh Display handling
        /// </summary>
        /// <param name="args"></param>
        /// Ref: https://apidocs.co/apps/grasshopper/8.0.23244.13001/html/T_Grasshopper_IGH_PreviewObject.htm
        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (m_draw_list == null) BuildDrawList();
            if (m_draw_list == null || m_draw_list.Count == 0) return;
            // When selected, blocks use Grasshopper's selection colours. Otherwise each block uses
            // its own population colour, with curves drawn 3 pixels wide.
            if (Attributes.GetTopLevel.Selected)
            {
                foreach (var plc in m_draw_list)
                {
                    args.Display.DrawCurve(plc.Curve, args.WireColour_Selected);
                    args.Display.DrawMeshShaded(plc.Mesh, args.ShadeMaterial_Selected);
                }
            }
            else
            {
                //Draw wire preview
                foreach (var plc in m_draw_list)
                {
                    args.Display.DrawCurve(plc.Curve, plc.GetBlockColor(), 3);
                    args.Display.DrawMeshShaded(plc.Mesh, new DisplayMaterial(plc.GetBlockColor()));
                }
            }
        }

        /// <summary>
        /// Preview mesh display
        /// </summary>
        /// <param name="args"></param>
        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            // Both preview passes draw curves and meshes through the same routine.
            DrawViewportWires(args);
        }

        public bool IsPreviewCapable
        {
            get
            {
                return true;
            }
        }

        public bool IsBakeCapable
        {
            get { return true; }
        }

        protected override GH_PrisarixBlockGeo InstantiateT()
        {
            return new GH_PrisarixBlockGeo();
        }

        public override Guid ComponentGuid
        {
            // Saved definitions find this parameter by this GUID, so it must never change.
            get { return new Guid("4d44d018-ce02-49ee-8fbf-9a94f6cd930f"); }
        }

        public bool Hidden
        {
            get
            {
                return this.m_hidden;
            }
            set
            {
                this.m_hidden = value;
            }
        }

        public BoundingBox ClippingBox
        {
            get
            {
                return this.Preview_ComputeClippingBox();
            }
        }

        /// <summary>
        /// Show (print out) prisarix block result (output: obj_ids)
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="obj_ids"></param>
        public void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
            ObjectAttributes bake_attributes = new ObjectAttributes();
            BakeGeometry(doc, bake_attributes, obj_ids);
        }

        /// <summary>
        /// Natively transfer the visualized value to Rhino Geo
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="att"></param>
        /// <param name="obj_ids"></param>
        public void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            //Also 添加图层
            Layer intLineLayer = new Layer();
            // The layer name is also the lookup key below; both strings must match.
            intLineLayer.Name = "PrisarixBlockGeo";

            // The layer is added once by name. Looking it up again afterwards gives the document's
            // index for it.
            if (doc.Layers.All(x => x.Name != intLineLayer.Name)) doc.Layers.Add(intLineLayer);
            intLineLayer = doc.Layers.First(x => x.Name == "PrisarixBlockGeo");

            // AllData(true) skips null items. Each remaining item becomes a curve and a mesh
            // sharing one set of attributes, so obj_ids grows by two per item.
            foreach (var item in this.VolatileData.AllData(true))
            {
                var item_ = (GH_PrisarixBlockGeo)item;
                var plc = item_.Value; //plc = polylinecurve

                //The UserDictionary["Key"] of block is too small to fit all the info, so use object attribute. Just use value from object attribute (obj att) 
                var bake_attributes = new ObjectAttributes()
                {
                    PlotColorSource = ObjectPlotColorSource.PlotColorFromObject,
                    ObjectColor = plc.GetBlockColor(),
                    PlotColor = plc.GetBlockColor(),
                    ColorSource = ObjectColorSource.ColorFromObject,
                    LayerIndex = intLineLayer.Index,
                    PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromObject,
                    DisplayOrder = Key.GH_DISPLAY_ORDER_BUILDING
                };

                // Same precondition as the block constructor: a metadata dictionary under
                // Key.METADATA_GH on the curve.
                var dict = (ArchivableDictionary)plc.Curve.UserDictionary[Key.METADATA_GH];
                foreach (var kvp in dict)
                {
                    // Every metadata entry becomes a user string, in text form, on both baked
                    // objects.
                    bake_attributes.SetUserString(kvp.Key, kvp.Value.ToString());
                }

                obj_ids.Add(doc.Objects.AddCurve(plc.Curve, bake_attributes));
                obj_ids.Add(doc.Objects.AddMesh(plc.Mesh, bake_attributes));
            }
        }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_PrisarixBlockGeo> values)
        {
            // Both prompts cancel, so values cannot be picked from the Rhino document through this
            // parameter.
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_PrisarixBlockGeo value)
        {
            return GH_GetterResult.cancel;
        }

        /// <summary>
        /// Menu that appears when you choose the component
        /// AppendAdditionalMenuItems()
        /// </summary>
        /// <param name="menu"></param>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
        }
    }
}
