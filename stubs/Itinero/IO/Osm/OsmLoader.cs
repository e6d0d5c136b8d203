// Part of the Itinero stand-in: OSM loading (RouterDb.LoadOsmData): reads OsmSharp data into a
// RouterDb. Ways that at least one of the vehicles can use become edges between their nodes, with
// their length in metres, shape and tags.
using System;
using System.Collections.Generic;
using System.Linq;
using Itinero.Attributes;
using Itinero.Data;
using Itinero.Data.Network.Edges;
using Itinero.LocalGeo;
using Itinero.Profiles;
using OsmSharp;

namespace Itinero.IO.Osm
{
    internal static class OsmLoader
    {
        /// <summary>
        /// The EdgeData collection that holds each edge's OSM way id.
        /// </summary>
        internal const string WayIdCollection = "wayid";

        internal const string NodeIdCollection = "nodeid";

        public static void Load(RouterDb db, IEnumerable<OsmGeo> source, LoadSettings settings, params Vehicle[] vehicles)
        {
            settings ??= new LoadSettings();
            var locations = new Dictionary<long, Coordinate>();
            var ways = new List<(long id, long[] nodes, AttributeCollection tags)>();
            foreach (var osmGeo in source)
            {
                if (osmGeo is Node node && node.Id.HasValue && node.Latitude.HasValue && node.Longitude.HasValue)
                {
                    locations[node.Id.Value] = new Coordinate((float)node.Latitude.Value, (float)node.Longitude.Value);
                }
                else if (osmGeo is Way way && way.Id.HasValue && way.Nodes != null && way.Tags != null)
                {
                    var tags = new AttributeCollection(way.Tags.Select(t => new KeyValuePair<string, string>(t.Key, t.Value)));
                    if (vehicles.Any(v => v.CanTraverse(tags))) ways.Add((way.Id.Value, way.Nodes, tags));
                }
            }

            // Way ends and nodes that are used more than once become vertices.
            var uses = new Dictionary<long, int>();
            var wayNodes = new List<long[]>();
            foreach (var way in ways)
            {
                var nodes = way.nodes.Where(locations.ContainsKey).ToArray();
                wayNodes.Add(nodes);
                for (var i = 0; i < nodes.Length; i++)
                {
                    var isEnd = i == 0 || i == nodes.Length - 1;
                    uses.TryGetValue(nodes[i], out var count);
                    uses[nodes[i]] = count + (isEnd ? 2 : 1);
                }
            }
            bool IsVertex(long node) => settings.AllCore || uses[node] > 1;

            var network = db.Network;
            var vertices = new Dictionary<long, uint>();
            var nodeIds = settings.KeepNodeIds ? db.VertexData.AddCollection<long>(NodeIdCollection) : null;
            var wayIds = settings.KeepWayIds ? db.EdgeData.AddCollection<long>(WayIdCollection) : null;
            uint Vertex(long node)
            {
                if (vertices.TryGetValue(node, out var vertex)) return vertex;
                vertex = network.AddVertex(locations[node]);
                vertices[node] = vertex;
                if (nodeIds != null) nodeIds[vertex] = node;
                return vertex;
            }
            void AddEdge(long wayId, uint metaId, List<long> nodes)
            {
                double distance = 0;
                for (var i = 1; i < nodes.Count; i++)
                {
                    var a = locations[nodes[i - 1]];
                    var b = locations[nodes[i]];
                    distance += Coordinate.DistanceInMeter(a.Latitude, a.Longitude, b.Latitude, b.Longitude);
                }
                var shape = Simplify(nodes.Skip(1).Take(nodes.Count - 2).Select(n => locations[n]).ToList(),
                    locations[nodes[0]], locations[nodes[nodes.Count - 1]], settings.NetworkSimplificationEpsilon);
                // This stub never splits an edge at the database's MaxEdgeDistance, unlike
                // Itinero's loader, which breaks longer stretches into several edges.
                var edge = network.AddEdge(Vertex(nodes[0]), Vertex(nodes[nodes.Count - 1]),
                    new EdgeData { Distance = (float)distance, MetaId = metaId }, shape);
                if (wayIds != null) wayIds[edge] = wayId;
            }

            for (var w = 0; w < ways.Count; w++)
            {
                var nodes = wayNodes[w];
                if (nodes.Length < 2) continue;
                var metaId = db.EdgeMeta.Add(ways[w].tags);
                var piece = new List<long> { nodes[0] };
                for (var i = 1; i < nodes.Length; i++)
                {
                    // A node repeated right after itself adds nothing.
                    if (nodes[i] == piece[piece.Count - 1]) continue;
                    piece.Add(nodes[i]);
                    if (!IsVertex(nodes[i])) continue;
                    if (piece[0] == nodes[i])
                    {
                        // A loop is cut in two at its middle point, so that no edge ends where it starts.
                        if (piece.Count < 3) { piece = new List<long> { nodes[i] }; continue; }
                        var middle = piece.Count / 2;
                        uses[piece[middle]] = 2;
                        AddEdge(ways[w].id, metaId, piece.Take(middle + 1).ToList());
                        AddEdge(ways[w].id, metaId, piece.Skip(middle).ToList());
                    }
                    else
                    {
                        AddEdge(ways[w].id, metaId, piece);
                    }
                    piece = new List<long> { nodes[i] };
                }
            }
            db.NetworkChanged();
        }

        /// <summary>
        /// Drops shape points that lie closer than epsilon metres to the line from the last kept
        /// point to the next point.
        /// </summary>
        private static Coordinate[] Simplify(List<Coordinate> shape, Coordinate from, Coordinate to, float epsilon)
        {
            if (epsilon <= 0 || shape.Count == 0) return shape.ToArray();
            var kept = new List<Coordinate>();
            var previous = from;
            for (var i = 0; i < shape.Count; i++)
            {
                var next = i + 1 < shape.Count ? shape[i + 1] : to;
                var (distance, _) = EdgeGeometry.Project(new List<Coordinate> { previous, next }, shape[i].Latitude, shape[i].Longitude);
                if (distance < epsilon) continue;
                kept.Add(shape[i]);
                previous = shape[i];
            }
            return kept.ToArray();
        }
    }
}
