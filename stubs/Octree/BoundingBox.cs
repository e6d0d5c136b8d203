// Stands in for the Octree library's BoundingBox: an axis-aligned box given by centre and size.
using System.Numerics;

namespace Octree
{
    public struct BoundingBox
    {
        public BoundingBox(Vector3 center, Vector3 size)
        {
            Center = center;
            Size = size;
        }

        public Vector3 Center { get; set; }
        public Vector3 Size { get; set; }
        public Vector3 Min => Center - Size / 2;
        public Vector3 Max => Center + Size / 2;

        /// <summary>Boxes that touch count as intersecting.</summary>
        public bool Intersects(BoundingBox other)
        {
            Vector3 a = Min, b = Max, c = other.Min, d = other.Max;
            return a.X <= d.X && c.X <= b.X && a.Y <= d.Y && c.Y <= b.Y && a.Z <= d.Z && c.Z <= b.Z;
        }

        public bool Contains(BoundingBox other)
        {
            Vector3 a = Min, b = Max, c = other.Min, d = other.Max;
            return a.X <= c.X && d.X <= b.X && a.Y <= c.Y && d.Y <= b.Y && a.Z <= c.Z && d.Z <= b.Z;
        }
    }
}
