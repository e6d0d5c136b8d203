/*
 * Wraps a PrisarixBuildingGeo (outline curve, display mesh and building type) as Grasshopper
 * geometric goo so it can pass through parameters, be transformed, saved and cast. Bounding and
 * clipping boxes come from the mesh only. Transform, Morph and DuplicateGeometry copy curve and
 * mesh before changing them and return a new wrapper. Write saves curve and mesh as Rhino JSON and
 * the type as an integer, and Read reverses this. Viewport drawing here is left empty.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Rhino.Geometry;
using Rhino.FileIO;
using Rhino.Runtime;
using Rhino.Collections;
using Prisarix.Core.Data;
using System;
using Polyline = Rhino.Geometry.Polyline;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Handle PrisarixBuildingGeo to work with: Grasshopper:
    /// Preview, Duplication, Bounding Box, etc.
    /// </summary>
    public class GH_PrisarixBuildingGeo : GH_GeometricGoo<PrisarixBuildingGeo>, IGH_PreviewData
    {
        /// <summary>
        /// Item names shared by Write and Read; renaming them stops canvases saved under the old
        /// names from restoring their value.
        /// </summary>
        private const string key = "PrisarixBuildingGeo_Curve";
        private const string key2 = "PrisarixBuildingGeo_Mesh";
        private const string key3 = "PrisarixBuildingGeo_Type";

        public GH_PrisarixBuildingGeo() { }

        public GH_PrisarixBuildingGeo(PrisarixBuildingGeo prisarixPl) 
        {
            this.Value = prisarixPl;
        }

        public GH_PrisarixBuildingGeo(PolylineCurve plc, Mesh mesh, Key.PrisarixBuildingType buildingType)
        {
            // Unlike the block wrapper, building construction reads no curve metadata, so any
            // curve and mesh are accepted as given.
            this.Value = new PrisarixBuildingGeo(plc, mesh, buildingType);
        }

        //
        // Summary:
        //     Gets the boundingbox of this geometry.
        public override BoundingBox Boundingbox
        {
            get
            {
                // Bounds ignore the curve; Value and its Mesh must be set, or this throws.
                return Value.Mesh.GetBoundingBox(accurate: true);
            }
        }

        //
        // Summary:
        //     Gets the type name of this goo instance.
        public override string TypeName
        {
            get
            {
                return "PrisarixBuildingGeo";
            }
        }

        //
        // Summary:
        //     Gets the type description of this goo instance.
        public override string TypeDescription
        {
            get
            {
                return "PrisarixBuildingGeo";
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
            // Copies curve and mesh so the duplicate shares no geometry with this instance; the
            // enum type is copied by value.
            return new GH_PrisarixBuildingGeo(Value.Curve.DuplicateCurve() as PolylineCurve, Value.Mesh.DuplicateMesh(), Value.BuildingType);
        }

        public override BoundingBox GetBoundingBox(Transform xform)
        {
            // Returns the mesh's box under the transform without moving the stored mesh.
            return Value.Mesh.GetBoundingBox(xform);
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            // Morphing acts on copies, leaving this goo unchanged.
            Curve curve = Value.Curve.DuplicateCurve();
            xmorph.Morph(curve);
            var mesh = Value.Mesh.DuplicateMesh();
            xmorph.Morph(mesh);
            return new GH_PrisarixBuildingGeo(new PrisarixBuildingGeo(curve as PolylineCurve, mesh, Value.BuildingType));
        }

        public override string ToString()
        {
            return "PrisarixBuildingGeo";
        }

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            // The stored curve and mesh stay untouched; only the copies are moved.
            Curve curve = Value.Curve.DuplicateCurve();
            curve.Transform(xform);
            var mesh = Value.Mesh.DuplicateMesh();
            mesh.Transform(xform);
            return new GH_PrisarixBuildingGeo(new PrisarixBuildingGeo(curve as PolylineCurve, mesh, Value.BuildingType));
        }

        /// <summary>
        /// This is for serialize to save Prisarix Building data in GH canvas
        /// Convert Rhino data to JSON and vice versa
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public override bool Read(GH_IReader reader)
        {
            // Value is replaced only when both curve and mesh items exist; otherwise it stays as
            // it was and the method still reports success.
            if (reader.ItemExists(key) && reader.ItemExists(key2))
            {
                string str = reader.GetString(key);
                // Reverses ToJSON in Write; the cast throws if the JSON holds another geometry
                // type.
                var plc = (PolylineCurve)Rhino.Runtime.CommonObject.FromJSON(str);

                string str2 = reader.GetString(key2);
                Mesh mesh = (Mesh)Rhino.Runtime.CommonObject.FromJSON(str2);

                int buildingType = reader.GetInt32(key3);
                // Any stored integer is cast without range checks; a value outside the named types
                // renders white in GetBuildingColor.
                Key.PrisarixBuildingType type = (Key.PrisarixBuildingType)buildingType;
                this.Value = new PrisarixBuildingGeo(plc, mesh, type);
            }
            return true;
        }

        public override bool Write(GH_IWriter writer)
        {
            // A null Value writes nothing, so a later Read leaves Value unset.
            if (this.Value != null)
            {
                writer.SetString(key, this.Value.Curve.ToJSON(new SerializationOptions()));
                writer.SetString(key2, this.Value.Mesh.ToJSON(new SerializationOptions()));
                // Stored as the enum's integer, so reordering or renumbering PrisarixBuildingType
                // changes what saved files restore as.
                writer.SetInt32(key3, (int)this.Value.BuildingType);
            }
            return true;
        }

        public override bool CastTo<T>(ref T target)
        {
            if (typeof(T) == typeof(PolylineCurve))
            {
                // The stored curve itself is handed out, not a copy, for both PolylineCurve and
                // Curve targets.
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
                // Success is reported whatever TryGetPolyline returns.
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
