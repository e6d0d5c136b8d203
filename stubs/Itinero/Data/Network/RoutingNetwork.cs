// Stand-in for Itinero's Itinero.Data.Network (RoutingNetwork, RoutingEdge): the graph of a
// RouterDb. Vertices are locations; an edge joins two vertices, has a length, a tag set and the
// shape points between its ends. Edges are undirected.
using System.Collections.Generic;
using System.Linq;
using Itinero.Data.Network.Edges;
using Itinero.LocalGeo;

namespace Itinero.Data.Network
{
    public class RoutingEdge
    {
        internal RoutingEdge(uint id, uint from, uint to, EdgeData data, Coordinate[] shape)
        {
            Id = id;
            From = from;
            To = to;
            Data = data;
            Shape = shape;
        }

        public uint Id { get; }

        public uint From { get; }

        public uint To { get; }

        public EdgeData Data { get; }

        /// <summary>
        /// The points between From and To (both excluded), in the direction From -> To.
        /// </summary>
        public IReadOnlyList<Coordinate> Shape { get; }

        /// <summary>
        /// The vertex at the other end from the given one.
        /// </summary>
        internal uint OtherVertex(uint vertex) => vertex == From ? To : From;
    }

    public class RoutingNetwork
    {
        internal readonly List<Coordinate> Vertices = new List<Coordinate>();
        internal readonly List<RoutingEdge> Edges = new List<RoutingEdge>();
        private List<uint>[] _vertexEdges;
        private readonly object _sync = new object();

        public uint VertexCount => (uint)Vertices.Count;

        public uint EdgeCount => (uint)Edges.Count;

        public Coordinate GetVertex(uint vertex) => Vertices[(int)vertex];

        public RoutingEdge GetEdge(uint edgeId) => Edges[(int)edgeId];

        /// <summary>
        /// The edge's full geometry: From, the shape points, To.
        /// </summary>
        public List<Coordinate> GetShape(RoutingEdge edge)
        {
            var shape = new List<Coordinate>(edge.Shape.Count + 2) { GetVertex(edge.From) };
            shape.AddRange(edge.Shape);
            shape.Add(GetVertex(edge.To));
            return shape;
        }

        internal uint AddVertex(Coordinate location)
        {
            Vertices.Add(location);
            _vertexEdges = null;
            return (uint)(Vertices.Count - 1);
        }

        internal uint AddEdge(uint from, uint to, EdgeData data, Coordinate[] shape)
        {
            var id = (uint)Edges.Count;
            Edges.Add(new RoutingEdge(id, from, to, data, shape));
            _vertexEdges = null;
            return id;
        }

        internal void ReplaceEdge(RoutingEdge edge) => Edges[(int)edge.Id] = edge;

        /// <summary>
        /// The ids of the edges that touch a vertex (built on first use).
        /// </summary>
        internal List<uint> EdgesOf(uint vertex)
        {
            var vertexEdges = _vertexEdges;
            if (vertexEdges == null)
            {
                lock (_sync)
                {
                    vertexEdges = _vertexEdges;
                    if (vertexEdges == null)
                    {
                        vertexEdges = new List<uint>[Vertices.Count];
                        for (var v = 0; v < vertexEdges.Length; v++) vertexEdges[v] = new List<uint>(2);
                        foreach (var edge in Edges)
                        {
                            vertexEdges[edge.From].Add(edge.Id);
                            if (edge.To != edge.From) vertexEdges[edge.To].Add(edge.Id);
                        }
                        _vertexEdges = vertexEdges;
                    }
                }
            }
            return vertexEdges[vertex];
        }
    }
}
