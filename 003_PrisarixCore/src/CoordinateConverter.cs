/*
 * Converts between latitude/longitude in degrees and UTM easting, northing and zone, with small
 * degree/radian extension helpers. The forward conversion picks the zone from the 6-degree
 * longitude band and the 8-degree latitude letter, and applies the Norway and Svalbard zone
 * exceptions. It then evaluates a six-term transverse Mercator series. The inverse uses the
 * footpoint-latitude series and rebuilds the central meridian from the zone number alone, so it
 * must be given the zone string the forward conversion produced.
 */
using System;

namespace Prisarix.Core
{
    public static class CoordinateConverterExtensions
    {
        public static double ToRadians(this double degrees)
        {
            return degrees * Math.PI / 180;
        }

        /// <summary>
        /// The int overloads let literals such as 6.ToRadians() shift a central meridian by one
        /// zone width.
        /// </summary>
        public static double ToRadians(this int degrees)
        {
            return degrees * Math.PI / 180;
        }

        public static double ToDegrees(this double radians)
        {
            return radians * 180 / Math.PI;
        }

        public static double ToDegrees(this int radians)
        {
            return radians * 180 / Math.PI;
        }
    }

    public class CoordinateConverter
    {
        /// <summary>
        /// Converts latitude and longitude to UTM.
        /// </summary>
        /// <param name="latitude">Latitude in degrees</param>
        /// <param name="longitude">Longitude in degrees</param>
        /// <returns>Easting, Northing and UTM zone</returns>
        public static (double, double, string) LatLongToUTM(double latitude, double longitude)
        {
            // Inputs outside latitude -80..84 or longitude [-180, 180) throw. This also keeps the
            // zone number within 1..60 and the letter index within the string.
            if (latitude < -80 || latitude > 84) throw new ArgumentOutOfRangeException();
            if (longitude >= 180 || longitude < -180) throw new ArgumentOutOfRangeException();

            const double falseEasting = 500_000;
            const double falseNorthing = 10_000_000;

            // Zones are 6 degrees wide starting at -180. Longitude 2.35 gives floor(182.35 / 6 +
            // 1) = 31, whose central meridian is (31 - 1) * 6 - 180 + 3 = 3.
            var zoneNumber = (int)Math.Floor((longitude + 180) / 6 + 1);

            var longOrigin = (zoneNumber - 1) * 6 - 180 + 3;
            var longOriginRad = longOrigin.ToRadians();

            // Letters cover 8-degree bands from -80. The final X is doubled so that latitude 84
            // (index 20) still maps to X. Example: latitude 48.85 gives index 16, letter U, so the
            // zone is 31U.
            const string zoneLetters = "CDEFGHJKLMNPQRSTUVWXX";
            var zoneLetter = zoneLetters[(int)Math.Floor(latitude / 8 + 10)];

            // Norway
            if (zoneNumber == 31 && zoneLetter == 'V')
            {
                // In band V, points of zone 31 at longitude 3 or more move to zone 32, and the
                // central meridian shifts by 6 degrees to match.
                if (longitude >= 3)
                {
                    zoneNumber++;
                    longOriginRad += 6.ToRadians();
                }
            }

            // Svalbard
            if (zoneNumber == 32 && zoneLetter == 'X')
            {
                // In band X, zone 32 is split at 9 degrees into zones 31 and 33. Zones 34 and 36
                // below are split the same way at 21 and 33 degrees, so zones 32, 34 and 36 are
                // never returned in band X.
                if (longitude < 9)
                {
                    zoneNumber--;
                    longOriginRad -= 6.ToRadians();
                }
                else if (longitude >= 9)
                {
                    zoneNumber++;
                    longOriginRad += 6.ToRadians();
                }
            }

            if (zoneNumber == 34 && zoneLetter == 'X')
            {
                if (longitude < 21)
                {
                    zoneNumber--;
                    longOriginRad -= 6.ToRadians();
                }
                else if (longitude >= 21)
                {
                    zoneNumber++;
                    longOriginRad += 6.ToRadians();
                }
            }

            if (zoneNumber == 36 && zoneLetter == 'X')
            {
                if (longitude < 33)
                {
                    zoneNumber--;
                    longOriginRad -= 6.ToRadians();
                }
                else if (longitude >= 33)
                {
                    zoneNumber++;
                    longOriginRad += 6.ToRadians();
                }
            }

            var latRad = latitude.ToRadians();
            // Longitude is taken relative to the zone's central meridian, after any exception
            // shift above.
            var longRad = longitude.ToRadians() - longOriginRad;

            const double a = 6378137;
            const double flattening = 0.0033528106647474805;
            const double k0 = 0.9996;

            // n1 is the third flattening; its powers up to n6 feed the series coefficients.
            var eccentricity = Math.Sqrt(flattening * (2 - flattening));
            var n1 = flattening / (2 - flattening);
            var n2 = n1 * n1;
            var n3 = n1 * n2;
            var n4 = n1 * n3;
            var n5 = n1 * n4;
            var n6 = n1 * n5;

            var cosLong = Math.Cos(longRad);
            var sinLong = Math.Sin(longRad);
            var tanLong = Math.Tan(longRad);

            var tanLat = Math.Tan(latRad);

            // T and conf give the conformal latitude. psi is the coordinate along the central
            // meridian and psi2 the one across it, both on the sphere before the series
            // corrections.
            var T = Math.Sinh(eccentricity * ATanh(eccentricity * tanLat / Math.Sqrt(1 + tanLat * tanLat)));
            var conf = tanLat * Math.Sqrt(1 + T * T) - T * Math.Sqrt(1 + tanLat * tanLat);
            var psi = Math.Atan2(conf, cosLong);
            var psi2 = ASinh(sinLong / Math.Sqrt(conf * conf + cosLong * cosLong));

            // With its zero-weighted terms, k evaluates to a / (1 + n1) and scales both series.
            var k = a / (1 + n1) * (1 + 0 * n2 + 0 * n4 + 0 * n6);

            // d[0] is 0 so the loops below can index orders 1 to 6 directly.
            var d = new[] {
            0,
            0.5 * n1 - 0 * n2 + 0 * n3 + 0 * n4 - 0 * n5 + 0 * n6,
            0.2708333333333333 * n2 - 0 * n3 + 0 * n4 + 0 * n5 - 1 * n6,
            0.25416666666666665 * n3 - 0 * n4 + 0 * n5 + 0 * n6,
            0.30729786706349205 * n4 - 1 * n5 + 0 * n6,
            0.4306671626984127 * n5 - 1 * n6,
            0.6650675310896665 * n6};

            // lon accumulates the series along the meridian and becomes the northing. lat
            // accumulates the series across it and becomes the easting.
            var lon = psi;

            for (int n = 1; n <= 6; n++)
            {
                lon += d[n] * Math.Sin(2 * n * psi) * Math.Cosh(2 * n * psi2);
            }

            var lat = psi2;

            for (int n = 1; n <= 6; n++)
            {
                lat += d[n] * Math.Cos(2 * n * psi) * Math.Sinh(2 * n * psi2);
            }

            var easting = k0 * k * lat;
            var northing = k0 * k * lon;

            var kp = 1d;

            for (int n = 1; n <= 6; n++)
            {
                kp += 2 * n * d[n] * Math.Cos(2 * n * psi) * Math.Cosh(2 * n * psi2);
            }

            var kpp = 0d;

            for (int n = 1; n <= 6; n++)
            {
                kpp += 2 * n * d[n] * Math.Sin(2 * n * psi) * Math.Sinh(2 * n * psi2);
            }

            var w = Math.Atan(conf / Math.Sqrt(1 + conf * conf) * tanLong);
            var wp = Math.Atan2(kpp, kp);

            var gamma = w + wp;

            var sinLat = Math.Sin(latRad);
            var E = Math.Sqrt(1 - eccentricity * eccentricity * sinLat * sinLat) * Math.Sqrt(1 + tanLat * tanLat) / Math.Sqrt(conf * conf + cosLong * cosLong);
            var deltaK = k / a * Math.Sqrt(kp * kp + kpp * kpp);
            var kk = k0 * E * deltaK;

            // The 500000 false easting keeps eastings positive. A negative northing lies south of
            // the equator and gets the 10000000 false northing added.
            easting += falseEasting;

            if (northing < 0) northing += falseNorthing;

            var utmZone = zoneNumber + zoneLetter.ToString();

            // Easting and northing are rounded to six decimal places; the zone is the number
            // followed by its letter.
            return (Math.Round(easting,6), Math.Round(northing,6), utmZone);
        }

        /// <summary>
        /// Converts a UTM point into a Latitude and Longitude.
        /// </summary>
        /// <param name="easting">Eastings</param>
        /// <param name="northing">Northings</param>
        /// <param name="utmZone">UTM Zone</param>
        /// <returns>Latitude and Longitude in degrees</returns>
        public static (double,double) UTMToLatLong(double easting, double northing, string utmZone)
        {
            // The zone string must be digits followed by one letter, such as 31U; otherwise
            // int.Parse throws.
            var zoneLetter = utmZone[utmZone.Length - 1];
            var zoneNumber = int.Parse(utmZone.Substring(0, utmZone.Length - 1));

            const double k0 = 0.9996;
            const double a = 6378137;
            const double eccSquared = 0.00669438;

            var eccPrimeSquared = eccSquared / (1 - eccSquared);

            const double falseEasting = 500_000;
            const double falseNorthing = 10_000_000;

            var n = (1 - Math.Sqrt(1 - eccSquared)) / (1 + Math.Sqrt(1 - eccSquared));
            var x = easting - falseEasting;
            var y = northing;

            if ("ACDEFGHJKLM".IndexOf(zoneLetter) > -1) // KLM is southern hemisphere
            {
                y -= falseNorthing;
            }

            // Only the zone number sets the central meridian, so points in the Norway or Svalbard
            // exception zones must carry the adjusted number from LatLongToUTM.
            var longOrigin = (zoneNumber - 1) * 6 - 180 + 3;

            // m is the meridian distance with the scale factor removed. mu and the sine series
            // turn it into the footpoint latitude latRad, whose meridian arc equals m.
            var m = y / k0;
            var mu = m / (a * (1 - eccSquared / 4.0d - 3 * eccSquared * eccSquared / 64.0d - 5 * eccSquared * eccSquared * eccSquared / 256.0d));

            var latRad = mu + (3.0d * n / 2.0d - 27.0d * n * n * n / 32.0d) * Math.Sin(2.0d * mu) + (21.0d * n * n / 16.0d - 55.0d * n * n * n * n / 32.0d) * Math.Sin(4.0d * mu) + 151.0d * n * n * n / 96.0d * Math.Sin(6.0d * mu);
            var latitude = latRad.ToDegrees();

            // These are the curvature radius, tan squared, eccentricity term, meridian radius and
            // scaled easting at the footpoint. The series in d then correct the footpoint latitude
            // and give the longitude offset from the central meridian.
            var n2 = a / Math.Sqrt(1 - eccSquared * Math.Sin(latRad) * Math.Sin(latRad));
            var t = Math.Tan(latRad) * Math.Tan(latRad);
            var c = eccPrimeSquared * Math.Cos(latRad) * Math.Cos(latRad);
            var r = a * (1 - eccSquared) / Math.Pow(1 - eccSquared * Math.Sin(latRad) * Math.Sin(latRad), 1.5d);
            var d = x / (n2 * k0);

            var lat = latRad - n2 * Math.Tan(latRad) / r * (d * d / 2.0d - (5.0d + 3.0d * t + 10 * c - 4 * c * c - 9 * eccPrimeSquared) * d * d * d * d / 24.0d + (61.0d + 90.0d * t + 298.0d * c + 45.0d * t * t - 252.0d * eccPrimeSquared - 3.0d * c * c) * d * d * d * d * d * d / 720.0d);
            lat = lat.ToDegrees();

            var lon = (d - (1 + 2 * t + c) * d * d * d / 6 + (5 - 2 * c + 28 * t - 3 * c * c + 8 * eccPrimeSquared + 24 * t * t) * d * d * d * d * d / 120.0d) / Math.Cos(latRad);
            lon = longOrigin + lon.ToDegrees();

            return (lat, lon);
        }

        #region Utils

        /// <summary>
        /// Valid only for |a| &lt; 1. The forward conversion passes eccentricity times
        /// sin(latitude), which stays below 1.
        /// </summary>
        private static double ATanh(double a)
        {
            return Math.Log((1.0 + a) / (1.0 - a)) / 2.0;
        }

        private static double ASinh(double a)
        {
            return Math.Log(a + Math.Sqrt(1.0 + a * a));
        }

        #endregion
    }
}
