using Rhino.Geometry;
using Grasshopper.Kernel.Types;

namespace Prisarix.Grasshopper
{
    public partial class GH_MetaPoint
    {
        public override BoundingBox GetBoundingBox(Transform xform) => Value.Point.GetBoundingBox(xform);

        /// <summary>
        /// Transforms a duplicate so the stored point stays unchanged; the duplicate keeps the
        /// point's UserDictionary and so its metadata.
        /// </summary>
        public override IGH_GeometricGoo Transform(Transform xform)
        {
            var point = Value.Point.Duplicate() as Point;
            point.Transform(xform);
            return new GH_MetaPoint(point);
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            var point = Value.Point.Duplicate() as Point;
            xmorph.Morph(point);
            return new GH_MetaPoint(point);
        }
    }
}
