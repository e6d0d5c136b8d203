/*
 * Records one trip: an origin place, a destination, the route between them, and the persona,
 * number of people and activity behind it. A null Route marks a trip that was not found, and
 * ToString then prints No Trip Found instead of the travel time in minutes rounded to two places.
 */
using Itinero;

namespace Prisarix.Core
{
    public struct ActivityTrip : Trip
    {
        public RoutableEntity Origin { get; private set; }
        public RoutableEntity Destination { get; private set; }
        public Route Route { get; set; }
        public Persona Persona { get; set; }
        public double People { get; set; }
        public string Activity { get; set; }

        public override string ToString()
        {
            if (this.RouteFound())
            {
                return string.Format("{0} - {1}: time={2}m", Origin, Destination, System.Math.Round(this.Time(TimeUnit.MINUTES), 2));
            } else
            {
                return string.Format("{0} - {1}: No Trip Found", Origin, Destination);
            }
        }

        /// <summary>
        /// Every property is assigned here, as a struct constructor must do. Route starts null,
        /// People starts at 0 and a fresh Persona is attached.
        /// </summary>
        public ActivityTrip(Place from, Amenity to)
        {
            Origin = from;
            Destination = to;
            Route = null;
            Persona = new Persona();
            People = 0;
            Activity = "something";
        }

        /// <summary>
        /// Destination and Route stay null, so RouteFound is false and ToString reports No Trip
        /// Found. The activity name is still recorded on the trip.
        /// </summary>
        public static ActivityTrip NoTripForActivity(Place from, string activity)
        {
            return new ActivityTrip()
            {
                Origin = from,
                Destination = null,
                Route = null,
                Persona = new Persona(),
                People = 0,
                Activity = activity,
            };
        }
    }
}
