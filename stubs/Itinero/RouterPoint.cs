// Stand-in for Itinero's Itinero.RouterPoint: a location resolved onto an edge. Offset is the
// position along the edge from its From vertex, as a share of ushort.MaxValue (0: at From,
// ushort.MaxValue: at To).
using Itinero.LocalGeo;

namespace Itinero
{
    public class RouterPoint
    {
        public RouterPoint(float latitude, float longitude, uint edgeId, ushort offset)
        {
            Latitude = latitude;
            Longitude = longitude;
            EdgeId = edgeId;
            Offset = offset;
        }

        /// <summary>
        /// The location that was resolved.
        /// </summary>
        public float Latitude { get; }

        public float Longitude { get; }

        public uint EdgeId { get; }

        public ushort Offset { get; }

        internal double Fraction => Offset / (double)ushort.MaxValue;

        public Coordinate Location() => new Coordinate(Latitude, Longitude);

        /// <summary>
        /// The point on the edge that the location resolved to.
        /// </summary>
        public Coordinate LocationOnNetwork(RouterDb db)
        {
            var network = db.Network;
            return EdgeGeometry.PointAt(network.GetShape(network.GetEdge(EdgeId)), Fraction);
        }

        public override string ToString() => $"{EdgeId}@{Offset} ({Latitude},{Longitude})";
    }
}
