/*
 * An ordered list of Point3f that can also act as a closed ring, with a NetTopologySuite polygon
 * built lazily and cached when the first and last points match. Only the point list is serialized;
 * Area, Contains(Point3f), Center and BoundingBox go through the Polygon property, which builds
 * _polygon on first use. Length sums haversine distances, ClosestPoint projects a point onto the
 * nearest segment, and DivideByLength moves into a UTM zone through GeoProjector, samples at a
 * fixed spacing and converts back. BoundingBox and the static InitializeOctree helpers place
 * polylines into a BoundsOctree, and GetCollided queries such a tree.
 */
using NetTopologySuite;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Octree;
using ProtoBuf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using Prisarix.Core.Process;

namespace Prisarix.Core.Data
{
    /// <summary>
    /// IgnoreListHandling makes protobuf-net serialize the class through its members rather than as
    /// a sequence, even though it implements IEnumerable&lt;Point3f&gt;.
    /// </summary>
    [ProtoContract(SkipConstructor = true, IgnoreListHandling = true)]
    public class Polyline : IEnumerable<Point3f>
    {
        /// <summary>
        /// The only serialized state; after deserialization _polygon is empty and is rebuilt on
        /// demand.
        /// </summary>
        [ProtoMember(1)]
        private List<Point3f> _points = new List<Point3f>();

        [ProtoIgnore]
        private Polygon _polygon = null;

        [ProtoIgnore]
        public List<Point3f> Points { get { return _points; } }
        [ProtoIgnore]
        public Polygon Polygon
        {
            get
            {
                // Returns the cache when closed, otherwise builds a polygon from X and Y only
                // (heights are dropped) and caches it; an open polyline yields null.
                if (IsClosed && _polygon != null)
                    return _polygon;
                else if (IsClosed && _polygon == null)
                {
                    GeometryFactory geoFactory = NtsGeometryServices.Instance.CreateGeometryFactory();
                    _polygon = geoFactory.CreatePolygon(_points.Select(x => new Coordinate(x.X, x.Y)).ToArray());
                    return _polygon;
                }
                return null;
            }
        }
        [ProtoIgnore]
        public int Count
        {
            get
            {
                return _points.Count;
            }
        }
        [ProtoIgnore]
        public bool IsClosed { get { return _points.First() == _points.Last() || (_polygon != null && _polygon.IsValid); } }
        [ProtoIgnore]
        public Point3f Center
        {
            get
            {
                return ComputeCenter();
            }
        }
        [ProtoIgnore]
        public BoundingBox BoundingBox
        {
            get
            {

                return ComputeBoundingBox();
            }
        }
        [ProtoIgnore]
        public double Area
        {
            get
            {
                // Reads through Polygon, which builds the cache when it has not been built yet.
                if (IsClosed)
                    return Polygon.Area;
                // Open polylines have no area; for closed ones this is the planar NTS area in the
                // units of the coordinates.
                return Double.NaN;
            }
        }

        [ProtoIgnore]
        public double Length
        {
            get
            {
                // Sum of haversine distances between consecutive points, so 0 or 1 points give 0
                // and three points add two segment lengths.
                double length = 0;
                for (int i = 0; i < _points.Count - 1; i++)
                {
                    length += _points[i].GetDistanceTo(_points[i + 1]);
                }

                return length;
            }
        }

        public Polyline(IEnumerable<Point3f> points)
        {
            _points = points.ToList();
            // A polygon ring needs at least four coordinates including the repeated closing point,
            // so shorter closed lists are left to the lazy Polygon getter.
            if (IsClosed && Count > 3)
            {
                var geoFactory = NtsGeometryServices.Instance.CreateGeometryFactory();
                _polygon = geoFactory.CreatePolygon(points.Select(x => new Coordinate(x.X, x.Y)).ToArray());
            }
        }

        public Polyline(Geometry geometry)
        {
            // Takes every vertex geometry.Coordinates returns, with NaN heights mapped to 0 by the
            // Point3f constructor.
            var coordinates = geometry.Coordinates;
            _points = coordinates.Select(x => new Point3f(x)).ToList();
            if (geometry.GeometryType == "Polygon")
            {
                _polygon = (Polygon)geometry;
            }
            else if (geometry.GeometryType == "MultiPolygon")
            {
                var multi = (MultiPolygon)geometry;
                // Keeps only the part with the largest area, for example areas 5, 12 and 7 pick
                // the second part; on a tie the earlier part stays.
                var polygon = multi[0];
                var max_area = polygon.Area;
                for (int i = 1; i < multi.Count; i++)
                {
                    var poly = multi[i];
                    if (poly.Area > max_area)
                    {
                        max_area = poly.Area;
                        polygon = poly;
                    }
                }
                _polygon = (Polygon)polygon;
                // The point list is rebuilt from the chosen part so that _points and _polygon
                // describe the same ring.
                _points = _polygon.Coordinates.Select(x => new Point3f(x)).ToList();

            }
            else if (IsClosed)
            {
                // Any other geometry type that closes on itself gets a polygon built from its own
                // coordinates.
                var geoFactory = NtsGeometryServices.Instance.CreateGeometryFactory();
                _polygon = geoFactory.CreatePolygon(coordinates);
            }
        }
        public void Insert(int insertIndex, Point3f newStop)
        {
            _points.Insert(insertIndex, newStop);
        }
        /// <summary>
        /// minLocationIndex comes back as the index of the nearest segment's end point, which is
        /// the position Insert needs to place a point between that segment's ends.
        /// </summary>
        public Point3f ClosestPoint(Point3f testPoint, out int minLocationIndex, out float minDistanceSq)
        {
            return GetClosestPointOnLines(testPoint, _points, out minLocationIndex, out minDistanceSq);
        }
        public bool Contains(Point3f testPoint)
        {
            // Tests containment against the ring, so an open polyline always returns false.
            if (Polygon != null)
                return Polygon.Contains(new NetTopologySuite.Geometries.Point(testPoint.X, testPoint.Y, testPoint.Z));
            return false;
        }

        public IEnumerator<Point3f> GetEnumerator()
        {
            return _points.GetEnumerator();
        }

        private Point3f GetClosestPointOnLines(Point3f testPoint, List<Point3f> points, out int minLocationIndex, out float minDistanceSq)
        {
            // With fewer than two points the loop never runs, minLocationIndex stays -1 and the
            // list access below throws.
            minDistanceSq = Single.PositiveInfinity;
            minLocationIndex = -1;

            Point3f point1, point2;

            for (int i = 0; i < points.Count - 1; i++)
            {
                Point3f linePoint1 = points[i];
                Point3f linePoint2 = points[i + 1];

                var distance = MathExtension.dist_to_segment_squared(
                    testPoint.X, testPoint.Y, testPoint.Z,
                    linePoint1.X, linePoint1.Y, linePoint1.Z,
                    linePoint2.X, linePoint2.Y, linePoint2.Z);

                // Strict comparison keeps the first segment when two are equally near.
                if (distance < minDistanceSq)
                {
                    minDistanceSq = distance;
                    minLocationIndex = i;
                }

            }
            point1 = points[minLocationIndex];
            point2 = points[minLocationIndex + 1];
            // Shifted to the segment's end, for example a nearest segment from points[2] to
            // points[3] reports index 3.
            minLocationIndex = minLocationIndex + 1;

            return MathExtension.projectPointOnLine(testPoint.X, testPoint.Y, testPoint.Z, point1.X, point1.Y, point1.Z, point2.X, point2.Y, point2.Z);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _points.GetEnumerator();
        }
        /// <summary>
        /// Closed rings with more than two distinct points use the polygon centroid; anything else
        /// falls back to the plain average of the vertices, for example (0,0), (2,0), (2,2) gives
        /// (1.33, 0.67). The height is always 0.
        /// </summary>
        private Point3f ComputeCenter()
        {
            if (IsClosed && _points.Count > 2 && _points.Distinct().Count() > 2)
            {
                var centroid = Polygon.Centroid;
                return new Point3f(Convert.ToSingle(centroid.X), Convert.ToSingle(centroid.Y), 0);
            }
            else
            {
                float avgLat = 0, avgLon = 0;
                foreach (var pt in _points)
                {
                    avgLat += pt.Y;
                    avgLon += pt.X;
                }
                return new Point3f(avgLon / _points.Count, avgLat / _points.Count, 0);
            }
        }

        /// <summary>
        /// Relies on Polygon, so it needs a closed polyline.
        /// </summary>
        private Octree.BoundingBox ComputeBoundingBox()
        {
            var coordinates = Polygon.Envelope.Coordinates;
            // NTS coordinates compare by X then Y, so the envelope rectangle's lexicographic
            // minimum and maximum are its lower-left and upper-right corners.
            var min = coordinates.Min();
            var max = coordinates.Max();
            // The box is flat, with a Z size of 0.
            var size = new Vector3(
                Convert.ToSingle(max.X - min.X),
                Convert.ToSingle(max.Y - min.Y),
                0);
            // The box is centered on the envelope midpoint so that it covers the envelope.
            var center = new Vector3(
                Convert.ToSingle((min.X + max.X) / 2),
                Convert.ToSingle((min.Y + max.Y) / 2),
                0);
            return new Octree.BoundingBox(center, size);

        }
        /// <summary>
        /// Projects the points into the given UTM zone so that spacing is measured in metres,
        /// divides there, and converts the samples back to latitude and longitude.
        /// </summary>
        public IEnumerable<Point3f> DivideByLength(float length, string utmZone)
        {
            var utmPolyline = GeoProjector.LatLongToUTM(this, utmZone);
            var utmDividedPoints = new Polyline(utmPolyline).DivideByLength(length);
            var latlonPoints = GeoProjector.UTMToLatLong(utmDividedPoints, utmZone);
            return latlonPoints;
        }
        /// <summary>
        /// Walks the segments carrying leftoverLength, the distance still owed before the next
        /// sample. With length 100, a 250 segment emits points at 0, 100 and 200 and leaves 50; a
        /// following 30 segment only reduces it to 20; a following 80 segment emits at 20 and
        /// leaves 40.
        /// </summary>
        private List<Point3f> DivideByLength(float length)
        {
            var points = new List<Point3f>();

            float leftoverLength = 0;
            var i = 0;
            while (i < _points.Count - 1)
            {

                var pointA = _points[i].ToVector3();
                var pointB = _points[i + 1].ToVector3();
                var vector3 = new System.Numerics.Vector3(pointB.X - pointA.X, pointB.Y - pointA.Y, pointB.Z - pointA.Z);
                // A zero-length segment gets a zero direction. Its points are emitted only
                // when leftoverLength is 0.
                var unitVector3 = vector3 == System.Numerics.Vector3.Zero ? System.Numerics.Vector3.Zero : System.Numerics.Vector3.Normalize(vector3);
                var magnitude = MathExtension.dist(pointA.X, pointA.Y, pointA.Z, pointB.X, pointB.Y, pointB.Z);
                // The whole segment is shorter than the owed distance, so no point falls on it.
                if (magnitude < leftoverLength)
                {
                    leftoverLength = leftoverLength - magnitude;
                }
                else
                {
                    var newSegmentPts = new List<Point3f>();
                    pointA = System.Numerics.Vector3.Add(pointA, System.Numerics.Vector3.Multiply(leftoverLength, unitVector3));
                    newSegmentPts.Add(new Point3f(pointA));
                    magnitude = magnitude - leftoverLength;
                    // Number of full steps after the first sample; Convert.ToInt16 throws an
                    // OverflowException if a segment holds more than 32767 steps.
                    var partitions = Convert.ToInt16(Math.Floor(magnitude / length));
                    for (int j = 1; j <= partitions; j++)
                    {
                        var mutVect3 = System.Numerics.Vector3.Multiply(length * j, unitVector3);
                        var addVect3 = System.Numerics.Vector3.Add(pointA, mutVect3);
                        newSegmentPts.Add(new Point3f(addVect3));
                    }
                    // What remains of the current step, carried into the next segment; the end
                    // point of the last segment is emitted only when it falls on a step.
                    leftoverLength = length - (magnitude - length * partitions);

                    points.AddRange(newSegmentPts);
                }

                i++;
            }
            return points;
        }

        private LineString ToLineString()
        {
            // Keeps heights, unlike the polygon, which uses only X and Y.
            var coordinates = _points.Select(pt => pt.ToPoint().Coordinate).ToArray();
            var geoFactory = NtsGeometryServices.Instance.CreateGeometryFactory();
            return geoFactory.CreateLineString(coordinates);
        }
        public bool Intersects(Polyline polyline)
        {
            var line = ToLineString();
            var otherline = polyline.ToLineString();
            return line.Intersects(otherline);
        }

        /// <summary>
        /// Tests against the line rather than the polygon, and under NTS rules the end points of an
        /// open line are boundary, so a point lying exactly on one is not contained.
        /// </summary>
        public bool Contains(NetTopologySuite.Geometries.Point pt)
        {
            var line = ToLineString();
            return line.Contains(pt);
        }

        /// <summary>
        /// Collects the tree entries whose bounds collide with this polyline's box, so this
        /// polyline must be closed.
        /// </summary>
        public List<T> GetCollided<T>(BoundsOctree<T> tree)
        {
            var list = new List<T>();
            tree.GetCollidingNonAlloc(list, BoundingBox);
            return list;
        }

        public static BoundsOctree<Polyline> InitializeOctree(IEnumerable<Polyline> polylines)
        {
            // The tree is seeded at the first polyline's center, so an empty sequence makes
            // First() throw.
            var tree = new BoundsOctree<Polyline>(100000, polylines.First().Center.ToVector3(), 1000.0f, 1f);
            foreach (var plyline in polylines)
            {
                tree.Add(plyline, plyline.BoundingBox);
            }
            return tree;
        }

        public static BoundsOctree<T> InitializeOctree<T>(List<Polyline> polylines, List<T> objects)
        {
            // objects[i] is stored under the box of polylines[i], so objects needs at least as
            // many items as polylines.
            var tree = new BoundsOctree<T>(100000, polylines.First().Center.ToVector3(), 1000.0f, 1f);
            for (int i = 0; i < polylines.Count; i++)
            {
                var plyline = polylines[i];
                tree.Add(objects[i], plyline.BoundingBox);
            }
            return tree;
        }
    }
}
