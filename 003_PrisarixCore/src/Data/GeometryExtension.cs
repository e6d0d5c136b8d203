/*
 * Nearest-item and containment lookups over lists of points and polylines in UTM coordinates. The
 * point search builds a PointCloud octree over the list, asks it for candidates within
 * searchDistance, then keeps the candidate with the smallest squared distance. The polyline search
 * reduces each polyline to its Center and runs the point search on those centres. The parent
 * search is a plain linear scan for the first polyline containing the test polyline's Center.
 */
using System.Numerics;

namespace Prisarix.Core.Data
{
    public static class GeometryExtension
    {
        public static int FindClosestIndex(this List<Point3f> pointsUTM, Point3f testPointUTM, float searchDistance = 100000)
        {
            // A new octree over every point is built on each call, so each query costs time
            // proportional to the list size.
            PointCloud pc = new PointCloud(pointsUTM);
            var candidates = pc.FindNearbyIndices(testPointUTM, searchDistance);


            var closestIndex = -1;
            var closestDistance = float.PositiveInfinity;
            foreach (var i in candidates)
            {
                var point = pointsUTM[i];
                // Squared distance ranks candidates the same way as true distance and needs no
                // square root.
                var distance = point.DistanceSqTo(testPointUTM);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestIndex = i;
                }
            }

            // Reached when no point lies within searchDistance, including an empty list.
            if (closestIndex == -1)
                throw new System.ArgumentNullException();

            return closestIndex;
        }


        public static int FindClosestIndex(this IEnumerable<Polyline> polylineUTM, Polyline testPolylinesUTM, float searchDistance = 100000)
        {
            List<Point3f> polylinesCenterUTM = polylineUTM.Select(x => x.Center).ToList();
            Point3f testPolylineCenterUTM = testPolylinesUTM.Center;

            return polylinesCenterUTM.FindClosestIndex(testPolylineCenterUTM, searchDistance);
        }

        public static int FindParentIndex(this List<Polyline> polylinesUTM, Polyline testPolylinesUTM, float searchDistance = 100000)
        {
            for (int i = 0; i < polylinesUTM.Count; i++)
            {
                Polyline p = polylinesUTM[i];
                // Only the test polyline's Center is tested, and the first containing polyline in
                // list order wins.
                if (p.Contains(testPolylinesUTM.Center))
                    return i;
                
            }
            // -1 means no polyline contains the centre.
            return -1;
        }
    }
}
