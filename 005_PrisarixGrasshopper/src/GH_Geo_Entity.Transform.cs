using Rhino.Geometry;
using Grasshopper.Kernel.Types;

namespace Prisarix.Grasshopper
{
    public partial class GH_Geo_Entity<T, D>
    {
        /// <summary>
        /// Empty like Boundingbox: the value has no geometry.
        /// </summary>
        public override BoundingBox GetBoundingBox(Transform xform) => new BoundingBox();

        /// <summary>
        /// The value has no geometry to move, so the goo is returned as it is.
        /// </summary>
        public override IGH_GeometricGoo Transform(Transform xform) => this;

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => this;
    }
}
