// Stand-in for Itinero's Itinero.LocalGeo.Coordinate (Itinero is not served on NuGet): a WGS84
// location, latitude first, with an optional elevation in metres.
using System;

namespace Itinero.LocalGeo
{
    public struct Coordinate
    {
        private const double EarthRadiusInMeter = 6371000;

        public Coordinate(float latitude, float longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Elevation = null;
        }

        public Coordinate(float latitude, float longitude, short elevation)
        {
            Latitude = latitude;
            Longitude = longitude;
            Elevation = elevation;
        }

        public float Latitude { get; set; }

        public float Longitude { get; set; }

        public short? Elevation { get; set; }

        /// <summary>
        /// Great-circle (haversine) distance in metres.
        /// </summary>
        public static float DistanceEstimateInMeter(Coordinate a, Coordinate b)
        {
            // Itinero's own DistanceEstimateInMeter uses a flat equirectangular estimate instead,
            // so the metres it gives differ slightly from these, most of all over long distances.
            return (float)DistanceInMeter(a.Latitude, a.Longitude, b.Latitude, b.Longitude);
        }

        internal static double DistanceInMeter(double lat1, double lon1, double lat2, double lon2)
        {
            var rad = Math.PI / 180;
            var dLat = (lat2 - lat1) * rad;
            var dLon = (lon2 - lon1) * rad;
            var h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthRadiusInMeter * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        public override string ToString()
        {
            return Elevation.HasValue
                ? FormattableString.Invariant($"{Latitude},{Longitude},{Elevation.Value}")
                : FormattableString.Invariant($"{Latitude},{Longitude}");
        }
    }
}
