/*
 * Declares two plain data holders. OsmRegion is a MongoDB document whose string id is stored as a
 * BSON ObjectId and whose area is a GeoJSON multipolygon in geographic longitude/latitude
 * coordinates. FeatureRecord starts with empty polyline and property collections, so callers can
 * add to them without null checks.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using MongoDB.Driver.GeoJsonObjectModel;
using System.Collections.Generic;

namespace Prisarix.Core.Data
{
    public class OsmRegion
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string ObjectId { get; set; }
        public GeoJsonMultiPolygon<GeoJson2DGeographicCoordinates> Polygon { get; set; }
        public string RegionName1 { get; set; }
        public string RegionName2 { get; set; }
        public string RegionName3 { get; set; }
    }

    public class FeatureRecord
    {
        // Polyline list
        public List<List<(double lat, double lon)>> Polylines { get; set; } = [];

        public double? Height { get; set; }

        // attribute values (can be double, int, string, etc.)
        public Dictionary<string, object> Properties { get; set; } = [];
    }
}
