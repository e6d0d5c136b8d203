/*
 * Wraps a Rhino PolylineCurve as Grasshopper geometry so it can be previewed, transformed,
 * morphed, saved as JSON and cast to other curve types. Transform and Morph work on a duplicate
 * and return new goo, leaving this one unchanged. Casting in accepts only a GH_Curve whose value
 * is already a PolylineCurve.
 */
using System.Text;
using Rhino;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Polyline = Rhino.Geometry.Polyline;

namespace Prisarix.Grasshopper
{
    public class PrisarixPolyline
    {
        public PolylineCurve Curve {get;set;}

        public PrisarixPolyline(PolylineCurve plc)
        {
            Curve = plc;
        }
    }

    public class GH_PrisarixPolyline : GH_GeometricGoo<PrisarixPolyline>, IGH_PreviewData
    {
        private const string key = "PrisarixPolyline";

        public GH_PrisarixPolyline() { }

        public GH_PrisarixPolyline(PrisarixPolyline prisarixPl)
        {
            this.Value = prisarixPl;
        }
      
        public GH_PrisarixPolyline(PolylineCurve plc)
        {
            this.Value = new PrisarixPolyline(plc);
        }

        /// <summary>
        /// GetBoundingBox(true) asks for an accurate box rather than a fast estimate; Value and its
        /// Curve must be set.
        /// </summary>
        public override BoundingBox Boundingbox => Value.Curve.GetBoundingBox(true);

        public override string TypeName => "Prisarix Polyline";

        public override string TypeDescription => "Prisarix Polyline";

        #region Capsulator Code

        public BoundingBox ClippingBox => Value.Curve.GetBoundingBox(true);

        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            args.Pipeline.DrawCurve(Value.Curve, args.Color);
        }

        #endregion

        /// <summary>
        ///  Duplication !!!1!!!1111111
        /// </summary>
        /// <returns></returns>
        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new GH_PrisarixPolyline(Value.Curve.DuplicateCurve() as PolylineCurve);
        }

        public override BoundingBox GetBoundingBox(Transform xform)
        {
            return Value.Curve.GetBoundingBox(xform);
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            // The duplicate takes the morph, so the curve held here keeps its shape; the result is
            // cast back with as, which gives null for anything that is not a PolylineCurve.
            var curve = Value.Curve.DuplicateCurve();
            xmorph.Morph(curve);
            return new GH_PrisarixPolyline(new PrisarixPolyline(curve as PolylineCurve));
        }

        public override string ToString()
        {
            return "Prisarix Polyline";
        }

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            // Same duplicate-then-change steps as Morph, for a plain transform.
            var curve = Value.Curve.DuplicateCurve();
            curve.Transform(xform);
            return new GH_PrisarixPolyline(new PrisarixPolyline(curve as PolylineCurve));
        }

        public override bool Read(GH_IReader reader)
        {
            // A missing key leaves Value as it was, and the read still returns true.
            if (reader.ItemExists(key))
            {
                string s = reader.GetString(key);
                Value = new PrisarixPolyline(Rhino.Runtime.CommonObject.FromJSON(s) as PolylineCurve);
            }
            return true;
        }

        public override bool Write(GH_IWriter writer)
        {
            if (Value != null)
            {
                // Stored as JSON under the key "PrisarixPolyline", which Read looks for.
                writer.SetString(key, Value.Curve.ToJSON(new Rhino.FileIO.SerializationOptions()));
            }
            return true;
        }

        /// <summary>
        /// PolylineCurve and Curve targets receive the held instance itself, not a copy, so changes
        /// made through them reach this goo.
        /// </summary>
        public override bool CastTo<T>(ref T target)
        {
            if (typeof(T) == typeof(PolylineCurve))
            {
                target = (T)(object)Value.Curve;
                return true;
            }

            if (typeof(T) == typeof(Curve))
            {
                target = (T)(object)Value.Curve;
                return true;
            }

            if (typeof(T) == typeof(Polyline))
            {
                // Polyline targets receive the vertex list extracted by TryGetPolyline.
                var TryCorvert = Value.Curve.TryGetPolyline(out Polyline polyline);
                target = (T)(object)polyline;
                return true;
            }
            
            if (typeof(T) == typeof(GH_Curve))
            {
                // GH_Curve wraps the same curve for standard Grasshopper curve inputs.
                target = (T)(object)new GH_Curve(Value.Curve);
                return true;
            }

            return false;
        }

        public override bool CastFrom(object source)
        {
            // Only a GH_Curve holding a PolylineCurve is accepted: one holding a NurbsCurve, or a
            // bare PolylineCurve not wrapped in GH_Curve, returns false.
            if (source is GH_Curve gHCure)
            {
                if (gHCure.Value is PolylineCurve PLC)
                {
                    Value = new PrisarixPolyline(PLC);
                    return true;
                }
            }
            return false;
        }
    }
}
