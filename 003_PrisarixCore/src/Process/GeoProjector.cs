/*
 * Converts coordinates between WGS84 latitude/longitude and UTM using DotSpatial, and finds a
 * shapefile's projection. FindUTM and the three-value LatLongToUTM pick a zone from longitude and
 * a band letter from latitude, including the Norway and Svalbard exceptions. They return it as a
 * string such as "32U", which the other overloads take as utmZone and turn back into an N or S
 * projection name. The Point3f extensions treat X as longitude and Y as latitude, and always set Z
 * to 0.
 */
using Prisarix.Core.Data;
using DotSpatial.Projections;

namespace Prisarix.Core.Process;

public static class GeoProjector
{
	public static ProjectionInfo? FindShpCoordinateSystem(string shpFilePath)
	{
		// Looks for a .prj file with the same base name in the shapefile's folder.
		var projectionPath = Path.Combine(Path.GetDirectoryName(shpFilePath),
			Path.GetFileNameWithoutExtension(shpFilePath) + ".prj");
		if (File.Exists(projectionPath)) return ProjectionInfo.Open(projectionPath);
		return null;
	}

	public static (double x, double y) CustomProjection(double x, double y, ProjectionInfo from,
		ProjectionInfo to)
	{
		//buffer for doubles
		double[] xy = new double[] { x, y };
		// ReprojectPoints overwrites xy in place with interleaved x,y pairs. The start index 0 and
		// count 1 convert one point, which is why z needs only one slot.
		double[] z = new double[1];

		Reproject.ReprojectPoints(xy, z, from, to, 0, 1);
		return (xy[0], xy[1]);
	}

	public static string FindUTM(double latitude, double longitude)
	{
		double LatZones = 10;
		// Each zone is 6 degrees wide. Longitude 10.5 gives floor(190.5 / 6 + 1) = floor(32.75) =
		// zone 32.
		int zone = (int)Math.Floor((longitude + 180) / 6 + 1);
		string LatitudeBands = "CDEFGHJKLMNPQRSTUVWXX";
		// Each band is 8 degrees tall, starting at -80. Latitude 52 gives floor(6.5 + 10) = 16,
		// the letter 'U'. The second trailing X lets latitudes 80 to 84 map to index 20.
		var latZ = LatitudeBands[(int)Math.Floor(latitude / 8 + LatZones)];

		// Between latitudes 56 and 64, zone 31 east of 3 degrees is moved into zone 32.
		if (zone == 31 && latZ == 'V' && longitude >= 3) // UTM special case for Norway
		{
			zone++;
		}

		// In band X, zones 32, 34 and 36 are not used; each point is moved to the neighbouring
		// zone on its side of the split longitude. For example, longitude 10 at latitude 78 starts
		// in zone 32 and ends in 33.
		if (zone == 32 && latZ == 'X' && longitude < 9) // UTM special case for Svalbard
		{
			zone--;
		}

		if (zone == 32 && latZ == 'X' && longitude >= 9) // UTM special case for Svalbard
		{
			zone++;
		}

		if (zone == 34 && latZ == 'X' && longitude < 21) // UTM special case for Svalbard
		{
			zone--;
		}

		if (zone == 34 && latZ == 'X' && longitude >= 21) // UTM special case for Svalbard
		{
			zone++;
		}

		if (zone == 36 && latZ == 'X' && longitude < 33) // UTM special case for Svalbard
		{
			zone--;
		}

		if (zone == 36 && latZ == 'X' && longitude >= 33) // UTM special case for Svalbard
		{
			zone++;
		}

		var NSi = /* hemisphere= */ "ACDEFGHJKLM".IndexOf(latZ); // N / S hemisphere
		var hemisphere = NSi > -1 ? 'S' : 'N';
		// The result is the zone number followed by the band letter, e.g. "32U".
		return zone + latZ.ToString();
	}

	public static (double dx, double dy, string utmZone) LatLongToUTM(double latitude, double longitude)
	{
		double LatZones = 10;
		// determine zone 
		if (latitude < -80 || latitude > 84) throw new ArgumentOutOfRangeException();
		if (longitude >= 180 || longitude < -180) throw new ArgumentOutOfRangeException();
		int zone = (int)Math.Floor((longitude + 180) / 6 + 1);

		var LatitudeBands = "CDEFGHJKLMNPQRSTUVWXX"; // X is repeated for 80-84°N
		var latZ = LatitudeBands[(int)Math.Floor((latitude / 8 + LatZones))];
		// adjust zone & central meridian for Norway
		if (zone == 31 && latZ == 'V' && longitude >= 3) // UTM special case for Norway
		{
			zone++;
		}

		if (zone == 32 && latZ == 'X' && longitude < 9) // UTM special case for Svalbard
		{
			zone--;
		}

		if (zone == 32 && latZ == 'X' && longitude >= 9) // UTM special case for Svalbard
		{
			zone++;
		}

		if (zone == 34 && latZ == 'X' && longitude < 21) // UTM special case for Svalbard
		{
			zone--;
		}

		if (zone == 34 && latZ == 'X' && longitude >= 21) // UTM special case for Svalbard
		{
			zone++;
		}

		if (zone == 36 && latZ == 'X' && longitude < 33) // UTM special case for Svalbard
		{
			zone--;
		}

		if (zone == 36 && latZ == 'X' && longitude >= 33) // UTM special case for Svalbard
		{
			zone++;
		}

		// Bands up to M lie south of the equator. 'U' is not in this string, so it gives 'N'.
		var NSi = /* hemisphere= */ "ACDEFGHJKLM".IndexOf(latZ); // N / S hemisphere
		var hemisphere = NSi > -1 ? 'S' : 'N';
		var proj = KnownCoordinateSystems.Geographic.World.WGS1984;
		var zoneName = zone.ToString() + hemisphere;
		// The name has the form WGS1984UTMZone32N. Despite the variable names, points go from
		// geographic WGS84 into this UTM projection.
		var from = KnownCoordinateSystems.Projected.UtmWgs1984.GetProjection("WGS1984UTMZone" + zoneName);
		//buffer for doubles
		double[] xy = new double[] { longitude, latitude };
		double[] z = new double[1];

		Reproject.ReprojectPoints(xy, z, proj, from, 0, 1);
		// Returns easting and northing in metres, plus the zone with its band letter rather than
		// the hemisphere, so the result can be passed straight to the utmZone overloads.
		return (xy[0], xy[1], zone.ToString() + latZ);
	}

	public static (double dx, double dy) LatLongToUTM(double latitude, double longitude, string utmZone)
	{
		// The last character is the band letter and the rest is the zone number, so "32U" becomes
		// "32N".
		var NSi = /* hemisphere= */ "ACDEFGHJKLM".IndexOf(utmZone[^1]); // N / S hemisphere
		var hemisphere = NSi > -1 ? 'S' : 'N';
		var proj = KnownCoordinateSystems.Geographic.World.WGS1984;
		var zoneName = utmZone[..^1] + hemisphere;
		var from = KnownCoordinateSystems.Projected.UtmWgs1984.GetProjection("WGS1984UTMZone" + zoneName);
		//buffer for doubles
		double[] xy = new double[] { longitude, latitude };
		double[] z = new double[1];

		Reproject.ReprojectPoints(xy, z, proj, from, 0, 1);
		return (xy[0], xy[1]);
	}

	public static (double latitude, double longitude) UTMToLatLong(double easting, double northing, string utmZone)
	{
		var NSi = /* hemisphere= */ "ACDEFGHJKLM".IndexOf(utmZone[^1]); // N / S hemisphere
		var hemisphere = NSi > -1 ? 'S' : 'N';
		var from = KnownCoordinateSystems.Geographic.World.WGS1984;
		var zoneName = utmZone[..^1] + hemisphere;
		var proj = KnownCoordinateSystems.Projected.UtmWgs1984.GetProjection("WGS1984UTMZone" + zoneName);
		//buffer for doubles
		double[] xy = new double[] { easting, northing };
		double[] z = new double[1];

		Reproject.ReprojectPoints(xy, z, proj, from, 0, 1);
		// xy now holds longitude and latitude, so the pair is swapped to match the (latitude,
		// longitude) return order.
		return (xy[1], xy[0]);
	}

	/// <summary>
	/// Builds the whole list right away, converting every point into the same given zone.
	/// </summary>
	public static IEnumerable<Point3f> LatLongToUTM(this IEnumerable<Point3f> points, string utmZone)
	{
		List<Point3f> result = new List<Point3f>();
		foreach (var point in points)
		{
			result.Add(point.LatLongToUTM(utmZone));
		}

		return result;
	}

	public static IEnumerable<Point3f> UTMToLatLong(this IEnumerable<Point3f> points, string utmZone)
	{
		List<Point3f> result = new List<Point3f>();
		foreach (var point in points)
		{
			result.Add(point.UTMToLatLong(utmZone));
		}

		return result;
	}

	public static IEnumerable<Point3f> UTMToLatLong(this IEnumerable<Point3f> points, string utmZone,
		int scaleUpNumber)
	{
		List<Point3f> result = new List<Point3f>();
		foreach (var point in points)
		{
			result.Add(point.UTMToLatLong(utmZone, scaleUpNumber));
		}

		return result;
	}

	/// <summary>
	/// Point Y is read as latitude and X as longitude. The output X is easting and Y is northing,
	/// stored as floats.
	/// </summary>
	public static Point3f LatLongToUTM(this Point3f point, string utmZone)
	{
		var (resultE, resultN) = LatLongToUTM((double)point.Y, (double)point.X, utmZone);
		return new Point3f((float)resultE, (float)resultN, 0f);
	}

	public static Point3f LatLongToUTM(this Point3f point)
	{
		// The zone is chosen per point, so points converted this way can land in different UTM
		// zones.
		string utmZone = FindUTM(point.Y, point.X);
		var (resultE, resultN) = LatLongToUTM((double)point.Y, (double)point.X, utmZone);
		return new Point3f((float)resultE, (float)resultN, 0f);
	}

	public static Point3f UTMToLatLong(this Point3f point, string utmZone)
	{
		var (latUnscaled, longUnscaled) = UTMToLatLong(point.X, point.Y, utmZone);
		return new Point3f((float)longUnscaled, (float)latUnscaled, 0f);
	}

	public static Point3f UTMToLatLong(this Point3f point, string utmZone, int scaleUpNumber)
	{
		var (latUnscaled, longUnscaled) = UTMToLatLong(point.X, point.Y, utmZone);
		// Both coordinates are multiplied after the float cast. With 100, longitude 10.5 becomes
		// 1050.
		return new Point3f((float)longUnscaled * scaleUpNumber, (float)latUnscaled * scaleUpNumber, 0f);
	}
}
