// Stand-in for Itinero's Itinero.Data.Network.Edges.EdgeData: what an edge carries, its length
// in metres and the id of its tag set in RouterDb.EdgeMeta.
namespace Itinero.Data.Network.Edges
{
    public struct EdgeData
    {
        public float Distance { get; set; }

        public uint MetaId { get; set; }
    }
}
