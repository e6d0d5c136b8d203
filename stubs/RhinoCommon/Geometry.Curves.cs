// Stands in for RhinoCommon (the host CAD system's SDK): geometry objects and curves. Every
// curve is held as a polyline (its control points); lengths, parameters, closed/planar tests and
// point containment are computed for real on that polyline.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Collections;
using Rhino.DocObjects;

namespace Rhino.Runtime
{
    public abstract class CommonObject : IDisposable
    {
        /// <summary>
        /// IsValid is always true for objects that do not override it, whereas RhinoCommon asks the
        /// native object to check itself.
        /// </summary>
        public virtual bool IsValid => true;
        /// <summary>
        /// Dispose does nothing in this stub, while in RhinoCommon it releases the native object
        /// behind the managed wrapper.
        /// </summary>
        public void Dispose() { }
        /// <summary>Writes this object as JSON (own format, read back by FromJSON).</summary>
        public string ToJSON(Rhino.FileIO.SerializationOptions options) => Rhino.FileIO.GeometryJson.Write(this);
        /// <summary>Reads an object written by ToJSON.</summary>
        public static CommonObject FromJSON(string json) => Rhino.FileIO.GeometryJson.Read(json);
    }

}

namespace Rhino.FileIO
{
    public class SerializationOptions
    {
    }
}

namespace Rhino.Geometry
{
    public enum PointContainment { Unset = 0, Inside = 1, Outside = 2, Coincident = 3 }
    public enum CurveOrientation { Undefined = 0, Clockwise = -1, CounterClockwise = 1 }

    public abstract class GeometryBase : Rhino.Runtime.CommonObject
    {
        ArchivableDictionary m_user;
        public ArchivableDictionary UserDictionary => m_user ?? (m_user = new ArchivableDictionary());
        public ObjectType ObjectType => ObjectTypeOf();
        protected virtual ObjectType ObjectTypeOf() => ObjectType.None;
        public abstract BoundingBox GetBoundingBox(bool accurate);
        public BoundingBox GetBoundingBox(Transform xform)
        {
            var d = Duplicate(); d.Transform(xform); return d.GetBoundingBox(true);
        }
        public abstract bool Transform(Transform xform);
        public bool Translate(Vector3d v) => Transform(Rhino.Geometry.Transform.Translation(v));
        public abstract GeometryBase Duplicate();
        protected void CopyUserData(GeometryBase from)
        {
            if (from.m_user != null) { m_user = new ArchivableDictionary(); m_user.AddContentsFrom(from.m_user); }
        }
    }

    public class Point : GeometryBase
    {
        public Point3d Location { get; set; }
        public Point(Point3d location) { Location = location; }
        public Point(Point3f location) { Location = location; }
        protected override ObjectType ObjectTypeOf() => ObjectType.Point;
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Location, Location);
        public override bool Transform(Transform xform) { Location = xform * Location; return true; }
        public override GeometryBase Duplicate() { var p = new Point(Location); p.CopyUserData(this); return p; }
        public override bool IsValid => Location.IsValid;
    }

    /// <summary>A curve held as a polyline through its points; parameter i+f lies on segment i.</summary>
    public abstract class Curve : GeometryBase
    {
        internal abstract List<Point3d> Pts { get; }
        protected override ObjectType ObjectTypeOf() => ObjectType.Curve;
        public override bool IsValid => Pts.Count >= 2 && Pts.All(p => p.IsValid);
        /// <summary>
        /// Assigning Domain is ignored in this stub, so the range stays 0 to the span count (or 0
        /// to 1 for fewer than two points); in RhinoCommon setting a domain reparameterizes the
        /// curve.
        /// </summary>
        public virtual Interval Domain { get => new Interval(0, Math.Max(1, Pts.Count - 1)); set { } }
        public Point3d PointAtStart => Pts.Count > 0 ? Pts[0] : Point3d.Unset;
        public Point3d PointAtEnd => Pts.Count > 0 ? Pts[Pts.Count - 1] : Point3d.Unset;
        public virtual bool IsClosed => Pts.Count > 2 && Pts[0].DistanceTo(Pts[Pts.Count - 1]) <= RhinoMath.SqrtEpsilon;
        public int SpanCount => Math.Max(0, Pts.Count - 1);

        internal double ParamScale { get { var d = Domain; var n = Math.Max(1, Pts.Count - 1); return d.Length == 0 ? 1 : n / d.Length; } }
        internal double ToIndexParam(double t) => (t - Domain.T0) * ParamScale;
        internal double FromIndexParam(double u) => Domain.T0 + u / ParamScale;

        public Point3d PointAt(double t)
        {
            var p = Pts;
            if (p.Count == 0) return Point3d.Unset;
            if (p.Count == 1) return p[0];
            var u = RhinoMath.Clamp(ToIndexParam(t), 0, p.Count - 1);
            int i = Math.Min((int)Math.Floor(u), p.Count - 2);
            return p[i] + (p[i + 1] - p[i]) * (u - i);
        }

        public double GetLength()
        {
            double l = 0; var p = Pts;
            for (int i = 1; i < p.Count; i++) l += p[i - 1].DistanceTo(p[i]);
            return l;
        }
        double LengthToParam(double t)
        {
            var p = Pts; var u = RhinoMath.Clamp(ToIndexParam(t), 0, Math.Max(0, p.Count - 1));
            double l = 0;
            for (int i = 1; i < p.Count; i++)
            {
                if (u >= i) l += p[i - 1].DistanceTo(p[i]);
                else { l += p[i - 1].DistanceTo(p[i]) * (u - (i - 1)); break; }
            }
            return l;
        }
        public bool LengthParameter(double segmentLength, out double t)
        {
            var p = Pts; t = Domain.T0;
            if (p.Count < 2 || segmentLength < 0) return false;
            double acc = 0;
            for (int i = 1; i < p.Count; i++)
            {
                var s = p[i - 1].DistanceTo(p[i]);
                if (acc + s >= segmentLength)
                {
                    t = FromIndexParam(i - 1 + (s == 0 ? 0 : (segmentLength - acc) / s));
                    return true;
                }
                acc += s;
            }
            t = Domain.T1;
            return segmentLength <= acc + RhinoMath.SqrtEpsilon;
        }
        public bool NormalizedLengthParameter(double s, out double t) => LengthParameter(s * GetLength(), out t);
        public Point3d PointAtNormalizedLength(double length) => NormalizedLengthParameter(length, out var t) ? PointAt(t) : Point3d.Unset;

        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            var p = Pts; t = Domain.T0;
            if (p.Count == 0) return false;
            if (p.Count == 1) return true;
            double best = double.MaxValue;
            for (int i = 0; i + 1 < p.Count; i++)
            {
                var ln = new Line(p[i], p[i + 1]);
                var f = RhinoMath.Clamp(ln.ClosestParameter(testPoint), 0, 1);
                var d = ln.PointAt(f).DistanceTo(testPoint);
                if (d < best) { best = d; t = FromIndexParam(i + f); }
            }
            return true;
        }
        public bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance)
        {
            return ClosestPoint(testPoint, out t) && (maximumDistance <= 0 || PointAt(t).DistanceTo(testPoint) <= maximumDistance);
        }

        public double[] DivideByLength(double segmentLength, bool includeEnds)
        {
            if (segmentLength <= 0) return null;
            var len = GetLength(); var r = new List<double>();
            for (double s = includeEnds ? 0 : segmentLength; s <= len + RhinoMath.SqrtEpsilon; s += segmentLength)
            { LengthParameter(Math.Min(s, len), out var t); r.Add(t); }
            return r.Count == 0 ? null : r.ToArray();
        }
        public double[] DivideByLength(double segmentLength, bool includeEnds, out Point3d[] points)
        {
            var ts = DivideByLength(segmentLength, includeEnds);
            points = ts?.Select(PointAt).ToArray();
            return ts;
        }

        /// <summary>
        /// Every curve counts as a polyline in this stub, while RhinoCommon returns true only for
        /// curves whose shape is really a polyline.
        /// </summary>
        public bool IsPolyline() => true;
        public bool TryGetPolyline(out Polyline polyline) { polyline = new Polyline(Pts); return Pts.Count >= 2; }
        /// <summary>
        /// The tolerance, angle and length arguments are ignored and the held points come back as
        /// they are, whereas RhinoCommon builds an approximation that meets those limits.
        /// </summary>
        public PolylineCurve ToPolyline(double tolerance, double angleTolerance, double minimumLength, double maximumLength) => new PolylineCurve(Pts);
        public bool IsPlanar(double tolerance) => TryGetPlane(out _, tolerance);
        public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, RhinoMath.SqrtEpsilon);
        /// <summary>Fits the plane through the first point and the best-spread pair of edge directions.</summary>
        public bool TryGetPlane(out Plane plane, double tolerance)
        {
            plane = Plane.WorldXY;
            var p = Pts;
            if (p.Count < 2) return false;
            var o = p[0];
            Vector3d n = Vector3d.Zero;
            // Newell's normal, robust for closed and open point runs
            for (int i = 0; i < p.Count; i++)
            {
                var a = p[i] - o; var b = p[(i + 1) % p.Count] - o;
                n += Vector3d.CrossProduct(a, b);
            }
            if (n.IsTiny(1e-14))
            {
                // straight line: any plane containing it
                var d = p[p.Count - 1] - o;
                if (d.IsTiny()) { plane = new Plane(o, Vector3d.ZAxis); return true; }
                var z = new Vector3d(); z.PerpendicularTo(d);
                if (d.IsParallelTo(Vector3d.ZAxis) == 0) z = Vector3d.CrossProduct(d, Vector3d.CrossProduct(Vector3d.ZAxis, d));
                plane = new Plane(o, z);
                return true;
            }
            if (n.Z < 0) n = -n;
            plane = new Plane(o, n);
            foreach (var q in p) if (Math.Abs(plane.DistanceTo(q)) > tolerance) return false;
            return true;
        }

        /// <summary>Point in closed planar curve, by crossing count in the plane's coordinates.</summary>
        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            var p = Pts;
            if (!IsClosed) return PointContainment.Unset;
            var q = new List<Point2d>();
            foreach (var v in p) { plane.ClosestParameter(v, out var s, out var t); q.Add(new Point2d(s, t)); }
            plane.ClosestParameter(testPoint, out var x, out var y);
            bool inside = false;
            for (int i = 0, j = q.Count - 1; i < q.Count; j = i++)
            {
                var a = q[j]; var b = q[i];
                var seg = new Line(new Point3d(a.X, a.Y, 0), new Point3d(b.X, b.Y, 0));
                if (seg.DistanceTo(new Point3d(x, y, 0), true) <= tolerance) return PointContainment.Coincident;
                if ((b.Y > y) != (a.Y > y) && x < (a.X - b.X) * (y - b.Y) / (a.Y - b.Y) + b.X) inside = !inside;
            }
            return inside ? PointContainment.Inside : PointContainment.Outside;
        }

        internal double SignedArea(Plane plane)
        {
            var p = Pts; double a = 0;
            for (int i = 0; i < p.Count; i++)
            {
                plane.ClosestParameter(p[i], out var x0, out var y0);
                plane.ClosestParameter(p[(i + 1) % p.Count], out var x1, out var y1);
                a += x0 * y1 - x1 * y0;
            }
            return a / 2;
        }
        public CurveOrientation ClosedCurveOrientation(Plane plane)
        {
            if (!IsClosed) return CurveOrientation.Undefined;
            var a = SignedArea(plane);
            return a > 0 ? CurveOrientation.CounterClockwise : a < 0 ? CurveOrientation.Clockwise : CurveOrientation.Undefined;
        }

        public virtual bool Reverse() { Pts.Reverse(); return true; }
        public override bool Transform(Transform xform)
        {
            var p = Pts; for (int i = 0; i < p.Count; i++) p[i] = xform * p[i]; return true;
        }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Pts);
        public override GeometryBase Duplicate() => DuplicateCurve();
        public virtual Curve DuplicateCurve() { var c = new PolylineCurve(Pts); c.CopyUserData(this); return c; }

        public bool MakeClosed(double tolerance)
        {
            if (IsClosed) return true;
            var p = Pts;
            if (p.Count < 3) return false;
            if (tolerance > 0 && p[0].DistanceTo(p[p.Count - 1]) > tolerance) return false;
            p.Add(p[0]);
            return true;
        }
        public Curve Trim(double t0, double t1) => Trim(new Interval(t0, t1));
        public Curve Trim(Interval domain)
        {
            var a = ToIndexParam(domain.Min); var b = ToIndexParam(domain.Max);
            if (b - a <= RhinoMath.SqrtEpsilon) return null;
            var r = new List<Point3d> { PointAt(domain.Min) };
            for (int i = (int)Math.Floor(a) + 1; i < b; i++) r.Add(Pts[i]);
            r.Add(PointAt(domain.Max));
            var c = new PolylineCurve(r); c.CopyUserData(this); return c; // as in Rhino, the piece keeps the curve's user data
        }
        public Curve[] Split(IEnumerable<double> t)
        {
            var cuts = t.Where(x => x > Domain.T0 && x < Domain.T1).OrderBy(x => x).ToList();
            cuts.Insert(0, Domain.T0); cuts.Add(Domain.T1);
            var r = new List<Curve>();
            for (int i = 0; i + 1 < cuts.Count; i++) { var c = Trim(cuts[i], cuts[i + 1]); if (c != null) r.Add(c); }
            return r.ToArray();
        }


        /// <summary>Joins curves whose ends meet within tolerance: as in Rhino, a chain of several
        /// curves comes back as a PolyCurve of (copies of) them, a curve joined to nothing as its copy.</summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves) => JoinCurves(inputCurves, RhinoMath.SqrtEpsilon);
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance) => JoinCurves(inputCurves, joinTolerance, false);
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance, bool preserveDirection)
        {
            var pool = inputCurves.Where(c => c != null && c.Pts.Count >= 2).Select(c => new List<Curve> { c.DuplicateCurve() }).ToList();
            List<Curve> Flip(List<Curve> l) { l.Reverse(); l.ForEach(c => c.Reverse()); return l; }
            var result = new List<Curve>();
            while (pool.Count > 0)
            {
                var cur = pool[0]; pool.RemoveAt(0);
                bool grew = true;
                while (grew)
                {
                    grew = false;
                    for (int i = 0; i < pool.Count; i++)
                    {
                        var o = pool[i];
                        Point3d s = cur[0].PointAtStart, e = cur[cur.Count - 1].PointAtEnd, os = o[0].PointAtStart, oe = o[o.Count - 1].PointAtEnd;
                        if (e.DistanceTo(os) <= joinTolerance) cur.AddRange(o);
                        else if (!preserveDirection && e.DistanceTo(oe) <= joinTolerance) cur.AddRange(Flip(o));
                        else if (s.DistanceTo(oe) <= joinTolerance) cur.InsertRange(0, o);
                        else if (!preserveDirection && s.DistanceTo(os) <= joinTolerance) cur.InsertRange(0, Flip(o));
                        else continue;
                        pool.RemoveAt(i); grew = true; break;
                    }
                }
                if (cur.Count == 1) { result.Add(cur[0]); continue; }
                var poly = new PolyCurve();
                cur.ForEach(c => poly.Append(c));
                result.Add(poly);
            }
            return result.ToArray();
        }

        /// <summary>Boolean union is not modelled: returns the closed input curves unchanged.</summary>
        public static Curve[] CreateBooleanUnion(IEnumerable<Curve> curves, double tolerance) => curves.Where(c => c != null && c.IsClosed).Select(c => c.DuplicateCurve()).ToArray();
    }


    public class PolylineCurve : Curve
    {
        readonly List<Point3d> m_pts;
        internal override List<Point3d> Pts => m_pts;
        public PolylineCurve() { m_pts = new List<Point3d>(); }
        public PolylineCurve(IEnumerable<Point3d> points) { m_pts = new List<Point3d>(points); }
        public PolylineCurve(PolylineCurve other) { m_pts = new List<Point3d>(other.m_pts); CopyUserData(other); }
        public int PointCount => m_pts.Count;
        public Polyline ToPolyline() => new Polyline(m_pts);
        public override Curve DuplicateCurve() => new PolylineCurve(this);
    }

    public class LineCurve : Curve
    {
        readonly List<Point3d> m_pts;
        internal override List<Point3d> Pts => m_pts;
        public LineCurve(Point3d from, Point3d to) { m_pts = new List<Point3d> { from, to }; }
        public LineCurve(Line line) : this(line.From, line.To) { }
        /// <summary>A line curve is parameterized by length, from 0 to its length.</summary>
        public override Interval Domain { get { var l = m_pts[0].DistanceTo(m_pts[1]); return new Interval(0, l > 0 ? l : 1); } set { } }
        public override Curve DuplicateCurve() { var c = new LineCurve(m_pts[0], m_pts[1]); c.CopyUserData(this); return c; }
    }

    /// <summary>A NURBS curve is held as its control polygon (degree 1).</summary>
    public class NurbsCurve : Curve
    {
        readonly List<Point3d> m_pts;
        internal override List<Point3d> Pts => m_pts;
        public NurbsCurve(IEnumerable<Point3d> points) { m_pts = new List<Point3d>(points); }
        /// <summary>
        /// The degree argument is ignored and every point starts at the origin, so the new curve is
        /// degenerate until its points are set.
        /// </summary>
        public NurbsCurve(int degree, int pointCount) { m_pts = Enumerable.Repeat(Point3d.Origin, pointCount).ToList(); }
        public override Curve DuplicateCurve() { var c = new NurbsCurve(m_pts); c.CopyUserData(this); return c; }
    }

    /// <summary>An arc or circle curve is held as a 64-segment polyline.</summary>
    public class ArcCurve : Curve
    {
        readonly List<Point3d> m_pts;
        internal override List<Point3d> Pts => m_pts;
        /// <summary>
        /// Because a circle is kept as 64 chords, lengths, closest points and intersections are
        /// those of the chords, unlike RhinoCommon's exact arc; a circle of radius 1 gives a length
        /// of 128·sin(π/64) ≈ 6.2807 rather than 2π ≈ 6.2832.
        /// </summary>
        public ArcCurve(Circle circle) { m_pts = circle.ToPolyline(64).ToList(); }
        public ArcCurve(Arc arc) { m_pts = arc.ToPolyline(64).ToList(); }
        ArcCurve(List<Point3d> p) { m_pts = p; }
        public override Curve DuplicateCurve() { var c = new ArcCurve(new List<Point3d>(m_pts)); c.CopyUserData(this); return c; }
    }

    public struct Circle
    {
        public Plane Plane;
        public double Radius;
        public Circle(double radius) { Plane = Plane.WorldXY; Radius = radius; }
        public Circle(Point3d center, double radius) { Plane = Plane.WorldXY; Plane.Origin = center; Radius = radius; }
        public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }
        public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));
        internal Polyline ToPolyline(int n)
        {
            var pl = new Polyline();
            for (int i = 0; i <= n; i++) pl.Add(PointAt(2 * Math.PI * (i % n) / n));
            return pl;
        }
    }

    public struct Arc
    {
        public Plane Plane;
        public double Radius;
        public Interval AngleDomain;
        public Arc(Circle circle, double angleRadians) { Plane = circle.Plane; Radius = circle.Radius; AngleDomain = new Interval(0, angleRadians); }
        public Arc(Circle circle, Interval angleIntervalRadians) { Plane = circle.Plane; Radius = circle.Radius; AngleDomain = angleIntervalRadians; }
        public Arc(Plane plane, double radius, double angleRadians) { Plane = plane; Radius = radius; AngleDomain = new Interval(0, angleRadians); }
        public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));
        internal Polyline ToPolyline(int n)
        {
            var pl = new Polyline();
            for (int i = 0; i <= n; i++) pl.Add(PointAt(AngleDomain.ParameterAt((double)i / n)));
            return pl;
        }
    }

    public struct Rectangle3d
    {
        public Plane Plane;
        public Interval X, Y;
        public Rectangle3d(Plane plane, double width, double height) { Plane = plane; X = new Interval(0, width); Y = new Interval(0, height); }
        public Rectangle3d(Plane plane, Interval x, Interval y) { Plane = plane; X = x; Y = y; }
        public Rectangle3d(Plane plane, Point3d cornerA, Point3d cornerB)
        {
            Plane = plane;
            plane.ClosestParameter(cornerA, out var a0, out var a1);
            plane.ClosestParameter(cornerB, out var b0, out var b1);
            X = new Interval(a0, b0); Y = new Interval(a1, b1);
        }
        public double Width => Math.Abs(X.Length);
        public double Height => Math.Abs(Y.Length);
        public Point3d Corner(int index)
        {
            switch (index)
            {
                case 0: return Plane.PointAt(X.T0, Y.T0);
                case 1: return Plane.PointAt(X.T1, Y.T0);
                case 2: return Plane.PointAt(X.T1, Y.T1);
                default: return Plane.PointAt(X.T0, Y.T1);
            }
        }
        public Polyline ToPolyline() => new Polyline(new[] { Corner(0), Corner(1), Corner(2), Corner(3), Corner(0) });
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(ToPolyline());
    }

    public class Polyline : Rhino.Collections.Point3dList
    {
        public Polyline() { }
        public Polyline(int initialCapacity) : base(initialCapacity) { }
        public Polyline(IEnumerable<Point3d> collection) : base(collection) { }
        public bool IsClosed => Count > 2 && this[0].DistanceTo(this[Count - 1]) <= RhinoMath.SqrtEpsilon;
        public int SegmentCount => Math.Max(0, Count - 1);
        public Line SegmentAt(int index) => new Line(this[index], this[index + 1]);
        public Line[] GetSegments() => Enumerable.Range(0, SegmentCount).Select(SegmentAt).ToArray();
        public Point3d PointAt(double t) => new PolylineCurve(this).PointAt(t);
        public double ClosestParameter(Point3d p) { new PolylineCurve(this).ClosestPoint(p, out var t); return t; }
        public Point3d ClosestPoint(Point3d p) => PointAt(ClosestParameter(p));
        public Point3d CenterPoint()
        {
            // length-weighted midpoint of the segments
            double l = 0; var c = Vector3d.Zero;
            foreach (var s in GetSegments()) { c += (Vector3d)(s.PointAt(0.5)) * s.Length; l += s.Length; }
            if (l == 0) return Count > 0 ? this[0] : Point3d.Unset;
            return new Point3d(c / l);
        }
        public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
        public int CollapseShortSegments(double tolerance)
        {
            int removed = 0;
            for (int i = Count - 2; i >= 0 && Count > 2; i--)
                if (this[i].DistanceTo(this[i + 1]) <= tolerance) { RemoveAt(i == Count - 2 ? i : i + 1); removed++; }
            return removed;
        }
    }
}

namespace Rhino.Geometry.Intersect
{

    public class IntersectionEvent
    {
        public bool IsPoint => true;
        /// <summary>
        /// Overlaps are never reported in this stub, whereas RhinoCommon marks events where two
        /// curves run together as overlaps.
        /// </summary>
        public bool IsOverlap => false;
        public double ParameterA { get; internal set; }
        public double ParameterB { get; internal set; }
        public Interval OverlapB => new Interval(ParameterB, ParameterB);
    }

    public class CurveIntersections : List<IntersectionEvent>, IDisposable
    {
        public void Dispose() { }
    }

    public static class Intersection
    {
        /// <summary>Closest approach of two segments: false when parallel, off either segment or apart beyond tolerance.</summary>
        static bool LineLine(Line a, Line b, out double ta, out double tb, double tolerance)
        {
            var u = a.Direction; var v = b.Direction; var w = a.From - b.From;
            double aa = u * u, bb = u * v, cc = v * v, dd = u * w, ee = v * w;
            var den = aa * cc - bb * bb;
            ta = tb = 0;
            if (Math.Abs(den) <= 1e-14 * aa * cc) return false;
            ta = (bb * ee - cc * dd) / den;
            tb = (aa * ee - bb * dd) / den;
            if (ta < -RhinoMath.ZeroTolerance || ta > 1 + RhinoMath.ZeroTolerance || tb < -RhinoMath.ZeroTolerance || tb > 1 + RhinoMath.ZeroTolerance) return false;
            return a.PointAt(ta).DistanceTo(b.PointAt(tb)) <= tolerance;
        }
        /// <summary>Segment-by-segment intersection of two polyline curves (point events only).</summary>
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
        {
            // overlapTolerance is ignored and only point events come back, one per distinct
            // parameter on curve A, whereas RhinoCommon also returns overlap events.
            var r = new CurveIntersections();
            var a = curveA.Pts; var b = curveB.Pts;
            for (int i = 0; i + 1 < a.Count; i++)
                for (int j = 0; j + 1 < b.Count; j++)
                {
                    var la = new Line(a[i], a[i + 1]); var lb = new Line(b[j], b[j + 1]);
                    if (!LineLine(la, lb, out var ta, out var tb, tolerance)) continue;
                    ta = RhinoMath.Clamp(ta, 0, 1); tb = RhinoMath.Clamp(tb, 0, 1);
                    var pa = curveA.FromIndexParam(i + ta);
                    if (r.Any(e => Math.Abs(e.ParameterA - pa) <= 1e-9)) continue;
                    r.Add(new IntersectionEvent { ParameterA = pa, ParameterB = curveB.FromIndexParam(j + tb) });
                }
            return r;
        }
    }
}
