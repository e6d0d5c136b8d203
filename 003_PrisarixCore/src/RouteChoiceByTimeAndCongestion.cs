/*
 * Route choice strategies for a trip engine. RouteChoice gives each strategy a trip cache keyed by
 * origin, destination and mode. FastestRoute fills that cache with the router's fastest trip and
 * weights the single route by its negative travel time, with a fixed penalty for cars.
 */
using System.Collections.Generic;
using Itinero;

namespace Prisarix.Core
{
    public abstract class RouteChoice<C> where C : Context
    {
        protected Dictionary<TripParams, Trip> Cache;
        public abstract IEnumerable<Weighted<Route>> WeightedRoutes(TripEngine<C> engine, C context, Place origin, Place destination, Mode mode);

        public RouteChoice()
        {
            Cache = new Dictionary<TripParams, Trip>();
        }
    }

    public class FastestRoute<C> : RouteChoice<C> where C : Context
    {
        public override IEnumerable<Weighted<Route>> WeightedRoutes(TripEngine<C> engine, C context, Place origin, Place destination, Mode mode)
        {
            var tripParams = new TripParams(origin, destination, mode);

            Trip trip;
            // The cache is never cleared, so each origin, destination and mode is routed once per
            // instance.
            if (!Cache.TryGetValue(tripParams, out trip))
            {
                trip = context.Router.FindTrip(origin, destination, mode.Vehicle.Fastest());
                Cache.Add(tripParams, trip);
            }
            
            // Cost is minus the minutes, less 5 more for "car": a 12-minute car trip costs -17 and
            // a 15-minute bike trip -15.
            double cost = -trip.Time(TimeUnit.MINUTES);

            if (mode.Vehicle.Name == "car")
            {
                cost -= 5d;
            }
            
            yield return new Weighted<Route>(trip.Route, cost);
        }
    }

    public struct TripParams
    {
        public Place Origin;
        public Place Destination;
        public Mode Mode;

        public TripParams(Place origin, Place destination, Mode mode)
        {
            Origin = origin;
            Destination = destination;
            Mode = mode;
        }

        public override int GetHashCode()
        {
            // Hashes the origin GeoId, destination GeoId and mode text joined into one string;
            // equality still uses the struct's default field comparison.
            return Prisarix.Core.Hash.GetHashCode(Origin.GeoId.ToString() + Destination.GeoId + Mode.ToString());
        }
    }

}
