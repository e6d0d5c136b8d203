// Stand-in for Itinero's Itinero.Elevation AddElevation: gives every vertex and shape point of a
// RouterDb the elevation that ElevationHandler.GetElevation reports for its location.
using System.Linq;
using Itinero.Data.Network;
using Itinero.LocalGeo;
using Itinero.LocalGeo.Elevation;

namespace Itinero.Elevation
{
    public static class RouterDbExtensions
    {
        public static void AddElevation(this RouterDb db)
        {
            var getElevation = ElevationHandler.GetElevation;
            if (getElevation == null) return;
            Coordinate WithElevation(Coordinate c)
            {
                var elevation = getElevation(c.Latitude, c.Longitude);
                return elevation.HasValue ? new Coordinate(c.Latitude, c.Longitude, elevation.Value) : new Coordinate(c.Latitude, c.Longitude);
            }

            var network = db.Network;
            for (var v = 0; v < network.Vertices.Count; v++) network.Vertices[v] = WithElevation(network.Vertices[v]);
            for (uint e = 0; e < network.EdgeCount; e++)
            {
                var edge = network.GetEdge(e);
                network.ReplaceEdge(new RoutingEdge(edge.Id, edge.From, edge.To, edge.Data, edge.Shape.Select(WithElevation).ToArray()));
            }
            db.NetworkChanged();
        }
    }
}
