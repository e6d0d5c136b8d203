/*
 * Lets Grasshopper carry a transit element that is either a point or a polyline curve, together
 * with its transit mode. Every geometric member checks IsPoint and then uses Pt or Curve.
 * Transform and Morph act on a duplicate of the chosen geometry and build a new PrisarixTransitGeo
 * with the same mode. Write stores the geometry as JSON under a point key or a polyline key, plus
 * the mode as an integer, and Read chooses its branch from whichever geometry key is present.
 * CastTo offers curve, polyline and point views to other Grasshopper parameters.
 */
using System.Text;

using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Polyline = Rhino.Geometry.Polyline;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Wrapper for PrisarixTransitGeo; each member branches on IsPoint to use Pt or Curve.
    /// </summary>
    public class GH_PrisarixTransitGeo : GH_GeometricGoo<PrisarixTransitGeo>, IGH_PreviewData
    {
        /// <summary>
        /// The two geometry keys tell Read which shape was saved. Only one of them is written per
        /// item, and it is always written alongside transitModeKey.
        /// </summary>
        private const string polylineKey = "PrisarixTransitGeo_Polyline";
        private const string pointKey = "PrisarixTransitGeo_Point";
        private const string transitModeKey = "TransitMode";

        public GH_PrisarixTransitGeo() { }

        public GH_PrisarixTransitGeo(PrisarixTransitGeo prisarixPl)
        {
            Value = prisarixPl;
        }
        public GH_PrisarixTransitGeo(PolylineCurve plc, Core.Data.Key.PrisarixTransitMode transitMode)
        {
            Value = new PrisarixTransitGeo(plc, transitMode);
        }
        public GH_PrisarixTransitGeo(Point pt, Core.Data.Key.PrisarixTransitMode transitMode)
        {
            Value = new PrisarixTransitGeo(pt, transitMode);
        }
        public override BoundingBox Boundingbox
        {
            // A point item measures its Point. Every other item measures Curve, which is the
            // polyline passed to the curve constructor.
            get { return Value.IsPoint ? Value.Pt.GetBoundingBox(true) : Value.Curve.GetBoundingBox(true); }
        }

        public override string TypeName
        {
            get { return "PrisarixTransitGeo"; }
        }

        public override string TypeDescription
        {
            get { return "PrisarixTransitGeo"; }
        }

        public BoundingBox ClippingBox => Value.IsPoint ? Value.Pt.GetBoundingBox(true) : Value.Curve.GetBoundingBox(true);

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {

        }

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {

        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            // The point branch passes the existing Pt. The curve branch duplicates the curve and
            // casts it back with as PolylineCurve, which gives null if the duplicate is not of
            // that type.
            if (Value.IsPoint) return new GH_PrisarixTransitGeo(Value.Pt, Value.TransitMode);
            return new GH_PrisarixTransitGeo(Value.Curve.DuplicateCurve() as PolylineCurve, Value.TransitMode);
        }

        public override BoundingBox GetBoundingBox(Transform xform)
        {
            if (!Value.IsPoint) return Value.Curve.GetBoundingBox(xform);
            return Value.Pt.GetBoundingBox(xform);
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            if (!Value.IsPoint)
            {
                // Curves are duplicated before morphing because SpaceMorph.Morph alters its
                // argument in place.
                Curve curve = Value.Curve.DuplicateCurve();
                xmorph.Morph(curve);
                return new GH_PrisarixTransitGeo(new PrisarixTransitGeo(curve as PolylineCurve, Value.TransitMode));
            }

            // Point.Duplicate returns a GeometryBase, so the morphed copy is cast back to Point
            // before it is wrapped.
            GeometryBase geo = Value.Pt.Duplicate();
            xmorph.Morph(geo);
            return new GH_PrisarixTransitGeo(new PrisarixTransitGeo(geo as Point, Value.TransitMode));
        }

        public override string ToString()
        {
            return "PrisarixTransitGeo";
        }

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            if (!Value.IsPoint)
            {
                // The transform is applied to a duplicate, so the stored curve or point keeps its
                // position.
                Curve curve = Value.Curve.DuplicateCurve();
                curve.Transform(xform);
                return new GH_PrisarixTransitGeo(new PrisarixTransitGeo(curve as PolylineCurve, Value.TransitMode));
            }

            GeometryBase geo = Value.Pt.Duplicate();
            geo.Transform(xform);
            return new GH_PrisarixTransitGeo(new PrisarixTransitGeo(geo as Point, Value.TransitMode));
        }

        public override bool Read(GH_IReader reader)
        {
            // The polyline key is tested first, so an archive holding both geometry keys is read
            // as a curve. Without transitModeKey neither branch runs, Value stays unchanged, and
            // true is still returned.
            if (reader.ItemExists(polylineKey) && reader.ItemExists(transitModeKey))
            {
                string strjson = reader.GetString(polylineKey);
                int mode = reader.GetInt32(transitModeKey);
                // The mode round-trips by its underlying integer value, matching the (int) cast in
                // Write.
                Value = new PrisarixTransitGeo((PolylineCurve)PolylineCurve.FromJSON(strjson), (Core.Data.Key.PrisarixTransitMode)mode);
            }
            else if (reader.ItemExists(pointKey) && reader.ItemExists(transitModeKey))
            {
                string strjson = reader.GetString(pointKey);
                int mode = reader.GetInt32(transitModeKey);
                Value = new PrisarixTransitGeo((Point)Point.FromJSON(strjson), (Core.Data.Key.PrisarixTransitMode)mode);
            }

            return true;
        }

        public override bool Write(GH_IWriter writer)
        {
            if (Value != null)
            {
                // Items with IsPoint false are saved through Curve, and items with IsPoint true
                // are saved through Pt.
                if (!Value.IsPoint)
                {
                    writer.SetString(polylineKey, Value.Curve.ToJSON(new Rhino.FileIO.SerializationOptions()));
                    writer.SetInt32(transitModeKey, (int)Value.TransitMode);
                }
                else
                {
                    writer.SetString(pointKey, Value.Pt.ToJSON(new Rhino.FileIO.SerializationOptions()));
                    writer.SetInt32(transitModeKey, (int)Value.TransitMode);
                }
            }

            return true;
        }

        public override bool CastTo<T>(ref T target)
        {
            // Both the PolylineCurve and the Curve requests return the stored Curve reference
            // itself.
            if (typeof(T) == typeof(PolylineCurve))
            {
                target = (T)(object)Value.Curve;
                return true;
            }
            else if (typeof(T) == typeof(Curve))
            {
                target = (T)(object)Value.Curve;
                return true;
            }
            else if (typeof(T) == typeof(Polyline))
            {
                // A polyline is obtained through TryGetPolyline. Only a missing curve returns
                // false.
                if (Value.Curve == null) return false;
                Value.Curve.TryGetPolyline(out Polyline polyline);
                target = (T)(object)polyline;
                return true;
            }
            else if (typeof(T) == typeof(GH_Curve))
            {
                // Wrapped casts build fresh GH_Curve, GH_Point and GH_MetaPoint goo. GH_Point
                // takes only the point's Location, while GH_MetaPoint takes the Point object.
                target = (T)(object)new GH_Curve(Value.Curve);
                return true;
            }
            else if (typeof(T) == typeof(GH_Point))
            {
                target = (T)(object)new GH_Point(Value.Pt.Location);
                return true;
            }
            else if (typeof(T) == typeof(GH_MetaPoint))
            {
                target = (T)(object)new GH_MetaPoint(Value.Pt);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
