// Stands in for the Octree library's PointOctree<T>: objects stored at points, found by distance.
using System;
using System.Collections.Generic;
using System.Numerics;

namespace Octree
{
    public class PointOctree<T>
    {
        private const int MaxPerNode = 8;
        private readonly float minNodeSize;
        private Node root;
        private readonly List<(T obj, Vector3 pos)> all = new List<(T, Vector3)>();

        /// <param name="initialWorldSize">Side length of the starting cube; it grows as points fall outside.</param>
        public PointOctree(float initialWorldSize, Vector3 initialWorldPos, float minNodeSize)
        {
            // The library handles a minNodeSize larger than initialWorldSize by lowering
            // minNodeSize to initialWorldSize. This stub does the reverse: it keeps minNodeSize
            // and widens the starting cube to match it.
            this.minNodeSize = Math.Max(minNodeSize, 1e-6f);
            root = new Node(initialWorldPos, Math.Max(initialWorldSize, this.minNodeSize));
        }

        public int Count => all.Count;

        public void Add(T obj, Vector3 objPos)
        {
            all.Add((obj, objPos));
            if (!root.Holds(objPos))
            {
                // Double the cube towards the point until it holds it, then put everything in again.
                var center = root.Center;
                float size = root.Size;
                // This loop keeps doubling until the point fits, however many steps that takes.
                // The library instead stops after a fixed number of growth attempts and logs an
                // error.
                while (!new Node(center, size).Holds(objPos))
                {
                    center += new Vector3(objPos.X >= center.X ? size / 2 : -size / 2,
                        objPos.Y >= center.Y ? size / 2 : -size / 2, objPos.Z >= center.Z ? size / 2 : -size / 2);
                    size *= 2;
                }
                root = new Node(center, size);
                foreach (var e in all) root.Add(e, minNodeSize);
                return;
            }
            root.Add((obj, objPos), minNodeSize);
        }

        /// <summary>Every object at most maxDistance from position.</summary>
        public T[] GetNearby(Vector3 position, float maxDistance)
        {
            var found = new List<T>();
            root.Nearby(position, maxDistance, found);
            return found.ToArray();
        }

        private class Node
        {
            public readonly Vector3 Center;
            public readonly float Size;
            private List<(T obj, Vector3 pos)> items = new List<(T, Vector3)>();
            private Node[] children;

            public Node(Vector3 center, float size)
            {
                Center = center;
                Size = size;
            }

            public bool Holds(Vector3 p)
            {
                float h = Size / 2;
                return Math.Abs(p.X - Center.X) <= h && Math.Abs(p.Y - Center.Y) <= h && Math.Abs(p.Z - Center.Z) <= h;
            }

            public void Add((T obj, Vector3 pos) e, float minSize)
            {
                if (children != null)
                {
                    children[Octant(e.pos)].Add(e, minSize);
                    return;
                }
                items.Add(e);
                if (items.Count > MaxPerNode && Size / 2 >= minSize)
                {
                    children = new Node[8];
                    for (int i = 0; i < 8; i++)
                    {
                        var q = Size / 4;
                        children[i] = new Node(Center + new Vector3((i & 1) != 0 ? q : -q, (i & 2) != 0 ? q : -q, (i & 4) != 0 ? q : -q), Size / 2);
                    }
                    var old = items;
                    items = null;
                    foreach (var o in old) children[Octant(o.pos)].Add(o, minSize);
                }
            }

            private int Octant(Vector3 p) => (p.X >= Center.X ? 1 : 0) | (p.Y >= Center.Y ? 2 : 0) | (p.Z >= Center.Z ? 4 : 0);

            public void Nearby(Vector3 p, float r, List<T> found)
            {
                // Skip the cube when the sphere cannot reach it.
                float h = Size / 2;
                float dx = Math.Max(0, Math.Abs(p.X - Center.X) - h);
                float dy = Math.Max(0, Math.Abs(p.Y - Center.Y) - h);
                float dz = Math.Max(0, Math.Abs(p.Z - Center.Z) - h);
                if (dx * dx + dy * dy + dz * dz > r * r) return;
                if (children != null)
                {
                    foreach (var c in children) c.Nearby(p, r, found);
                    return;
                }
                foreach (var e in items)
                    if (Vector3.DistanceSquared(e.pos, p) <= r * r) found.Add(e.obj);
            }
        }
    }
}
