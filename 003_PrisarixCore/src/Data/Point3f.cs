/*
 * A float 3D point that protobuf-net can serialize, built from an Itinero coordinate, an OSM node,
 * an NTS coordinate or a Vector3 and converted back to a Vector3 or an NTS Point. For
 * latitude/longitude sources X holds longitude, Y latitude and Z is set to 0. It offers a squared
 * straight-line distance over all three axes and a haversine great-circle distance that reads X
 * and Y as degrees. Equality compares components directly, with a special case for missing
 * heights.
 */
using Itinero.LocalGeo;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using OsmSharp;
using ProtoBuf;
using System;

namespace Prisarix.Core.Data
{
    [ProtoContract]
    public struct Point3f
    {
        [ProtoMember(1)]
        public float X { get; set; }
        [ProtoMember(2)]
        public float Y { get; set; }
        [ProtoMember(3)]
        public float Z { get; set; }

        public Point3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;

        }
        public Point3f(Itinero.LocalGeo.Coordinate coordinate)
        {
            X = coordinate.Longitude;
            Y = coordinate.Latitude;
            Z = 0;
        }

        public Point3f(System.Numerics.Vector3 vector)
        {
            X = vector.X; Y = vector.Y; Z = vector.Z;
        }

        public Point3f(Node node)
        {
            // Reads .Value on the node's coordinates, so a node without a latitude or longitude
            // throws instead of producing a point.
            X = Convert.ToSingle(node.Longitude.Value); Y = Convert.ToSingle(node.Latitude.Value); Z = 0;
        }
        public Point3f(NetTopologySuite.Geometries.Coordinate coordinate)
        {

            X = (float)coordinate.X; Y = (float)coordinate.Y;
            // NTS marks a missing height with NaN, which is stored here as 0 so later arithmetic
            // stays finite.
            if (Double.IsNaN(coordinate.Z))
            {
                Z = 0;
            }
            else
            {
                Z = (float)coordinate.Z;
            }
        }
        public System.Numerics.Vector3 ToVector3()
        {
            return new System.Numerics.Vector3(X, Y, Z);
        }
        public Point ToPoint()
        {
            return new Point(this.X, this.Y, this.Z);
        }
        /// <summary>
        /// Squared Euclidean distance over X, Y and Z, which avoids a square root and is enough for
        /// comparing which point is nearer.
        /// </summary>
        public float DistanceSqTo(Point3f testPoint)
        {
            return MathExtension.dist_sq(X, Y, Z, testPoint.X, testPoint.Y, testPoint.Z);
        }
        /// <summary>
        /// Haversine great-circle distance in metres, treating Y as latitude and X as longitude in
        /// degrees; Z is ignored.
        /// </summary>
        public float GetDistanceTo(Point3f otherPoint)
        {
            var lat1 = Convert.ToDouble(Y);
            var lon1 = Convert.ToDouble(X);
            var lat2 = Convert.ToDouble(otherPoint.Y);
            var lon2 = Convert.ToDouble(otherPoint.X);

            var phi1 = lat1 * (Math.PI / 180);
            var phi2 = lat2 * (Math.PI / 180);
            var dPhi = (lat2 - lat1) * (Math.PI / 180);
            var dLambda = (lon2 - lon1) * (Math.PI / 180);
            // a is the haversine of the central angle, and 2 * atan2(sqrt(a), sqrt(1 - a))
            // recovers the angle in radians; one degree of latitude apart gives about 0.01745 rad
            // before scaling by EarthRadiusM.
            var a = Math.Pow(Math.Sin(dPhi / 2), 2) +
                    Math.Cos(phi1) * Math.Cos(phi2) *
                    Math.Pow(Math.Sin(dLambda / 2), 2);
            var EarthRadiusM = 6.3765E6;
            return Convert.ToSingle(EarthRadiusM * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)));
        }

        /// <summary>
        /// When both heights are NaN only X and Y are compared, because NaN == NaN is false and
        /// would otherwise make identical flat points unequal.
        /// </summary>
        public static bool operator ==(Point3f left, Point3f right)
        {
            if (float.IsNaN(left.Z) && float.IsNaN(right.Z))
            {
                return left.X == right.X && left.Y == right.Y;
            }
            return left.X == right.X && left.Y == right.Y && left.Z == right.Z;
        }

        public static bool operator !=(Point3f left, Point3f right)
        {
            return !(left == right);
        }
    }
}
