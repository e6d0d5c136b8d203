/*
 * Stores an Itinero RouterPoint as a protobuf-net contract of edge id, offset and coordinates and
 * rebuilds one with ToRouterPoint; SkipConstructor lets protobuf-net create instances without the
 * RouterPoint-taking constructor.
 */
using Itinero;
using ProtoBuf;

namespace Prisarix.Core.Data
{
    [ProtoContract(SkipConstructor = true)]
    public class PrisarixRouterPoint
    {
        [ProtoMember(1)]
        public uint EdgeId { get; private set; }

        [ProtoMember(2)]
        public ushort Offset { get; private set; }

        [ProtoMember(3)]
        public float Latitude { get; private set; }

        [ProtoMember(4)]
        public float Longitude { get; private set; }

        public PrisarixRouterPoint(RouterPoint routerPoint)
        {
            Latitude = routerPoint.Latitude;
            Longitude = routerPoint.Longitude;
            EdgeId = routerPoint.EdgeId;
            Offset= routerPoint.Offset;
            
            
        }

        public RouterPoint ToRouterPoint()
        {
            return  new RouterPoint(Latitude, Longitude, EdgeId, Offset);
        }
    }
}
