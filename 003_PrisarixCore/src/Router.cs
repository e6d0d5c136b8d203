/*
 * Routing abstraction: snaps Rhino points onto the network, finds trips between routable entities
 * for a profile, and maps curves or ids to network edges.
 */
using System.Collections.Generic;
using System.Linq;
using Itinero;
using Itinero.Profiles;
using Itinero.LocalGeo;
using Rhino.Geometry;


namespace Prisarix.Core
{
    public interface Router
    {
        IEnumerable<Vehicle> SupportedVehicles { get; }
        CoordinateTransformer CoordinateTransformer { get; }

        RouterPoint Resolve(Point3d location);
        Trip FindTrip(RoutableEntity from, RoutableEntity to, Profile profile);
        /// <summary>
        /// Try pattern: the result reports whether the curve maps to an edge, and edge is
        /// meaningful only when it is true.
        /// </summary>
        bool TryGetEdge(Curve curve, out Edge edge);
        Edge Edge(uint edgeId);
    }
}
