/*
 * Stores one tile keyed by PumaFips, holding a geographic polygon and a per-cluster distribution;
 * MongoDB uses PumaFips as the document id.
 */
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver.GeoJsonObjectModel;
using Prisarix.Core.Data;

namespace Prisarix.DB.Data
{
    public class TravelerClusterTile
    {
        private int _pumaFips;
        private GeoJsonPolygon<GeoJson2DGeographicCoordinates> _polygon;
        /// <summary>
        /// Starts as Key.COUNT_OF_CLUSTER zeros so an unset distribution still has that length, but
        /// the setter accepts an array of any length.
        /// </summary>
        private double[] _clusterDistribution = new double[Key.COUNT_OF_CLUSTER];
        
        public TravelerClusterTile() { }

        [BsonId]
        public int PumaFips { get => _pumaFips; set => _pumaFips = value; }

        public GeoJsonPolygon<GeoJson2DGeographicCoordinates> Polygon { get => _polygon; set => _polygon = value; }

        public double[] ClusterDistribution { get => _clusterDistribution; set => _clusterDistribution = value; }
    }
}
