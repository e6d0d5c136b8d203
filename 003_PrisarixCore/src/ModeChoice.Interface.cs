/*
 * Strategy contract that weights travel modes for one origin and destination pair.
 */
using System.Collections.Generic;

namespace Prisarix.Core
{
    public interface ModeChoice<C> where C : Context
	{
		IEnumerable<Weighted<Mode>> WeightedModes(TripEngine<C> engine, C context, Place origin, Place destination);
	}
}
