/*
 * Scores a trip against a model, and defines distance and time units.
 */
namespace Prisarix.Core
{
    public interface Metric
    {
        double Evaluate(PrisarixModel model, Trip trip);
    }

	public enum DistanceUnit
	{
		METERS = 0,
		KILOMETERS = 1
	}

	/// <summary>
	/// Each value is the number of seconds in one unit, so two HOURS convert to 2 * 3600 = 7200
	/// seconds.
	/// </summary>
	public enum TimeUnit : long
	{
		SECONDS = 1,
		MINUTES = 60,
		HOURS = 3600
	}

}
