/*
 * Maps between latitude/longitude and a local model frame. Points are projected to UTM in one
 * fixed zone and then translated by VectorToOrigin; the inverse removes the translation before
 * converting back. On the geographic side, points use X for longitude and Y for latitude.
 */
using Itinero.LocalGeo;
using Rhino.Geometry;
using System;

namespace Prisarix.Core
{
    /// <summary>
    /// Holds all the information about coordinate transformations between necessary coordinate systems
    /// </summary>
    [Serializable]
    public class CoordinateTransformer
    {
        public string UTMZone;
        public Vector3d VectorToOrigin;

        /// <summary>
        /// Translations follow VectorToOrigin, so an instance made by serialization has them too.
        /// </summary>
        Transform TranslationToOrigin => Transform.Translation(VectorToOrigin);
        Transform _reverseTransformation => Transform.Translation(-VectorToOrigin);

        public CoordinateTransformer() { }

        public CoordinateTransformer(string utmZone, Vector3d vectorToOrigin)
        {
            UTMZone = utmZone;
            VectorToOrigin = vectorToOrigin;
        }

        public Point3d UTMToLatLong(Point3d utm)
        {
            // Point3d is a struct, so transforming this parameter leaves the caller's point
            // unchanged.
            utm.Transform(_reverseTransformation);
            var (lat, lon) = CoordinateConverter.UTMToLatLong(utm.X, utm.Y, UTMZone);
            Point3d pointLatLong = new Point3d(lon, lat, 0);

            return pointLatLong;
        }

        public Point3d LatLongToUTM(Coordinate coorindate)
        {
            // The coordinate's latitude and longitude are widened to double before projection.
            return LatLongToUTM((double)coorindate.Latitude, (double)coorindate.Longitude);
        }

        public Point3d LatLongToUTM(Point3d latLong)
        {
            return LatLongToUTM(latLong.Y, latLong.X);
        }

        public Point3d LatLongToUTM(double lat, double lon)
        {
            // A point past the origin's zone line is projected in the origin's zone.
            var (x, y, zone) = CoordinateConverter.LatLongToUTM(lat, lon);
            if (zone != UTMZone) (x, y) = Process.GeoProjector.LatLongToUTM(lat, lon, UTMZone);

            Point3d point = new Point3d(x, y, 0);
            point.Transform(TranslationToOrigin);

            return point;
        }

        /// <summary>
        /// The UTM zone of the minimum corner fixes the zone for every later point, and that corner
        /// itself maps to (0, 0). For example, a corner at easting 448000, northing 5411000 becomes
        /// the origin.
        /// </summary>
        public static CoordinateTransformer FromBounds(double minLon, double minLat)
        {
            var (minX, minY, zone) = CoordinateConverter.LatLongToUTM(minLat, minLon);
            var vector = new Vector3d(-minX, -minY, 0);

            return new CoordinateTransformer(zone, vector);
        }
    }
}
