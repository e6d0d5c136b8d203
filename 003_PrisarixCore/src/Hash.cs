using Rhino.Geometry;

namespace Prisarix.Core
{
    public static class Hash
    {
        /// <summary>
        /// Two interleaved djb2-style hashes over even and odd characters, stopping at the first
        /// null character; overflow wraps silently.
        /// </summary>
        public static int GetHashCode(string str)
        {
            int hash1 = 5381;
            int hash2 = hash1;

            for (int i = 0; i < str.Length && str[i] != '\0'; i += 2)
            {
                hash1 = ((hash1 << 5) + hash1) ^ str[i];
                // Stops on odd-length strings so the index never goes past the end.
                if (i == str.Length - 1 || str[i + 1] == '\0')
                    break;
                hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
            }

            return hash1 + (hash2 * 1566083941);
        }

        /// <summary>
        /// Hashes the formatted text, so the result depends on ToString precision and culture, and
        /// nearby points that print alike collide.
        /// </summary>
        public static int GetHashCode(Point3d point) => GetHashCode(point.ToString());

        /// <summary>
        /// Returns a unique hash code for an area mass properties class in rhinocommon.
        /// </summary>
        /// <param name="amp"></param>
        /// <returns></returns>
        public static int GetHashCode(AreaMassProperties amp) => GetHashCode(amp.Centroid.ToString() + amp.Area.ToString());

        /// <summary>
        /// Returns a unique hash code for an curve in rhinocommon.
        /// </summary>
        /// <param name="crv"></param>
        /// <returns></returns>
        public static int GetHashCode(Curve crv) => crv.IsClosed && AreaMassProperties.Compute(crv) is AreaMassProperties amp
                ? GetHashCode(amp)
                : GetHashCode(crv.PointAtStart.ToString() + crv.PointAtEnd.ToString() + crv.GetLength().ToString());

        /// <summary>
        /// Returns a unique hash code for a rhinocommon geometric object.
        /// </summary>
        /// <param name="geom"></param>
        /// <returns></returns>
        public static int GetHashCode(GeometryBase geom)
        {
            if (geom is Curve c)
            {
                return GetHashCode(c);
            }
            else if (geom is Point p)
            {
                return GetHashCode(p.Location);
            }
            else
            {
                //Default to using the bounding box of the geometry.
                return GetHashCode(geom.ObjectType.ToString() + geom.GetBoundingBox(false).ToString());
            }
        }

        public static int GetHashCode(Point3d a, Point3d b) => GetHashCode(a.ToString() + b.ToString() + a.DistanceTo(b).ToString());
    }
}
