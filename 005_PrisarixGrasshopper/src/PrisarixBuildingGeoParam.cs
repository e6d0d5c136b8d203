/*
 * Holds building geometry items, each a curve and a mesh with its own colour, and shows them in
 * the Rhino viewport or bakes them into the document. Preview flattens all data branches into a
 * cached list, which is built on the first draw and dropped whenever the data is cleared. Baking
 * reads the volatile data directly. Both paths colour each building with GetBuildingColor. Both
 * prompt overrides cancel, so values can only arrive through wires.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace Prisarix.Grasshopper
{
    public class PrisarixBuildingGeoParam : GH_PersistentGeometryParam<GH_PrisarixBuildingGeo>, IGH_BakeAwareObject, IGH_PreviewObject
    {
        public PrisarixBuildingGeoParam()
            : base(new GH_InstanceDescription("PrisarixBuildingGeo", "PrisarixBuildingGeo", "PrisarixBuildingGeo", PrisarixDefault.Category, PrisarixDefault.SubCategoryParams)) { }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override Bitmap Icon => Resources.prisarix2_icon_PrisarixBuildingGeoParam;

        private string m_expression = null;
        private bool m_hidden = false;

        #region Volatiles

        /// <summary>
        /// Cache of every non-null building value across all branches. It stays null until a draw
        /// needs it, and ClearData resets it so the next draw rebuilds from fresh data.
        /// </summary>
        private List<PrisarixBuildingGeo> m_draw_list;
        public override void ClearData() { base.ClearData(); m_draw_list = null; }

        private void BuildDrawList()
        {
            int m = m_data.DataCount;
            // With no data the cache stays null, so each later draw call tries the build again.
            if (m == 0) return;
            // DataCount is only a capacity hint, because null branches and null items are skipped
            // below; TrimExcess then releases the unused slots.
            m_draw_list = new List<PrisarixBuildingGeo>(m);
            foreach (var br in m_data.Branches)
            {
                if (br == null) continue;
                int bc = br.Count;
                for (var i = 0; i < bc; i++)
                {
                    var g = br[i];
                    if (g == null) continue;  
                    var draw = g.Value;
                    m_draw_list.Add(draw);
                }
            }
            m_draw_list.TrimExcess();
        }

        #endregion

        #region Menu

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu) { base.AppendAdditionalMenuItems(menu); }

        #endregion

        #region Preview

        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (m_draw_list == null) BuildDrawList();
            if (m_draw_list == null || m_draw_list.Count == 0) return;
            // A selected parameter draws every building in the shared selection colour and
            // material; otherwise each building uses its own colour for both the wire and the
            // shaded mesh.
            if (Attributes.GetTopLevel.Selected)
            {
                foreach (var b in m_draw_list){
                    args.Display.DrawCurve(b.Curve, args.WireColour_Selected);
                    args.Display.DrawMeshShaded(b.Mesh, args.ShadeMaterial_Selected);
                }
            }
            else
            {
                foreach (var b in m_draw_list){
                    args.Display.DrawCurve(b.Curve, b.GetBuildingColor(), thickness: 1);
                    args.Display.DrawMeshShaded(b.Mesh, new Rhino.Display.DisplayMaterial(b.GetBuildingColor()));
                }
            }
        }

        /// <summary>
        /// Both preview passes run the same code, which draws curves and shaded meshes together.
        /// </summary>
        public void DrawViewportMeshes(IGH_PreviewArgs args) { DrawViewportWires(args); }

        public bool IsPreviewCapable => true;

        #endregion

        #region I/O

        protected override GH_PrisarixBuildingGeo InstantiateT() => new GH_PrisarixBuildingGeo();
        public override Guid ComponentGuid => new Guid("70fdb1a0-4a3a-44e5-846d-6c3c0da199ed");

        public bool IsBakeCapable => true;
        public bool Hidden { get { return m_hidden; } set { m_hidden = value; } }
        /// <summary>
        /// The clipping box comes from the base class's preview bounds computation.
        /// </summary>
        public BoundingBox ClippingBox => Preview_ComputeClippingBox();
        public void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids) {
            // Starts from default attributes; the overload below builds separate attributes for
            // each building anyway.
            ObjectAttributes obj_atts = new ObjectAttributes();
            BakeGeometry(doc, obj_atts, obj_ids);
        }

        public void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {

            var intLineLayer = new Layer { Name = "PrisarixBuildingGeo" };
            // The layer is added only when no layer has this name, so repeated bakes reuse it.
            if (doc.Layers.All(x => x.Name != intLineLayer.Name)) doc.Layers.Add(intLineLayer);
            // The layer is looked up again from the table so that its Index is the document's
            // index rather than that of the local object.
            intLineLayer = doc.Layers.First(x => x.Name == "PrisarixBuildingGeo");

            // AllData(true) skips null items. Each building adds two objects, its curve then its
            // mesh, with the same attributes, so obj_ids grows by two per building.
            foreach (var goo in VolatileData.AllData(true)){
                var rcg = (GH_PrisarixBuildingGeo)goo; var geo = (PrisarixBuildingGeo)rcg.Value;
                var obj_att = new ObjectAttributes {
                    PlotColorSource = ObjectPlotColorSource.PlotColorFromObject,
                    ObjectColor = geo.GetBuildingColor(),
                    PlotColor = geo.GetBuildingColor(),
                    ColorSource = ObjectColorSource.ColorFromObject,
                    LayerIndex = intLineLayer.Index,
                    PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromObject,
                    DisplayOrder = Prisarix.Core.Data.Key.GH_DISPLAY_ORDER_BUILDING

                };
                // A building's curve may carry the metadata entry as a dictionary; when present, each
                // value is written to the baked objects as its string form.
                var dict = (ArchivableDictionary)geo.Curve.UserDictionary[Prisarix.Core.Data.Key.METADATA_GH];
                if (dict != null) foreach (var entry in dict){ obj_att.SetUserString(entry.Key, entry.Value.ToString()); }
                obj_ids.Add(doc.Objects.AddCurve(geo.Curve, obj_att));
                obj_ids.Add(doc.Objects.AddMesh(geo.Mesh, obj_att));
            }
        }

        #endregion

        #region Prompts

        /// <summary>
        /// Cancelling both prompts means the parameter offers no interactive picking of values.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<GH_PrisarixBuildingGeo> values) { return GH_GetterResult.cancel; }
        protected override GH_GetterResult Prompt_Singular(ref GH_PrisarixBuildingGeo value) { return GH_GetterResult.cancel; }

        #endregion
    }
}
