using System.Collections.Generic;
using System.IO;
using System.Linq;
using Itinero;
using Itinero.LocalGeo;
using Itinero.Profiles;
using Rhino.Geometry;

namespace Prisarix.Core
{
    /// <summary>
    /// The road network of a PrisarixModel: an Itinero RouterDb with its edges as curves in model
    /// space, placed through the coordinate transformer.
    /// </summary>
    public class Network : Router
    {
        private RouterDb _routerDb;
        private Itinero.Router _router;
        private Dictionary<uint, Edge> _edgesById;
        private Dictionary<int, Edge> _edgesByGeoId;

        public CoordinateTransformer CoordinateTransformer { get; private set; }
        public IEnumerable<Edge> Edges => _edgesById.Values;
        public IEnumerable<Vehicle> SupportedVehicles => _routerDb.GetSupportedVehicles();

        public Network(RouterDb routerDb, CoordinateTransformer coordinateTransformer)
        {
            _routerDb = routerDb;
            _router = new Itinero.Router(routerDb);
            CoordinateTransformer = coordinateTransformer;
            _edgesById = new Dictionary<uint, Edge>();
            _edgesByGeoId = new Dictionary<int, Edge>();

            for (uint e = 0; e < routerDb.Network.EdgeCount; e++)
            {
                var routingEdge = routerDb.Network.GetEdge(e);
                var curve = this.ShapeToPolylineCurve(routerDb.Network.GetShape(routingEdge));
                var edge = new Edge(curve, routingEdge);
                _edgesById[routingEdge.Id] = edge;
                _edgesByGeoId[edge.GeoId] = edge;
            }
        }

        /// <summary>
        /// Null when no edge that every supported vehicle can use lies within the search distance.
        /// </summary>
        public RouterPoint Resolve(Point3d location)
        {
            var latLong = CoordinateTransformer.UTMToLatLong(location);
            var profiles = SupportedVehicles.Select(vehicle => vehicle.Fastest()).ToArray();
            var result = _router.TryResolve(profiles, new Coordinate((float)latLong.Y, (float)latLong.X));
            return result.IsError ? null : result.Value;
        }

        /// <summary>
        /// A trip whose route is null when either end is off the network or no route is found.
        /// </summary>
        public Trip FindTrip(RoutableEntity from, RoutableEntity to, Profile profile)
        {
            if (!from.IsConnected() || !to.IsConnected()) return TripExtensions.IncompleteTrip(from, to);

            var route = _router.TryCalculate(profile, from.RouterPoint, to.RouterPoint);
            return new BasicTrip()
            {
                Origin = from,
                Destination = to,
                Route = route.IsError ? null : route.Value
            };
        }

        public bool TryGetEdge(Curve curve, out Edge edge) => _edgesByGeoId.TryGetValue(Hash.GetHashCode(curve), out edge);

        public Edge Edge(uint edgeId) => _edgesById[edgeId];

        public void Serialize(Stream stream) => _routerDb.Serialize(stream);
    }
}
