// Stands in for the Octree library's BoundsOctree<T>: a loose octree of objects with boxes,
// queried for the objects whose boxes meet a given box.
using System;
using System.Collections.Generic;
using System.Numerics;

namespace Octree
{
    public class BoundsOctree<T>
    {
        private const int MaxPerNode = 8;
        private readonly float minNodeSize, looseness;
        private Node root;
        private readonly List<(T obj, BoundingBox box)> all = new List<(T, BoundingBox)>();

        /// <param name="loosenessVal">Each node holds objects within its cube scaled by this factor (1 to 2).</param>
        public BoundsOctree(float initialWorldSize, Vector3 initialWorldPos, float minNodeSize, float loosenessVal)
        {
            // The library handles a minNodeSize larger than initialWorldSize by lowering
            // minNodeSize to initialWorldSize. This stub does the reverse: it keeps minNodeSize
            // and widens the starting cube to match it.
            this.minNodeSize = Math.Max(minNodeSize, 1e-6f);
            looseness = Math.Min(Math.Max(loosenessVal, 1f), 2f);
            root = new Node(initialWorldPos, Math.Max(initialWorldSize, this.minNodeSize), looseness);
        }

        public int Count => all.Count;

        public void Add(T obj, BoundingBox objBounds)
        {
            all.Add((obj, objBounds));
            if (!root.Loose.Contains(objBounds))
            {
                // Double the cube towards the box until it holds it, then put everything in again.
                var center = root.Center;
                float size = root.Size;
                // This loop keeps doubling until the box fits, however many steps that takes. The
                // library instead stops after a fixed number of growth attempts and logs an error.
                while (!new Node(center, size, looseness).Loose.Contains(objBounds))
                {
                    var p = objBounds.Center;
                    center += new Vector3(p.X >= center.X ? size / 2 : -size / 2,
                        p.Y >= center.Y ? size / 2 : -size / 2, p.Z >= center.Z ? size / 2 : -size / 2);
                    size *= 2;
                }
                root = new Node(center, size, looseness);
                foreach (var e in all) root.Add(e, minNodeSize);
                return;
            }
            root.Add((obj, objBounds), minNodeSize);
        }

        /// <summary>Clears the list and fills it with every object whose box meets checkBounds.</summary>
        public void GetCollidingNonAlloc(List<T> collidingWith, BoundingBox checkBounds)
        {
            collidingWith.Clear();
            root.Colliding(checkBounds, collidingWith);
        }

        private class Node
        {
            public readonly Vector3 Center;
            public readonly float Size;
            public readonly BoundingBox Loose;
            private readonly float looseness;
            private readonly List<(T obj, BoundingBox box)> items = new List<(T, BoundingBox)>();
            private Node[] children;

            public Node(Vector3 center, float size, float looseness)
            {
                Center = center;
                Size = size;
                this.looseness = looseness;
                Loose = new BoundingBox(center, new Vector3(size * looseness));
            }

            public void Add((T obj, BoundingBox box) e, float minSize)
            {
                if (children != null)
                {
                    var child = children[Octant(e.box.Center)];
                    if (child.Loose.Contains(e.box))
                    {
                        child.Add(e, minSize);
                        return;
                    }
                }
                items.Add(e);
                if (children == null && items.Count > MaxPerNode && Size / 2 >= minSize)
                {
                    children = new Node[8];
                    var q = Size / 4;
                    for (int i = 0; i < 8; i++)
                        children[i] = new Node(Center + new Vector3((i & 1) != 0 ? q : -q, (i & 2) != 0 ? q : -q, (i & 4) != 0 ? q : -q), Size / 2, looseness);
                    var old = items.ToArray();
                    items.Clear();
                    foreach (var o in old) Add(o, minSize);
                }
            }

            private int Octant(Vector3 p) => (p.X >= Center.X ? 1 : 0) | (p.Y >= Center.Y ? 2 : 0) | (p.Z >= Center.Z ? 4 : 0);

            public void Colliding(BoundingBox check, List<T> found)
            {
                if (!Loose.Intersects(check)) return;
                foreach (var e in items)
                    if (e.box.Intersects(check)) found.Add(e.obj);
                if (children != null)
                    foreach (var c in children) c.Colliding(check, found);
            }
        }
    }
}
