/*
 * Strategy contract that weights candidate destinations reachable from an origin, given the engine
 * and context.
 */
using System.Collections.Generic;

namespace Prisarix.Core
{
    public interface DestinationChoice<C> where C : Context
	{
		IEnumerable<Weighted<Place>> WeightedDestinations(TripEngine<C> engine, C context, Place origin, IEnumerable<Place> destinationOptions);
	}
}
