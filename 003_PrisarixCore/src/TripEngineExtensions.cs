/*
 * Finds the best route between two places by taking the engine's best mode first, then that mode's
 * best route.
 */
using Itinero;
using Prisarix.Core;

namespace Prisarix.Core
{
    public static class TripEngineExtensions
    {
        public static Weighted<Route> BestRoute<C>(this TripEngine<C> engine, C context, Place origin, Place destination) where C : Context
        {
            var (mode, _) = engine.WeightedModes(context, origin, destination).Best();
            // A mode with no vehicle, as in a default Mode, yields a route whose Value is null,
            // which callers check.
            if (mode.Vehicle == null) return new Weighted<Itinero.Route>{ Value = null } ;
            return engine.WeightedRoutes(context, origin, destination, mode).Best();
        }
    }
}
