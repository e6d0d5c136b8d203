/*
 * For a connected origin, weights the destinations, passes them through Op.Normalize and yields
 * one trip per destination along its best route. Nothing runs until the sequence is enumerated.
 */
using Itinero;
using System;
using System.Collections.Generic;

namespace Prisarix.Core
{
    public class BasicTripEngine<C> : TripEngine<C> where C : Context
    {
        public override IEnumerable<Trip> Generate(C context, Place origin)
        {
            if (!origin.IsConnected()) yield break;

            double people = context.People;

            foreach (var (destination, destinationWeight) in Op.Normalize(WeightedDestinations(context, origin, null)))
            {
                var (route, _) = this.BestRoute(context, origin, destination);

                // People is truncated: 10 people at weight 0.25 gives 2, so the sum over all trips
                // can fall below context.People.
                yield return new BasicTrip()
                {
                    Origin = origin,
                    Destination = destination,
                    Route = route,
                    People = (int)(people * destinationWeight)
                };
            }
        }
    }
}
