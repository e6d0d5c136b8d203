/*
 * Pairs a network curve with its Itinero routing edge, takes its Id from that edge, and holds the
 * places PrisarixModel attaches to the edge.
 */
using System.Collections.Generic;
using Itinero;
using Itinero.Data.Network;
using Itinero.Profiles;
using Rhino.Geometry;

namespace Prisarix.Core
{
    public class Edge : BaseGeometricEntity
    {
        public RoutingEdge RoutingEdge;
        public List<Place> ConnectedPlaces;

        public Edge(Curve curve, RoutingEdge routingEdge) : base(curve)
        {
            Id = (int) routingEdge.Id;
            RoutingEdge = routingEdge;
            ConnectedPlaces = new List<Place>();
        }
    }
}
