/*
 * Holds the urban model: buildings indexed by GeoId and by amenity activity, plus a road network
 * that answers routing queries. Both the public constructor and ReadXml end in SetupModel, which
 * builds the indexes and attaches connected buildings to their edges. For XML the model writes
 * Building elements, a base64 RouterDb and a CoordinateTransformer. ReadXml reads them back in
 * that order with a forward-only reader. Building curves pass through BinaryFormatter, and on
 * reading a binder admits only Curve types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Itinero;
using Itinero.Profiles;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.UI;
using Prisarix.Core;

namespace Prisarix.Core
{
    /// <summary>
    /// Represents an urban space by implementing Router (which has the road network) and keeping track
    /// of buildings. See documentation of `Network` and `Building` for details.
    /// </summary>
    public class PrisarixModel : Router, System.Xml.Serialization.IXmlSerializable
    {
        /// <summary>
        /// A later building with the same GeoId replaces an earlier one in this index, but both
        /// stay in Buildings.
        /// </summary>
        private Dictionary<int, Building> _buildingsByGeoId;
        /// <summary>
        /// Maps each activity name to every amenity offering it; an amenity with several activities
        /// is listed under each.
        /// </summary>
        private Dictionary<string, List<Amenity>> _amenitiesByActivity;
        public Network Network { get; private set; }
        public List<Edge> Edges => Network.Edges.ToList();
        public IEnumerable<string> AllActivities => _amenitiesByActivity.Keys;
        public List<Building> Buildings { get; private set; }

        public PrisarixModel(List<Building> buildings, Network network)
        {
            SetupModel(buildings, network);
        }

        private void SetupModel(List<Building> buildings, Network network)
        {
            Network = network;
            _buildingsByGeoId = new Dictionary<int, Building>();
            Buildings = buildings;
            
            foreach (var building in buildings)
            {
                _buildingsByGeoId[building.GeoId] = building;

                // Only buildings with a router point join ConnectedPlaces, on the edge their point
                // lies on, which the network must contain.
                if (building.IsConnected())
                {
                    var edge = Network.Edge(building.RouterPoint.EdgeId);
                    edge.ConnectedPlaces.Add(building);
                }
            }
            
            // Reads each building's Amenities, which must not be null; FromCurve always sets them.
            _amenitiesByActivity = ArrangeAmenitiesByActivity(buildings);
        }

        private Dictionary<string, List<Amenity>> ArrangeAmenitiesByActivity(List<Building> buildings)
        {
            var amenitiesByActivity = new Dictionary<string, List<Amenity>>();

            foreach (var building in buildings)
            {
                foreach (var amenity in building.Amenities)
                {
                    foreach (var activity in amenity.Activities)
                    {
                        // Example: amenities A [shop] and B [shop, cafe] give shop → [A, B] and
                        // cafe → [B].
                        if (!amenitiesByActivity.ContainsKey(activity)) 
                            amenitiesByActivity[activity] = new List<Amenity>();
                        amenitiesByActivity[activity].Add(amenity);
                    }
                }
            }
            
            return amenitiesByActivity;
        }

        public List<Amenity> Amenities(string activity)
        {
            // Unknown activities get a fresh empty list; known ones return the stored list itself,
            // so changing it changes the index.
            if (!_amenitiesByActivity.ContainsKey(activity)) 
                return new List<Amenity>();

            return _amenitiesByActivity[activity];
        }

        public bool TryGetBuilding(Curve curve, out Building building)
        {
            // Finds a building only when Hash.GetHashCode(curve) equals the GeoId it was indexed
            // under.
            return _buildingsByGeoId.TryGetValue(Hash.GetHashCode(curve), out building);
        }

        public Trip FindTrip(
            RoutableEntity origin, RoutableEntity destination, Profile profile)
        {
            return Network.FindTrip(origin, destination, profile);
        }

        public IEnumerable<Vehicle> SupportedVehicles => Network.SupportedVehicles;

        public CoordinateTransformer CoordinateTransformer => Network.CoordinateTransformer;

        public RouterPoint Resolve(Point3d location) => Network.Resolve(location);

        public bool TryGetEdge(Curve curve, out Edge edge) => Network.TryGetEdge(curve, out edge);

        public Edge Edge(uint edgeId) => Network.Edge(edgeId);

        public override string ToString() => $"Prisarix Model: buildings={Buildings.Count}, <{Network}>";

        /// <summary>
        /// Used for XML loading; fields stay unset until ReadXml calls SetupModel.
        /// </summary>
        private PrisarixModel()
        {
        }

        public System.Xml.Schema.XmlSchema GetSchema() => null;

        public void ReadXml(System.Xml.XmlReader reader)
        {
            var buildings = new List<Building>();
            Network network = null;

            // Children must come in the order WriteXml writes them: buildings, RouterDb,
            // CoordinateTransformer. If the root is not PrisarixModel, network stays null and the
            // model is set up with no buildings.
            if (reader.MoveToContent() == System.Xml.XmlNodeType.Element && reader.LocalName == "PrisarixModel")
            {
                if (reader.ReadToDescendant("Building"))
                {
                    // ReadBuildingXml reads each Building through its end tag, leaving the reader
                    // on the next sibling.
                    while (reader.MoveToContent() == System.Xml.XmlNodeType.Element && reader.LocalName == "Building")
                    {
                        var building = ReadBuildingXml(reader);
                        if (building != null) buildings.Add(building);
                    }
                }

                RouterDb routerDb = null;
                if (reader.MoveToContent() == System.Xml.XmlNodeType.Element && reader.LocalName == "RouterDb")
                {
                    var routerDbText = reader.ReadElementContentAsString();
                    // These are the bytes WriteXml took from Network.Serialize, carried as base64
                    // text.
                    var bytes = System.Convert.FromBase64String(routerDbText);
                    var memStream = new MemoryStream(bytes);
                    routerDb = RouterDb.Deserialize(memStream);
                }

                CoordinateTransformer coordinateTransformer = null;
                if (reader.MoveToContent() == System.Xml.XmlNodeType.Element && reader.LocalName == "CoordinateTransformer")
                {
                    reader.MoveToContent();
                    // XmlSerializer reads the transformer straight from the current element,
                    // mirroring the write side.
                    var serializer = new System.Xml.Serialization.XmlSerializer(typeof(CoordinateTransformer));
                    {
                        coordinateTransformer = (CoordinateTransformer) serializer.Deserialize(reader);
                    }
                }

                network = new Network(routerDb, coordinateTransformer);
                var edges = network.Edges;
            }
            
            // Runs even when elements were missing, with whatever buildings and network were read.
            SetupModel(buildings, network);
        }

        private Building ReadBuildingXml(System.Xml.XmlReader reader)
        {
            // Descends into the Building element; Geometry must be its first child, followed by an
            // optional RouterPoint.
            if (reader.ReadToDescendant("Geometry") && reader.MoveToContent() == System.Xml.XmlNodeType.Element)
            {
                var curveGeometryText = reader.ReadElementContentAsString();
                var bytes = System.Convert.FromBase64String(curveGeometryText);
                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                // The binder limits deserialization to Curve types from the assembly that defines
                // Curve; any other type stops reading with SerializationException.
                formatter.Binder = new CurveBinder();
                var memStream = new MemoryStream(bytes);
                Curve curve = (Curve) formatter.Deserialize(memStream);
                
                RouterPoint routerPoint = null;
                if (reader.MoveToContent() == System.Xml.XmlNodeType.Element && reader.LocalName == "RouterPoint")
                {
                    // Format is edgeId,offset,latitude,longitude: "12,300,52.1,4.3" gives edge 12,
                    // offset 300, latitude 52.1 and longitude 4.3. The offset is narrowed to
                    // ushort, and the coordinates are parsed with invariant culture to match
                    // WriteBuildingXml.
                    var parts = reader.ReadElementContentAsString().Split(',');
                    routerPoint = new RouterPoint(
                        float.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture),
                        float.Parse(parts[3], System.Globalization.CultureInfo.InvariantCulture),
                        uint.Parse(parts[0]), (ushort) uint.Parse(parts[1]));
                }
                
                // Area properties are recomputed from the curve, and FromCurve re-parses amenities
                // from the curve's user dictionary, so neither is stored separately.
                var building = Building.FromCurve(curve, AreaMassProperties.Compute(curve), routerPoint);

                // Consumes the Building end tag so the caller's loop lands on the next element.
                reader.ReadEndElement();
                
                return building;
            }

            return null;
        }

        private sealed class CurveBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Only the assembly's simple name is compared, so any version of it matches; the type
            /// must also derive from Curve.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                var curveAssembly = typeof(Curve).Assembly;
                if (new System.Reflection.AssemblyName(assemblyName).Name == curveAssembly.GetName().Name)
                {
                    var type = curveAssembly.GetType(typeName);
                    if (type != null && typeof(Curve).IsAssignableFrom(type))
                        return type;
                }

                throw new System.Runtime.Serialization.SerializationException("Unexpected type in curve geometry: " + typeName);
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // Writes only the child elements, in the order ReadXml reads them; the enclosing
            // element is not written here. One formatter serves all buildings.
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

            /* 1. Buildings */

            foreach (var building in Buildings)
            {
                WriteBuildingXml(building, writer, formatter);
            }

            /* 2. Routing Network */

            var memStream = new MemoryStream();
            Network.Serialize(memStream);

            writer.WriteElementString("RouterDb", System.Convert.ToBase64String(memStream.ToArray()));

            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(CoordinateTransformer));
            // Written last, after RouterDb, as ReadXml expects.
            serializer.Serialize(writer, Network.CoordinateTransformer);
        }

        public void WriteBuildingXml(
            Building building, System.Xml.XmlWriter writer,
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter)
        {
            var curveMemStream = new MemoryStream();
            
            writer.WriteStartElement("Building");
            formatter.Serialize(curveMemStream, building.Geometry);
            writer.WriteElementString("Geometry", System.Convert.ToBase64String(curveMemStream.ToArray()));

            // Unconnected buildings get no RouterPoint element and read back with a null router
            // point.
            if (building.IsConnected())
            {
                // Invariant culture keeps the decimal separator stable for the parse in
                // ReadBuildingXml.
                writer.WriteElementString("RouterPoint", 
                    building.RouterPoint.EdgeId.ToString() + "," +
                    building.RouterPoint.Offset.ToString() + "," +
                    building.RouterPoint.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," +
                    building.RouterPoint.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            
            writer.WriteEndElement();
        }
    }
}
