/*
 * Cuts census FIPS codes down to a given granularity and collects US counties inside a
 * latitude/longitude box. It samples a grid of points, sends each one to the census geocoder and
 * reads the county subdivision it falls in.
 */
using System.Runtime.ConstrainedExecution;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prisarix.Core.Data;

namespace Prisarix.Core.Process;

public static class USGeoCoder
{
	public static bool TryGetFips(string rawFips, string granularity, out string result)
	{
		result = GetFips(rawFips, granularity, out bool sufficientDigit);
		return sufficientDigit;
	}

	/// <summary>
	/// Keeps the FIPS prefix for the granularity: 2 digits for state, 5 for county, 11 for tract
	/// and 12 for block group. A block needs exactly 15 digits. For example, county turns
	/// "060371234561001" into "06037".
	/// </summary>
	public static string GetFips(string rawFips, string granularity, out bool sufficientDigit)
	{
		int length = rawFips.Length;
		sufficientDigit = true;

		if (granularity == Key.BLOCK_GRANULARITY_BLOCK && length == 15)
			return rawFips;
		if (granularity == Key.BLOCK_GRANULARITY_BLOCKGROUP && length >= 12)
			return rawFips[..12];
		if (granularity == Key.BLOCK_GRANULARITY_TRACT && length >= 11)
			return rawFips[..11];
		if (granularity == Key.BLOCK_GRANULARITY_COUNTY && length >= 5)
			return rawFips[..5];
		if (granularity == Key.BLOCK_GRANULARITY_STATE && length >= 2)
			return rawFips[..2];

		// An unknown granularity or a code that is too short returns the input unchanged, with the
		// flag set to false.
		sufficientDigit = false;
		return rawFips;
	}


	public static List<US_County> GetCounties(double top, double bottom, double right, double left)
	{
		List<US_County> result = new List<US_County>();
		List<string> foundCounty = new List<string>(); //county fips 
		double resolutionLat = 0.02;
		double resolutionLon = 0.02;
		// A box 0.1 degrees wide gives resLon 5, so the inner loop adds longitudes at left + 0.02
		// through left + 0.08.
		int resLon = (int)((right - left) / resolutionLon);
		int resLat = (int)((top - bottom) / resolutionLat);
		// The four corners are always searched. The grid adds only interior points, not points
		// along the edges.
		List<(double, double)> toSearch =
			new List<(double, double)>() { (right, top), (right, bottom), (left, top), (left, bottom) }; //list holding points to track
		//start a loop that populates the search bank going by the resolution step
		for (int i = 1; i < resLon; i++)
		{
			var currLon = left + resolutionLon * i;
			for (int j = 1; j < resLat; j++)
			{
				var currLat = bottom + resolutionLat * j;
				toSearch.Add((currLon, currLat));
			}
		}
		foreach (var currPoint in toSearch)
		{
			// Sends one synchronous request per point. Points whose download fails or that have no
			// County Subdivisions entry are skipped.
			var censusResult = DownloadExtension.CensusGeoCode(currPoint.Item1, currPoint.Item2);
			PrisarixDownload censusReader = new PrisarixDownload(censusResult);
			censusReader.StartDownloadToStringSync();
			if (censusReader.DownloadError) continue;
			var challenge = censusReader.ResultJson["result"]["geographies"]["County Subdivisions"];
			if (challenge == null || !challenge.HasValues) continue;
			// get the census county fips
			challenge = challenge.Children().Single();
			var areaCode = challenge["COUNTY"].ToString();
			var stateCode = challenge["STATE"].ToString();
			// The state code followed by the county code forms the five-digit county FIPS.
			var county = new US_County(stateCode + areaCode);
			result.Add(county);
		}

		return result;
	}
}
