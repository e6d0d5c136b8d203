/*
 * Generates trips from one origin for a persona by splitting its people across activities,
 * destinations, modes and routes. PersonaContext carries the model, which doubles as the router,
 * plus the persona, current activity and people count. For each activity the engine chains its
 * destination, mode and route choices and multiplies their weights into each trip's share of
 * people. When nothing is reachable it falls back to a no-travel trip.
 */
using System.Collections.Generic;
using System.Linq;
using Itinero.Profiles;

namespace Prisarix.Core
{
    public struct PersonaContext : PrisarixContext, Context
    {
        public Router Router => Model;
        public PrisarixModel Model { get; set; }
        public Persona Persona { get; set; }
        public string Activity { get; set; }
        public double People { get; set; }
    }

    public class PersonaTripEngine : TripEngine<PersonaContext>
    {
        public override IEnumerable<Trip> Generate(PersonaContext context, Place origin)
        {
            // An origin without a router point yields no trips at all.
            if (!origin.IsConnected()) yield break;

            PrisarixModel model = context.Model;
            Persona persona = context.Persona;
            double people = context.People;

            foreach (var activityWeight in persona.ActivityWeights)
            {
                var activity = activityWeight.Key;
                var actWeight = activityWeight.Value;

                int nrTrips = 0;
                
                // PersonaContext is a struct, so this is a copy; setting Activity leaves context,
                // which mode and route choice receive, unchanged.
                var activityContext = context;
                activityContext.Activity = activity;
                
                var amenities = model.Amenities(activity).Cast<Place>();
                var weightedDestinations = WeightedDestinations(activityContext, origin, amenities).Normalize();
                
                foreach (var (destination, destWeight) in weightedDestinations)
                {
                    foreach (var (
                        mode, modeWeight
                        ) in WeightedModes(context, origin, destination).Logit())
                    {
                        foreach (var (
                            route, routeWeight
                            ) in WeightedRoutes(context, origin, destination, mode).Logit())
                        {
                            ++nrTrips;
                            // The cast requires each chosen destination to be an Amenity. Example:
                            // 100 people, activity weight 0.5, destination 0.4, mode 0.5 and route
                            // 1 give 10 people.
                            yield return new ActivityTrip(origin, (Amenity) destination) {
                                Route = route,
                                People = people * actWeight * destWeight * modeWeight * routeWeight,
                                Persona = context.Persona
                            };
                        }
                    }   
                }

                if (nrTrips == 0)
                {
                    // Keeps the activity's whole share, 100 × 0.5 = 50 in the example, when no
                    // destination, mode or route produced a trip.
                    var notravel = ActivityTrip.NoTripForActivity(origin, activity);
                    notravel.People = people * actWeight;
                    notravel.Persona = context.Persona;
                    yield return notravel;
                }
            }
        }
    }
}
