/*
 * A journey between two routable entities that carries a settable route and a count of travelling
 * people.
 */
using Itinero;

namespace Prisarix.Core
{
    public interface Trip
    {
        RoutableEntity Origin { get; } 
        RoutableEntity Destination { get; }
        Route Route { get; set; }
        double People { get; set; }
    }
}
