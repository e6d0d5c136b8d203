/*
 * Extension helpers that read geometry, edges, time and distance from trips and Itinero routes.
 * Each Trip-level helper checks RouteFound first. A trip with a null Route therefore yields null
 * geometry, no edges and infinite time and distance instead of throwing.
 */
using Rhino.Geometry;
using Itinero;
using Itinero.LocalGeo;
using System.Collections.Generic;
using System.Linq;

namespace Prisarix.Core
{
    public static class TripExtensions
    {
        public static bool RouteFound(this Trip trip) => trip.Route != null;

        public static Curve GetGeometry(this Route route, Router router)
        {
            return router.ShapeToPolylineCurve(
                route.Select(position => position.Location())
            );
        }

        public static Curve GetRouteGeometry(this Trip trip, Router router)
        {
            if (trip.RouteFound())
            {
                return trip.Route.GetGeometry(router);
            }
            else return null;
        }

        /// <summary>
        /// Only positions whose metadata carries an edgeId that parses as int produce an edge; all
        /// others are skipped. Edges come out lazily, in route order.
        /// </summary>
        public static IEnumerable<Edge> GetEdges(this Route route, Router router)
        {
            foreach (var routePosition in route)
            {
                if (routePosition.HasCurrentMeta())
                {
                    var edgeMetaAttr = routePosition.GetMetaAttribute("edgeId");
                    if (edgeMetaAttr != null && int.TryParse(edgeMetaAttr, out var edgeId))
                    {
                        yield return router.Edge((uint)edgeId);
                    }
                }
            }
        }

        public static IEnumerable<Edge> GetRouteEdges(this Trip trip, Router router)
        {
            if (trip.RouteFound())
            {
                foreach (var edge in trip.Route.GetEdges(router))
                {
                    yield return edge;
                }
            }
        }

        public static double Time(this Route route, TimeUnit unit = TimeUnit.SECONDS)
        {
            // The result is TotalTime divided by the numeric value of unit.
            return (double)(route.TotalTime / (long)unit);
        }

        public static double Time(this Trip trip, TimeUnit unit = TimeUnit.SECONDS)
        {
            // Infinity for a missing route makes such trips sort after every found one when
            // ordered by time.
            return trip.RouteFound() ? trip.Route.Time(unit) : double.PositiveInfinity;
        }

        public static double Distance(this Route route, DistanceUnit unit = DistanceUnit.METERS)
        {
            // Any unit other than KILOMETERS returns meters unchanged.
            if (unit == DistanceUnit.KILOMETERS)
            {
                return (double)route.TotalDistance / 1000;
            }
            return (double)route.TotalDistance;
        }

        public static double Distance(this Trip trip, DistanceUnit unit = DistanceUnit.METERS)
        {
            return trip.RouteFound() ? trip.Route.Distance(unit) : double.PositiveInfinity;
        }

        /// <summary>
        /// Builds a BasicTrip with no route and People 0, which RouteFound reports as not found.
        /// </summary>
        public static Trip IncompleteTrip(RoutableEntity origin, RoutableEntity destination)
        {
            return new BasicTrip()
            {
                Origin = origin,
                Destination = destination,
                Route = null
            };
        }
    }
}
