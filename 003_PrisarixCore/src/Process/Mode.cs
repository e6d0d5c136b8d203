/*
 * Wraps an optional Itinero vehicle and returns its routing profile named "prisarix", "shortest"
 * or "fastest". IsValid reports whether a vehicle is set.
 */
using Itinero.Profiles;

namespace Prisarix.Core.Process;

public struct Mode
{
	public Vehicle? Vehicle;

	public override string ToString()
	{
		return Vehicle.ToString();
	}

	public Profile? PrisarixDefaultProfile()
	{
		return Vehicle.Profile("prisarix");
	}

	public Profile? PrisarixDefaultProfile_Shortest()
	{
		return Vehicle.Profile("shortest");
	}

	public Profile? PrisarixDefaultProfile_Fastest()
	{
		return Vehicle.Profile("fastest");
	}

	public bool IsValid => !(Vehicle is null);
}
