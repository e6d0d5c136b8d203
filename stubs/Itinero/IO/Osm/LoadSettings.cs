// Stand-in for Itinero's Itinero.IO.Osm.LoadSettings: how OSM data becomes a network.
namespace Itinero.IO.Osm
{
    public class LoadSettings
    {
        /// <summary>
        /// Every node of a loaded way becomes a vertex; otherwise only way ends and nodes that ways
        /// share do, and the other nodes become shape points.
        /// </summary>
        public bool AllCore { get; set; }

        /// <summary>
        /// Keeps each vertex's OSM node id.
        /// </summary>
        public bool KeepNodeIds { get; set; }

        /// <summary>
        /// Keeps each edge's OSM way id in RouterDb.EdgeData under "wayid".
        /// </summary>
        public bool KeepWayIds { get; set; }

        /// <summary>
        /// Shape points closer than this many metres to the line between their neighbours are
        /// dropped (0 keeps them all).
        /// </summary>
        public float NetworkSimplificationEpsilon { get; set; }
    }
}
