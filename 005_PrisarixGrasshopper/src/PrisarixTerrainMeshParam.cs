/*
 * Grasshopper parameter that holds GH_PrisarixTerrainMesh items, draws them in the viewport, bakes
 * them into the Rhino document and lets the user reference meshes from it. Drawing uses a flat
 * list of the wrapped terrain meshes that is built lazily from the data tree and discarded in
 * ClearData, so it is rebuilt after the data changes. Baking puts every item on a layer named
 * PrisarixTerrainMesh, coloured by its terrain colour. Picking copies each Rhino object's user
 * strings into a Metadata stored in the mesh's UserDictionary under METADATA_GH, replacing any
 * earlier dictionary entries.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.XPath;

using rg = Rhino.Geometry;
using rc = Rhino.Commands;
using ri = Rhino.Input;
using rd = Rhino.DocObjects;
using rut = Rhino.Geometry.Intersect.Intersection;


namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Hidden parameter that previews, bakes and picks PrisarixTerrainMesh data.
    /// </summary>
    public class PrisarixTerrainMeshParam : GH_PersistentGeometryParam<GH_PrisarixTerrainMesh>, IGH_BakeAwareObject, IGH_PreviewObject
    {
        
        /// <summary>
        /// Hidden exposure keeps the parameter off the component toolbar.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override Bitmap Icon => Resources.prisarix2_icon_PrisarixTerrainMeshParam;

        public PrisarixTerrainMeshParam() : base(new GH_InstanceDescription("PrisarixTerrainMesh", "PrisarixTerrainMesh", "PrisarixTerrainMesh", PrisarixDefault.Category, PrisarixDefault.SubCategoryParams))
        {
            m_expression = null;
            m_hidden = false;
        }

        private string m_expression;
        private bool m_hidden;

        public override void ClearData()
        {
            base.ClearData();
            // Dropping the cache here makes the next draw call rebuild it from the new data.
            m_draw_list = null;
        }
        /// <summary>
        /// Null means the list has not been built yet. BuildDrawList fills it and ClearData resets
        /// it.
        /// </summary>
        private List<PrisarixTerrainMesh> m_draw_list;

        private void BuildDrawList()
        {
            int count = m_data.DataCount;
            // With no data the list stays null, so each later draw call tries again until data
            // arrives.
            if (count == 0)
                return;

            m_draw_list = new List<PrisarixTerrainMesh>(count);

            foreach (List<GH_PrisarixTerrainMesh> branch in m_data.Branches)
            {
                // Null branches and null items are skipped, so the list can end up shorter than
                // the capacity reserved for it.
                if (branch == null) continue;

                for (int i = 0; i < branch.Count; i++)
                {
                    if (branch[i] == null) continue;
                    PrisarixTerrainMesh PL = branch[i].Value;
                    m_draw_list.Add(PL);
                }
            }
            // Releases capacity that was reserved for skipped entries.
            m_draw_list.TrimExcess();
        }

        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (m_draw_list == null)
                BuildDrawList();

            // Si sigue siendo nulo o no hay elementos, nos salimos
            if (m_draw_list == null || m_draw_list.Count == 0) return;

            // When the parameter is selected, every mesh is drawn in the selection colour.
            // Otherwise each mesh uses its own terrain colour.
            if (Attributes.GetTopLevel.Selected)
            {
                foreach (var PlFiltered in m_draw_list)
                    args.Display.DrawMeshWires(PlFiltered.Mesh, args.WireColour_Selected);
            }
            else
            {
                foreach (var PlFiltered in m_draw_list)
                    args.Display.DrawMeshWires(PlFiltered.Mesh, PlFiltered.GetTerrainColor());
            }
        }

        public bool IsPreviewCapable => true;

        public bool IsBakeCapable => true;

        protected override GH_PrisarixTerrainMesh InstantiateT() => new GH_PrisarixTerrainMesh();

        /// <summary>
        /// Grasshopper uses this fixed identifier to recognise the parameter in saved definitions,
        /// so changing it stops existing files from finding it.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("d6e91ee5-80c8-4838-8aba-6b327d2e83e7"); }
        }

        public bool Hidden
        {
            get { return m_hidden; }
            set
            {
                m_hidden = value;
            }
        }

        public rg.BoundingBox ClippingBox => Preview_ComputeClippingBox();

        public void BakeGeometry(Rhino.RhinoDoc doc, List<Guid> obj_ids)
        {
            // This overload passes fresh default attributes to the full overload.
            rd.ObjectAttributes bakeAttributes = new rd.ObjectAttributes();
            BakeGeometry(doc, bakeAttributes, obj_ids);
        }

        public void BakeGeometry(Rhino.RhinoDoc doc, rd.ObjectAttributes att, List<Guid> obj_ids)
        {
            var intLineLayer = new rd.Layer
            {
                Name = "PrisarixTerrainMesh"
            };

            // The layer is added only when no layer with this name exists. It is then fetched back
            // by name so that its Index is the document's index for it; if several layers share
            // the name, the first one is used.
            if (doc.Layers.All(x => x.Name != intLineLayer.Name))
                doc.Layers.Add(intLineLayer);
            intLineLayer = doc.Layers.First(x => x.Name == "PrisarixTerrainMesh");

            foreach (IGH_Goo goo in m_data.AllData(true))
            {
                // The hard cast assumes every item in the data is a GH_PrisarixTerrainMesh.
                GH_PrisarixTerrainMesh ghpl = (GH_PrisarixTerrainMesh)goo;
                PrisarixTerrainMesh tmesh = ghpl.Value;

                // Object colour and plot colour both come from the terrain colour, and their
                // sources are set to the object so the layer colour does not override them.
                rd.ObjectAttributes atts = new rd.ObjectAttributes
                {
                    PlotColorSource = rd.ObjectPlotColorSource.PlotColorFromObject,
                    ObjectColor = tmesh.GetTerrainColor(),
                    PlotColor = tmesh.GetTerrainColor(),
                    ColorSource = rd.ObjectColorSource.ColorFromObject,
                    LayerIndex = intLineLayer.Index,
                    PlotWeightSource = rd.ObjectPlotWeightSource.PlotWeightFromObject

                };

                // Each new object id is appended to obj_ids, the list Grasshopper passes in to
                // collect baked ids.
                obj_ids.Add(doc.Objects.AddMesh(tmesh.Mesh, atts));
            }
        }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_PrisarixTerrainMesh> values)
        {
            rd.ObjRef[] obj_refs;
            // Uses an empty prompt, accepts an empty selection and filters for meshes only. The
            // result code is checked only at the end.
            var rc = ri.RhinoGet.GetMultipleObjects("", true, rd.ObjectType.Mesh, out obj_refs);

            // An empty selection cancels before any list is built.
            if (obj_refs == null || obj_refs.Length == 0)
                return GH_GetterResult.cancel;

            var plList = new List<GH_PrisarixTerrainMesh>();

            foreach (var obj_ref in obj_refs)
            {
                var mesh = obj_ref.Mesh();
                // References that do not resolve to a mesh are skipped instead of failing the
                // whole pick.
                if (mesh == null)
                    continue;

                var ghpl = new GH_PrisarixTerrainMesh(new PrisarixTerrainMesh(mesh));
                var atts = obj_ref.Object().Attributes;

                // Every user string on the Rhino object is copied, key for key, into one Metadata.
                string[] keys = atts.GetUserStrings().AllKeys;
                Metadata metadata = new Metadata();
                foreach (string key in keys)
                {
                    metadata[key] = atts.GetUserString(key);
                }

                // Clearing first leaves the mesh's dictionary holding only the cloned metadata, so
                // any appearance keys stored there are removed.
                ghpl.Value.Mesh.UserDictionary.Clear();
                ghpl.Value.Mesh.UserDictionary.Set(Core.Data.Key.METADATA_GH, metadata.Clone());

                plList.Add(ghpl);
            }

            values = plList;
            // values is assigned even when rc is not Success, but in that case the caller receives
            // cancel.
            return (rc == Rhino.Commands.Result.Success) ? GH_GetterResult.success : GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_PrisarixTerrainMesh value)
        {
            rd.ObjRef plinea_ref;
            var rc = ri.RhinoGet.GetOneObject("", true, rd.ObjectType.Mesh, out plinea_ref);
            // Cancel covers both the case where nothing is picked and the case of a non-mesh
            // reference.
            if (plinea_ref == null) return GH_GetterResult.cancel;
            var mesh = plinea_ref.Mesh();

            if (mesh == null) return GH_GetterResult.cancel;

            value = new GH_PrisarixTerrainMesh(new PrisarixTerrainMesh(mesh));

            var atts = plinea_ref.Object().Attributes;
            string[] keys = atts.GetUserStrings().AllKeys;
            Metadata metadata = new Metadata();
            foreach (string key in keys)
            {
                metadata[key] = atts.GetUserString(key);
            }

            // Metadata is handled the same way as in Prompt_Plural: the dictionary is cleared,
            // then the cloned user strings are stored under METADATA_GH.
            value.Value.Mesh.UserDictionary.Clear();
            value.Value.Mesh.UserDictionary.Set(Core.Data.Key.METADATA_GH, metadata.Clone());

            return (rc == Rhino.Commands.Result.Success) ? GH_GetterResult.success : GH_GetterResult.cancel;
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
        }

        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (m_draw_list == null)
                BuildDrawList();

            // Si sigue siendo nulo o no hay elementos, nos salimos
            if (m_draw_list == null || m_draw_list.Count == 0) return;

            bool selected = Attributes.GetTopLevel.Selected;

            // One white material is built per call and shared by every mesh.
            var material = new Rhino.Display.DisplayMaterial(System.Drawing.Color.White);

            foreach (var filteredMesh in m_draw_list)
            {
                var mesh = filteredMesh.Mesh;
                if (mesh == null) continue;

                // When vertex colours don't match the vertex count they are replaced by grey for
                // every vertex; this changes a copy, not the stored mesh.
                if (mesh.VertexColors.Count != mesh.Vertices.Count)
                {
                    // For example, a mesh with 100 vertices and 0 colours is copied and given 100
                    // grey entries. A mesh whose counts already match is drawn unchanged.
                    mesh = mesh.DuplicateMesh();
                    mesh.VertexColors.Clear();
                    for (int i = 0; i < mesh.Vertices.Count; i++)
                    {
                        mesh.VertexColors.Add(System.Drawing.Color.Gray);
                    }
                }
                args.Display.DrawMeshShaded(mesh, material);
            }
        }

    }
} 
