/*
 * Two strategies turn candidate places into weighted destinations for a trip engine.
 * DestinationByCapacity keeps only the amenities whose best route fits within TimeLimit minutes
 * and weights each by its capacity metadata. It finds that route through the engine's own mode and
 * route choice. SingleDestination ignores its inputs and offers one fixed place.
 */
using System.Collections.Generic;

namespace Prisarix.Core
{
    public class DestinationByCapacity<C> : DestinationChoice<C> where C : Context
    {
        public double TimeLimit = 10; // time limit in minutes by default

        public IEnumerable<Weighted<Place>> WeightedDestinations(TripEngine<C> engine, C context, Place origin,
            IEnumerable<Place> amenities)
        {
            foreach (var amenity in amenities)
            {
                // Each amenity costs one BestRoute call, which first runs mode choice over the
                // router's vehicles and then route choice for the chosen mode.
                var (bestRoute, _) = engine.BestRoute(context, origin, amenity);

                if (bestRoute != null)
                {
                    if (bestRoute.Time(TimeUnit.MINUTES) <= TimeLimit)
                    {
                        // An amenity without a capacity entry still passes, but with weight 0.
                        double capacity = amenity.Metadata.GetNumber(Key.AMENITY_CAPACITY, 0);
                        yield return new Weighted<Place>(amenity, capacity);
                    }
                }
            }
        }
    }

    public class SingleDestination<C> : DestinationChoice<C> where C : Context
    {
        private Place _place;

        public SingleDestination(Place place)
        {
            _place = place;
        }

        public IEnumerable<Weighted<Place>> WeightedDestinations(TripEngine<C> engine, C context, Place origin,
            IEnumerable<Place> amenities = null)
        {
            yield return new Weighted<Place>(_place, 1.0);
        }
    }
}
