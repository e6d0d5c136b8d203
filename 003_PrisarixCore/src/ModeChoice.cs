/*
 * Two mode strategies for a trip engine, where a Mode wraps an Itinero vehicle. ModeByBestRoute
 * offers each vehicle the router supports, weighted by the cost of its best route from the
 * engine's route choice. SingleMode always offers one fixed mode with weight 1.
 */
using System.Collections.Generic;
using Prisarix.Core;
using Itinero;
using Itinero.Profiles;

namespace Prisarix.Core
{
    public struct Mode
    {
        public Vehicle Vehicle;

        public override string ToString()
        {
            // This text also goes into the TripParams hash used by the route cache.
            return Vehicle.ToString();
        }
    }

    public class ModeByBestRoute<C> : ModeChoice<C> where C : Context
    {
        public IEnumerable<Weighted<Mode>> WeightedModes(TripEngine<C> engine, C context, Place origin, Place destination)
        {
            foreach (Vehicle vehicle in context.Router.SupportedVehicles)
            {
                var mode = new Mode {Vehicle = vehicle};
                var (route, cost) = engine.WeightedRoutes(context, origin, destination, mode).Best();
                
                // Vehicles with no route are left out, so the result can be empty.
                if (route != null)
                {
                    yield return new Weighted<Mode>(mode, cost);
                }   
            }
        }
    }

    public class SingleMode<C> : ModeChoice<C> where C : Context
    {
        private Mode _mode;

        public SingleMode(Mode mode)
        {
            _mode = mode;
        }

        public IEnumerable<Weighted<Mode>> WeightedModes(TripEngine<C> engine, C context, Place origin, Place destination)
        {
            yield return new Weighted<Mode>(_mode, 1.0);
        }
    }
}
