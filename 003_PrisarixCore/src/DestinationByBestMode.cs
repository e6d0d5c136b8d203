/*
 * Weights each destination option by the cost of its best travel mode, chosen by Op.Best over the
 * engine's weighted modes. Options are read lazily, one per yielded item, and a null options
 * sequence throws once enumerated.
 */
using System.Collections.Generic;

namespace Prisarix.Core
{
    public class DestinationByBestMode<C> : DestinationChoice<C> where C : Context
    {
        public IEnumerable<Weighted<Place>> WeightedDestinations(TripEngine<C> engine, C context, Place origin, IEnumerable<Place> destinationOptions)
        {
            foreach (var destination in destinationOptions)
            {
                var (trip, cost) = Op.Best(engine.WeightedModes(context, origin, destination));
                yield return new Weighted<Place>(destination, cost);
            }
        }
    }
}
