/*
 * Holds one area record keyed by Fips, which MongoDB uses as the document id. Fips is the only
 * member in the protobuf contract, so a protobuf round trip keeps nothing else. Because
 * SkipConstructor skips field initialisers, JobCounts and ClusterPercent come back null after
 * protobuf deserialization.
 */
#nullable disable warnings
using MongoDB.Bson.Serialization.Attributes;
using ProtoBuf;
using MongoDB.Driver.GeoJsonObjectModel;

namespace Prisarix.Core.Data
{
    [ProtoContract(SkipConstructor =true)]
    public class Tile
    {
        [ProtoMember(1)]
        [BsonId]
        public long Fips { get; set; }

        [ProtoIgnore]
        public GeoJsonPoint<GeoJson2DGeographicCoordinates> Point { get; set; }
        [ProtoIgnore]
        public GeoJsonPolygon<GeoJson2DGeographicCoordinates> Polygon { get; set; }
        [ProtoIgnore]
        public long AreaLand { get; set; }
        
        
        
        [ProtoIgnore]
        public int Population { get; set; }
        [ProtoIgnore]
        public double PopulationDensityWithin500m { get; set; }
        /// <summary>
        /// One slot per job type; ClusterPercent likewise has one slot per cluster.
        /// </summary>
        [ProtoIgnore]
        public int[] JobCounts { get; set; } = new int[Key.COUNT_OF_JOB_TYPE];
        [ProtoIgnore]
        public double[] ClusterPercent { get; set; } = new double[Key.COUNT_OF_CLUSTER];
    }
}
