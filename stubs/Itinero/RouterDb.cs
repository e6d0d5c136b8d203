// Stand-in for Itinero's Itinero.RouterDb: the routing database, a network with per-edge tag sets
// (EdgeMeta) and named per-edge values (EdgeData), that round-trips through a stream.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Itinero.Attributes;
using Itinero.Data;
using Itinero.Data.Network;
using Itinero.IO.Osm;
using Itinero.LocalGeo;
using Itinero.Profiles;
using OsmSharp;

namespace Itinero
{
    public class RouterDb
    {
        private const string FormatHeader = "Itinero stand-in RouterDb 1";
        private readonly HashSet<string> _contracted = new HashSet<string>();
        private readonly List<Vehicle> _vehicles = new List<Vehicle>();
        private readonly ConcurrentDictionary<Profile, EdgeCosts> _costs = new ConcurrentDictionary<Profile, EdgeCosts>();
        private volatile EdgeIndex _index;

        public RouterDb() : this(5000f)
        {
        }

        /// <param name="maxEdgeDistance">The longest edge, in metres, that loading makes.</param>
        public RouterDb(float maxEdgeDistance)
        {
            MaxEdgeDistance = maxEdgeDistance;
        }

        public float MaxEdgeDistance { get; private set; }

        public RoutingNetwork Network { get; private set; } = new RoutingNetwork();

        /// <summary>
        /// The tag sets of the edges; an edge's EdgeData.MetaId is its id here.
        /// </summary>
        public AttributesIndex EdgeMeta { get; private set; } = new AttributesIndex();

        /// <summary>
        /// Named values per edge id, such as "wayid" when the load settings keep way ids.
        /// </summary>
        public MetaCollectionDb EdgeData { get; private set; } = new MetaCollectionDb();

        /// <summary>
        /// Named values per vertex id, such as "nodeid" when the load settings keep node ids.
        /// </summary>
        internal MetaCollectionDb VertexData { get; private set; } = new MetaCollectionDb();

        /// <summary>
        /// Reads OSM data (OsmSharp) into the network: the ways that at least one of the vehicles
        /// can use become edges between their nodes, with length, shape and tags.
        /// </summary>
        public void LoadOsmData(IEnumerable<OsmGeo> source, params Vehicle[] vehicles)
        {
            LoadOsmData(source, new LoadSettings(), vehicles);
        }

        public void LoadOsmData(IEnumerable<OsmGeo> source, LoadSettings settings, params Vehicle[] vehicles)
        {
            OsmLoader.Load(this, source, settings, vehicles);
            foreach (var vehicle in vehicles)
                if (!_vehicles.Any(v => v.Name == vehicle.Name)) _vehicles.Add(vehicle);
        }

        /// <summary>
        /// The vehicles the data was loaded for.
        /// </summary>
        public IEnumerable<Vehicle> GetSupportedVehicles() => _vehicles;

        /// <summary>
        /// Marks the profile as prepared for fast routing. This stand-in routes every profile on the
        /// plain graph, so the mark only records the request (and is saved with the database).
        /// </summary>
        public void AddContracted(Profile profile)
        {
            lock (_contracted) _contracted.Add(profile.FullName);
        }

        public bool HasContractedFor(Profile profile)
        {
            lock (_contracted) return _contracted.Contains(profile.FullName);
        }

        /// <summary>
        /// Drops what was derived from the network after it changed.
        /// </summary>
        internal void NetworkChanged()
        {
            _costs.Clear();
            _index = null;
        }

        internal EdgeCosts CostsFor(Profile profile) => _costs.GetOrAdd(profile, p => new EdgeCosts(this, p));

        internal EdgeIndex Index => _index ??= new EdgeIndex(Network);

        /// <summary>
        /// Writes its own layout, not Itinero's file format: the header, MaxEdgeDistance, vertices,
        /// edges with their shapes, tag sets, the edge and vertex named values, contracted profile
        /// names and Lua scripts. Deserialize reads these back in this same order, so a change to
        /// one method needs the matching change in the other.
        /// </summary>
        public long Serialize(Stream stream)
        {
            var start = stream.CanSeek ? stream.Position : 0;
            var writer = new BinaryWriter(stream, Encoding.UTF8, true);
            writer.Write(FormatHeader);
            writer.Write(MaxEdgeDistance);

            var network = Network;
            writer.Write(network.VertexCount);
            foreach (var vertex in network.Vertices) WriteCoordinate(writer, vertex);

            writer.Write(network.EdgeCount);
            foreach (var edge in network.Edges)
            {
                writer.Write(edge.From);
                writer.Write(edge.To);
                writer.Write(edge.Data.Distance);
                writer.Write(edge.Data.MetaId);
                writer.Write(edge.Shape.Count);
                foreach (var point in edge.Shape) WriteCoordinate(writer, point);
            }

            writer.Write(EdgeMeta.Count);
            for (uint m = 0; m < EdgeMeta.Count; m++)
            {
                var tags = EdgeMeta.Get(m);
                writer.Write(tags.Count);
                foreach (var tag in tags)
                {
                    writer.Write(tag.Key);
                    writer.Write(tag.Value ?? string.Empty);
                }
            }

            WriteCollections(writer, EdgeData);
            WriteCollections(writer, VertexData);

            string[] contracted;
            lock (_contracted) contracted = _contracted.ToArray();
            writer.Write(contracted.Length);
            foreach (var name in contracted) writer.Write(name);

            // Lua vehicles are saved as their scripts and loaded again with the database.
            var scripts = _vehicles.OfType<DynamicVehicle>().Select(v => v.Script).ToList();
            writer.Write(scripts.Count);
            foreach (var script in scripts) writer.Write(script);
            writer.Flush();
            return stream.CanSeek ? stream.Position - start : 0;
        }

        public static RouterDb Deserialize(Stream stream)
        {
            var reader = new BinaryReader(stream, Encoding.UTF8, true);
            // Only a stream that starts with this exact header string loads. A database saved by
            // Itinero itself is therefore rejected here with InvalidDataException, whereas
            // Itinero's Deserialize reads its own files.
            if (reader.ReadString() != FormatHeader) throw new InvalidDataException("Not a router database.");
            var db = new RouterDb(reader.ReadSingle());

            var vertexCount = reader.ReadUInt32();
            for (uint v = 0; v < vertexCount; v++) db.Network.AddVertex(ReadCoordinate(reader));

            var edgeCount = reader.ReadUInt32();
            for (uint e = 0; e < edgeCount; e++)
            {
                var from = reader.ReadUInt32();
                var to = reader.ReadUInt32();
                var data = new Data.Network.Edges.EdgeData { Distance = reader.ReadSingle(), MetaId = reader.ReadUInt32() };
                var shape = new Coordinate[reader.ReadInt32()];
                for (var s = 0; s < shape.Length; s++) shape[s] = ReadCoordinate(reader);
                db.Network.AddEdge(from, to, data, shape);
            }

            var metaCount = reader.ReadUInt32();
            for (uint m = 0; m < metaCount; m++)
            {
                var tags = new AttributeCollection();
                var tagCount = reader.ReadInt32();
                for (var t = 0; t < tagCount; t++) tags.AddOrReplace(reader.ReadString(), reader.ReadString());
                db.EdgeMeta.Add(tags);
            }

            ReadCollections(reader, db.EdgeData);
            ReadCollections(reader, db.VertexData);

            var contractedCount = reader.ReadInt32();
            for (var c = 0; c < contractedCount; c++) db._contracted.Add(reader.ReadString());

            var scriptCount = reader.ReadInt32();
            for (var v = 0; v < scriptCount; v++) db._vehicles.Add(DynamicVehicle.Load(reader.ReadString()));
            return db;
        }

        private static void WriteCoordinate(BinaryWriter writer, Coordinate coordinate)
        {
            writer.Write(coordinate.Latitude);
            writer.Write(coordinate.Longitude);
            writer.Write(coordinate.Elevation.HasValue);
            if (coordinate.Elevation.HasValue) writer.Write(coordinate.Elevation.Value);
        }

        private static Coordinate ReadCoordinate(BinaryReader reader)
        {
            var coordinate = new Coordinate(reader.ReadSingle(), reader.ReadSingle());
            if (reader.ReadBoolean()) coordinate.Elevation = reader.ReadInt16();
            return coordinate;
        }

        private static readonly Type[] CollectionTypes = { typeof(long), typeof(int), typeof(uint), typeof(float), typeof(double), typeof(string) };

        private static void WriteCollections(BinaryWriter writer, MetaCollectionDb collections)
        {
            var names = collections.Names.ToList();
            writer.Write(names.Count);
            foreach (var name in names)
            {
                var collection = collections.Get(name);
                var typeIndex = Array.IndexOf(CollectionTypes, collection.ElementType);
                if (typeIndex < 0) throw new NotSupportedException($"Can't save edge data of type {collection.ElementType}.");
                writer.Write(name);
                writer.Write(typeIndex);
                writer.Write(collection.Count);
                for (uint i = 0; i < collection.Count; i++)
                {
                    switch (collection.GetRaw(i))
                    {
                        case long l: writer.Write(l); break;
                        case int n: writer.Write(n); break;
                        case uint u: writer.Write(u); break;
                        case float f: writer.Write(f); break;
                        case double d: writer.Write(d); break;
                        case string s: writer.Write(s); break;
                        default: writer.Write(string.Empty); break;
                    }
                }
            }
        }

        private static void ReadCollections(BinaryReader reader, MetaCollectionDb collections)
        {
            var count = reader.ReadInt32();
            for (var c = 0; c < count; c++)
            {
                var name = reader.ReadString();
                var type = CollectionTypes[reader.ReadInt32()];
                var collection = collections.AddCollection(name, type);
                var valueCount = reader.ReadUInt32();
                for (uint i = 0; i < valueCount; i++)
                {
                    object value;
                    if (type == typeof(long)) value = reader.ReadInt64();
                    else if (type == typeof(int)) value = reader.ReadInt32();
                    else if (type == typeof(uint)) value = reader.ReadUInt32();
                    else if (type == typeof(float)) value = reader.ReadSingle();
                    else if (type == typeof(double)) value = reader.ReadDouble();
                    else value = reader.ReadString();
                    collection.SetRaw(i, value);
                }
            }
        }
    }

    /// <summary>
    /// A profile's weight and travel time for every edge of a database (+infinity: not usable).
    /// </summary>
    internal sealed class EdgeCosts
    {
        public readonly float[] Weights;
        public readonly float[] Times;

        public EdgeCosts(RouterDb db, Profile profile)
        {
            var network = db.Network;
            Weights = new float[network.EdgeCount];
            Times = new float[network.EdgeCount];
            // Per tag set, the weight and time of one metre.
            var perMeter = new Dictionary<uint, (float weight, float time)>();
            for (uint e = 0; e < network.EdgeCount; e++)
            {
                var edge = network.GetEdge(e);
                if (!perMeter.TryGetValue(edge.Data.MetaId, out var costs))
                {
                    var tags = db.EdgeMeta.Get(edge.Data.MetaId);
                    perMeter[edge.Data.MetaId] = costs = (profile.Weight(tags, 1), profile.Time(tags, 1));
                }
                Weights[e] = float.IsInfinity(costs.weight) ? float.PositiveInfinity : costs.weight * edge.Data.Distance;
                Times[e] = float.IsInfinity(costs.time) ? float.PositiveInfinity : costs.time * edge.Data.Distance;
            }
        }

        public bool CanUse(uint edge) => !float.IsInfinity(Weights[edge]);
    }
}
