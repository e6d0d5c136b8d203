/*
 * A plain trip between two routable entities carrying a number of people. ToString prints the
 * route distance in meters rounded to two places, or No Trip Found when Route is null.
 */
using Itinero;
using Itinero.LocalGeo;
using System;

namespace Prisarix.Core
{
    public struct BasicTrip : Trip
    {
        public RoutableEntity Destination { get; set; }
        public RoutableEntity Origin { get; set; }
        public Route Route { get; set; }
        public double People { get; set; }

        public override string ToString()
        {
            if (Route != null) return string.Format("{0} - {1}: dist={2}m", Origin, Destination, System.Math.Round(Route.Distance(), 2));
            else return string.Format("{0} - {1}: No Trip Found", Origin, Destination);
        }
    }

}
