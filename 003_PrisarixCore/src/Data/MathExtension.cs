/*
 * Scalar 3D geometry helpers that take coordinates as separate floats. dist_to_segment_squared
 * finds the closest point on a segment through projectPointOnLine, then measures the squared
 * distance to it with dist_sq. Clamp keeps that projection between the segment's endpoints.
 */
using System;
using System.Runtime.CompilerServices;

namespace Prisarix.Core.Data;
internal static class MathExtension
{
    internal static float sq(float x)
    {
        return x * x;
    }

    internal static float dist_sq(float lx1, float ly1, float lz1, float lx2, float ly2, float lz2)
    {
        return sq(lx1 - lx2) + sq(ly1 - ly2) + sq(lz1 - lz2);
    }

    internal static float dist(float lx1, float ly1, float lz1, float lx2, float ly2, float lz2)
    {
        return (float)Math.Sqrt(dist_sq(lx1, ly1, lz1, lx2, ly2, lz2));
    }

    internal static Point3f projectPointOnLine(float px, float py, float pz, float lx1, float ly1, float lz1, float lx2, float ly2, float lz2)
    {
        var lineLenSq = dist_sq(lx1, ly1, lz1, lx2, ly2, lz2);

        // A zero-length segment has every point closest to its start, and returning early avoids
        // dividing by zero.
        if (lineLenSq == 0.0f)
            return new Point3f(lx1, ly1, lz1);

        // t is dot(P−A, B−A)/|B−A|², where 0 is A and 1 is B: for A=(0,0,0), B=(10,0,0),
        // P=(15,3,0), t=150/100=1.5, which is clamped to 1 and yields B.
        var t = (
            ((px - lx1) * (lx2 - lx1)) +
            ((py - ly1) * (ly2 - ly1)) +
            ((pz - lz1) * (lz2 - lz1))
        ) / lineLenSq;

        t = Clamp(t, 0.0f, 1.0f);

        return new Point3f(lx1 + (t * (lx2 - lx1)), ly1 + (t * (ly2 - ly1)), lz1 + (t * (lz2 - lz1)));
    }

    internal static float dist_to_segment_squared(float px, float py, float pz, float lx1, float ly1, float lz1, float lx2, float ly2, float lz2)
    {
        var closestPointOnSegment = projectPointOnLine(px, py, pz, lx1, ly1, lz1, lx2, ly2, lz2);

        return dist_sq(px, py, pz, closestPointOnSegment.X, closestPointOnSegment.Y, closestPointOnSegment.Z);
    }

    internal static T Clamp<T>(T value, T min, T max) where T : System.IComparable<T>
    {
        // Values below min return min and values above max return max; otherwise the value is
        // returned unchanged.
        if(value.CompareTo(min) < 0)
        {
            return min;
        } else if(value.CompareTo(max) > 0)
        {
            return max;
        }
        else
        {
            return value;
        }
    }
}
