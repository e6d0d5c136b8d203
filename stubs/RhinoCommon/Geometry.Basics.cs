// Stands in for RhinoCommon (the host CAD system's SDK): points, vectors, planes, transforms,
// intervals, boxes and lines, computed for real.
using System;
using System.Collections.Generic;

namespace Rhino
{
    public static class RhinoMath
    {
        public const double ZeroTolerance = 1e-12;
        public const double SqrtEpsilon = 1.490116119385e-8;
        public const double UnsetValue = -1.23432101234321e+308;
        public const float UnsetSingle = -1.234321e+38f;
        public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
        public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
        public static double Clamp(double value, double min, double max) => value < min ? min : (value > max ? max : value);
    }
}

namespace Rhino.Geometry
{
    [Serializable]
    public struct Point3d : IEquatable<Point3d>, IComparable<Point3d>
    {
        public double X, Y, Z;
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(Point3d p) { X = p.X; Y = p.Y; Z = p.Z; }
        public Point3d(Point3f p) { X = p.X; Y = p.Y; Z = p.Z; }
        public Point3d(Vector3d v) { X = v.X; Y = v.Y; Z = v.Z; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        /// <summary>
        /// Any index outside 0 to 2 falls through to Z in this stub. RhinoCommon throws
        /// IndexOutOfRangeException for such an index.
        /// </summary>
        public double this[int i]
        {
            get => i == 0 ? X : i == 1 ? Y : Z;
            set { if (i == 0) X = value; else if (i == 1) Y = value; else Z = value; }
        }
        public double DistanceTo(Point3d o) => Math.Sqrt(DistanceToSquared(o));
        public double DistanceToSquared(Point3d o) { var dx = X - o.X; var dy = Y - o.Y; var dz = Z - o.Z; return dx * dx + dy * dy + dz * dz; }
        public void Transform(Transform xform) { this = xform * this; }
        public static Point3d operator +(Point3d a, Vector3d v) => new Point3d(a.X + v.X, a.Y + v.Y, a.Z + v.Z);
        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator +(Vector3d v, Point3d a) => a + v;
        public static Point3d operator -(Point3d a, Vector3d v) => new Point3d(a.X - v.X, a.Y - v.Y, a.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator -(Point3d a) => new Point3d(-a.X, -a.Y, -a.Z);
        public static Point3d operator *(Point3d a, double t) => new Point3d(a.X * t, a.Y * t, a.Z * t);
        public static Point3d operator *(double t, Point3d a) => a * t;
        public static Point3d operator /(Point3d a, double t) => new Point3d(a.X / t, a.Y / t, a.Z / t);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public static implicit operator Point3d(Point3f p) => new Point3d(p);
        public static explicit operator Point3d(Vector3d v) => new Point3d(v);
        /// <summary>
        /// This conversion is implicit here. In RhinoCommon a Point3d converts to Vector3d only by
        /// an explicit cast, so code that leans on the implicit form compiles against this stub but
        /// not against the real library.
        /// </summary>
        public static implicit operator Vector3d(Point3d p) => new Vector3d(p.X, p.Y, p.Z);
        public bool Equals(Point3d o) => this == o;
        public override bool Equals(object obj) => obj is Point3d p && this == p;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public int CompareTo(Point3d o) => X != o.X ? X.CompareTo(o.X) : Y != o.Y ? Y.CompareTo(o.Y) : Z.CompareTo(o.Z);
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
        public static bool TryParse(string s, out Point3d p)
        {
            p = Unset;
            if (s == null) return false;
            var parts = s.Trim().Trim('{', '}', '(', ')').Split(',');
            if (parts.Length < 2 || parts.Length > 3) return false;
            var c = new double[3];
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out c[i])) return false;
            p = new Point3d(c[0], c[1], c[2]);
            return true;
        }
    }

    [Serializable]
    public struct Point3f : IEquatable<Point3f>
    {
        public float X, Y, Z;
        public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public static explicit operator Point3f(Point3d p) => new Point3f((float)p.X, (float)p.Y, (float)p.Z);
        public static bool operator ==(Point3f a, Point3f b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3f a, Point3f b) => !(a == b);
        public bool Equals(Point3f o) => this == o;
        public override bool Equals(object obj) => obj is Point3f p && this == p;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => ((Point3d)this).ToString();
    }

    [Serializable]
    public struct Point2d
    {
        public double X, Y;
        public Point2d(double x, double y) { X = x; Y = y; }
        public Point2d(Point3d p) { X = p.X; Y = p.Y; }
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", X, Y);
    }

    [Serializable]
    public struct Vector3f
    {
        public float X, Y, Z;
        public Vector3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public static implicit operator Vector3d(Vector3f v) => new Vector3d(v.X, v.Y, v.Z);
    }

    [Serializable]
    public struct Vector3d : IEquatable<Vector3d>
    {
        public double X, Y, Z;
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3d(Point3d p) { X = p.X; Y = p.Y; Z = p.Z; }
        public Vector3d(Vector3d v) { X = v.X; Y = v.Y; Z = v.Z; }
        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public double Length => Math.Sqrt(SquareLength);
        public double SquareLength => X * X + Y * Y + Z * Z;
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        public bool IsZero => X == 0 && Y == 0 && Z == 0;
        public bool IsTiny(double tolerance = RhinoMath.ZeroTolerance) => Math.Abs(X) <= tolerance && Math.Abs(Y) <= tolerance && Math.Abs(Z) <= tolerance;
        /// <summary>
        /// Any index outside 0 to 2 falls through to Z in this stub. RhinoCommon throws
        /// IndexOutOfRangeException for such an index.
        /// </summary>
        public double this[int i]
        {
            get => i == 0 ? X : i == 1 ? Y : Z;
            set { if (i == 0) X = value; else if (i == 1) Y = value; else Z = value; }
        }
        public bool Unitize()
        {
            var l = Length;
            if (l <= RhinoMath.ZeroTolerance) return false;
            X /= l; Y /= l; Z /= l;
            return true;
        }
        public void Reverse() { X = -X; Y = -Y; Z = -Z; }
        public void Transform(Transform xform)
        {
            var x = xform.M00 * X + xform.M01 * Y + xform.M02 * Z;
            var y = xform.M10 * X + xform.M11 * Y + xform.M12 * Z;
            var z = xform.M20 * X + xform.M21 * Y + xform.M22 * Z;
            X = x; Y = y; Z = z;
        }
        public bool PerpendicularTo(Vector3d v)
        {
            // any vector perpendicular to v
            if (Math.Abs(v.X) <= Math.Abs(v.Z) && Math.Abs(v.Y) <= Math.Abs(v.Z)) this = new Vector3d(v.Z, 0, -v.X);
            else this = new Vector3d(-v.Y, v.X, 0);
            return !IsZero;
        }
        public int IsParallelTo(Vector3d other) => IsParallelTo(other, RhinoMath.ToRadians(1.0));
        public int IsParallelTo(Vector3d other, double angleTolerance)
        {
            var l = Length * other.Length;
            if (l <= 0) return 0;
            var cos = (this * other) / l;
            var ct = Math.Cos(angleTolerance);
            if (cos >= ct) return 1;
            if (cos <= -ct) return -1;
            return 0;
        }
        public static Vector3d CrossProduct(Vector3d a, Vector3d b) => new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            var l = a.Length * b.Length;
            if (l <= 0) return RhinoMath.UnsetValue;
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, (a * b) / l)));
        }
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double t) => new Vector3d(a.X * t, a.Y * t, a.Z * t);
        public static Vector3d operator *(double t, Vector3d a) => a * t;
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3d operator /(Vector3d a, double t) => new Vector3d(a.X / t, a.Y / t, a.Z / t);
        public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
        public static explicit operator Vector3d(Point3f p) => new Vector3d(p.X, p.Y, p.Z);
        public bool Equals(Vector3d o) => this == o;
        public override bool Equals(object obj) => obj is Vector3d v && this == v;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    [Serializable]
    public struct Interval : IEquatable<Interval>
    {
        public double T0, T1;
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Mid => (T0 + T1) / 2.0;
        public double Length => T1 - T0;
        public bool IsValid => RhinoMath.IsValidDouble(T0) && RhinoMath.IsValidDouble(T1);
        /// <summary>
        /// Any index other than 0 reads and writes T1 in this stub. RhinoCommon throws
        /// IndexOutOfRangeException for an index other than 0 or 1.
        /// </summary>
        public double this[int i] { get => i == 0 ? T0 : T1; set { if (i == 0) T0 = value; else T1 = value; } }
        public double ParameterAt(double normalized) => T0 + normalized * (T1 - T0);
        public bool IncludesParameter(double t) => t >= Min && t <= Max;
        public static bool operator ==(Interval a, Interval b) => a.T0 == b.T0 && a.T1 == b.T1;
        public static bool operator !=(Interval a, Interval b) => !(a == b);
        public bool Equals(Interval o) => this == o;
        public override bool Equals(object obj) => obj is Interval i && this == i;
        public override int GetHashCode() => T0.GetHashCode() ^ (T1.GetHashCode() * 397);
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", T0, T1);
    }

    [Serializable]
    public struct BoundingBox
    {
        public Point3d Min, Max;
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
        public BoundingBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
        { Min = new Point3d(minX, minY, minZ); Max = new Point3d(maxX, maxY, maxZ); }
        public BoundingBox(IEnumerable<Point3d> points)
        {
            this = Empty;
            foreach (var p in points) Union(p);
        }
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Point3d Center => new Point3d((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2);
        public Vector3d Diagonal => Max - Min;
        public void Union(Point3d p)
        {
            if (!IsValid) { Min = p; Max = p; return; }
            Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }
        public void Union(BoundingBox b)
        {
            if (!b.IsValid) return;
            Union(b.Min); Union(b.Max);
        }
        public static BoundingBox Intersection(BoundingBox a, BoundingBox b)
        {
            if (!a.IsValid || !b.IsValid) return Empty;
            var min = new Point3d(Math.Max(a.Min.X, b.Min.X), Math.Max(a.Min.Y, b.Min.Y), Math.Max(a.Min.Z, b.Min.Z));
            var max = new Point3d(Math.Min(a.Max.X, b.Max.X), Math.Min(a.Max.Y, b.Max.Y), Math.Min(a.Max.Z, b.Max.Z));
            var r = new BoundingBox(min, max);
            return r.IsValid ? r : Empty;
        }
        public bool Contains(Point3d p) => Contains(p, false);
        public bool Contains(Point3d p, bool strict)
        {
            if (!IsValid) return false;
            if (strict) return p.X > Min.X && p.X < Max.X && p.Y > Min.Y && p.Y < Max.Y && p.Z > Min.Z && p.Z < Max.Z;
            return p.X >= Min.X && p.X <= Max.X && p.Y >= Min.Y && p.Y <= Max.Y && p.Z >= Min.Z && p.Z <= Max.Z;
        }
        public Point3d ClosestPoint(Point3d p) => new Point3d(
            RhinoMath.Clamp(p.X, Min.X, Max.X), RhinoMath.Clamp(p.Y, Min.Y, Max.Y), RhinoMath.Clamp(p.Z, Min.Z, Max.Z));
        public Point3d[] GetCorners() => new[]
        {
            new Point3d(Min.X, Min.Y, Min.Z), new Point3d(Max.X, Min.Y, Min.Z), new Point3d(Max.X, Max.Y, Min.Z), new Point3d(Min.X, Max.Y, Min.Z),
            new Point3d(Min.X, Min.Y, Max.Z), new Point3d(Max.X, Min.Y, Max.Z), new Point3d(Max.X, Max.Y, Max.Z), new Point3d(Min.X, Max.Y, Max.Z),
        };
        public void Inflate(double x, double y, double z)
        {
            Min = new Point3d(Min.X - x, Min.Y - y, Min.Z - z);
            Max = new Point3d(Max.X + x, Max.Y + y, Max.Z + z);
        }
        public bool Transform(Transform xform)
        {
            var corners = GetCorners();
            this = Empty;
            foreach (var c in corners) Union(xform * c);
            return true;
        }
        public override string ToString() => Min + " - " + Max;
    }

    [Serializable]
    public struct Line : IEquatable<Line>
    {
        public Point3d From, To;
        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public Line(double x0, double y0, double z0, double x1, double y1, double z1) { From = new Point3d(x0, y0, z0); To = new Point3d(x1, y1, z1); }
        public Line(Point3d start, Vector3d span) { From = start; To = start + span; }
        public Line(Point3d start, Vector3d direction, double length)
        {
            var d = direction; d.Unitize();
            From = start; To = start + d * length;
        }
        public double Length => From.DistanceTo(To);
        public Vector3d Direction => To - From;
        public bool IsValid => From.IsValid && To.IsValid && From != To;
        public Point3d PointAt(double t) => From + (To - From) * t;
        public double ClosestParameter(Point3d p)
        {
            var d = Direction; var dd = d * d;
            if (dd == 0) return 0;
            return ((p - From) * d) / dd;
        }
        public Point3d ClosestPoint(Point3d p, bool limitToFiniteSegment)
        {
            var t = ClosestParameter(p);
            if (limitToFiniteSegment) t = RhinoMath.Clamp(t, 0, 1);
            return PointAt(t);
        }
        public double DistanceTo(Point3d p, bool limitToFiniteSegment) => ClosestPoint(p, limitToFiniteSegment).DistanceTo(p);
        public bool Transform(Transform xform) { From = xform * From; To = xform * To; return true; }
        /// <summary>
        /// Returns a LineCurve in this stub, whereas RhinoCommon's Line.ToNurbsCurve returns a
        /// NurbsCurve.
        /// </summary>
        public LineCurve ToNurbsCurve() => new LineCurve(this);
        public static bool operator ==(Line a, Line b) => a.From == b.From && a.To == b.To;
        public static bool operator !=(Line a, Line b) => !(a == b);
        public bool Equals(Line o) => this == o;
        public override bool Equals(object obj) => obj is Line l && this == l;
        public override int GetHashCode() => From.GetHashCode() ^ (To.GetHashCode() * 397);
        public override string ToString() => From + "," + To;
    }

    [Serializable]
    public struct Plane
    {
        public Point3d Origin;
        public Vector3d XAxis, YAxis, ZAxis;
        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin;
            ZAxis = normal; ZAxis.Unitize();
            XAxis = new Vector3d(); XAxis.PerpendicularTo(ZAxis); XAxis.Unitize();
            YAxis = Vector3d.CrossProduct(ZAxis, XAxis); YAxis.Unitize();
        }
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Origin = origin;
            XAxis = xDirection; XAxis.Unitize();
            YAxis = yDirection - XAxis * (yDirection * XAxis); YAxis.Unitize();
            ZAxis = Vector3d.CrossProduct(XAxis, YAxis); ZAxis.Unitize();
        }
        public Plane(Point3d origin, Point3d xPoint, Point3d yPoint) : this(origin, xPoint - origin, yPoint - origin) { }
        public Plane(Plane other) { this = other; }
        public static Plane WorldXY => new Plane { Origin = Point3d.Origin, XAxis = Vector3d.XAxis, YAxis = Vector3d.YAxis, ZAxis = Vector3d.ZAxis };
        /// <summary>
        /// Only the origin and the Z axis are checked here. RhinoCommon's Plane.IsValid also
        /// requires the axes to form an orthonormal frame.
        /// </summary>
        public bool IsValid => Origin.IsValid && ZAxis.IsValid && !ZAxis.IsZero;
        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;
        public Point3d PointAt(double u, double v, double w) => Origin + XAxis * u + YAxis * v + ZAxis * w;
        public bool ClosestParameter(Point3d p, out double s, out double t)
        {
            var d = p - Origin; s = d * XAxis; t = d * YAxis; return true;
        }
        public double DistanceTo(Point3d p) => (p - Origin) * ZAxis;
        public bool Transform(Transform xform)
        {
            var o = xform * Origin;
            var x = xform * (Origin + XAxis) - o;
            var y = xform * (Origin + YAxis) - o;
            this = new Plane(o, x, y);
            return true;
        }
        public override string ToString() => "Origin=" + Origin + " XAxis=" + XAxis + " ZAxis=" + ZAxis;
    }

    /// <summary>4x4 affine transform, row-major (M[row][col]), applied to column points.</summary>
    [Serializable]
    public struct Transform : IEquatable<Transform>
    {
        public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33;
        public Transform(double diagonal)
        {
            this = new Transform();
            M00 = M11 = M22 = diagonal; M33 = 1;
        }
        public static Transform Identity => new Transform(1.0);
        public static Transform ZeroTransformation => new Transform();
        public static Transform Unset { get { var t = new Transform(); for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) t[r, c] = RhinoMath.UnsetValue; return t; } }
        public bool IsValid { get { for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) if (!RhinoMath.IsValidDouble(this[r, c])) return false; return true; } }
        /// <summary>
        /// Row and column are folded into row*4+col with no range check. A pair outside 0 to 3 can
        /// alias another cell, such as (0, 5) landing on M11. A pair whose sum goes past 14, such
        /// as (3, 4), falls to M33. RhinoCommon throws IndexOutOfRangeException for such indices.
        /// </summary>
        public double this[int row, int col]
        {
            get
            {
                switch (row * 4 + col)
                {
                    case 0: return M00; case 1: return M01; case 2: return M02; case 3: return M03;
                    case 4: return M10; case 5: return M11; case 6: return M12; case 7: return M13;
                    case 8: return M20; case 9: return M21; case 10: return M22; case 11: return M23;
                    case 12: return M30; case 13: return M31; case 14: return M32; default: return M33;
                }
            }
            set
            {
                switch (row * 4 + col)
                {
                    case 0: M00 = value; break; case 1: M01 = value; break; case 2: M02 = value; break; case 3: M03 = value; break;
                    case 4: M10 = value; break; case 5: M11 = value; break; case 6: M12 = value; break; case 7: M13 = value; break;
                    case 8: M20 = value; break; case 9: M21 = value; break; case 10: M22 = value; break; case 11: M23 = value; break;
                    case 12: M30 = value; break; case 13: M31 = value; break; case 14: M32 = value; break; default: M33 = value; break;
                }
            }
        }
        public static Transform Translation(Vector3d motion) => Translation(motion.X, motion.Y, motion.Z);
        public static Transform Translation(double dx, double dy, double dz)
        {
            var t = Identity; t.M03 = dx; t.M13 = dy; t.M23 = dz; return t;
        }
        /// <summary>Rotation by angle (radians) about an axis through a center point.</summary>
        public static Transform Rotation(double angleRadians, Vector3d axis, Point3d center)
        {
            var a = axis; a.Unitize();
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians), k = 1 - c;
            var t = Identity;
            t.M00 = c + a.X * a.X * k; t.M01 = a.X * a.Y * k - a.Z * s; t.M02 = a.X * a.Z * k + a.Y * s;
            t.M10 = a.Y * a.X * k + a.Z * s; t.M11 = c + a.Y * a.Y * k; t.M12 = a.Y * a.Z * k - a.X * s;
            t.M20 = a.Z * a.X * k - a.Y * s; t.M21 = a.Z * a.Y * k + a.X * s; t.M22 = c + a.Z * a.Z * k;
            return Translation(center.X, center.Y, center.Z) * t * Translation(-center.X, -center.Y, -center.Z);
        }
        public static Transform Rotation(Vector3d startDirection, Vector3d endDirection, Point3d center)
        {
            var axis = Vector3d.CrossProduct(startDirection, endDirection);
            var angle = Vector3d.VectorAngle(startDirection, endDirection);
            if (axis.IsTiny()) { if (angle < 1) return Identity; axis = new Vector3d(); axis.PerpendicularTo(startDirection); }
            return Rotation(angle, axis, center);
        }
        /// <summary>Orthogonal projection onto a plane.</summary>
        public static Transform PlanarProjection(Plane plane)
        {
            var n = plane.ZAxis; n.Unitize();
            var t = Identity;
            t.M00 = 1 - n.X * n.X; t.M01 = -n.X * n.Y; t.M02 = -n.X * n.Z;
            t.M10 = -n.Y * n.X; t.M11 = 1 - n.Y * n.Y; t.M12 = -n.Y * n.Z;
            t.M20 = -n.Z * n.X; t.M21 = -n.Z * n.Y; t.M22 = 1 - n.Z * n.Z;
            var d = (Vector3d)plane.Origin * n;
            t.M03 = d * n.X; t.M13 = d * n.Y; t.M23 = d * n.Z;
            return t;
        }
        public static Transform Multiply(Transform a, Transform b) => a * b;
        public static Transform operator *(Transform a, Transform b)
        {
            var r = new Transform();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += a[i, k] * b[k, j];
                    r[i, j] = s;
                }
            return r;
        }
        public static Point3d operator *(Transform m, Point3d p)
        {
            var x = m.M00 * p.X + m.M01 * p.Y + m.M02 * p.Z + m.M03;
            var y = m.M10 * p.X + m.M11 * p.Y + m.M12 * p.Z + m.M13;
            var z = m.M20 * p.X + m.M21 * p.Y + m.M22 * p.Z + m.M23;
            var w = m.M30 * p.X + m.M31 * p.Y + m.M32 * p.Z + m.M33;
            if (w != 0 && w != 1) { x /= w; y /= w; z /= w; }
            return new Point3d(x, y, z);
        }
        public static Vector3d operator *(Transform m, Vector3d v) { v.Transform(m); return v; }
        public bool TryGetInverse(out Transform inverse)
        {
            // Gauss-Jordan on the 4x4 matrix
            var a = new double[4, 8];
            for (int r = 0; r < 4; r++) { for (int c = 0; c < 4; c++) a[r, c] = this[r, c]; a[r, r + 4] = 1; }
            for (int c = 0; c < 4; c++)
            {
                int piv = c;
                for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[piv, c])) piv = r;
                if (Math.Abs(a[piv, c]) < 1e-14) { inverse = ZeroTransformation; return false; }
                if (piv != c) for (int k = 0; k < 8; k++) { var t = a[c, k]; a[c, k] = a[piv, k]; a[piv, k] = t; }
                var d = a[c, c];
                for (int k = 0; k < 8; k++) a[c, k] /= d;
                for (int r = 0; r < 4; r++)
                    if (r != c) { var f = a[r, c]; if (f != 0) for (int k = 0; k < 8; k++) a[r, k] -= f * a[c, k]; }
            }
            inverse = new Transform();
            for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) inverse[r, c] = a[r, c + 4];
            return true;
        }
        public static bool operator ==(Transform a, Transform b) { for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) if (a[r, c] != b[r, c]) return false; return true; }
        public static bool operator !=(Transform a, Transform b) => !(a == b);
        public bool Equals(Transform o) => this == o;
        public override bool Equals(object obj) => obj is Transform t && this == t;
        public override int GetHashCode() => M00.GetHashCode() ^ M03.GetHashCode() ^ M13.GetHashCode() ^ M23.GetHashCode();
    }
}
