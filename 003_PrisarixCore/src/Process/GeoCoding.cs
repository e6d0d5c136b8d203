using Prisarix.Core.Data;

namespace Prisarix.Core.Process;

/// <summary>
/// Finds which US state a point lies in, by the census geocoder, and names its Geofabrik extract.
/// </summary>
public static class GeoCoding
{
	// State FIPS code to the state's name in Geofabrik's north-america/us folder.
	private static readonly Dictionary<string, string> GeofabrikSlugByStateFips = new()
	{
		{ "01", "alabama" }, { "02", "alaska" }, { "04", "arizona" }, { "05", "arkansas" },
		{ "06", "california" }, { "08", "colorado" }, { "09", "connecticut" }, { "10", "delaware" },
		{ "11", "district-of-columbia" }, { "12", "florida" }, { "13", "georgia" }, { "15", "hawaii" },
		{ "16", "idaho" }, { "17", "illinois" }, { "18", "indiana" }, { "19", "iowa" },
		{ "20", "kansas" }, { "21", "kentucky" }, { "22", "louisiana" }, { "23", "maine" },
		{ "24", "maryland" }, { "25", "massachusetts" }, { "26", "michigan" }, { "27", "minnesota" },
		{ "28", "mississippi" }, { "29", "missouri" }, { "30", "montana" }, { "31", "nebraska" },
		{ "32", "nevada" }, { "33", "new-hampshire" }, { "34", "new-jersey" }, { "35", "new-mexico" },
		{ "36", "new-york" }, { "37", "north-carolina" }, { "38", "north-dakota" }, { "39", "ohio" },
		{ "40", "oklahoma" }, { "41", "oregon" }, { "42", "pennsylvania" }, { "44", "rhode-island" },
		{ "45", "south-carolina" }, { "46", "south-dakota" }, { "47", "tennessee" }, { "48", "texas" },
		{ "49", "utah" }, { "50", "vermont" }, { "51", "virginia" }, { "53", "washington" },
		{ "54", "west-virginia" }, { "55", "wisconsin" }, { "56", "wyoming" }, { "72", "puerto-rico" },
	};

	/// <summary>
	/// Throws when the point lies in no US state or the geocoder can't be reached.
	/// </summary>
	public static string GetGeofabrikSlug(double lat, double lon)
	{
		var censusReader = new PrisarixDownload(DownloadExtension.CensusGeoCode(lon, lat));
		censusReader.StartDownloadToStringSync();
		if (censusReader.DownloadError) throw new Exception($"Census geocoder failed for ({lat}, {lon})");
		var found = censusReader.ResultJson["result"]?["geographies"]?["County Subdivisions"]?.FirstOrDefault();
		if (found == null) throw new Exception($"No US state found at ({lat}, {lon})");
		return GeofabrikSlugByStateFips[found["STATE"].ToString()];
	}
}
