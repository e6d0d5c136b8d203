/*
 * A point cloud whose points are paired by index with objects of type T. It uses the same octree
 * of list indices as PointCloud, but queries and enumeration yield the paired objects rather than
 * the points. Both sequences must stay aligned, with the object at index i belonging to point i.
 */
using Octree;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Prisarix.Core.Data;

public class PointCloud<T> : IEnumerable<T>
{
    private List<Point3f> _points;
    private List<T> _objects;
    private PointOctree<int> _pointIndexTree;
    private PointOctree<int> PointIndexTree
    {
        get
        {
            if (_pointIndexTree == null || _pointIndexTree.Count != _points.Count)
                return InitializeOctree();


            return _pointIndexTree;
        }
    }

    public int Count => _points.Count;

    public PointCloud(IEnumerable<Point3f> points, IEnumerable<T> objects)
    {
        try
        {
            _points = (List<Point3f>)points;
            // If either cast fails, both sequences are copied, even if the point list was already
            // a List.
            _objects = (List<T>)objects;
        }
        catch
        {
            _points = points.ToList();
            _objects = objects.ToList();
        }

        _pointIndexTree = InitializeOctree();
    }





    private PointOctree<int> InitializeOctree()
    {
        float[] xs = new float[Count];
        float[] ys = new float[Count];
        float[] zs = new float[Count];
        for (int i = 0; i < Count; i++)
        {
            Point3f point0 = _points[i];
            xs[i] = point0.X;
            ys[i] = point0.Y;
            zs[i] = point0.Z;
        }
        // At least one point is required here, because Average on an empty array throws
        // InvalidOperationException.
        PointOctree<int> tree = new PointOctree<int>(150, new System.Numerics.Vector3(xs.Average(), ys.Average(), zs.Average()), 10);

        for (int i = 0; i < Count; i++)
        {
            Point3f point0 = _points[i];
            tree.Add(i, point0.ToVector3());
        }

        return tree;
    }

    

    public IEnumerable<T> FindNearby(Point3f testPoint, float maxDistance)
    {
        int[] candidatesIndices = FindNearbyIndices(testPoint, maxDistance);
        // Tree indices come from _points, so _objects needs at least as many items as there are
        // points.
        return candidatesIndices.Select(x => _objects[x]);
    }

    public int[] FindNearbyIndices(Point3f testPoint, float maxDistance)
    {
        return PointIndexTree.GetNearby(testPoint.ToVector3(), maxDistance);
    }

    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
        // Enumeration yields the paired objects, not the points.
        return _objects.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return _objects.GetEnumerator();
    }
}
