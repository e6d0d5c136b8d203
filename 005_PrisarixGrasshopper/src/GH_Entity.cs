/*
 * Wraps any value of type T as Grasshopper data, taking its type name and description from a D
 * instance shared by every wrapper with the same T and D. Casting in first asks goo sources to
 * cast themselves to T and then falls back to a direct type match. Casting out yields the raw
 * value or a new wrapper around it, and scripts receive the raw value.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Prisarix.Core;

namespace Prisarix.Grasshopper
{
    public class GH_Entity<T, D> : GH_Goo<T>  where D : GH_EntityDescription, new()
    {
        public static GH_EntityDescription Description;

        public GH_Entity(T entity)
        {
            Value = entity;
        }

        /// <summary>
        /// Runs once per closed generic type before its first use, so each T and D pair holds its
        /// own Description.
        /// </summary>
        static GH_Entity()
        {
            Description = new D();
        }

        public override bool IsValid => Value != null; 

        public override IGH_Goo Duplicate()
        {
            // When T is a reference type, the copy holds the same Value, not a clone of it.
            return new GH_Entity<T, D>(Value);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public GH_Entity() : base()
        {
            Value = default(T);
        }

        public override string TypeName => Description.TypeName;
        public override string TypeDescription => Description.TypeDescription;

        /// <summary>
        /// A null source is rejected at once; a goo source must cast exactly to T, and any other
        /// object must itself be a T.
        /// </summary>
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
                target = (Q)(object)new GH_Entity<T, D>(Value);
                return true;
            }
            return false;
        }

        public override object ScriptVariable()
        {
            return Value;
        }
    }
}
