/*
 * Builds a state from its first two FIPS digits and looks up its name and short name in
 * Key.StateFips_ShortName. Codes that are too short or not in the table throw.
 */
using Prisarix.Core.Data;

namespace Prisarix.Core.Process;

public class US_State
{
	public string Fips { get; }
	public string Name { get; }
	public string ShortName { get; }

	public US_State() { }

	public US_State(string fips)
	{
		if (!USGeoCoder.TryGetFips(fips, Key.BLOCK_GRANULARITY_STATE, out var asFips)) throw new Exception();
		Fips = asFips;
		var result = Key.StateFips_ShortName.Where(x => x.Key == Fips).Single();
		Name = result.Value.Item2;
		ShortName = result.Value.Item1;
	}
}
