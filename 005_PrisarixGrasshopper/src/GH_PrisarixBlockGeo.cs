/*
 * Wraps a PrisarixBlockGeo (outline curve, display mesh and visualized key) as Grasshopper
 * geometric goo so it can pass through parameters, be transformed, saved and cast. Bounding and
 * clipping boxes come from the mesh alone. Transform, Morph and DuplicateGeometry copy curve and
 * mesh before changing them and build a new wrapper. Write stores curve and mesh as Rhino JSON
 * plus the key string, and Read rebuilds the value from those items. Viewport drawing here is left
 * empty.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Rhino.Geometry;
using Polyline = Rhino.Geometry.Polyline;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Handle PrisarixBlockGeo to work with Grasshopper
    /// Preview, Duplication, Bounding Box, etc.
    /// </summary>
    public class GH_PrisarixBlockGeo : GH_GeometricGoo<PrisarixBlockGeo>, IGH_PreviewData
    {
        /// <summary>
        /// Item names shared by Write and Read; renaming any of them stops canvases saved under the
        /// old names from restoring their value.
        /// </summary>
        private const string key = "PrisarixBlockGeo_Curve";
        private const string key2 = "PrisarixBlockGeo_Mesh";
        private const string key3 = "PrisarixBlockGeo_VisualizedKey";

        public GH_PrisarixBlockGeo() { }

        public GH_PrisarixBlockGeo(PrisarixBlockGeo prisarixPl)
        {
            this.Value = prisarixPl;
        }

        public GH_PrisarixBlockGeo(PolylineCurve plc, Mesh mesh, string key)
        {
            // The PrisarixBlockGeo constructor looks up this key in the curve's METADATA_GH user
            // dictionary to fill VisualizedValue, so the curve must carry that dictionary with an
            // entry for the key.
            this.Value = new PrisarixBlockGeo(plc, mesh, key);
        }

        //
        // Summary:
        //     Gets the type name of this goo instance.
        public override string TypeName
        {
            get
            {
                return "PrisarixBlockGeo";
            }
        }

        //
        // Summary:
        //     Gets the type description of this goo instance.
        public override string TypeDescription
        {
            get
            {
                return "PrisarixBlockGeo";
            }
        }

        public override string ToString()
        {
            return "PrisarixBlockGeo";
        }

        //
        // Summary:
        //     Gets the boundingbox of this geometry.
        public override BoundingBox Boundingbox
        {
            get
            {
                // The curve is ignored for bounds; Value and its Mesh must be set, or this throws.
                return Value.Mesh.GetBoundingBox(accurate: true);
            }
        }

        //
        // Summary:
        //     Gets the clipping box of this geometry. The clipping box is the boundary beyond
        //     which preview geometry is not to be drawn.
        public BoundingBox ClippingBox
        {
            get
            {
                return Value.Mesh.GetBoundingBox(accurate: true);
            }
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            // Dummy function to Grasshopper: so preview does not clash
        }

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            // Dummy function to Grasshopper: so preview does not clash
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            // Curve and mesh are copied, so the duplicate shares no geometry with this instance;
            // VisualizedValue is read again from the copied curve's metadata.
            return new GH_PrisarixBlockGeo(Value.Curve.DuplicateCurve() as PolylineCurve, Value.Mesh.DuplicateMesh(), Value.VisualizedKey);
        }

        public override BoundingBox GetBoundingBox(Transform xform)
        {
            // Computes the box of the mesh under the transform without moving the stored mesh.
            return Value.Mesh.GetBoundingBox(xform);
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            // Morphing works on copies, so the original goo is left unchanged and a new wrapper is
            // returned.
            Curve curve = Value.Curve.DuplicateCurve();
            xmorph.Morph(curve);
            var mesh = Value.Mesh.DuplicateMesh();
            xmorph.Morph(mesh);
            return new GH_PrisarixBlockGeo(new PrisarixBlockGeo(curve as PolylineCurve, mesh, Value.VisualizedKey));
        }

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            // As in Morph, the stored curve and mesh stay untouched; only the copies are moved.
            Curve curve = Value.Curve.DuplicateCurve();
            curve.Transform(xform);
            var mesh = Value.Mesh.DuplicateMesh();
            mesh.Transform(xform);
            return new GH_PrisarixBlockGeo(new PrisarixBlockGeo(curve as PolylineCurve, mesh, Value.VisualizedKey));
        }

        /// <summary>
        /// This is for serialize to save Prisarix Block data in GH canvas
        /// Convert Rhino data to JSON and vice versa
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public override bool Read(GH_IReader reader)
        {
            // Value is only replaced when both curve and mesh items exist; otherwise it stays as
            // it was and the method still reports success.
            if (reader.ItemExists(key) && reader.ItemExists(key2))
            {
                string str = reader.GetString(key);
                // Reverses the ToJSON call in Write; the cast throws if the stored JSON holds
                // another geometry type.
                PolylineCurve plc = (PolylineCurve)Rhino.Runtime.CommonObject.FromJSON(str);

                string str2 = reader.GetString(key2);
                Mesh mesh = (Mesh)Rhino.Runtime.CommonObject.FromJSON(str2);

                string visualKeyString = reader.GetString(key3);
                // VisualizedValue is not saved; the constructor derives it again from the restored
                // curve's metadata.
                this.Value = new PrisarixBlockGeo(plc, mesh, visualKeyString);
            }
            return true;
        }

        public override bool Write(GH_IWriter writer)
        {
            // A null Value writes no items, so a later Read finds nothing and leaves Value unset.
            if (this.Value != null)
            {
                writer.SetString(key, this.Value.Curve.ToJSON(new Rhino.FileIO.SerializationOptions()));
                writer.SetString(key2, this.Value.Mesh.ToJSON(new Rhino.FileIO.SerializationOptions()));
                writer.SetString(key3, this.Value.VisualizedKey);
            }
            return true;
        }

        public override bool CastTo<T>(ref T target)
        {
            if (typeof(T) == typeof(PolylineCurve))
            {
                // Hands out the stored curve itself, not a copy, for both PolylineCurve and Curve
                // targets.
                target = (T)(object)this.Value.Curve;
                return true;
            }
            else if (typeof(T) == typeof(Curve))
            {
                target = (T)(object)this.Value.Curve;
                return true;
            }
            else if (typeof(T) == typeof(Polyline))
            {
                // The cast reports success whatever TryGetPolyline returns.
                this.Value.Curve.TryGetPolyline(out var pl);
                target = (T)(object)pl;
                return true;
            }
            else if (typeof(T) == typeof(GH_Curve))
            {
                // The new GH_Curve wraps the same curve instance.
                target = (T)(object)new GH_Curve(this.Value.Curve);
                return true;
            }
            else if (typeof(T) == typeof(GH_Mesh))
            {
                target = (T)(object)new GH_Mesh(this.Value.Mesh);
                return true;
            }
            // Any other target type is refused.
            return false;
        }
    }
}
