using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI.Canvas;

using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.Input;

using GH_IO.Serialization;

using Prisarix.Core.Data;

using ModelMesh = Rhino.Geometry.Mesh;

namespace Prisarix.Grasshopper
{
    // This class demonstrates how to create derived classes of IGH_GeometricGoo and IGH_PreviewData
    // in order to add custom Rhino geometry objects to Grasshopper.
    // This class wraps a Rhino.Geometry.Mesh object. 

    #region PrisarixMesh

    /// <summary>
    /// A simple wrapper class for Prisarix's Mesh
    /// </summary>
    public class PrisarixMesh
    {
        /// <summary>
        /// Rhino.Geometry.Mesh
        /// </summary>
        public ModelMesh Mesh { get; set; }

        /// <summary>
        /// Stores the mesh by reference. Callers duplicate it when they need a separate copy.
        /// </summary>
        public PrisarixMesh(ModelMesh mesh)
        {
            Mesh = mesh;
        }
    }

    #endregion


    #region PrisarixMeshGoo

    /// <summary>
    /// Prisarix Mesh GH Goo
    /// </summary>
    public class GH_PrisarixMesh : GH_GeometricGoo<PrisarixMesh>, IGH_PreviewData
    {
        /// <summary>
        /// Archive key for the mesh JSON. Read and Write must use the same key.
        /// </summary>
        const string key = "PrisarixMesh";

        #region Constructors

        public GH_PrisarixMesh() { }

        public GH_PrisarixMesh(PrisarixMesh prisarixMesh) : base()
        {
            base.Value = prisarixMesh;
        }

        public GH_PrisarixMesh(ModelMesh mesh) : base()
        {
            base.Value = new PrisarixMesh(mesh);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Prisarix Mesh bounds
        /// </summary>
        public override BoundingBox Boundingbox
        {
            get
            {
                // The accurate bounding box, computed again on every call.
                return Value.Mesh.GetBoundingBox(true);
            }
        }

        /// <summary>
        /// Prisarix Mesh duplicate
        /// </summary>
        public override IGH_GeometricGoo DuplicateGeometry()
        {
            // The duplicate gets its own mesh, so edits to it do not reach this goo.
            return new GH_PrisarixMesh(Value.Mesh.DuplicateMesh());
        }

        /// <summary>
        /// Prisarix Mesh transformed bounds
        /// </summary>
        public override BoundingBox GetBoundingBox(Transform xform)
        {
            return Value.Mesh.GetBoundingBox(xform);
        }

        /// <summary>
        /// Prisarix Mesh morph transformation
        /// </summary>
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            // Morphs a copy, leaving the mesh that other parameters may still hold unchanged.
            var m = Value.Mesh.DuplicateMesh();
            xmorph.Morph(m);
            return new GH_PrisarixMesh(new PrisarixMesh(m));
        }

        /// <summary>
        /// Prisarix Mesh type name
        /// </summary>
        public override string TypeName
        {
            get { return "Prisarix Mesh"; }
        }

        /// <summary>
        /// Prisarix Mesh type description
        /// </summary>
        public override string TypeDescription
        {
            get { return "Prisarix Mesh"; }
        }

        /// <summary>
        /// Prisarix Mesh representation
        /// </summary>
        public override string ToString()
        {
            return $"Prisarix Mesh";
        }

        /// <summary>
        /// Prisarix Mesh transformation
        /// </summary>
        public override IGH_GeometricGoo Transform(Transform xform)
        {
            // Transforms a copy for the same reason as Morph.
            var m = Value.Mesh.DuplicateMesh();
            m.Transform(xform);
            return new GH_PrisarixMesh(new PrisarixMesh(m));
        }

        #region Preview

        #region IGH_PreviewData

        /// <summary>
        /// Gets a BoundingBox in world coordinates that encloses this preview. 
        /// </summary>
        /// <remarks>Return <see cref="BoundingBox.Empty"/> to indicate a preview that cannot be clipped.</remarks>
        public BoundingBox ClippingBox
        {
            get { return Value.Mesh.GetBoundingBox(true); }
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            args.Pipeline.DrawMeshShaded(Value.Mesh, args.Material);
        }

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            args.Pipeline.DrawMeshWires(Value.Mesh, args.Color);
        }

        #endregion

        #endregion

        #endregion


        #region IO Methods

        /// <summary>
        /// Prisarix Mesh deserializer
        /// </summary>
        /// <remarks>Read/Write (normal)</remarks>
        public override bool Read(GH_IReader reader)
        {
            // A missing key leaves Value unchanged and still reports success. The cast throws if
            // the JSON holds a non-mesh geometry.
            if (reader.ItemExists(key))
            {
                string ws = reader.GetString(key);
                Value = new PrisarixMesh((ModelMesh)CommonObject.FromJSON(ws));
            }
            return true;
        }

        /// <summary>
        /// Prisarix Mesh serializer
        /// </summary>
        /// <remarks>Read/Write (normal)</remarks>
        public override bool Write(GH_IWriter writer)
        {
            // Skips the key when Value is null, which matches the key check in Read.
            if (this.Value != null)
            {
                writer.SetString(key, this.Value.Mesh.ToJSON(new SerializationOptions()));
            }
            return true;
        }

        #endregion


        #region Casting methods

        /// <summary>
        /// converts this instance to some other type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="target"></param>
        /// <returns></returns>
        public override bool CastTo<T>(ref T target)
        {
            // Prisarix Mesh to Mesh
            if (typeof(T) == typeof(ModelMesh))
            {
                // Hands out the wrapped mesh itself, not a copy.
                target = (T)(object)Value.Mesh;
                return true;
            }
            // Prisarix Mesh to Mesh Goo
            if (typeof(T) == typeof(GH_Mesh))
            {
                target = (T)(object)new GH_Mesh(Value.Mesh);
                return true;
            }
            return false;
        }

        /// <summary>
        /// converts an instance of another type to this instance type
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public override bool CastFrom(object source)
        {
            // Mesh Goo to Prisarix Mesh
            if (source is GH_Mesh)
            {
                // Only GH_Mesh is accepted. A bare Mesh or any other source returns false.
                var m = ((GH_Mesh)source).Value;

                // A GH_Mesh with no mesh is rejected instead of being wrapped.
                if (m is null)
                    return false;

                Value = new PrisarixMesh(m);
                return true;
            }

            return false;
        }

        #endregion
    }

    #endregion

    #region PrisarixMeshParam

    /// <summary>
    /// Prisarix Mesh parameter
    /// </summary>
    public class PrisarixMeshParam : GH_PersistentGeometryParam<GH_PrisarixMesh>, IGH_BakeAwareObject, IGH_PreviewObject
    {
        /// <summary>
        /// Persistent parameter for Prisarix meshes. It picks meshes with their user strings from the
        /// model, previews them, and bakes them back with those strings.
        /// </summary>
        string m_expression;
        bool m_hidden;

        /// <summary>
        /// parameter exposure in the toolbar
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.tertiary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.prisarix2_icon_PrisarixMeshParamComponent; }
        }

        /// <summary>
        /// contructor section
        /// </summary>
        public PrisarixMeshParam()
            : base(new GH_InstanceDescription("Prisarix Mesh", "Prisarix Mesh", "Prisarix Mesh", PrisarixDefault.Category, PrisarixDefault.SubCategoryParams))
        {
            m_expression = null;
            m_hidden = false;
        }

        #region Display

        /// <summary>
        /// Cache of the valid meshes to draw. Null means it has not been built yet.
        /// </summary>
        private List<ModelMesh> m_draw_list;

        /// <summary>
        /// Clears the runtime collected data. This method also clears the volatile track collection.
        /// If overridden, always remember to call the base class implementation or clear the volatileData and all branches manually.
        /// </summary>
        public override void ClearData()
        {
            // Drops the cache with the data, so the next draw rebuilds it from the new data.
            base.ClearData();
            m_draw_list = null;
        }

        private void BuildDrawList()
        {
            // With no data the cache stays null, so each draw tries to build it again.
            int count = m_data.DataCount;
            //At this point, create a display list of all the meshes we know about,
            //removing invalid meshes as it goes.
            if (count == 0)
                return;

            m_draw_list = new List<ModelMesh>(count);

            //Iterate over each branch in the tree.
            foreach (List<GH_PrisarixMesh> list in m_data.Branches)
            {
                // Null branches and null items are skipped. Invalid meshes stay in the data but
                // are left out of the preview.
                if (list is not null)
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i] != null)
                        {
                            ModelMesh? mesh = list[i].Value.Mesh;

                            if (mesh.IsValid)
                                m_draw_list.Add(mesh);
                        }
                    }
            }

            // Capacity was set to the full data count. Here it shrinks to the meshes actually
            // kept.
            m_draw_list.TrimExcess();
        }

        /// <summary>
        /// display mesh wires
        /// </summary>
        /// <param name="args"></param>
        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (m_draw_list == null) BuildDrawList();
            if (m_draw_list == null || m_draw_list.Count == 0) return;
            // Meshes are drawn only while the parameter is selected.
            if (Attributes.GetTopLevel.Selected)
            {
                foreach (ModelMesh mesh in m_draw_list)
                    args.Display.DrawMeshShaded(mesh, args.ShadeMaterial);
            }
        }

        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
        }


        /// <summary>
        /// IGH_PreviewObject Interface Member
        /// </summary>
        public bool IsPreviewCapable { get { return true; } }

        public bool IsBakeCapable { get { return true; } }
        #endregion

        #region Grasshopper Internals

        /// <summary>
        /// The base class uses this to create empty goo, for example before reading persistent
        /// data.
        /// </summary>
        protected override GH_PrisarixMesh InstantiateT() => new GH_PrisarixMesh();

        public override Guid ComponentGuid
        {
            // This GUID identifies the parameter in saved definitions and must not change.
            get { return new Guid("7ede422f-80e3-4a80-8f19-706300270c99"); }
        }

        /// <summary>
        /// Indicates whether the preview of this parameter is hidden.
        /// </summary>
        public bool Hidden
        {
            get { return m_hidden; }
            set
            {
                m_hidden = value;
            }
        }

        #endregion

        #region IGH_BakeAwareObject Interface Member
        /// <summary>
        /// Bounding box enclosing the preview of this parameter.
        /// </summary>
        public BoundingBox ClippingBox
        {
            get
            {
                return Preview_ComputeClippingBox();
            }
        }

        /// <summary>
        /// IGH_BakeAwareObject Interface Member
        /// </summary>
        public void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
            ObjectAttributes att = new ObjectAttributes();
            BakeGeometry(doc, att, obj_ids);
        }

        public void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            // Null items are skipped. Every remaining item is treated as a GH_PrisarixMesh.
            foreach (IGH_Goo mesh in VolatileData.AllData(true))
            {
                // Each mesh gets its own copy of the attributes, so one mesh's user strings never
                // carry over to the next.
                var attribute = att.Duplicate();
                var geo = ((GH_PrisarixMesh)mesh).Value.Mesh;

                // Metadata stored under Key.METADATA_GH when the mesh was picked becomes object
                // user strings again. A null value becomes a null string.
                ArchivableDictionary? data = (ArchivableDictionary?)geo.UserDictionary[Key.METADATA_GH];
                if(data != null)
                {
                    foreach(var kv in data) attribute.SetUserString(kv.Key, kv.Value?.ToString());
                }

                var model_guid = doc.Objects.AddMesh(geo, attribute);
                // A failed add returns Guid.Empty and is left out of obj_ids.
                if (model_guid != Guid.Empty) obj_ids.Add(model_guid);
            }
        }
        #endregion

        #region Parameter Management

        /// <summary>
        /// This is a position-reserving method.
        /// When plural mesh values are required, this function is called.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<GH_PrisarixMesh> values)
        {
            // The prompt accepts an empty selection, but the check below treats that as cancel.
            var rc = RhinoGet.GetMultipleObjects("Select meshes", true, ObjectType.Mesh, out var objRef);

            if (rc != Result.Success || objRef is null || objRef.Length == 0)
                return GH_GetterResult.cancel;

            // Invalid meshes are skipped below, so the list can end shorter, or even empty, and
            // still return success.
            values = new (objRef.Length);

            foreach (var r in objRef)
            {
                var mesh = r.Mesh();
                
                if (mesh is null || mesh.IsValid is  false)
                {
                    continue;
                }

                // Works on a duplicate, so edits downstream never change the model object's mesh.
                GH_PrisarixMesh prisarixMesh = new GH_PrisarixMesh(mesh.DuplicateMesh());

                var att = r.Object().Attributes;
                var all = att.GetUserStrings().AllKeys;
                Metadata data = new Metadata();
                foreach(var k in all) data[k] = att.GetUserString(k);
                // The existing user dictionary is cleared, so the picked object's user strings are
                // its only metadata.
                prisarixMesh.Value.Mesh.UserDictionary.Clear();
                prisarixMesh.Value.Mesh.UserDictionary.Set(Key.METADATA_GH, data.Clone());

                values.Add(prisarixMesh);
            }

            return GH_GetterResult.success;
        }

        /// <summary>
        /// This is a position-reserving method.
        /// When a single mesh value is required, this function is called.
        /// </summary>
        protected override GH_GetterResult Prompt_Singular(ref GH_PrisarixMesh value)
        {
            // Unlike the plural prompt, a null or invalid mesh cancels the whole pick.
            var rc = RhinoGet.GetOneObject("Select a mesh", true, ObjectType.Mesh, out var objRef);

            if (rc != Result.Success || objRef is null)
                return GH_GetterResult.cancel;

            var mesh = objRef.Mesh();
            if (mesh is null || mesh.IsValid is  false)
                return GH_GetterResult.cancel;

            value = new(mesh.DuplicateMesh());

            var att = objRef.Object().Attributes;
            var all = att.GetUserStrings().AllKeys;
            Metadata data = new Metadata();
            foreach(var k in all) data[k] = att.GetUserString(k);
            // The user dictionary is cleared and filled as in Prompt_Plural, so both paths store
            // metadata the same way.
            value.Value.Mesh.UserDictionary.Clear();
            value.Value.Mesh.UserDictionary.Set(Key.METADATA_GH, data.Clone());
            
            return GH_GetterResult.success;
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
        }

        #endregion
    }
    #endregion

}
