/*
 * Holds a county FIPS code, cut to its first five digits. Codes shorter than five characters make
 * the constructor throw.
 */
using CsvHelper;
using Prisarix.Core.Data;

namespace Prisarix.Core.Process;

public class US_County
{
	// Geoid of county in NHGIS
	public string Fips { get; }

	public US_County()
	{
	}

	public US_County(string fips)
	{
		if (!USGeoCoder.TryGetFips(fips, Key.BLOCK_GRANULARITY_COUNTY, out var asFips)) throw new Exception();
		Fips = asFips;
	}
}
