/*
 * Base for trip generation, holding the destination, mode and route choice strategies that
 * subclasses combine in Generate. The helpers pass the engine itself to each strategy, so one
 * strategy can call back into the others. DestinationByCapacity does so through BestRoute.
 */
using System;
using System.Collections.Generic;

namespace Prisarix.Core
{
    public abstract class TripEngine<C> where C : Context
    {
        public DestinationChoice<C> DestinationChoice;
        public ModeChoice<C> ModeChoice;
        public RouteChoice<C> RouteChoice;

        public abstract IEnumerable<Trip> Generate(C context, Place origin);

        public IEnumerable<Weighted<Mode>> WeightedModes(C context, Place origin, Place dest)
        {
            // These helpers are not iterators, so a missing strategy throws when they are called
            // rather than on enumeration.
            if (ModeChoice == null) throw new ArgumentNullException();
            
            return ModeChoice.WeightedModes(this, context, origin, dest);
        }

        public IEnumerable<Weighted<Itinero.Route>> WeightedRoutes(C context, Place origin, Place dest, Mode mode)
        {
            if (RouteChoice == null) throw new ArgumentNullException();
    
            return RouteChoice.WeightedRoutes(this, context, origin, dest, mode);
        }

        public IEnumerable<Weighted<Place>> WeightedDestinations(C context, Place origin,
            IEnumerable<Place> destinationOptions)
        {
            if (DestinationChoice == null) throw new ArgumentNullException();
            
            return DestinationChoice.WeightedDestinations(this, context, origin, destinationOptions);
        }
    }
}
