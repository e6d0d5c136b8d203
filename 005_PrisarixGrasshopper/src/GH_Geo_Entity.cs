/*
 * Geometric counterpart of the plain entity wrapper: it holds a T, casts in from goo that can cast
 * to T or from a T itself, and casts out to T or to a plain GH_Entity with the same D. Its type
 * name and description are fixed strings rather than read from the D description.
 */
using Rhino.Geometry;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;

using Prisarix.Core;

namespace Prisarix.Grasshopper
{
    public partial class GH_Geo_Entity<T, D> : GH_GeometricGoo<T> where D : GH_EntityDescription, new()
    {
        public static GH_EntityDescription Description;

        public GH_Geo_Entity() { }

        public GH_Geo_Entity(T entity)
        {
            Value = entity;
        }

        /// <summary>
        /// Each T and D pair gets its own Description, created once before first use.
        /// </summary>
        static GH_Geo_Entity()
        {
            Description = new D();
        }

        public override BoundingBox Boundingbox => new BoundingBox();

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return null;
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public override string TypeName => "CR";
        public override string TypeDescription => "CR";

        public override bool CastFrom(object source)
        {
            if (source == null) return false;

            if (source is IGH_Goo ghgoo && ghgoo.CastTo(out T target))
            {
                Value = target;
                return true;
            }

            switch (source)
            {
                case T val: Value = val; return true;
                default: return false;
            }
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(T))
            {
                target = (Q)(object)Value;
                return true;
            }
            if (typeof(Q) == typeof(GH_Goo<T>))
            {
                // The result is a non-geometric GH_Entity wrapping the same Value, reached only
                // when Q is exactly GH_Goo<T>.
                target = (Q)(object)new GH_Entity<T, D>(Value);
                return true;
            }
            return false;
        }
    }
}
