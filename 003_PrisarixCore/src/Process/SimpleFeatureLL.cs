using System.Text.Json;
using Prisarix.Core.Data;

namespace Prisarix.Core.Process;

/// <summary>
/// Holds one feature as latitude/longitude tuples; Rings keeps each polygon ring as its own point
/// list so ring boundaries stay distinct.
/// </summary>
public class SimpleFeatureLL
{
	public List<List<(double, double)>> Rings { get; } = new();
	public List<(double, double)> Points { get; } = new();
	// Dictionary for metadata corresponding to 'Points' and 'Rings'
	public Dictionary<string, string> Meta { get; } = new();


	public SimpleFeatureLL() {}
}
