/*
 * Stores a travel-duration array for a from/to pair of FIPS codes under a string MongoDB id, and
 * can bucket those durations into 50 levels.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Linq;
using Prisarix.DB.Data;

namespace Prisarix.DB.Data
{
    public class TileRelation
    {
        private string _id;
        private long _fromFips;
        private long _toFips;
        private float[] _travelDurations;
        public TileRelation() { }

        [BsonId]
        public string Id { get => _id; set => _id = value; }

        public long fromFips { get => _fromFips; set => _fromFips = value; }
        public long toFips { get => _toFips; set => _toFips = value; }
        public float[] TravelDurations { get => _travelDurations; set => _travelDurations = value; }


        public int[] ToDurationLevels()
        {
            // Each duration is multiplied by 50, truncated and clamped to 0–49: 0.3 gives 15, 1.2
            // gives 49, and negatives give 0.
            return TravelDurations.Select((t, i) => Math.Max(0, Math.Min(49, (int)(t * 50)))).ToArray();
        }
    }
}
