// Stand-in for Itinero's Itinero.Algorithms.EdgePath<T>: a path as a chain of vertices, each with
// the weight to reach it and the edge it was reached by. An end that lies inside an edge (not at
// a vertex) has the vertex Constants.NO_VERTEX.
using System.Collections.Generic;

namespace Itinero.Algorithms
{
    public class EdgePath<T>
    {
        public EdgePath(uint vertex)
        {
            Vertex = vertex;
            Edge = Constants.NO_EDGE;
        }

        public EdgePath(uint vertex, T weight, long edge, EdgePath<T> from)
        {
            Vertex = vertex;
            Weight = weight;
            Edge = edge;
            From = from;
        }

        public uint Vertex { get; }

        public T Weight { get; }

        /// <summary>
        /// The id of the edge from the previous vertex, or Constants.NO_EDGE at the start.
        /// </summary>
        public long Edge { get; }

        public EdgePath<T> From { get; }

        /// <summary>
        /// Appends the path's vertices, start first.
        /// </summary>
        public void AddToListAsVertices(List<uint> vertices)
        {
            var reversed = new List<uint>();
            for (var path = this; path != null; path = path.From) reversed.Add(path.Vertex);
            reversed.Reverse();
            vertices.AddRange(reversed);
        }
    }

    public static class Constants
    {
        /// <summary>
        /// The vertex of a path end that lies inside an edge.
        /// </summary>
        public const uint NO_VERTEX = uint.MaxValue - 1;

        public const long NO_EDGE = long.MaxValue;
    }
}
