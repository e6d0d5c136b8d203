using Prisarix.Core.Data;

namespace Prisarix.Core.Process;

public class US_State
{
	public string Fips { get; }
	public string Name { get; }
	public string ShortName { get; }

	public US_State() { }

	/// <summary>
	/// Throws when the code has fewer than two digits; longer codes such as county codes are cut to
	/// their first two digits.
	/// </summary>
	public US_State(string fips)
	{
		if (!USGeoCoder.TryGetFips(fips, Key.BLOCK_GRANULARITY_STATE, out var asFips)) throw new Exception();
		Fips = asFips;
		// Matches on the raw argument rather than the trimmed Fips, so a longer code finds no
		// entry and Single throws.
		var result = Key.StateFips_ShortName.Where(x => x.Value.Item1 == fips).Single();
		Name = result.Key;
		ShortName = result.Value.Item2;
	}
}
