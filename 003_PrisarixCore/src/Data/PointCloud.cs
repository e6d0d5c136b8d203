/*
 * A list of points indexed by an octree whose payloads are list indices, so radius queries return
 * positions in _points. The constructor stores the points and builds the tree. Every query goes
 * through PointIndexTree, which builds a new tree when the tree's count no longer matches the
 * list's. ClosestPoint widens its search radius until the tree returns candidates, then picks the
 * exact nearest among them by squared distance.
 */
using System.Collections;
using Octree;

namespace Prisarix.Core.Data;

public class PointCloud : IEnumerable<Point3f>
{
    private List<Point3f> _points;
    private PointOctree<int> _pointIndexTree;
    public PointOctree<int> PointIndexTree
    {
        get
        {
            // Only a change in count triggers a rebuild; replacing a point in place leaves the
            // existing tree unchanged.
            if (_pointIndexTree == null || _pointIndexTree.Count != _points.Count)
                return InitializeOctree();


            return _pointIndexTree;
        }
    }

    public int Count => _points.Count;

    public PointCloud()
    {
        _points = new List<Point3f>();
        
    }
    public PointCloud(IEnumerable<Point3f> points)
    {
        try
        {
            // When the argument is already a List<Point3f>, the cast keeps that same list object,
            // so later additions by the caller change Count here; any other sequence makes the
            // cast throw and is copied instead.
            _points = (List<Point3f>)points;
        }
        catch
        {
            _points = points.ToList();
        }

        _pointIndexTree = InitializeOctree();
    }





    private PointOctree<int> InitializeOctree()
    {
        // The coordinates are gathered into separate arrays only to compute the mean point, which
        // becomes the tree's centre.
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
        // The tree is centred on the mean of all points, with initial size 150 and minimum node
        // size 10. An empty cloud is centred on the origin.
        PointOctree<int> tree = new PointOctree<int>(150, Count == 0 ? System.Numerics.Vector3.Zero : new System.Numerics.Vector3(xs.Average(), ys.Average(), zs.Average()), 10);

        for (int i = 0; i < Count; i++)
        {
            Point3f point0 = _points[i];
            // The payload is the list index, which lets query results map straight back to
            // _points.
            tree.Add(i, point0.ToVector3());
        }

        return tree;
    }

    public int ClosestPoint(Point3f testPoint)
    {
        int closestIndex = -1;


        int[] candidatesIndices = new int[0];
        // The radius starts at 100 and grows by 100 up to 1,000,000: if the nearest point is 250
        // away, radii 100 and 200 return nothing and 300 finds it.
        float searchDistance = 100;
        while (candidatesIndices.Length == 0 && searchDistance <= 1000000)
        {
            candidatesIndices = FindNearbyIndices(testPoint, searchDistance);
            searchDistance += 100;
        }

        // Stays -1 for an empty cloud or when nothing is found within the largest radius.
        if (candidatesIndices.Length != 0)
            closestIndex = ClosestPoint(testPoint, candidatesIndices);
        return closestIndex;
    }

    public int ClosestPoint(Point3f testPoint, int[] candidatesIndices)
    {
        // A linear scan of the given indices; ties keep the earlier candidate, and an empty array
        // returns -1.
        float closestDistance = float.PositiveInfinity;

        int closestIndex = -1;

        foreach (var i in candidatesIndices)
        {
            Point3f pointCandidate = _points[i];
            float distance = MathExtension.dist_sq(testPoint.X, testPoint.Y, testPoint.Z, pointCandidate.X, pointCandidate.Y,
                pointCandidate.Z);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestIndex = i;
            }
        }

        return closestIndex;
    }

    public IEnumerator<Point3f> GetEnumerator()
    {
        return _points.GetEnumerator();
    }

    public IEnumerable<Point3f> FindNearby(Point3f testPoint, float maxDistance)
    {
        int[] candidatesIndices = FindNearbyIndices(testPoint, maxDistance);
        // Indices are mapped to points lazily, on enumeration.
        return candidatesIndices.Select(x => _points[x]);
    }

    public int[] FindNearbyIndices(Point3f testPoint, float maxDistance)
    {
        // Using the property rather than the field applies the count check before every query.
        return PointIndexTree.GetNearby(testPoint.ToVector3(), maxDistance);
    }

 


    IEnumerator IEnumerable.GetEnumerator()
    {
        return _points.GetEnumerator();
    }
}
