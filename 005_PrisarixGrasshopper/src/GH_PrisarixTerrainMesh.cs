/*
 * Wraps a PrisarixTerrainMesh so Grasshopper can carry, preview, transform and save it as
 * geometry. Bounding boxes and drawing read Value.Mesh directly. DuplicateGeometry, Transform and
 * Morph each copy the mesh first and wrap the copy in a new PrisarixTerrainMesh, so the original
 * stays untouched and the new wrapper starts with default minZ, maxZ and WireColor. Persistence
 * stores only the mesh as JSON under one key, and CastTo hands the inner mesh to plain Mesh
 * parameters.
 */
using System.Text;

using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Grasshopper wrapper for PrisarixTerrainMesh; every geometric operation works on Value.Mesh and
    /// assumes both are non-null.
    /// </summary>
    public class GH_PrisarixTerrainMesh : GH_GeometricGoo<PrisarixTerrainMesh>, IGH_PreviewData
    {
        /// <summary>
        /// Used as the archive key, the type name, the type description and the ToString text.
        /// </summary>
        private const string key = "PrisarixTerrainMesh";

        public GH_PrisarixTerrainMesh() { }

        public GH_PrisarixTerrainMesh(PrisarixTerrainMesh prisarixPl)
        {
            Value = prisarixPl;
        }

        public GH_PrisarixTerrainMesh(Mesh mesh, Prisarix.Core.Data.Key.PrisarixStreetLevel level)
        {
            Value = new PrisarixTerrainMesh(mesh);
        }

        public override BoundingBox Boundingbox
        {
            // Passing true asks Rhino for an accurate box rather than a fast estimate.
            get { return Value.Mesh.GetBoundingBox(true); }
        }

        public override string TypeName
        {
            get { return key; }
        }

        public override string TypeDescription
        {
            get { return key; }
        }

        public BoundingBox ClippingBox => Value.Mesh.GetBoundingBox(true);

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            args.Pipeline.DrawMeshShaded(Value.Mesh, args.Material);
        }

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            args.Pipeline.DrawMeshWires(Value.Mesh, args.Color);
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new GH_PrisarixTerrainMesh(new PrisarixTerrainMesh(Value.Mesh.DuplicateMesh()));
        }

        public override BoundingBox GetBoundingBox(Transform xform)
        {
            return Value.Mesh.GetBoundingBox(xform);
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            // Morphing works on a duplicate because SpaceMorph.Morph changes the geometry it is
            // given in place.
            Mesh mesh = Value.Mesh.DuplicateMesh();
            xmorph.Morph(mesh);
            return new GH_PrisarixTerrainMesh(new PrisarixTerrainMesh(mesh));
        }

        public override string ToString()
        {
            return key;
        }

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            Mesh mesh = Value.Mesh.DuplicateMesh();
            // The transform is applied to a duplicate, so the stored mesh keeps its coordinates.
            mesh.Transform(xform);
            return new GH_PrisarixTerrainMesh(new PrisarixTerrainMesh(mesh));
        }

        public override bool Read(GH_IReader reader)
        {
            // When the key is absent, Value is left as it was and true is still returned, so a
            // missing item is not reported as a read failure.
            if (reader.ItemExists(key))
            {
                string strjson = reader.GetString(key);
                Value = new PrisarixTerrainMesh((Mesh)Mesh.FromJSON(strjson));
            }

            return true;
        }

        public override bool Write(GH_IWriter writer)
        {
            if (Value != null)
            {
                // The mesh is written as JSON with default serialization options, and Read
                // reverses this with Mesh.FromJSON under the same key.
                writer.SetString(key, Value.Mesh.ToJSON(new Rhino.FileIO.SerializationOptions()));
            }

            return true;
        }

        public override bool CastTo<T>(ref T target)
        {
            // Only the exact Mesh type is handled. The target receives the stored mesh reference
            // itself, so edits made through it reach this wrapper.
            if (typeof(T) == typeof(Mesh))
            {
                target = (T)(object)Value.Mesh;
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
